namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Gives an activePercent chance to be immune to the skill that would hit the pet.
	/// </summary>
	public class Buff423 : StatusLimit
	{
		public SecretFloat activePercent = 0f;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		/// <summary>
		/// Rolls the chance once per call.
		/// </summary>
		public bool skillActive()
		{
			return core._arcR.NextSuccess("Buff423", 100, activePercent);
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_423_desc", activePercent.Value);
		}
	}
}
