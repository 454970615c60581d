/// <summary>
/// Kind of block that the board counts for appendage effects (BlockAppendage.counterZombie).
/// </summary>
public enum BlockAttribute
{
	NORMAL,
}
