namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Attack raised by v in unit u once for every everyV units (everyU) since it was given.
	/// </summary>
	public class Buff804 : Buff2
	{
		public override string GetDescription()
		{
			return Localization.Format("buff_804_desc", everyV.Value, DescVU(v, u));
		}
	}
}
