using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Reads the combo counts that BattleComboWriter writes as a JSON list; each read replaces them.
/// </summary>
public class BattleComboReader : BattleReader
{
	public List<int> list = new List<int>();

	public override void Read(JSONNode node)
	{
		base.Read(node);
		list.Clear();
		if (node != null)
			list.AddRange(ReadInt(node.AsArray));
	}
}
