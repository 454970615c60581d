namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// A buff from a guild facility: it applies only to the side (forPlayer) and to the kind of
	/// unit (forBoss) it was built for.
	/// </summary>
	public class PreActionBuff : StatusLimit
	{
		public bool forPlayer = true;
		public bool forBoss;

		public bool IsPlayer()
		{
			return forPlayer;
		}

		public bool IsBoss()
		{
			return forBoss;
		}
	}
}
