namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// An activePercent chance to revive, with revivePercent (a fraction) of HP.
	/// </summary>
	public class Buff424 : BuffReborn
	{
		public SecretFloat activePercent = 0f;

		public SecretFloat revivePercent
		{
			get { return heal; }
			set { heal = value; }
		}

		public override bool ShouldReborn()
		{
			if (!core._arcR.NextSuccess("Buff424", 100, activePercent))
				return false;
			return base.ShouldReborn();
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_424_desc", activePercent.Value, heal.Value * 100f);
		}
	}
}
