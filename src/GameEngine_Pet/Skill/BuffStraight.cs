using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// A straight: when a destroy holds howlong or more blocks in one board column (only basic
	/// colour blocks with basicOnly, all of one type with sameLong), the rest of that column is
	/// destroyed with them. With firstOnly only the first destroy of a move counts.
	/// </summary>
	public class BuffStraight : StatusLimit
	{
		public int howlong = 5;
		public bool sameLong;
		public bool firstOnly;
		public bool basicOnly;
		protected bool destroyedThisMove;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s3";
		}

		public override void WhenMoveStart()
		{
			base.WhenMoveStart();
			destroyedThisMove = false;
		}

		public override void LetsDestroyBlocks(List<Block> stack, int combo, bool isTrigger = false)
		{
			base.LetsDestroyBlocks(stack, combo, isTrigger);
			bool first = !destroyedThisMove;
			destroyedThisMove = true;
			if (isEnd || (firstOnly && !first) || howlong <= 0 || core._tiles == null)
				return;
			var columns = new Dictionary<int, List<Block>>();
			foreach (var b in stack)
			{
				if (b == null || (basicOnly && !b.isBaseBlock()))
					continue;
				int x = (int)b._posInBoard.x;
				if (!columns.ContainsKey(x))
					columns[x] = new List<Block>();
				columns[x].Add(b);
			}
			foreach (var kv in columns)
			{
				if (kv.Value.Count < howlong)
					continue;
				if (sameLong && kv.Value.Exists(b => b._type != kv.Value[0]._type))
					continue;
				for (int y = 0; y < core._tiles.GetLength(1); y++)
				{
					Block b = core._tiles[kv.Key, y];
					if (b != null && !stack.Contains(b))
						stack.Add(b);
				}
			}
		}

		public override string GetDescription()
		{
			return Localization.Format(firstOnly ? "buff_823_desc" : "buff_822_desc", howlong);
		}
	}
}
