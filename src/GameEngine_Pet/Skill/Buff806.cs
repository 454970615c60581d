namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Ability whichAbility raised by v in unit u every everyV units (everyU), from startV on.
	/// </summary>
	public class Buff806 : Buff2
	{
		public override string GetDescription()
		{
			return Localization.Format("buff_806_desc", startV.Value, everyV.Value, BuffAbility.AbilityName(whichAbility), DescVU(v, u));
		}
	}
}
