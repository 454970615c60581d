/// <summary>
/// State of a coop member; the coop server sends it as a number.
/// </summary>
public enum BattleUserState
{
	INIT = 0,
	JOINED = 1,
	DISCONNECTED = 2,
}
