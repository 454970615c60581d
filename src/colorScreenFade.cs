/*
 * Fades a colour screen sprite while scaling it from scaleFrom to scaleTo; StartTween shows the
 * sprite, tints it with color and hands it to the base fade.
 */
using UnityEngine;

public class colorScreenFade : StoryFade
{
	public UISprite screen;

	public Color color;

	private Color originalColor;

	public bool keepActive;

	public Vector3 scaleFrom = Vector3.one;

	public Vector3 scaleTo = Vector3.one;

	protected override void StartTween(bool forward)
	{
		originalColor = screen.color;
		widget = screen;
		screen.gameObject.SetActive(true);
		screen.color = color;
		base.StartTween(forward);
	}

	protected override void EndTween(bool forward)
	{
		base.EndTween(forward);
		// After a forward run the sprite stays shown only if keepActive is set; reverse runs leave
		// it active.
		if (forward)
		{
			screen.gameObject.SetActive(keepActive);
		}
	}

	protected override void Lerp(float t)
	{
		base.Lerp(t);
		widget.transform.localScale = Vector3.LerpUnclamped(scaleFrom, scaleTo, t);
	}
}
