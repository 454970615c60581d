namespace GameEngine_Pet.Classes
{
	/// <summary>
	/// Buff ($s) named by a skill row; the buff/debuff tag it comes with is read by nothing.
	/// </summary>
	public class SkillAffectBuff : SkillAffectParameter<int>
	{
		public enum StatusEffect
		{
			buff,
		}

		public SkillAffectBuff(int id, StatusEffect effect) : base(id)
		{
		}
	}
}
