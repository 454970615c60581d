using UnityEngine;

/// <summary>
/// Something laid on a board cell rather than on a block; it acts when a link passes over the
/// cell.
/// </summary>
public class HoleAppend : MonoBehaviour
{
	public int x;
	public int y;
	public BlockAppendage appendage;

	/// <summary>
	/// A link passed over the cell.
	/// </summary>
	public virtual void TouchOver(GameSystem_LinkMatch core)
	{
	}

	/// <summary>
	/// Removes the hole's object; the caller takes it out of the board's list.
	/// </summary>
	public virtual void SelfDestroy()
	{
		Destroy(gameObject);
	}
}
