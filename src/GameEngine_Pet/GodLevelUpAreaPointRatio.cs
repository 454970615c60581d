using SimpleJSON;

namespace GameEngine_Pet
{
    /// <summary>
    /// How much attack, HP and recovery one level of an area adds.
    /// </summary>
    public class GodLevelUpAreaPointRatio
    {
        public float AtkRatio { get; private set; }

        public float HpRatio { get; private set; }

        public float RhpRatio { get; private set; }

        public GodLevelUpAreaPointRatio(JSONNode node)
        {
            AtkRatio = node["atk_ratio"].AsFloat;
            HpRatio = node["hp_ratio"].AsFloat;
            RhpRatio = node["rhp_ratio"].AsFloat;
        }
    }
}
