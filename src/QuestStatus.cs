/// <summary>
/// State of a quest; the number is the server's status of the user quest.
/// </summary>
public enum QuestStatus
{
	Active = 0,
	Incomplete = Active,
	Completed = 1,
	Collected = 2,
}
