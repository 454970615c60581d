/// <summary>
/// Game data lookups shared by the battle.
/// </summary>
public static class GameDataManager
{
	/// <summary>
	/// The special block for a number 1 to 12: three levels each of line (1-3), bomb (4-6),
	/// heal (7-9) and thunder (10-12), in the order of BlockType.
	/// </summary>
	public static BlockType BlockTypeForInt(int n)
	{
		return (BlockType)(200 + ((n - 1) / 3 + 1) * 10 + (n - 1) % 3 + 1);
	}
}
