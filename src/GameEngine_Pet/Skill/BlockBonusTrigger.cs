using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// When a move reaches combo on rune r, bonus more blocks of rune r are destroyed with it. A
	/// once trigger fires a single time.
	/// </summary>
	public class BlockBonusTrigger : BlockDestroyTrigger
	{
		public bool once;
		public int combo;
		public int bonus;
		public int r;

		public override void LetsDestroyBlocks(List<Block> stack, int combo, bool isTrigger = false)
		{
			base.LetsDestroyBlocks(stack, combo, isTrigger);
			if (isEnd || isTrigger || combo < this.combo)
				return;
			int type = (int)core.SC_RuneSR(r);
			bool onRune = false;
			foreach (var b in stack)
			{
				if (b != null && b._type == type)
				{
					onRune = true;
					break;
				}
			}
			if (!onRune)
				return;
			int added = 0;
			foreach (Block b in core.SC_RunesInBoard(r, false))
			{
				if (added >= bonus)
					break;
				if (!stack.Contains(b))
				{
					stack.Add(b);
					added++;
				}
			}
			if (once)
			{
				isEnd = true;
			}
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_98009201_desc", combo, Block.GetRuneName(r), bonus);
		}
	}
}
