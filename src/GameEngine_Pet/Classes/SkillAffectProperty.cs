namespace GameEngine_Pet.Classes
{
	/// <summary>
	/// Pet property ($p) named by a skill row.
	/// </summary>
	public class SkillAffectProperty : SkillAffectParameter<string>
	{
		public SkillAffectProperty(string id) : base(id)
		{
		}
	}
}
