/// <summary>
/// Progress of a simple state: set up, running, or done (the state machine then moves on).
/// </summary>
public enum SimpleStateStatus
{
	Init,
	Update,
	Finish,
}
