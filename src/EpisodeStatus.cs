/// <summary>
/// State of a story episode; the number is the server's status.
/// </summary>
public enum EpisodeStatus
{
}
