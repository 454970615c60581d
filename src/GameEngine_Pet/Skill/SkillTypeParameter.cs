/*
 * Defines two parameter types that derive from SkillTypeParameter_v2 and carry an integer ID and
 * description text. The ability-value type takes its description from the constructor, turning
 * null into an empty string, and formats as ID, a period and the description. The attack-type type
 * takes only an ID, so its Description stays null.
 */
namespace GameEngine_Pet.Skill
{
    public class SkillAffectAbilityValue_v2 : SkillTypeParameter_v2
    {
        private int id;
        private string description;

        public SkillAffectAbilityValue_v2(int id, string description = null)
        {
            this.id = id;
            this.description = description ?? string.Empty;
        }

        public int ID
        {
            get
            {
                return this.id;
            }
        }

        public override string Description
        {
            get
            {
                return this.description;
            }
        }

        public override string ToString()
        {
            // An ID of 3 with no description gives "3. ".
            return string.Empty + this.ID + ". " + this.Description;
        }
    }

    public class SkillAffectAttackType_v2 : SkillTypeParameter_v2
    {
        private int id;
        private string description;

        public SkillAffectAttackType_v2(int id)
        {
            this.id = id;
        }

        public int ID
        {
            get
            {
                return this.id;
            }
        }

        public override string Description
        {
            get
            {
                return this.description;
            }
        }
    }
}
