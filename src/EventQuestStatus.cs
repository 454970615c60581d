/// <summary>
/// State of a consecutive event quest; the number is the server's status, ordered by progress.
/// </summary>
public enum EventQuestStatus
{
	Normal = 0,
	Completed = 1,
	Collected = 2,
}
