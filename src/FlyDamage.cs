/*
 * Animates a floating damage or heal number. It waits a frame so the label can size itself, scales
 * it, and for totals restyles it and may delay. It then rises from its position while fading in
 * and waits; FadeOut fades it away and destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlyDamage : DamageDisplayer
{
	private const float durIn = 0.5f;

	private const float durWait = 0.3f;

	private const float durOut = 0.5f;

	private const float delayOnTotal = 0.2f;

	public AnimationCurve curveMove;

	public AnimationCurve curveFadeIn;

	public AnimationCurve curveFadeOut;

	public bool isTotal;

	public bool shouldDelay;

	public bool isCritical;

	public bool isBlocked;

	public bool isShieldStore;

	public UISprite criticalEffect;

	public SkeletonAnimation blockEffect;

	public Vector3 moveTo = Vector3.zero;

	public Vector3 scaleBase = Vector3.one;

	public Vector3 moveExtra = Vector3.zero;

	public float scaleExtra = 1f;

	protected override void Start()
	{
		base.Start();
		// The destroy delay is 0.3 s, or 0.55 s for totals; both effects start hidden and are
		// switched on only in Show.
		destroyAfter = 0.3f;
		if (isTotal)
		{
			destroyAfter += 0.25f;
		}
		if (criticalEffect != null)
		{
			criticalEffect.gameObject.SetActive(false);
		}
		if (blockEffect != null)
		{
			blockEffect.gameObject.SetActive(false);
		}
	}

	protected override IEnumerator Show()
	{
		label.overflowMethod = UILabel.Overflow.ResizeFreely;
		SetLabel();
		label.alpha = 0f;
		// Waits until end of frame so the freely resizing label has laid out its text before
		// MakePixelPerfect sizes it; alpha 0 keeps it hidden meanwhile.
		yield return new WaitForEndOfFrame();
		label.MakePixelPerfect();
		label.MarkAsChanged();
		if (!justText)
		{
			// Damage scales to 0.7 x scaleExtra and heals to 0.95 x scaleExtra; for example,
			// scaleExtra 1.2 gives 0.84 for damage.
			float num = 1f;
			if (!isHeal)
			{
				num = 0.7f * scaleExtra;
			}
			else if (isHeal)
			{
				num = 0.95f * scaleExtra;
			}
			base.transform.localScale = scaleBase * num;
		}
		// Totals replace that scale with scaleBase and switch to a gradient. Shield-store totals
		// skip the bottom gradient and take a fixed color.
		if (Config.damageShowTotal && isTotal && !isHeal)
		{
			base.transform.localScale = scaleBase;
			label.color = new Color32(byte.MaxValue, byte.MaxValue, 0, byte.MaxValue);
			if (!isShieldStore)
			{
				label.gradientBottom = new Color32(byte.MaxValue, 170, 170, byte.MaxValue);
			}
			label.gradientTop = Color.white;
			label.applyGradient = true;
			label.alpha = 0f;
			if (isCritical && criticalEffect != null)
			{
				criticalEffect.gameObject.SetActive(true);
			}
			if (isBlocked && blockEffect != null)
			{
				blockEffect.gameObject.SetActive(true);
			}
			if (isShieldStore)
			{
				label.color = new Color32(73, 169, 236, byte.MaxValue);
			}
			if (shouldDelay)
			{
				// Extends timeForceDestroy by the same delay that is waited out below.
				timeForceDestroy = Time.time + destroyAfter + delayOnTotal;
				yield return new WaitForSeconds(delayOnTotal);
			}
		}
		// The Vector2 cast drops z. Heals rise 15 to 34 units and unblocked damage rises 80 to 99
		// units, since the int Range excludes its upper bound. Blocked damage does not rise, and
		// moveExtra is added in every case.
		moveTo = (Vector2)base.transform.localPosition;
		if (isHeal)
		{
			moveTo += Vector3.up * UnityEngine.Random.Range(15, 35);
		}
		else if (!isBlocked)
		{
			moveTo += Vector3.up * (float)UnityEngine.Random.Range(80, 100);
		}
		moveTo += moveExtra;
		yield return StartCoroutine(step1(label));
		yield return new WaitForSeconds(durWait);
	}

	private IEnumerator step1(UILabel label)
	{
		Transform trans = label.transform;
		Vector3 from = (Vector2)trans.localPosition;
		Vector3 to = moveTo;
		trans.localPosition = from;
		float time = Time.time;
		float wholetime = time + durIn;
		// Alpha follows curveFadeIn and position follows curveMove over durIn; after the loop,
		// alpha is forced to 1.
		while (Time.time.CompareTo(wholetime) < 0)
		{
			float t = Mathf.InverseLerp(time, wholetime, Time.time);
			label.alpha = curveFadeIn.Evaluate(t);
			trans.localPosition = Vector3.LerpUnclamped(from, to, curveMove.Evaluate(t));
			yield return eof;
		}
		label.alpha = 1f;
		base.transform.localPosition = to;
	}

	private IEnumerator step2(UILabel label)
	{
		float time = Time.time;
		float wholetime = time + durOut;
		while (Time.time.CompareTo(wholetime) < 0)
		{
			float t = Mathf.InverseLerp(time, wholetime, Time.time);
			// Alpha is one minus the curve, so a curve rising from 0 to 1 fades the label from
			// opaque to clear over durOut.
			label.alpha = 1f - curveFadeOut.Evaluate(t);
			yield return eof;
		}
	}

	protected override IEnumerator FadeOut()
	{
		yield return StartCoroutine(step2(label));
		Object.Destroy(base.gameObject);
	}
}
