namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Buff 816 of the skill data: ability whichAbility raised by v in unit u.
	/// </summary>
	public class Buff816 : BuffAbility.Up
	{
		public override string GetDescription()
		{
			return Localization.Format("buff_816_desc", BuffAbility.AbilityName(whichAbility), DescVU(v, u));
		}
	}
}
