using System.Collections.Generic;
using SimpleJSON;

namespace GameEngine_Pet
{
    /// <summary>
    /// Reads the god level-up tables from the pet_god_setting configuration: the level areas of
    /// each god, the stat ratios of each area type and the materials of each material type.
    /// </summary>
    public class GodLevelAreaDataGenerator
    {
        private static GodLevelAreaDataGenerator _sharedGenerator;

        public static GodLevelAreaDataGenerator SharedGenerator
        {
            get
            {
                if (_sharedGenerator == null)
                {
                    _sharedGenerator = new GodLevelAreaDataGenerator();
                }
                return _sharedGenerator;
            }
        }

        private static JSONNode GodSetting
        {
            get { return Config.CurrentSetting[ConfigKey.kPetGodSetting]["pet_god_setting"]; }
        }

        /// <summary>
        /// The god's level areas ordered by their first level; empty when the god has none.
        /// </summary>
        public List<GodLevelUpAreaData> getAreaData(string godId)
        {
            List<GodLevelUpAreaData> list = new List<GodLevelUpAreaData>();
            JSONNode setting = GodSetting;
            if (setting != null && godId != null)
            {
                JSONNode areas = setting["pet_god_level_area"][godId];
                if (areas != null)
                {
                    foreach (JSONNode areaNode in areas.AsArray)
                    {
                        list.Add(new GodLevelUpAreaData(areaNode));
                    }
                }
            }
            list.Sort((x, y) => x.FromLevel.CompareTo(y.FromLevel));
            return list;
        }

        /// <summary>
        /// The stat ratios of one area type; null when the type is unknown.
        /// </summary>
        public GodLevelUpAreaType getAreaType(string areaTypeId)
        {
            JSONNode setting = GodSetting;
            if (setting != null && areaTypeId != null)
            {
                JSONNode typeNode = setting["pet_god_level_area_type"][areaTypeId];
                if (typeNode != null)
                {
                    return new GodLevelUpAreaType(typeNode);
                }
            }
            return null;
        }

        /// <summary>
        /// The materials of one material type; a type without settings gives a setting with no
        /// levels.
        /// </summary>
        public GodLevelUpMaterialTypeSetting getMaterialTypeSetting(string materialType)
        {
            JSONNode setting = GodSetting;
            JSONNode typeNode = null;
            if (setting != null && materialType != null)
            {
                typeNode = setting["pet_god_level_material"][materialType];
            }
            return new GodLevelUpMaterialTypeSetting(typeNode);
        }
    }
}
