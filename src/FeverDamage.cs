/*
 * Shows a damage number that adds up repeated hits, grows, holds, fades, and then clears the pet's
 * reference and destroys itself. Show runs three coroutines in order, each waiting for the
 * previous one to finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FeverDamage : DamageDisplayer
{
	private const float scaleFrom = 0.5f;

	private const float scaleTo = 0.65f;

	private const float scaleDur = 0.5f;

	private const float holdDur = 0.75f;

	private const float fadeDur = 0.25f;

	public Pet pet;
    public AnimationCurve curveScale;
    public AnimationCurve curveFade;

	public float final;

	public override void ShowDamage(int damage)
	{
		base.ShowDamage(damage);
		// Sums every hit passed in, so repeated calls add up rather than replace the total.
		final += damage;
	}

	protected override IEnumerator Show()
	{
		SetLabel();
		yield return StartCoroutine(step1(label.transform));
		yield return StartCoroutine(step2());
		yield return StartCoroutine(step3(label));
		// Clears the pet's reference before the object is destroyed.
		pet.damageDisplay = null;
		Object.Destroy(base.gameObject);
	}

	private IEnumerator step1(Transform trans)
	{
		Vector3 from = new Vector3(scaleFrom, scaleFrom, 1f);
		Vector3 to = new Vector3(scaleTo, scaleTo, 1f);
		trans.localScale = from;
		float time = Time.time;
		float wholetime = time + scaleDur;
		// Timing is by elapsed time, not frames: 0.25 s into the 0.5 s window gives t = 0.5 before
		// curveScale reshapes it, and LerpUnclamped lets curve values above 1 overshoot 0.65.
		while (Time.time.CompareTo(wholetime) < 0)
		{
			float t = Mathf.InverseLerp(time, wholetime, Time.time);
			t = curveScale.Evaluate(t);
			trans.localScale = Vector3.LerpUnclamped(from, to, t);
			yield return eof;
		}
		trans.localScale = to;
	}

	private IEnumerator step2()
	{
		yield return new WaitForSeconds(holdDur);
	}

	private IEnumerator step3(UILabel label)
	{
		float time = Time.time;
		float wholetime = time + 0.5f;
		while (Time.time.CompareTo(wholetime) < 0)
		{
			float t = Mathf.InverseLerp(time, wholetime, Time.time);
			t = curveScale.Evaluate(t);
			label.alpha = Mathf.Lerp(1f, 0f, t);
			yield return eof;
		}
		label.alpha = 0f;
	}
}
