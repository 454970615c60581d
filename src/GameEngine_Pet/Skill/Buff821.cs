namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// A wall: the pet takes no damage while fewer than wallRound rounds of the battle are over.
	/// </summary>
	public class Buff821 : StatusLimit
	{
		public SecretInt wallRound = 0;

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
			if (hitter == pet && damage > 0 && core.Mode.roundTotal < wallRound)
				return -damage;
			return 0;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_821_desc", wallRound.Value);
		}
	}
}
