/// <summary>
/// Two team property kinds, numbered by declaration order: BattlePower 0, Speed 1.
/// </summary>
public enum TeamPropertyType
{
	BattlePower,
	Speed,
}
