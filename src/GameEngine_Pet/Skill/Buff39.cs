namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Attack raised by v in unit u while it lasts (given with a no-damage buff of the same
	/// length).
	/// </summary>
	public class Buff39 : BuffAbility.Up
	{
		public override string GetDescription()
		{
			return Localization.Format("buff_39_desc", DescVU(v, u));
		}
	}
}
