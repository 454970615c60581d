namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Buff 814 of the skill data: ability whichAbility raised by v in unit u.
	/// </summary>
	public class Buff814 : BuffAbility.Up
	{
		public override string GetDescription()
		{
			return Localization.Format("buff_814_desc", BuffAbility.AbilityName(whichAbility), DescVU(v, u));
		}
	}
}
