namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Whether a v2 skill is cast (active) or always on (passive).
	/// </summary>
	public enum SkillType
	{
		Active,
		Passive,
	}
}
