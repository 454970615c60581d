/*
 * Counts the blocks of acceptRune's board type destroyed during one move, and the count restarts
 * at each move start. When destroying finishes with the count at acceptCount or more, it clears
 * the count and has core swap changeCount of the board's changeFrom runes to changeTo for the
 * owner. SetAccept and SetChange supply the thresholds and runes, so they must be called before
 * moves are counted.
 */
using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// When a move destroys at least acceptCount blocks of rune acceptRune, changeCount blocks of
	/// rune changeFrom on the board become rune changeTo. A once trigger ends after firing.
	/// </summary>
	public class BlockSwapTrigger : BlockDestroyTrigger
	{
		public bool once;
		public string localization = string.Empty;
		protected int acceptCount;
		protected int acceptRune;
		protected int changeCount;
		protected int changeFrom;
		protected int changeTo;
		protected int destroyed;

		public void SetAccept(int count, int rune)
		{
			acceptCount = count;
			acceptRune = rune;
		}

		public void SetChange(int count, int from, int to)
		{
			changeCount = count;
			changeFrom = from;
			changeTo = to;
		}

		public override void WhenMoveStart()
		{
			base.WhenMoveStart();
			destroyed = 0;
		}

		public override void LetsDestroyBlocks(List<Block> stack, int combo, bool isTrigger = false)
		{
			base.LetsDestroyBlocks(stack, combo, isTrigger);
			int type = (int)core.SC_RuneSR(acceptRune);
			foreach (var b in stack)
			{
				if (b != null && b._type == type)
					destroyed++;
			}
		}

		public override void DestroyBlocksFinished()
		{
			base.DestroyBlocksFinished();
			// Below the threshold the count is kept: with acceptCount 3 and 2 destroyed, nothing
			// happens until WhenMoveStart clears it.
			if (isEnd || destroyed < acceptCount)
				return;
			destroyed = 0;
			Pet owner = Owner;
			if (owner == null)
				return;
			core.SC_RuneSwapAuto(owner, core.SC_RunesInBoard(changeFrom, false), changeCount, core.SC_RuneSR(changeTo), false);
			if (once)
			{
				isEnd = true;
			}
		}

		public override string GetDescription()
		{
			return Localization.Format(localization, acceptCount, Block.GetRuneName(acceptRune), changeCount, Block.GetRuneName(changeFrom), Block.GetRuneName(changeTo));
		}
	}
}
