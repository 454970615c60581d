/// <summary>
/// A block turned to rock: it cannot be linked, destroyed or devoted; a hit breaks the rock and
/// leaves the block.
/// </summary>
public class LockRock : BlockLock
{
	public override bool AbleConnect()
	{
		return false;
	}

	public override bool AbleDestroy()
	{
		return false;
	}

	public override bool AbleDevote()
	{
		return false;
	}

	public override bool DestroyWithBlock()
	{
		return false;
	}

	public override bool Hit(GameSystem_LinkMatch core)
	{
		LockBreak();
		return true;
	}
}
