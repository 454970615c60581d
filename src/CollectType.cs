/// <summary>
/// How a pet is collected; the number is the pet data's type.
/// </summary>
public enum CollectType
{
	Summon = 1,
	Event = 2,
}
