namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Raises two abilities at once: b1 by v1 in unit u1 and b2 by v2 in unit u2.
	/// </summary>
	public class Buff46 : BuffAbility.Up
	{
		public Which b1 = Which.Attack;
		public Which b2 = Which.HP;
		public SecretFloat v1 = 0f;
		public SecretFloat v2 = 0f;
		public SecretInt u1 = 1;
		public SecretInt u2 = 1;

		private float Part(Which wanted, float factor)
		{
			float sum = 0f;
			if (b1 == Which.All || b1 == wanted)
				sum += CalcVU(v1, u1, factor);
			if (b2 == Which.All || b2 == wanted)
				sum += CalcVU(v2, u2, factor);
			return sum;
		}

		public override float GetAttack(float atk, BlockType blk = BlockType.ANY_COLOR)
		{
			return Part(Which.Attack, atk);
		}

		public override float GetHp(float hp)
		{
			return Part(Which.HP, hp);
		}

		public override float GetRecovery(float heal)
		{
			return Part(Which.Recovery, heal);
		}

		public override string GetDescription()
		{
			return AbilityName(b1) + Localization.Get("buff_inc") + DescVU(v1, u1) + " " + AbilityName(b2) + Localization.Get("buff_inc") + DescVU(v2, u2);
		}
	}
}
