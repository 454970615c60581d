using UnityEngine;

/// <summary>
/// Shakes the carrier around its place by up to strength, calming down as the tween ends.
/// </summary>
public class StoryShake : StoryTween
{
	public float strength = 10f;
	public bool Horizontal = true;
	public bool Vertical = true;

	private Vector3 m_Origin;

	protected override void StartTween(bool forward)
	{
		m_Origin = transform.localPosition;
	}

	protected override void Lerp(float t)
	{
		float power = strength * (1f - t);
		float x = Horizontal ? Random.Range(-power, power) : 0f;
		float y = Vertical ? Random.Range(-power, power) : 0f;
		transform.localPosition = m_Origin + new Vector3(x, y, 0f);
	}

	protected override void EndTween(bool forward)
	{
		transform.localPosition = m_Origin;
	}
}
