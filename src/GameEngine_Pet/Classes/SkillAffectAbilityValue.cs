namespace GameEngine_Pet.Classes
{
	/// <summary>
	/// Ability value ($b) named by a skill row.
	/// </summary>
	public class SkillAffectAbilityValue : SkillAffectParameter<int>
	{
		public SkillAffectAbilityValue(int id) : base(id)
		{
		}
	}
}
