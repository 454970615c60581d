using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Attack raised by v in unit u on a move that destroys at least howmany blocks of rune which.
	/// </summary>
	public class Buff47 : BuffAbility.Up
	{
		public SecretInt howmany = 1;
		public SecretInt which = 0;
		protected int destroyed = 0;

		public override void WhenMoveStart()
		{
			base.WhenMoveStart();
			destroyed = 0;
		}

		public override void LetsDestroyBlocks(List<Block> stack, int combo, bool isTrigger = false)
		{
			base.LetsDestroyBlocks(stack, combo, isTrigger);
			int type = (int)core.SC_RuneSR(which);
			foreach (var b in stack)
			{
				if (b != null && b._type == type)
					destroyed++;
			}
		}

		public override float GetAttack(float atk, BlockType blk = BlockType.ANY_COLOR)
		{
			if (destroyed < howmany)
				return 0f;
			return base.GetAttack(atk, blk);
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_47_desc", howmany.Value, Block.GetRuneName(which), DescVU(v, u));
		}
	}
}
