namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Buff 14 of the skill data: attack raised by v percent.
	/// </summary>
	public class Buff14 : BuffAbility.Up
	{
		public override string GetDescription()
		{
			return Localization.Format("buff_14_desc", DescVU(v, u));
		}
	}
}
