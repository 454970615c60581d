/// <summary>
/// Element numbers of the linear battle system, as the team combat power keys them (the property ids).
/// </summary>
public static class LinerBattleManager
{
	public enum EC_ATTRIBUTE_T
	{
		EC_ATTRIBUTE_NONE = 0,
		EC_ATTRIBUTE_FIRE = 1,
		EC_ATTRIBUTE_WATER = 2,
		EC_ATTRIBUTE_WOOD = 3,
		EC_ATTRIBUTE_LIGHT = 4,
		EC_ATTRIBUTE_DARK = 5,
	}
}
