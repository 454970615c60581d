namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// With a percentActive chance, the pet's attacks put cdDelay more cooldown on the skill of the
	/// one they hit.
	/// </summary>
	public class Buff426 : StatusLimit
	{
		public SecretFloat percentActive = 0f;
		public int cdDelay = 1;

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
			if (attacker == pet && hitter != null && hitter != pet && hitter.runtimeSkill != null
				&& core._arcR.NextSuccess("Buff426", 100, percentActive))
			{
				hitter.runtimeSkill.AddExtraCD(cdDelay);
			}
			return r;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_426_desc", percentActive.Value, cdDelay);
		}
	}
}
