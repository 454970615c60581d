namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// When the pet is hit, with a percent chance it gets the buff of buffId, at most remain times.
	/// </summary>
	public class Buff425 : BuffGiver
	{
		public SecretFloat percent
		{
			get { return percentActive; }
			set { percentActive = value; }
		}

		public SecretInt duration
		{
			get { return buffDuration; }
			set { buffDuration = value; }
		}

		public override int AfterAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			int r = base.AfterAttack(attacker, hitter, damage, isSkill);
			if (hitter == pet && attacker != pet && !isEnd && Roll("Buff425") && GiveBuff(pet) != null)
				SetRemain(GetRemain() - 1);
			return r;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_425_desc", percentActive.Value, buffDuration.Value, GetRemain());
		}
	}
}
