/*
 * Read-only holder for an experience type's id, name and experience value. ToString returns the
 * name.
 */
namespace GameEngine_Pet
{
    public class PetExpType
    {

        private int id;
        private long expValue;

        private string name;
        public PetExpType(int id,string name,long expValue)
        {
            this.id =id;
            this.name = name;
            this.expValue = expValue;
        }
        public int ID
        {
            get
            {

                return id;
            }
        }
        public long ExpValue
        {
            get
            {
                return expValue;
            }
        }
        public string Name
        {
            get
            {
                return name;
            }
        }
        public override string ToString()
        {
            return name;
        }


    }
}
