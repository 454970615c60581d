namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// When the pet attacks, with a percentActive chance the buff of buffId goes to the pet itself
	/// (targetSelf) or to the one it hits.
	/// </summary>
	public class Buff416 : BuffGiver
	{
		public bool targetSelf;

		public override int AfterAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			int r = base.AfterAttack(attacker, hitter, damage, isSkill);
			if (attacker == pet && hitter != null && Roll("Buff416"))
				GiveBuff(targetSelf ? pet : hitter);
			return r;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_416_desc", percentActive.Value, buffDuration.Value);
		}
	}
}
