namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// The pet's critical hits give the one they hit the buff of buffId, for the buff's count of
	/// critical hits.
	/// </summary>
	public class Buff421 : BuffGiver
	{
		public SecretInt duration
		{
			get { return buffDuration; }
			set { buffDuration = value; }
		}

		public override int AfterCriticalDamage(Pet attacker, Pet hitter, int damage, float criticalMultiplier, bool isSkill)
		{
			int r = base.AfterCriticalDamage(attacker, hitter, damage, criticalMultiplier, isSkill);
			if (attacker == pet && hitter != null && !isEnd)
			{
				GiveBuff(hitter);
				SetRemain(GetRemain() - 1);
			}
			return r;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_421_desc", GetRemain(), buffDuration.Value);
		}
	}
}
