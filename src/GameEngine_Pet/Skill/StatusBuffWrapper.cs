namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Status buffs by the stat they change.
	/// </summary>
	public static class StatusBuffWrapper
	{
		/// <summary>
		/// A buff of the HP stat.
		/// </summary>
		public class StatusBuffHp : BuffAbility
		{
			public StatusBuffHp()
			{
				whichAbility = Which.HP;
			}
		}
	}
}
