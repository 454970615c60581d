namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// The silence an attack leaves on its target: a Silence debuff lasting v of unit u
	/// (a SkillConditionUnit number).
	/// </summary>
	public class SlienceAttack : BuffNegative.Silence
	{
		public SlienceAttack(int v, int u) : base()
		{
			SetTiming(v, u);
		}
	}
}
