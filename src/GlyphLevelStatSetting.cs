using SimpleJSON;

/// <summary>
/// How much one level raises a stat effect of a glyph of one grade and star, in PVE or PVP.
/// </summary>
public struct GlyphLevelStatSetting : IStructWithKey
{
	public GlyphGrade grade;
	public int star;
	public bool isPVP;
	public GlyphEffectType effectType;
	public int statsUp;

	/// <param name="pvp">1 for the PVP table, 0 for the PVE one.</param>
	public GlyphLevelStatSetting(JSONNode node, int pvp)
	{
		grade = (GlyphGrade)node["grade"].AsInt;
		star = node["star"].AsInt;
		isPVP = pvp != 0;
		effectType = (GlyphEffectType)node["effect_type"].AsInt;
		statsUp = node["stats_up"].AsInt;
	}

	public string GenKey()
	{
		return GenKey(grade, star, isPVP, effectType);
	}

	public static string GenKey(GlyphGrade grade, int star, bool isPVP, GlyphEffectType effectType)
	{
		return (int)grade + "_" + star + "_" + (isPVP ? 1 : 0) + "_" + (int)effectType;
	}
}
