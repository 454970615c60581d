using System.Collections.Generic;
using SimpleJSON;

namespace GameEngine_Pet
{
    /// <summary>
    /// A god the player (or an opponent) owns: its level, star, stats and skills, read from the
    /// server's pet_god_serial JSON over the god's settings as BossSerializedData reads a boss;
    /// unlike a boss, a god has level areas and level-up materials.
    /// </summary>
    public class GodSerializedData : BossSerializedData
    {
        public GodSerializedData(JSONNode dataNode) : base(dataNode) { }

        public GodSerializedData(GodBaseInfo info) : base(info) { }

        /// <summary>
        /// The level area (ten levels) holding the next level, or null when the god has no area
        /// data for it.
        /// </summary>
        public override GodLevelUpAreaData AreaData
        {
            get
            {
                List<GodLevelUpAreaData> areaDatas = GodLevelAreaDataGenerator.SharedGenerator.getAreaData(pet_id);
                int areaIndex = this.currentLv / 10;
                if (areaDatas != null && areaIndex < areaDatas.Count)
                    return areaDatas[areaIndex];
                return null;
            }
        }

        /// <summary>
        /// The level-up materials of this god's material type.
        /// </summary>
        public override GodLevelUpMaterialTypeSetting LevelUpMaterialTypeSetting
        {
            get { return GodLevelAreaDataGenerator.SharedGenerator.getMaterialTypeSetting(levelMaterialType); }
        }
    }
}
