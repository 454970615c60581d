/// <summary>
/// A chained block: it cannot be linked or devoted; a destroy reaching it breaks the chain, and
/// the block goes with it only when Config.ChainBlockDestroy is set.
/// </summary>
public class LockChain : BlockLock
{
	public override bool AbleConnect()
	{
		return false;
	}

	public override bool AbleDevote()
	{
		return false;
	}

	public override bool DestroyWithBlock()
	{
		return Config.ChainBlockDestroy;
	}

	public override bool Hit(GameSystem_LinkMatch core)
	{
		LockBreak();
		return !Config.ChainBlockDestroy;
	}
}
