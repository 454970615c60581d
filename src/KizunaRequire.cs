using GameEngine_Pet;

/// <summary>
/// The condition a bond level sets on the pet: none, or a level, star or quality the pet must have
/// reached. The data's Condition id picks the kind.
/// </summary>
[System.Serializable]
public abstract class KizunaRequire
{
    public enum ID
    {
        None = 0,
        Level = 1,
        Star = 2,
        Quality = 3
    }

    protected KizunaRequire() { }

    public abstract bool IsPass(PetSerializedData_v2 pet, int require);

    public abstract string GetDesc(int require);

    public class RequireNone : KizunaRequire
    {
        public override bool IsPass(PetSerializedData_v2 pet, int require)
        {
            return pet != null;
        }

        public override string GetDesc(int require)
        {
            return string.Empty;
        }
    }

    public class RequireLevel : KizunaRequire
    {
        public override bool IsPass(PetSerializedData_v2 pet, int require)
        {
            return pet != null && pet.currentLv >= require;
        }

        public override string GetDesc(int require)
        {
            return Localization.Format("buddy_req_level", require);
        }
    }

    /// <summary>
    /// Stars count from 1, so star id 0 is the first star.
    /// </summary>
    public class RequireStar : KizunaRequire
    {
        public override bool IsPass(PetSerializedData_v2 pet, int require)
        {
            return pet != null && pet.starId + 1 >= require;
        }

        public override string GetDesc(int require)
        {
            return Localization.Format("buddy_req_star", require);
        }
    }

    public class RequireQuality : KizunaRequire
    {
        public override bool IsPass(PetSerializedData_v2 pet, int require)
        {
            return pet != null && pet.qualityId >= require;
        }

        public override string GetDesc(int require)
        {
            return Localization.Format("buddy_req_quality", require);
        }
    }

    /// <summary>
    /// An unknown id gives null, which the bond treats as no condition met.
    /// </summary>
    public static KizunaRequire CreateFromID(ID id)
    {
        switch (id)
        {
            case ID.None: return new RequireNone();
            case ID.Level: return new RequireLevel();
            case ID.Star: return new RequireStar();
            case ID.Quality: return new RequireQuality();
        }
        return null;
    }
}
