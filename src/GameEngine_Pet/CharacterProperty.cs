namespace GameEngine_Pet
{
    /// <summary>
    /// A pet's property (colour), as PetClan is its clan: the property id (the BlockType colour
    /// number) and its name.
    /// </summary>
    public class CharacterProperty
    {
        private int id;

        private string property;

        public CharacterProperty(int id, string property)
        {
            this.id = id;
            this.property = property;
        }

        public int ID
        {
            get
            {
                return id;
            }
        }

        public string Property
        {
            get
            {
                return property;
            }
        }

        public override string ToString()
        {
            return property;
        }
    }
}
