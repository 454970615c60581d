using System.Collections.Generic;
using SimpleJSON;

namespace GameEngine_Pet
{
    /// <summary>
    /// The materials each level of a god costs, for one material type.
    /// </summary>
    public class GodLevelUpMaterialTypeSetting
    {
        private Dictionary<int, GodLevelMaterialData> materialDatas = new Dictionary<int, GodLevelMaterialData>();

        /// <summary>
        /// The node maps each level to its list of items ({"item_id", "value"}); a null node gives
        /// no levels.
        /// </summary>
        public GodLevelUpMaterialTypeSetting(JSONNode node)
        {
            if (node != null)
            {
                foreach (KeyValuePair<string, JSONNode> pair in node.JSONDict)
                {
                    int level;
                    if (int.TryParse(pair.Key, out level))
                    {
                        materialDatas[level] = new GodLevelMaterialData(level, pair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Null when the level costs no materials of this type.
        /// </summary>
        public GodLevelMaterialData getMaterialData(int level)
        {
            GodLevelMaterialData data;
            return materialDatas.TryGetValue(level, out data) ? data : null;
        }
    }
}
