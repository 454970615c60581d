/// <summary>
/// The grade (rarity) of a glyph, compared by order; the server's grade number is cast to it.
/// </summary>
public enum GlyphGrade
{
	Common = 1,
	Rare = 2,
	Epic = 3,
	Legendary = 4
}
