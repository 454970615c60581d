namespace GameEngine_Pet.Classes
{
	/// <summary>
	/// Player action ($a) named by a skill row.
	/// </summary>
	public class SkillAffectPlayerAction : SkillAffectParameter<int>
	{
		public SkillAffectPlayerAction(int id) : base(id)
		{
		}
	}
}
