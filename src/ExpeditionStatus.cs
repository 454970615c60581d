/// <summary>
/// State of an expedition; the number is the server's status.
/// </summary>
public enum ExpeditionStatus
{
	FINISHED = 1,
}
