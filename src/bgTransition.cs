/*
 * Sweeps a mask from the from object to the to object in two stages: Step1 shows maskA, and Step2
 * swaps to maskB and resets it to the start. Lerp places the active mask unclamped between from's
 * offsetA and to's offsetB in world space.
 */
using UnityEngine;

public class bgTransition : StoryMoveInOut
{
	public UISprite maskA;

	public UISprite maskB;

	public bool twice;

	public void Step1()
	{
		maskA.gameObject.SetActive(true);
		maskB.gameObject.SetActive(false);
		twice = false;
	}

	public void Step2()
	{
		maskA.gameObject.SetActive(false);
		maskB.gameObject.SetActive(true);
		twice = true;
		Lerp(0f);
	}

	protected override void Lerp(float t)
	{
		Vector3 v = from.transform.TransformPoint(offsetA);
		Vector3 v2 = to.transform.TransformPoint(offsetB);
		if (twice)
		{
			maskB.transform.position = Vector3.LerpUnclamped(v, v2, t);
		}
		else
		{
			maskA.transform.position = Vector3.LerpUnclamped(v, v2, t);
		}
	}
}
