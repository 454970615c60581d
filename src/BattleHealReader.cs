using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Reads what BattleHealWriter writes: "p" the heals of the player's team, "e" either the heals of
/// the enemy team (a list, PvP) or the heals per enemy pet serial (an object).
/// </summary>
public class BattleHealReader : BattleReader
{
	public List<int> player = new List<int>();
	public List<int> enemy = new List<int>();
	public Dictionary<string, List<int>> pets = new Dictionary<string, List<int>>();

	public override void Read(JSONNode node)
	{
		base.Read(node);
		player.Clear();
		enemy.Clear();
		pets.Clear();
		if (node == null)
			return;

		player.AddRange(ReadInt(node["p"].AsArray));

		JSONNode e = node["e"];
		if (e == null)
			return;
		if (e is JSONArray)
		{
			enemy.AddRange(ReadInt(e.AsArray));
		}
		else
		{
			foreach (string serial in e.Keys)
			{
				pets[serial] = new List<int>(ReadInt(e[serial].AsArray));
			}
		}
	}
}
