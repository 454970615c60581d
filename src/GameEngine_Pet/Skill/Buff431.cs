namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// When the pet attacks, an activePercent chance that the one it hits gets the buff of buffId.
	/// </summary>
	public class Buff431 : BuffGiver
	{
		public SecretFloat activePercent
		{
			get { return percentActive; }
			set { percentActive = value; }
		}

		public override int AfterAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			int r = base.AfterAttack(attacker, hitter, damage, isSkill);
			if (attacker == pet && hitter != null && hitter != pet && Roll("Buff431"))
				GiveBuff(hitter);
			return r;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_431_desc", percentActive.Value, buffDuration.Value);
		}
	}
}
