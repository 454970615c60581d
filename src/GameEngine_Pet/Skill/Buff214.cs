using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Attack raised by v in unit u once the pet's side has made needTimes moves of at least
	/// needCombo combo while the buff lasts.
	/// </summary>
	public class Buff214 : BuffAbility.Up
	{
		public SecretInt needTimes = 1;
		public SecretInt needCombo = 1;
		protected int times = 0;

		public override void LetsDestroyBlocks(List<Block> stack, int combo, bool isTrigger = false)
		{
			base.LetsDestroyBlocks(stack, combo, isTrigger);
			if (combo >= needCombo)
				times++;
		}

		public override float GetAttack(float atk, BlockType blk = BlockType.ANY_COLOR)
		{
			if (times < needTimes)
				return 0f;
			return base.GetAttack(atk, blk);
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_214_desc", needCombo.Value, needTimes.Value, DescVU(v, u));
		}
	}
}
