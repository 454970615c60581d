/// <summary>
/// Kind of quest in a consecutive event; the number is the server's quest_type.
/// </summary>
public enum ConsecutiveEventQuestType
{
	DailyTopup = 1,
}
