namespace GameEngine_Pet.Classes
{
	/// <summary>
	/// Kind of target ($t) named by a skill row.
	/// </summary>
	public class SkillAffectType : SkillAffectParameter<string>
	{
		public SkillAffectType(string id) : base(id)
		{
		}
	}
}
