/*
 * Shows a combo counter that climbs towards a running total one step every 0.2 seconds, fading and
 * scaling the label in on each step; totals below 2 are never shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Beebyte.Obfuscator;

public class Combo : MonoBehaviour {
	public CoreGameSystem core;
	public UIWidget widget;
	public UILabel comboCount;
    private readonly WaitForSeconds w02 = new WaitForSeconds(0.2f);
	private Coroutine co;
	private int current;
	private int target;

	public bool selfFadeout = false;
	public float fadeTime = 2.8f;

	/// <summary>
	/// This method is also called by its name string through Invoke, so the name must stay as it
	/// is.
	/// </summary>
	[SkipRename]
	public void resetCombo() {
		current = target = 0;
		widget.alpha = 0;
		gameObject.SetActive(false);
	}

	public void addCombos(int addCount) {
		target += addCount;
		// A single hit stays hidden. The coroutine is restarted so only one count-up runs, and
		// current is kept, so with 3 shown, adding 2 shows 4 and then 5.
		if (target > 1) {
			gameObject.SetActive(true);
			if (co != null) {
				StopCoroutine(co);
			}
			co = StartCoroutine(showComboOneByOne());
		}
	}
	
	private IEnumerator showComboOneByOne() {
		while(current < target) {
			// This drops a pending resetCombo so the label cannot fade mid-count; showCombo
			// schedules it again when selfFadeout is set.
			CancelInvoke();
			yield return w02;
			showCombo(++current);
		}
	}
	
	public void showCombo(int count) {
		current = count;
		if (count >= 2) {
			widget.alpha = 1;
			comboCount.text = count.ToString();
			showAnimation();
			if (selfFadeout) {
				Invoke("resetCombo", fadeTime);
			}
		}
    }
    private void showAnimation()
    {
        comboCount.alpha = 0;
        comboCount.transform.localScale = Vector3.zero;

        var alpha = TweenAlpha.Begin(comboCount.gameObject, 0.1f, 1f);
        alpha.from = 0f;
        alpha.style = UITweener.Style.Once;

        var scale = TweenScale.Begin(comboCount.gameObject, 0.1f, Vector3.one);
        scale.from = Vector3.zero;
        scale.style = UITweener.Style.Once;
    }
}
