using System.Collections;

/// <summary>
/// Holds the battle snapshot type given to BattleManager.PrepareBattle as restore information.
/// </summary>
public static class DisplayMount
{
	/// <summary>Restore information of a battle snapshot (keys as BattleManager reads them).</summary>
	public class SnapshotInfo : Hashtable
	{
	}
}
