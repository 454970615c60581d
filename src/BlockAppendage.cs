using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps what is laid over the board: the locks on blocks (by instance id) and the holes on
/// cells. Skills lay locks through the LockBy methods; the core asks it how a block may be linked
/// or destroyed and counts the locks down each round.
/// </summary>
public class BlockAppendage : MonoBehaviour
{
	public GameSystem_LinkMatch core;
	public Dictionary<int, BlockLock> dict = new Dictionary<int, BlockLock>();
	public List<HoleAppend> hole = new List<HoleAppend>();

	/// <summary>
	/// Blocks dropping in with something that must go with them.
	/// </summary>
	public List<Block> dropdownBlocks = new List<Block>();

	/// <summary>
	/// How many blocks of each kind the appendages have turned.
	/// </summary>
	public Dictionary<BlockAttribute, int> counterZombie = new Dictionary<BlockAttribute, int>();

	/// <summary>
	/// Position of the object this sits on, in its parent.
	/// </summary>
	public Vector2 getPosition()
	{
		return transform.localPosition;
	}

	/// <summary>
	/// Whether locks can be laid now (a running board).
	/// </summary>
	public bool CouldAppend()
	{
		return core != null && !core._gameEnd;
	}

	public BlockLock GetLocker(Block block)
	{
		return block != null ? block.blockLock : null;
	}

	public bool HasBlock(Block block)
	{
		return GetLocker(block) != null;
	}

	public bool HasBlockHide(Block block)
	{
		return GetLocker(block) is LockHide;
	}

	public bool HasBlockRock(Block block)
	{
		return GetLocker(block) is LockRock;
	}

	/// <summary>
	/// The lock that drops in with block, or null.
	/// </summary>
	public BlockLock CheckDropBlockLevelRequired(Block block)
	{
		return GetLocker(block);
	}

	public BlockLock LockByChain(Block block, int turn)
	{
		return Lock<LockChain>(block, turn);
	}

	public BlockLock LockByRock(Block block, int turn)
	{
		return Lock<LockRock>(block, turn);
	}

	public BlockLock LockByThorns(Block block, int turn)
	{
		return Lock<LockThorns>(block, turn);
	}

	public BlockLock LockByTrap(Block block)
	{
		return Lock<LockTrap>(block, 0);
	}

	/// <summary>
	/// A bomb that explodes after times rounds.
	/// </summary>
	public BlockLock LockByBomb(Block block, int times)
	{
		LockBomb bomb = Lock<LockBomb>(block, 0);
		if (bomb != null)
			bomb.times = times;
		return bomb;
	}

	/// <summary>
	/// Lays a lock of kind T over block, replacing the lock it had; null for no block.
	/// </summary>
	protected T Lock<T>(Block block, int turn) where T : BlockLock
	{
		if (block == null)
			return null;
		BlockLock old = GetLocker(block);
		if (old != null)
			old.LockBreak();
		GameObject go = new GameObject(typeof(T).Name);
		go.transform.parent = block.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		T locker = go.AddComponent<T>();
		locker.Attach(block, this, turn);
		dict[locker.GetInstanceID()] = locker;
		return locker;
	}

	public bool AnyHoldAppend()
	{
		return hole.Count > 0;
	}

	/// <summary>
	/// The holes of kind T on cell (x, y).
	/// </summary>
	public IEnumerable<T> ForEach<T>(int x, int y) where T : HoleAppend
	{
		foreach (HoleAppend h in hole.ToArray())
		{
			if (h != null && h.x == x && h.y == y && h is T)
				yield return (T)h;
		}
	}

	/// <summary>
	/// Counts every lock down at the end of a round.
	/// </summary>
	public void NextRound()
	{
		foreach (BlockLock locker in new List<BlockLock>(dict.Values))
		{
			if (locker != null)
				locker.NextRound();
		}
	}
}
