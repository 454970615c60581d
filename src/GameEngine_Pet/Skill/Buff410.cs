namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// When the pet is attacked, with a percentActive chance the attacker gets the buff of buffId
	/// (they stack).
	/// </summary>
	public class Buff410 : BuffGiver
	{
		public override int AfterAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			int r = base.AfterAttack(attacker, hitter, damage, isSkill);
			if (hitter == pet && attacker != null && attacker != pet && Roll("Buff410"))
				GiveBuff(attacker);
			return r;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_410_desc", percentActive.Value, buffDuration.Value);
		}
	}
}
