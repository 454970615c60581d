namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Attack raised by v in unit u for the whole battle.
	/// </summary>
	public class Buff819 : BuffAbility.Up
	{
		public override string GetDescription()
		{
			return Localization.Format("buff_819_desc", DescVU(v, u));
		}
	}
}
