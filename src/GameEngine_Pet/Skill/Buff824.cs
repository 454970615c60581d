namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Attack raised by v in unit u for the round it is given (with the no-damage and no-debuff
	/// buffs of the same skill).
	/// </summary>
	public class Buff824 : BuffAbility.Up
	{
		public override string GetDescription()
		{
			return Localization.Format("buff_824_desc", DescVU(v, u));
		}
	}
}
