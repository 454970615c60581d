namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Characteristic codes of a buff's widened attack (the characteristic slot of
	/// SC_FindTargets).
	/// </summary>
	public static class BuffSkillTargetModeValue
	{
		/// <summary>
		/// The front target first, as a normal single attack picks it.
		/// </summary>
		public const int Nearest = 1;
	}
}
