/// <summary>
/// Status number of a player's exchange record; finished is the number ExchangeItemElement.StatusType
/// gives Claimed.
/// </summary>
public enum ExchangeItemStatus
{
	STATUS_FINISH = 1,
}
