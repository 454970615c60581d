/// <summary>
/// Kind of quest event; the number is the server's event_type.
/// </summary>
public enum QuestEventType
{
	SevenDayQuestEvent = 1,
	NewbieQuestEvent = 2,
	Carnival = 3,
	LimitedTime = 4,
}
