/// <summary>
/// The playback speeds a companion animation has a setting for.
/// </summary>
public enum CompanionAnimationSpeed
{
	Normal,
	Click,
	Max,
	Finish
}
