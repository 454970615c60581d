/*
 * Setting row read from a JSON node: grade, star and level, plus a reward list built entry by
 * entry from the rewards array.
 */
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// What decomposing a glyph of one grade, star and level gives back.
/// </summary>
public struct GlyphDecomposeSetting : IStructWithKey
{
	public GlyphGrade grade;
	public int star;
	public int level;
	public List<RewardData> rewards;

	public GlyphDecomposeSetting(JSONNode node)
	{
		grade = (GlyphGrade)node["grade"].AsInt;
		star = node["star"].AsInt;
		level = node["level"].AsInt;
		rewards = new List<RewardData>();
		foreach (JSONNode rewardNode in node["rewards"].AsArray)
		{
			rewards.Add(new RewardData(rewardNode));
		}
	}

	public string GenKey()
	{
		return GenKey(grade, star, level);
	}

	public static string GenKey(GlyphGrade grade, int star, int level)
	{
		// The key joins the grade number, star and level with underscores: grade 2, star 3, level
		// 5 gives 2_3_5.
		return (int)grade + "_" + star + "_" + level;
	}
}
