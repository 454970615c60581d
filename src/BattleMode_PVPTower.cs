/// <summary>
/// A PvP tower floor: played as a PvP battle against the floor's team; the core tells it apart to
/// report the tower result.
/// </summary>
public class BattleMode_PVPTower : BattleMode_PVP
{
	public BattleMode_PVPTower() { }

	public BattleMode_PVPTower(CoreGameSystem core) : base(core)
	{
	}
}
