/*
 * Animates a health bar and its "hp/max" label toward clamped targets over duration seconds using
 * curve, or sets them instantly. On damage, a red bar shrinks from the old fill while a white
 * overlay fades, and the main bar snaps to the new fill. A newer Set call cancels any animation
 * still running.
 */
using System.Collections;
using UnityEngine;

public class HpBar : MonoBehaviour
{
	[Header("UI")]
	public UISprite bar;
	public UISprite white;
	public UISprite red;
	public UILabel label;
	public Transform healPos;

	[Header("Runtime")]
	[Tooltip("顯示數值, 并非實際值")]
	public int displayHP;
	[Tooltip("顯示數值, 并非實際值")]
	public int displayMax;
	[Range(0f, 1f)]
	[Tooltip("顯示%, 并非實際值")]
	public float displayBar;

	[Header("Animation")]
	public float duration = 0.3f;
	public AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

	public void Set(int hp, int max, bool withAnimation = true)
	{
		if (hp < 0) hp = 0;
		if (max < 0) max = 0;
		if (hp > max) hp = max; // 隱藏溢補

		if (withAnimation)
		{
			StopAllCoroutines();
			StartCoroutine(To(hp, max));
		}
		else
		{
			Assign(hp, max);
			UpdateUI();
		}
	}

	private IEnumerator To(int hp, int max)
	{
		int startHP = displayHP;
		int startMax = displayMax;
		float startB = (float)displayHP / (float)displayMax;
		float b = (float)hp / (float)max;
		bool damage = hp < startHP;
		white.gameObject.SetActive(damage);
		red.gameObject.SetActive(damage);
		if (damage)
		{
			// The trailing bars start from the larger of the current fill and the earlier trailing
			// fill, so a hit that lands during another hit keeps the older edge.
			white.fillAmount = red.fillAmount = Mathf.Max(bar.fillAmount, red.fillAmount);
			white.alpha = red.alpha = 0.8f;
			bar.fillAmount = (float)hp / (float)max;
		}
		var p = new WaitForEndOfFrame();
		float startTime = Time.time;
		float stopTime = startTime + duration;

		while (Time.time < stopTime)
		{
			float v1 = Mathf.InverseLerp(startTime, stopTime, Time.time);
			float v2 = curve.Evaluate(v1);
			// For example, startHP 100, hp 40 and a curve value of 0.5 give 70.
			int _hp = Mathf.FloorToInt(Mathf.Lerp(startHP, hp, v2));
			int _max = Mathf.FloorToInt(Mathf.Lerp(startMax, max, v2));
			Assign(_hp, _max);

			if (damage)
			{
				white.alpha = Mathf.Lerp(0.8f, 0, v1);
				red.fillAmount = Mathf.Lerp(startB, b, v2);
				// The bar already holds the final fill, so only the label is refreshed.
				UpdateUI(true, false);
			}
			else
			{
				UpdateUI();
			}
			yield return p;
		}

		Assign(hp, max);
		// The trailing bars collapse onto the final fill once the time is up.
		white.fillAmount = red.fillAmount = bar.fillAmount;
		UpdateUI();
	}

	private void Assign(int hp, int max)
	{
		displayHP = hp;
		displayMax = max;
		displayBar = (float)displayHP / (float)displayMax;
	}

	private void UpdateUI(bool label = true, bool bar = true)
	{
		if (label) this.label.text = string.Format("{0}/{1}", displayHP, displayMax);
		if (bar) this.bar.fillAmount = Mathf.Clamp01(displayBar);
	}
}
