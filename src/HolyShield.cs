/*
 * Drains the shield bar by 0.05 per yield down to amount, and a new call cancels any drain still
 * running.
 */
using System.Collections;
using UnityEngine;

public class HolyShield : MonoBehaviour
{
	public UILabel shieldName;
	public UISprite shieldBar;

	private const float deltaTime = 0.01f;

	public void SetAmount(float amount)
	{
		StopAllCoroutines();
		StartCoroutine(Set(amount));
	}

	public IEnumerator Set(float amount)
	{
		// A larger amount skips the loop and is set at once.
		while (shieldBar.fillAmount > amount)
		{
			shieldBar.fillAmount = Mathf.Max(shieldBar.fillAmount - 0.05f, amount);
			yield return deltaTime;
		}
		shieldBar.fillAmount = amount;
	}
}
