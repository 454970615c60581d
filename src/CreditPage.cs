/*
 * Runs a half-second mask fade-in, then shows or hides the scroll view, then fades the mask out.
 * On open the mask is then hidden; after ClosePage the whole object is destroyed.
 */
using System.Collections;
using UnityEngine;

public class CreditPage : MonoBehaviour
{
	public GameObject mask;

	public UIScrollView scrollView;

	private bool isDestory;

	public void Awake()
	{
		StartCoroutine(MasEffect());
	}

	public IEnumerator MasEffect()
	{
		WaitForSeconds wait = new WaitForSeconds(0.5f);
		TweenAlpha.Begin(mask, 0.5f, 1f);
		yield return wait;
		scrollView.gameObject.SetActive(!isDestory);
		TweenAlpha.Begin(mask, 0.5f, 0f);
		yield return wait;
		MaskFadeOutCallBack();
	}

	public void ClosePage()
	{
		isDestory = true;
		mask.SetActive(true);
		StartCoroutine(MasEffect());
	}

	public void MaskFadeOutCallBack()
	{
		if (isDestory)
		{
			Object.Destroy(base.gameObject);
		}
		else
		{
			mask.gameObject.SetActive(false);
		}
	}
}
