using UnityEngine;

/// <summary>
/// Moves the carrier from the point offsetA of "from" to the point offsetB of "to"; without
/// those anchors the offsets are local positions of the carrier.
/// </summary>
public class StoryMoveInOut : StoryTween
{
	public Transform from;
	public Transform to;
	public Vector2 offsetA;
	public Vector2 offsetB;

	protected override void Lerp(float t)
	{
		if (from != null && to != null)
		{
			transform.position = Vector3.LerpUnclamped(from.TransformPoint(offsetA), to.TransformPoint(offsetB), t);
		}
		else
		{
			Vector2 position = Vector2.LerpUnclamped(offsetA, offsetB, t);
			transform.localPosition = new Vector3(position.x, position.y, transform.localPosition.z);
		}
	}

	protected override void EndTween(bool forward)
	{
		Lerp(forward ? 1f : 0f);
	}
}
