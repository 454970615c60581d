namespace GameEngine_Pet.Classes
{
	/// <summary>
	/// Rune ($r) named by a skill row.
	/// </summary>
	public class SkillAffectRune : SkillAffectParameter<string>
	{
		public SkillAffectRune(string id) : base(id)
		{
		}
	}
}
