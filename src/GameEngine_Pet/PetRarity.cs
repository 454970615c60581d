/*
 * Read-only holder for a rarity's id, name, level-up base cost and evolution cost. ToString
 * returns the rarity name.
 */
namespace GameEngine_Pet
{
    public class PetRarity
    {
        private int id;
        private string rarity;
        private int level_up_cost_base;
        /// <summary>
        /// The -1 initializer never survives, because the only constructor always assigns this
        /// field.
        /// </summary>
        private int evolutionCost = -1; 

        public PetRarity(int id, string rarity, int level_up_cost_base, int evolutionCost)
        {

            this.id = id;
            this.rarity = rarity;
            this.level_up_cost_base = level_up_cost_base;
            this.evolutionCost = evolutionCost;
        }

        public int ID
        {
            get
            {

                return id;
            }
        }
        public string Rarity
        {
            get
            {

                return rarity;
            }
        }
        public int LevelUpCostBase
        {
            get
            {

                return level_up_cost_base;
            }
        }

        public int EvolutionCost {
            get { 
                return evolutionCost; }
        }
        public override string ToString()
        {
            return rarity;
        }


    }
}
