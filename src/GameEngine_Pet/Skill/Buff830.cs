namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Attack raised by v percent for the whole battle.
	/// </summary>
	public class Buff830 : BuffAbility.Up
	{
		public override string GetDescription()
		{
			return Localization.Format("buff_830_desc", DescVU(v, u));
		}
	}
}
