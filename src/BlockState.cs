/// <summary>
/// How a block moves into its cell when the board is refilled.
/// </summary>
public enum BlockState
{
	DROPPING_DOWN,
	DROPPING_LEFT,
}
