using System.Collections;
using UnityEngine;

/// <summary>
/// A navigation button that slides sideways in and out, docked on an upper row or, when the bottom
/// bar is hidden, on the lower row. Its positions are local to the navigation root.
/// </summary>
public class NavTweenSlide : NavTween
{
	public Vector3 posUpIn;
	public Vector3 posUpOut;
	public Vector3 posDnIn;
	public Vector3 posDnOut;
	public bool isOnScreenBottom;

	protected override void ApplyPosition(Vector3 position)
	{
		transform.localPosition = position;
	}

	public virtual void SetDock(bool onBottom = false)
	{
		isOnScreenBottom = onBottom;
	}

	private void UseDockRow()
	{
		posA = isOnScreenBottom ? posDnIn : posUpIn;
		posB = isOnScreenBottom ? posDnOut : posUpOut;
	}

	public override void Visible(bool show = true, bool withTween = true)
	{
		UseDockRow();
		base.Visible(show, withTween);
	}

	/// <summary>
	/// Moves a shown button to the row of its current dock.
	/// </summary>
	public IEnumerator MoveVertical()
	{
		Vector3 start = transform.localPosition;
		UseDockRow();
		Vector3 end = Vector3.LerpUnclamped(posA, posB, InLerp());
		float elapsed = 0f;
		while (elapsed < duration)
		{
			transform.localPosition = Vector3.Lerp(start, end, elapsed / duration);
			yield return null;
			elapsed += Time.deltaTime;
		}
		transform.localPosition = end;
	}
}
