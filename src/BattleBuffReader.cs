using SimpleJSON;

/// <summary>
/// Reads back a buff written by BattleBuffWriter: the buff's keys through the indexer.
/// </summary>
public class BattleBuffReader : BattleReader
{
	protected JSONNode root = JSONNode.Parse("{}");

	public JSONNode this[string index]
	{
		get
		{
			return this.root[index];
		}
	}

	public override void Read(JSONNode node)
	{
		base.Read(node);
		if (node != null)
			this.root = node;
	}
}
