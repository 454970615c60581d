/// <summary>
/// The message box frame of the story player; its effects ride the box, and its dialog widget is
/// anchored by the player for battle or menu layouts.
/// </summary>
public class StoryMsgBox : StoryElement
{
	public UIWidget dialog;

	public override StoryTween.Target element
	{
		get { return StoryTween.Target.MsgBox; }
	}
}
