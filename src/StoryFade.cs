using UnityEngine;

/// <summary>
/// Fades a widget (by default the ridden element's widget) from alpha "from" to alpha "to".
/// </summary>
public class StoryFade : StoryTween
{
	public UIWidget widget;
	public float from = 0f;
	public float to = 1f;

	protected override void StartTween(bool forward)
	{
		if (widget == null && owner != null)
		{
			widget = owner.widget;
		}
	}

	protected override void Lerp(float t)
	{
		if (widget != null)
		{
			widget.alpha = Mathf.LerpUnclamped(from, to, t);
		}
	}
}
