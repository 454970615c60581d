namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// One value of an EffectProperty_v2 (affect_value_n of the skill JSON).
	/// </summary>
	public class SkillValue_v2 : SkillTypeParameter_v2
	{
		public SkillValue_v2(float value)
		{
			Value = value;
		}

		public float Value { get; protected set; }

		public override string Description
		{
			get
			{
				return Value.ToString();
			}
		}
	}
}
