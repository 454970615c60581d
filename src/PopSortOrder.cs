/// <summary>
/// Render orders of popup alerts.
/// </summary>
public static class PopSortOrder
{
	/// <summary>The order notices use (PopupAlert's default).</summary>
	public const int Notice = 10002;
}
