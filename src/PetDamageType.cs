/// <summary>
/// Kind of a hit; its number is stored in CurrentRoundAttack.y (where 1 marks a miss) and in the
/// battle record.
/// </summary>
public enum PetDamageType
{
	Normal = 0,
	Pure = 2,
	Percent = 3,
}
