/// <summary>
/// Whether an online reward's claim window is open now.
/// </summary>
public enum OnlineRewardEventStatus
{
	CLOSE = 0,
	OPEN = 1,
}
