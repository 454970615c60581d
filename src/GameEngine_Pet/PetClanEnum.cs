namespace GameEngine_Pet
{
    /// <summary>
    /// Pet clans; the numbers are the clan ids of the pet data (PetClan.ID).
    /// </summary>
    public enum PetClanEnum
    {
        PetClan1 = 1,
        PetClan2 = 2,
        PetClan3 = 3,
        PetClan4 = 4,
    }
}
