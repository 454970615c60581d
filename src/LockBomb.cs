using UnityEngine;

/// <summary>
/// A bomb on a block: after times rounds it explodes, costing the player v in unit u of the
/// team's max HP (1 percent, 3 flat; otherwise Config.trapBombDamage of it), unless the block is
/// destroyed first, which defuses it.
/// </summary>
public class LockBomb : BlockLock
{
	public SecretInt times = 1;
	public SecretFloat v = 0f;
	public SecretInt u = 0;

	public override void NextRound()
	{
		times--;
		if ((int)times > 0)
			return;
		GameSystem_LinkMatch core = appendage != null ? appendage.core : null;
		if (core != null)
		{
			float max = core.Mode.GetPlayerHPMax();
			float damage;
			switch ((int)u)
			{
				case 1:
					damage = max * v / 100f;
					break;
				case 3:
					damage = v;
					break;
				default:
					damage = max * Config.trapBombDamage;
					break;
			}
			core.damageOnPlayer(Mathf.Floor(damage));
		}
		LockBreak();
	}
}
