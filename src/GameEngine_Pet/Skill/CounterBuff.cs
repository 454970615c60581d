namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// With a reflectChance chance, the damage of each attack on the pet is dealt back to the
	/// attacker.
	/// </summary>
	public class CounterBuff : StatusLimit
	{
		public SecretFloat reflectChance = 0f;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		public override int AfterAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			int r = base.AfterAttack(attacker, hitter, damage, isSkill);
			if (hitter == pet && attacker != null && attacker != pet && damage > 0
				&& core._arcR.NextSuccess("CounterBuff", 100, reflectChance))
			{
				GiveDamage(attacker, damage);
			}
			return r;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_409_desc", reflectChance.Value);
		}
	}
}
