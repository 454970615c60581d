using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A pet's glyph settings for PVE and PVP: the shape of each slot, and per set level the skill it
/// gives and the grade, star and level every slot's glyph needs.
/// </summary>
public struct PetGlyphSetting : IStructWithKey
{
	public string pet_id;
	public GlyphShape[] pve_slots;
	public GlyphShape[] pvp_slots;
	public int[] pve_skills;
	public int[] pvp_skills;
	public GlyphSetRequirement[] pve_sets;
	public GlyphSetRequirement[] pvp_sets;

	/// <summary>
	/// What a set level needs of each slot's glyph.
	/// </summary>
	public struct GlyphSetRequirement
	{
		public GlyphGrade grade;
		public int star;
		public int level;

		public GlyphSetRequirement(JSONNode node)
		{
			grade = (GlyphGrade)node["grade"].AsInt;
			star = node["star"].AsInt;
			level = node["level"].AsInt;
		}
	}

	public PetGlyphSetting(JSONNode node)
	{
		pet_id = node["pet_id"].Value;
		pve_slots = ReadShapes(node["pve_slots"]);
		pvp_slots = ReadShapes(node["pvp_slots"]);
		pve_skills = ReadInts(node["pve_skills"]);
		pvp_skills = ReadInts(node["pvp_skills"]);
		pve_sets = ReadSets(node["pve_sets"]);
		pvp_sets = ReadSets(node["pvp_sets"]);
	}

	private static GlyphShape[] ReadShapes(JSONNode node)
	{
		List<GlyphShape> list = new List<GlyphShape>();
		foreach (JSONNode item in node.AsArray)
		{
			list.Add((GlyphShape)item.AsInt);
		}
		return list.ToArray();
	}

	private static int[] ReadInts(JSONNode node)
	{
		List<int> list = new List<int>();
		foreach (JSONNode item in node.AsArray)
		{
			list.Add(item.AsInt);
		}
		return list.ToArray();
	}

	private static GlyphSetRequirement[] ReadSets(JSONNode node)
	{
		List<GlyphSetRequirement> list = new List<GlyphSetRequirement>();
		foreach (JSONNode item in node.AsArray)
		{
			list.Add(new GlyphSetRequirement(item));
		}
		return list.ToArray();
	}

	public string GenKey()
	{
		return pet_id;
	}
}
