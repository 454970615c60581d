using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Reads one pet as BattlePetWriter writes it: identity, the ability layers as [hp, atk, rhp]
/// lists, the accepted runes and its charge. The team reader gives it its serial (the key the
/// pet is written under).
/// </summary>
public class BattlePetReader : BattleReader
{
	/// <summary>
	/// One [hp, atk, rhp] ability list.
	/// </summary>
	public class AbilityReader : BattleReader
	{
		public float hp;
		public float atk;
		public float rhp;

		public override void Read(JSONNode node)
		{
			base.Read(node);
			if (node == null)
				return;
			JSONArray list = node.AsArray;
			if (list == null || list.Count < 3)
				return;
			hp = list[0].AsFloat;
			atk = list[1].AsFloat;
			rhp = list[2].AsFloat;
		}

		/// <summary>
		/// Whether this ability equals expected, to a tenth of a point.
		/// </summary>
		public bool ValidateAbility(PetAbility expected)
		{
			return Utility.Between(hp, expected.hp, 0.1f)
				&& Utility.Between(atk, expected.atk, 0.1f)
				&& Utility.Between(rhp, expected.rhp, 0.1f);
		}
	}

	public bool isPlayer;
	public string serial = string.Empty;
	public int p;
	public int c;
	public List<Element> accept = new List<Element>();

	public AbilityReader god = new AbilityReader();
	public AbilityReader build = new AbilityReader();
	public AbilityReader bubby = new AbilityReader();
	public AbilityReader @base = new AbilityReader();
	public AbilityReader last = new AbilityReader();
	public AbilityReader buff = new AbilityReader();
	public AbilityReader curr = new AbilityReader();

	public float charged;

	/// <summary>
	/// The pet's attack for each move of the round, by move key.
	/// </summary>
	public Dictionary<string, float> roundAttackData = new Dictionary<string, float>();

	public override void Read(JSONNode node)
	{
		base.Read(node);
		if (node == null)
			return;

		if (node["serial"] != null) { serial = node["serial"].Value; }
		p = ReadInt(node["p"], 0);
		c = ReadInt(node["c"], 0);

		accept.Clear();
		foreach (int rune in ReadInt(node["accept"].AsArray))
			accept.Add((Element)rune);

		god.Read(node["god"]);
		build.Read(node["build"]);
		bubby.Read(node["bubby"]);
		@base.Read(node["base"]);
		last.Read(node["last"]);
		buff.Read(node["buff"]);
		curr.Read(node["curr"]);

		charged = ReadFloat(node["charger"], 0f);

		JSONNode attack = node["roundAttackData"];
		if (attack != null)
		{
			foreach (string move in attack.Keys)
				roundAttackData[move] = attack[move].AsFloat;
		}
	}

	/// <summary>
	/// The pet's own numbers must agree: no negative stat, and HP no higher than its full HP (with
	/// what its buffs add).
	/// </summary>
	public bool ValidateAbility()
	{
		if (curr.hp < 0f || curr.atk < 0f || curr.rhp < 0f)
			return false;
		return @base.hp <= 0f || curr.hp <= @base.hp + buff.hp + 1f;
	}
}
