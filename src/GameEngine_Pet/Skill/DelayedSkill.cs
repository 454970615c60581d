namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// A skill whose single condition is timed: it waits on the pet and is checked again each time
	/// its unit (when) passes, until remain runs out or, with removeAfterActive "true", it fires.
	/// </summary>
	public class DelayedSkill
	{
		public SkillInfo_v2 skill;
		public SkillConditionUnit when = SkillConditionUnit.Unknown;
		public SecretInt remain = 0;
		public SecretString removeAfterActive = (SecretString)string.Empty;
	}
}
