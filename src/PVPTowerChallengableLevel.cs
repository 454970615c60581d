/// <summary>
/// Values of PVPTowerManager.challengableLevel (the tower difficulty the player may challenge)
/// beyond the difficulties themselves.
/// </summary>
public static class PVPTowerChallengableLevel
{
	/// <summary>No difficulty may be challenged yet (the hard tower unlocks by the normal one).</summary>
	public const PVPTowerDifficulty None = (PVPTowerDifficulty)(-1);
}
