namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Buff 810 of the skill data: ability whichAbility raised by v in unit u.
	/// </summary>
	public class Buff810 : BuffAbility.Up
	{
		public override string GetDescription()
		{
			return Localization.Format("buff_810_desc", BuffAbility.AbilityName(whichAbility), DescVU(v, u));
		}
	}
}
