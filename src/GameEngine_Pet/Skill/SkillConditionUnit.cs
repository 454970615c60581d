namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Time unit of a skill condition or buff; the skill data's unit ids are cast to it (SetTiming(n, 4)
	/// lasts n rounds, SetTiming(1, 11) the whole battle), and 99 is the passive unit.
	/// </summary>
	public enum SkillConditionUnit
	{
		Unknown = 0,
		Count = 1,
		Battling = 2,
		Move = 3,
		Round = 4,
		Wave = 5,
		Battle = 11,
		Passive = 99,
	}
}
