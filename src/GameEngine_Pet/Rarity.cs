namespace GameEngine_Pet
{
    /// <summary>
    /// Pet rarity; the numbers are the server's rarity ids (explore criteria compare them, capped
    /// at 4).
    /// </summary>
    public enum Rarity
    {
        N = 1,
        R = 2,
        SR = 3,
        SSR = 4,
        SSR_Plus = 5,
        Event = 6,
    }
}
