/// <summary>
/// The shape of a glyph and of the slot that takes it; Special glyphs belong to one pet. The
/// server's shape number is cast to it.
/// </summary>
public enum GlyphShape
{
	Circle = 1,
	Triangle = 2,
	Square = 3,
	Diamond = 4,
	Hexagon = 5,
	Special = 6
}
