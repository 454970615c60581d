namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// The pet cannot be hurt until round more rounds have passed; every round end counts one.
	/// </summary>
	public class Buff37 : StatusLimit
	{
		public SecretInt round = 0;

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
			if (hitter == pet && damage > 0 && (int)round > 0)
				return -damage;
			return 0;
		}

		public override void WhenRoundEnd()
		{
			base.WhenRoundEnd();
			if ((int)round > 0)
			{
				round--;
				if ((int)round <= 0)
					SetRemain(0);
			}
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_37_desc", round.Value);
		}
	}
}
