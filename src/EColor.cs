/// <summary>
/// Text colours as NGUI hex codes (rrggbb, no brackets): Converter.ColorString wraps text in
/// "[rrggbb]...[-]" with them, and Converter.hexToColor turns them into a Color.
/// </summary>
public static class EColor
{
	public const string WHITE = "FFFFFF";
	public const string RED = "FF0000";
	public const string LIGHT_RED = "EB1310";
	public const string LIGHT_GREEN = "4DBF31";
	public const string LEVEL_GREEN = "AEFF00";
	public const string GOLD = "FACC2E";
	public const string REGULAR_TEXT = "4E3D33";
	public const string REGULAR_TEXT_BLACK = "000000";
}
