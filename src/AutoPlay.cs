using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The auto battle's player: Think searches the board for the longest link it can make (blocks of
/// one colour, each next to the last; heal blocks join any link) and leaves it in best, or null
/// when no link of two or more blocks exists. With needHeal a link through heal blocks is
/// preferred.
/// </summary>
public class AutoPlay : MonoBehaviour
{
	/// <summary>
	/// Paths tried per search step before the search waits a frame.
	/// </summary>
	const int StepsPerFrame = 2000;

	public GameSystem_LinkMatch core;
	public BlockSystem blocks;
	public bool needHeal;
	public bool isThinking;
	public List<Block> best;

	private float bestScore;
	private int steps;

	public void ThinkReset()
	{
		best = null;
		bestScore = 0f;
		steps = 0;
	}

	public IEnumerator Think()
	{
		isThinking = true;
		ThinkReset();
		for (int x = 0; x < blocks.blocks.GetLength(0); x++)
		{
			for (int y = 0; y < blocks.blocks.GetLength(1); y++)
			{
				Block start = blocks.blocks[x, y];
				if (start == null || !start.isBaseBlock() || !CanLink(start))
					continue;
				var path = new List<Block> { start };
				Search(path, start._type);
				if (steps >= StepsPerFrame)
				{
					steps = 0;
					yield return null;
				}
			}
		}
		isThinking = false;
	}

	private bool CanLink(Block b)
	{
		if (!b.CanSelect)
			return false;
		BlockLock locker = blocks.appendage != null ? blocks.appendage.GetLocker(b) : null;
		return locker == null || locker.AbleConnect();
	}

	/// <summary>
	/// Extends path depth first with every neighbour of its last block that may follow.
	/// </summary>
	private void Search(List<Block> path, int type)
	{
		steps++;
		Score(path);
		Block last = path[path.Count - 1];
		BlockCoordinate.Hex h = last.posHex;
		foreach (BlockCoordinate.Grid g in new[] { h.Up(), h.RightUp(), h.RightDown(), h.Down(), h.LeftDown(), h.LeftUp() })
		{
			Block next = blocks.GetBlock(g);
			if (next == null || path.Contains(next) || !CanLink(next))
				continue;
			bool joins = next._type == type || (Config.healBlockContinueLinks && next.isHeal());
			if (!joins)
				continue;
			path.Add(next);
			Search(path, type);
			path.RemoveAt(path.Count - 1);
		}
	}

	private void Score(List<Block> path)
	{
		if (path.Count < 2)
			return;
		float score = path.Count;
		if (needHeal)
		{
			foreach (Block b in path)
			{
				if (b.isHeal())
					score += path.Count;
			}
		}
		if (score > bestScore)
		{
			bestScore = score;
			best = new List<Block>(path);
		}
	}
}
