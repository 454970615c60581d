using UnityEngine;

/// <summary>
/// Something laid over a block (chain, rock, thorns, trap, bomb, hide) that changes how the block
/// can be linked, destroyed or devoted. The board's BlockAppendage keeps every lock by instance
/// id; a lock with turns left breaks by itself when they run out.
/// </summary>
public class BlockLock : MonoBehaviour
{
	public Block block;
	public BlockAppendage appendage;

	/// <summary>
	/// Rounds the lock still holds; 0 holds until it is broken.
	/// </summary>
	public SecretInt turn = 0;

	/// <summary>
	/// Puts the lock on block for turn rounds (0 until broken).
	/// </summary>
	public virtual void Attach(Block block, BlockAppendage appendage, int turn)
	{
		this.block = block;
		this.appendage = appendage;
		this.turn = turn;
		block.blockLock = this;
	}

	/// <summary>
	/// Whether the locked block may join a link.
	/// </summary>
	public virtual bool AbleConnect()
	{
		return true;
	}

	/// <summary>
	/// Whether destroying blocks may reach the locked block.
	/// </summary>
	public virtual bool AbleDestroy()
	{
		return true;
	}

	/// <summary>
	/// Whether a skill may devote (consume) the locked block.
	/// </summary>
	public virtual bool AbleDevote()
	{
		return true;
	}

	/// <summary>
	/// Whether the block goes with the lock when a destroy reaches it.
	/// </summary>
	public virtual bool DestroyWithBlock()
	{
		return true;
	}

	/// <summary>
	/// Whether the link is to be destroyed as soon as the locked block joins it.
	/// </summary>
	public virtual bool ShouldDestory()
	{
		return false;
	}

	/// <summary>
	/// The locked block joined the link.
	/// </summary>
	public virtual void Connect(GameSystem_LinkMatch core)
	{
	}

	/// <summary>
	/// A destroy reached the locked block: the lock breaks. Returns whether the lock took the hit
	/// in the block's place (the block stays).
	/// </summary>
	public virtual bool Hit(GameSystem_LinkMatch core)
	{
		LockBreak();
		return false;
	}

	/// <summary>
	/// Counts the lock's turns down at the end of a round.
	/// </summary>
	public virtual void NextRound()
	{
		if ((int)turn > 0)
		{
			turn--;
			if ((int)turn <= 0)
				LockBreak();
		}
	}

	/// <summary>
	/// Takes the lock off its block and off the board.
	/// </summary>
	public void LockBreak()
	{
		if (appendage != null)
			appendage.dict.Remove(GetInstanceID());
		SelfDestroy();
	}

	/// <summary>
	/// Removes the lock's object; the caller takes it out of the board's list.
	/// </summary>
	public virtual void SelfDestroy()
	{
		if (block != null && block.blockLock == this)
			block.blockLock = null;
		block = null;
		Destroy(gameObject);
	}
}
