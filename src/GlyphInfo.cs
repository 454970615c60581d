using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The settings of one kind of glyph: name, shape, grade, whether it is a PVP glyph, the effects
/// it always has and the effects each star unlocks.
/// </summary>
public struct GlyphInfo : IStructWithKey
{
	public string id;
	public string name;
	public string description;
	public string iconPath;
	public GlyphShape shape;
	public GlyphGrade glyphGrade;
	public bool pvp;

	/// <summary>
	/// Effect ids the glyph always has (its stats).
	/// </summary>
	public List<string> mainEffects;

	/// <summary>
	/// Effect ids with the star that unlocks each, in unlock order.
	/// </summary>
	public List<KeyValuePair<string, int>> starEffects;

	public GlyphInfo(JSONNode node)
	{
		id = node["id"].Value;
		name = Localization.Get(node["name"].Value);
		description = Localization.Get(node["description"].Value);
		iconPath = node["icon"].Value;
		shape = (GlyphShape)node["shape"].AsInt;
		glyphGrade = (GlyphGrade)node["grade"].AsInt;
		pvp = node["is_pvp"].AsBool;
		mainEffects = new List<string>();
		foreach (JSONNode effectNode in node["main_effects"].AsArray)
		{
			mainEffects.Add(effectNode.Value);
		}
		starEffects = new List<KeyValuePair<string, int>>();
		foreach (JSONNode effectNode in node["star_effects"].AsArray)
		{
			starEffects.Add(new KeyValuePair<string, int>(effectNode["effect_id"].Value, effectNode["star"].AsInt));
		}
	}

	public string GenKey()
	{
		return id;
	}
}
