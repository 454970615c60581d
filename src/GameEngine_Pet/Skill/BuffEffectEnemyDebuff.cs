namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Lets the timed buffs of the pet's skills reach enemies: each one the pet gives an enemy is
	/// copied through it, shown with iconId.
	/// </summary>
	public class BuffEffectEnemyDebuff : StatusLimit
	{
		public string iconId = string.Empty;
	}
}
