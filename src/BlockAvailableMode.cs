/// <summary>
/// Which blocks the board shows as selectable; stored as an int in selectedBlockMode.
/// </summary>
public enum BlockAvailableMode
{
	DisplayAll = 0,
	Connecting = 1,
	StackedOnly = 2,
	TriggeredOnly = 3,
	SwapOnly = 4,
}
