/// <summary>
/// A trapped block: the link is destroyed as soon as it reaches the block, and the trap costs the
/// player Config.trapBombDamage of the team's max HP.
/// </summary>
public class LockTrap : BlockLock
{
	public override bool ShouldDestory()
	{
		return true;
	}

	public override void Connect(GameSystem_LinkMatch core)
	{
		core.damageOnPlayer(core.Mode.GetPlayerHPMax() * Config.trapBombDamage);
	}
}
