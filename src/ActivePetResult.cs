/// <summary>
/// What the battle reports back once it has brought a pet onto the field (activePet's callback).
/// </summary>
public class ActivePetResult
{
}
