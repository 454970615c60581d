using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Base of the round-log readers, the counterparts of the BattleWriter family: each reads back the
/// JSON its writer made and can validate what it read.
/// </summary>
public abstract class BattleReader
{
	/// <summary>
	/// Rune colours as the writers store them (the BlockType numbers).
	/// </summary>
	public enum Element
	{
		Red = (int)BlockType.COLOR_RED,
		Blue = (int)BlockType.COLOR_BLUE,
		Green = (int)BlockType.COLOR_GREEN,
		Yellow = (int)BlockType.COLOR_YELLOW,
		Dark = (int)BlockType.COLOR_DARK,
	}

	/// <summary>
	/// Whether the record is of a PvP battle; the round reader passes it on to its parts.
	/// </summary>
	public bool isPvp;

	/// <summary>
	/// The plain reader takes nothing from the node; each reader reads its own keys.
	/// </summary>
	public virtual void Read(JSONNode node)
	{
	}

	/// <summary>
	/// The plain reader has nothing to check and passes.
	/// </summary>
	public virtual BattleValidation.ErrorCode Validation()
	{
		return BattleValidation.ErrorCode.Passed;
	}

	/// <summary>
	/// The node's int, or @default when the node is missing.
	/// </summary>
	protected static int ReadInt(JSONNode node, int @default)
	{
		return node != null ? node.AsInt : @default;
	}

	protected static float ReadFloat(JSONNode node, float @default)
	{
		return node != null ? node.AsFloat : @default;
	}

	protected static IEnumerable<int> ReadInt(JSONArray array)
	{
		if (array == null)
			yield break;
		foreach (JSONNode n in array)
			yield return n.AsInt;
	}
}
