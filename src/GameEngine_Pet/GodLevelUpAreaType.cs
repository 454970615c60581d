using System.Collections.Generic;
using SimpleJSON;

namespace GameEngine_Pet
{
    /// <summary>
    /// The stat ratios of an area type, keyed by the level within the area ("1" to "9", and "0"
    /// for the tenth level).
    /// </summary>
    public class GodLevelUpAreaType
    {
        private Dictionary<string, GodLevelUpAreaPointRatio> pointRatios = new Dictionary<string, GodLevelUpAreaPointRatio>();

        public GodLevelUpAreaType(JSONNode node)
        {
            foreach (KeyValuePair<string, JSONNode> pair in node.JSONDict)
            {
                pointRatios[pair.Key] = new GodLevelUpAreaPointRatio(pair.Value);
            }
        }

        /// <summary>
        /// Null when the area type has no ratio for that level.
        /// </summary>
        public GodLevelUpAreaPointRatio getPointRatio(string key)
        {
            GodLevelUpAreaPointRatio ratio;
            return pointRatios.TryGetValue(key, out ratio) ? ratio : null;
        }
    }
}
