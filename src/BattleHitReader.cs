/*
 * Turns a JSON array of attacks into Attack objects, each with its own Hit list, and keeps them in
 * list. A reused reader holds only the latest round, because Read empties list first. Each Attack
 * gets the reader's isPvp before it reads its node. Each Hit reads only its own fields.
 */
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Reads the attacks of a round as BattleHitWriter writes them: one entry per attack, each with
/// its hits.
/// </summary>
public class BattleHitReader : BattleReader
{
	public List<Attack> list = new List<Attack>();

	public override void Read(JSONNode node)
	{
		base.Read(node);
		// The list is emptied before the null check, so a null node leaves an empty list and none
		// of the previous round's attacks.
		list.Clear();
		if (node == null)
			return;
		foreach (JSONNode n in node.AsArray)
		{
			// The PvP flag is copied onto the attack before attack.Read runs, so every attack and
			// its reading see the same flag as this reader.
			var attack = new Attack { isPvp = isPvp };
			attack.Read(n);
			list.Add(attack);
		}
	}

	public class Attack : BattleReader
	{
		public string serial = string.Empty;
		public float charged;
		public List<float> baseExtra = new List<float>();
		public List<float> buffExtra = new List<float>();
		public List<Hit> hits = new List<Hit>();
		public int reflect;
		public int isSkill;

		public override void Read(JSONNode node)
		{
			base.Read(node);
			serial = node["serial"].Value;
			// The value comes from the "charger" key, not "charged".
			charged = ReadFloat(node["charger"], 0f);
			// These lists are only appended to, never cleared; a new Attack is made for every
			// entry, so they start empty.
			foreach (JSONNode n in node["base"].AsArray)
				baseExtra.Add(n.AsFloat);
			foreach (JSONNode n in node["buff"].AsArray)
				buffExtra.Add(n.AsFloat);
			foreach (JSONNode n in node["hits"].AsArray)
			{
				var hit = new Hit();
				hit.Read(n);
				hits.Add(hit);
			}
			// A missing reflect means none, as the writer leaves it out when 0.
			reflect = ReadInt(node["reflect"], 0);
			isSkill = ReadInt(node["isSkill"], 0);
		}
	}

	public class Hit : BattleReader
	{
		public string who = string.Empty;
		public int damage;
		public float critMultiplier;
		public float blockPercent;
		public int isCritical;
		public int isBlock;

		public override void Read(JSONNode node)
		{
			base.Read(node);
			who = node["who"].Value;
			damage = ReadInt(node["damage"], 0);
			critMultiplier = ReadFloat(node["critMultiplier"], 0f);
			blockPercent = ReadFloat(node["blockPercent"], 0f);
			// The critical flag comes from the "isCrit" key.
			isCritical = ReadInt(node["isCrit"], 0);
			isBlock = ReadInt(node["isBlock"], 0);
		}
	}
}
