namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Buff 808 of the skill data: ability whichAbility raised by v in unit u.
	/// </summary>
	public class Buff808 : BuffAbility.Up
	{
		public override string GetDescription()
		{
			return Localization.Format("buff_808_desc", BuffAbility.AbilityName(whichAbility), DescVU(v, u));
		}
	}
}
