using System.Collections.Generic;
using SimpleJSON;

namespace GameEngine_Pet
{
    /// <summary>
    /// A god's settings: the character data plus its level-up material type and the rune cost of
    /// its skill per skill level.
    /// </summary>
    public class GodBaseInfo : CharacterBaseInfo_v2
    {
        public string levelMaterialType;

        public Dictionary<int, SkillConsum> skillConsum = new Dictionary<int, SkillConsum>();

        public class SkillConsum
        {
            public SecretInt runeR;
            public SecretInt runeB;
            public SecretInt runeG;
            public SecretInt runeY;
        }

        public GodBaseInfo(string petID)
            : base(null)
        {
            this.pet_id = petID;
        }

        public GodBaseInfo(JSONNode dataNode) : base(dataNode) { }

        public override void setupData(JSONNode godDataNode = null)
        {
            if (godDataNode != null)
            {
                base.setupData(godDataNode);

                // The pet_god_id value takes the place of the pet_id read by the base class,
                // unless it is missing or the text "null".
                if (godDataNode["pet_god_id"] != null && !godDataNode["pet_god_id"].Value.Equals("null"))
                {
                    this.pet_id = godDataNode["pet_god_id"].Value;
                }
                if (godDataNode["level_material_type"] != null && !godDataNode["level_material_type"].Value.Equals("null"))
                {
                    levelMaterialType = godDataNode["level_material_type"].Value;
                }

                if (godDataNode["default_star"] != null)
                {
                    this.defaultStar = godDataNode["default_star"].AsInt;
                }
            }
        }
    }
}
