namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// An activePercent chance to take no damage from attacks of type activeType (0 is any type).
	/// With dodgeAttack cleared only skill hits are dodged.
	/// </summary>
	public class BuffDodge : StatusLimit
	{
		public SecretFloat activePercent = 0f;
		public int activeType = 0;
		public bool dodgeAttack = true;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		public override int BeforeAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			base.BeforeAttack(attacker, hitter, damage, isSkill);
			if (hitter != pet || attacker == pet || damage <= 0)
				return 0;
			if (!isSkill && !dodgeAttack)
				return 0;
			if (activeType != 0 && !Pet.IsTargetProperty(attacker.GetProperty(), activeType))
				return 0;
			if (core._arcR.NextSuccess("BuffDodge", 100, activePercent))
				return -damage;
			return 0;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_dodge_desc", activePercent.Value);
		}
	}
}
