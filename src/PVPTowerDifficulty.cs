/// <summary>
/// PvP tower difficulty; the number is the server's difficulty.
/// </summary>
public enum PVPTowerDifficulty
{
	Normal = 0,
	Hard = 1,
}
