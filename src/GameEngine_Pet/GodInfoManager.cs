using System.Collections.Generic;

namespace GameEngine_Pet
{
    /// <summary>
    /// Lazily created singleton holding every god's settings keyed by pet_id.
    /// </summary>
    public class GodInfoManager
    {
        public Dictionary<string, GodBaseInfo> godInfoMap = new Dictionary<string, GodBaseInfo>();
        private static GodInfoManager _instance;

        private GodInfoManager()
        {
        }

        public static GodInfoManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GodInfoManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// A record with an existing pet_id replaces the earlier one.
        /// </summary>
        public void AddRecord(GodBaseInfo godInfo)
        {
            godInfoMap[godInfo.pet_id] = godInfo;
        }

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public GodBaseInfo GetGodInfo(string id)
        {
            GodBaseInfo info;
            return godInfoMap.TryGetValue(id, out info) ? info : null;
        }
    }
}
