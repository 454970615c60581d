namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Buff 813 of the skill data: ability whichAbility raised by v in unit u.
	/// </summary>
	public class Buff813 : BuffAbility.Up
	{
		public override string GetDescription()
		{
			return Localization.Format("buff_813_desc", BuffAbility.AbilityName(whichAbility), DescVU(v, u));
		}
	}
}
