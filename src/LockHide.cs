/// <summary>
/// A hidden block: its colour is covered until the lock breaks; it links and destroys as usual.
/// </summary>
public class LockHide : BlockLock
{
	public override void Attach(Block block, BlockAppendage appendage, int turn)
	{
		base.Attach(block, appendage, turn);
		if (block._sprite != null)
			block._sprite.enabled = false;
	}

	public override void SelfDestroy()
	{
		if (block != null && block._sprite != null)
			block._sprite.enabled = true;
		base.SelfDestroy();
	}
}
