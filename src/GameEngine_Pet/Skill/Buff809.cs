namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Buff 809 of the skill data: ability whichAbility raised by v in unit u.
	/// </summary>
	public class Buff809 : BuffAbility.Up
	{
		public override string GetDescription()
		{
			return Localization.Format("buff_809_desc", BuffAbility.AbilityName(whichAbility), DescVU(v, u));
		}
	}
}
