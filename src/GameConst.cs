/// <summary>
/// Fixed values shared by the UI.
/// </summary>
public static class GameConst
{
	/// <summary>
	/// Sorting orders of the UI layers.
	/// </summary>
	public static class RenderOrder
	{
		// Alerts draw above pages (up to 100), popups (from 200) and the tutorial finger (5000).
		public const int Alert_Root = 10000;
	}
}
