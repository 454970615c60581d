namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Faction codes of a buff's widened attack (the faction slot of SC_FindTargets).
	/// </summary>
	public static class BuffSkillTargetMode
	{
		/// <summary>
		/// The opposing side, as a normal attack targets it.
		/// </summary>
		public const int Single = 2;
	}
}
