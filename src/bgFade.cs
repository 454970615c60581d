/// <summary>
/// StoryFade that fades the attached StoryBackground's texture widget.
/// </summary>
public class bgFade : StoryFade
{
	public override void SetBackground(StoryBackground background)
	{
		base.SetBackground(background);
		widget = background.background;
	}
}
