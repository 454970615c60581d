/*
 * Shows the current round over the limit, clamping the round to 1..limit. A limit of 0 becomes 1,
 * so round 5 shows 1/1.
 */
using UnityEngine;

public class UiRoundLimit : MonoBehaviour
{
	public UIWidget widget;
	public UILabel label;
	public int round;
	public int limit;
	[Range(0f, 1f)]
	public float percent;

	public void SetRound(int r)
	{
		if (limit <= 0)
			limit = 1;

		round = Mathf.Clamp(r, 1, limit);
		percent = Mathf.Clamp01((float)round / limit);
		label.text = string.Format("{0}/{1}", round, limit);
	}
}
