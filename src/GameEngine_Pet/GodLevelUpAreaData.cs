using SimpleJSON;

namespace GameEngine_Pet
{
    /// <summary>
    /// One level area of a god: ten levels starting at FromLevel, the last of them won by the
    /// area's battle, and the area type giving the stat ratios.
    /// </summary>
    public class GodLevelUpAreaData
    {
        public int FromLevel { get; private set; }

        public string AreaBattleID { get; private set; }

        public string AreaTypeID { get; private set; }

        public GodLevelUpAreaData(JSONNode node)
        {
            FromLevel = node["from_level"].AsInt;
            AreaBattleID = node["battle_id"].Value;
            AreaTypeID = node["area_type"].Value;
        }

        public GodLevelUpAreaType GetAreaType()
        {
            return GodLevelAreaDataGenerator.SharedGenerator.getAreaType(AreaTypeID);
        }
    }
}
