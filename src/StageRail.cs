using UnityEngine;

/// <summary>
/// Moves one story stage slot between its front position and its back position (where a slot
/// waits while another one speaks).
/// </summary>
public class StageRail : MonoBehaviour
{
	public Vector3 front;
	public Vector3 back;
	public float duration = 0.3f;

	private TweenPosition tween;

	/// <summary>
	/// Starts moving to the back (away) or to the front.
	/// </summary>
	public void Drive(bool away)
	{
		tween = TweenPosition.Begin(gameObject, duration, away ? back : front);
	}

	/// <summary>
	/// Ends the move at once, at its end position.
	/// </summary>
	public void Finish()
	{
		if (tween != null)
		{
			tween.enabled = false;
			transform.localPosition = tween.to;
		}
	}
}
