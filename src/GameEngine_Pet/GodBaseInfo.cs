using SimpleJSON;

namespace GameEngine_Pet
{
    /// <summary>
    /// A god's settings: the character data plus its level-up material type and the rune cost of
    /// its skill per skill level, read as BossBaseInfo reads a boss's.
    /// </summary>
    public class GodBaseInfo : BossBaseInfo
    {
        public GodBaseInfo(string petID) : base(petID) { }

        public GodBaseInfo(JSONNode dataNode) : base(dataNode) { }
    }
}
