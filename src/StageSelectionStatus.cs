/// <summary>
/// State of a stage icon on a chapter map.
/// </summary>
public enum StageSelectionStatus
{
	StatusDisabled,
	StatusLocked,
	StatusAvailable,
	StatusCurrent,
	StatusCleared,
}
