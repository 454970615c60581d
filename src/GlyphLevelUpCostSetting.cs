/*
 * Setting row read from a JSON node: the grade, star and level it applies to, the asset costs from
 * the cost array and the glyph costs from the glyph_cost array, each collected in a list and then
 * copied into an array.
 */
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// What raising a glyph of one grade and star from one level costs: assets and glyphs.
/// </summary>
public struct GlyphLevelUpCostSetting : IStructWithKey
{
	public GlyphGrade grade;
	public int star;
	public int level;
	public GlyphUpgradeCost[] costs;
	public GlyphCost[] glyphCosts;

	public GlyphLevelUpCostSetting(JSONNode node)
	{
		grade = (GlyphGrade)node["grade"].AsInt;
		star = node["star"].AsInt;
		level = node["level"].AsInt;
		List<GlyphUpgradeCost> costList = new List<GlyphUpgradeCost>();
		foreach (JSONNode costNode in node["cost"].AsArray)
		{
			costList.Add(new GlyphUpgradeCost(costNode));
		}
		costs = costList.ToArray();
		List<GlyphCost> glyphCostList = new List<GlyphCost>();
		foreach (JSONNode costNode in node["glyph_cost"].AsArray)
		{
			glyphCostList.Add(new GlyphCost(costNode));
		}
		glyphCosts = glyphCostList.ToArray();
	}

	public string GenKey()
	{
		return GenKey(grade, star, level);
	}

	public static string GenKey(GlyphGrade grade, int star, int level)
	{
		// The key is the grade number, star and level joined by underscores, e.g. 1_4_10; the
		// instance GenKey passes its own fields.
		return (int)grade + "_" + star + "_" + level;
	}
}
