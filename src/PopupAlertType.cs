/// <summary>
/// Render orders of PopupAlert messages by the kind of message.
/// </summary>
public static class PopupAlertType
{
	// An item received: the common popup order (PopupAlert's default).
	public const int GET_ITEM = 10002;
}
