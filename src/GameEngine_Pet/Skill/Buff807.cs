namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Buff 807 of the skill data: it has no values; its effect is its presence on the pet, which the
	/// skill checks so that it is never given twice.
	/// </summary>
	public class Buff807 : StatusLimit
	{
		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		public override string GetDescription()
		{
			return Localization.Get("buff_807_desc");
		}
	}
}
