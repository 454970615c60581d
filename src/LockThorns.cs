/// <summary>
/// A thorned block: linking it costs the player Config.thornsDamage of the team's max HP.
/// </summary>
public class LockThorns : BlockLock
{
	public override void Connect(GameSystem_LinkMatch core)
	{
		core.damageOnPlayer(core.Mode.GetPlayerHPMax() * Config.thornsDamage);
	}
}
