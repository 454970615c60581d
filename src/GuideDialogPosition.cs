/// <summary>
/// Where the guide dialog is placed on screen.
/// </summary>
public enum GuideDialogPosition
{
	Center,
	Top,
	Bottom,
}
