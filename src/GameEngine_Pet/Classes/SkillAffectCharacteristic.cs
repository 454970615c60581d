namespace GameEngine_Pet.Classes
{
	/// <summary>
	/// Characteristic ($m) named by a skill row.
	/// </summary>
	public class SkillAffectCharacteristic : SkillAffectParameter<int>
	{
		public SkillAffectCharacteristic(int id) : base(id)
		{
		}
	}
}
