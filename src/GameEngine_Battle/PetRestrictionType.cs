namespace GameEngine_Battle
{
    /// <summary>
    /// The kind of a pet restriction rule; the server's type number is cast to it. The name is
    /// also the localization key of the rule's text.
    /// </summary>
    public enum PetRestrictionType
    {
        None = 0,
        ColorStatModify = 1,
        ColorCDMOdify = 2,
        ColorDisable = 3,
        ClanStatModify = 4,
        ClanCDModify = 5,
        ClanDisable = 6,
        NoRestriction = 7
    }
}
