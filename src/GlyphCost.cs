using SimpleJSON;

/// <summary>
/// A glyph that must be given up for an upgrade: any glyph of the same shape with this grade and
/// at least this star.
/// </summary>
public struct GlyphCost
{
	public GlyphGrade grade;
	public int star;

	public GlyphCost(JSONNode node)
	{
		grade = (GlyphGrade)node["grade"].AsInt;
		star = node["star"].AsInt;
	}
}
