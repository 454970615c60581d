namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Holds the pet's skill back: its cooldown is delay rounds longer while the buff lasts.
	/// </summary>
	public class Buff36 : StatusLimit
	{
		public SecretInt delay = 0;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = false;
			isNegative = true;
			defaultIcon = "s4";
			if (pet.runtimeSkill != null)
				pet.runtimeSkill.AddExtraCD(delay);
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_36_desc", delay.Value);
		}
	}
}
