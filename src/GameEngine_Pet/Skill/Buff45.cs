namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Attack raised by v in unit u of a base value taken from the god's HP (not from the pet).
	/// </summary>
	public class Buff45 : BuffAbility.Up
	{
		public SecretInt @base = 0;

		public override float GetAttack(float atk, BlockType blk = BlockType.ANY_COLOR)
		{
			return CalcVU(v, u, @base);
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_45_desc", DescVU(v, u));
		}
	}
}
