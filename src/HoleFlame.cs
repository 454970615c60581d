/// <summary>
/// A flame on a board cell: every link passing over it burns the player for Config.thornsDamage
/// of the team's max HP.
/// </summary>
public class HoleFlame : HoleAppend
{
	public override void TouchOver(GameSystem_LinkMatch core)
	{
		core.damageOnPlayer(core.Mode.GetPlayerHPMax() * Config.thornsDamage);
	}
}
