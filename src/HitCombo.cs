/*
 * Shows a combo counter that climbs one step at a time toward a target total, pops each new number
 * with a short fade and scale tween, and hides itself 1.5 seconds after the last number shown.
 * addCombos raises the target, and a chain of coroutines advances current until it catches up with
 * it. A fresh showCombo restarts the hide timer.
 */
using UnityEngine;
using System.Collections;

public class HitCombo : MonoBehaviour {
	public UIWidget widget;
	public UILabel comboCount;
	IEnumerator _co = null;

    /// <summary>
    /// target is the combo total to reach; current is the number last shown, -1 until the first
    /// reset.
    /// </summary>
    private int target = 0;
    private int current = -1;

    public void resetCombo () {
		current = target = 0;
		widget.alpha = 0;
		gameObject.SetActive(false);
	}
    /// <summary>
    /// Nothing is shown until the total exceeds 1. When the object is inactive in the hierarchy, a
    /// coroutine cannot run, so only one step is shown directly.
    /// </summary>
    public void addCombos (int addCount) {
        target += addCount;
        if (target > 1) {
            gameObject.SetActive(true);
            if(gameObject.activeInHierarchy)
                StartCoroutine(showComboOneByOne());
            else
                showCombo(++current);
        }
    }

	/// <summary>
	/// Each step waits 0.01 seconds and then schedules the next, until current reaches target.
	/// </summary>
	IEnumerator showComboOneByOne() {
        yield return new WaitForSeconds(0.01f);
        if (target > current) {
            showCombo(++current);
            StartCoroutine(showComboOneByOne());
        }

    }

    /// <summary>
    /// Counts below 2 only update current. The hide coroutine is replaced on each call, so the
    /// counter disappears 1.5 seconds after the latest number.
    /// </summary>
    public void showCombo(int count) {
        current = count;
        if (count >= 2)
        {
            gameObject.SetActive(true);
            gameObject.GetComponent<UIPanel>().alpha = 1f;
            comboCount.text = "" + count;
            comboCount.alpha = 0;
            comboCount.transform.localScale = Vector3.zero;
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(showAnimation());
                if (_co != null)
                    StopCoroutine(_co);
                _co = inactivate();
                StartCoroutine(_co);
            }
        }
    }

	IEnumerator showAnimation() {
		TweenAlpha ta = TweenAlpha.Begin(comboCount.gameObject, 0.05f, 1f);
		ta.from = 0.99f;
		ta.style = UITweener.Style.Once;
		// The label grows from 1 to 2 over 0.05 seconds and then shrinks back to 1 over the next
		// 0.05.
		TweenScale ts = TweenScale.Begin(comboCount.gameObject, 0.05f, new Vector3(2f, 2f, 2f));
		ts.from = Vector3.one;
		ts.style = UITweener.Style.Once;
        yield return new WaitForSeconds(.05f);
		TweenScale.Begin(comboCount.gameObject, 0.05f, new Vector3(1, 1, 1));
	}

	IEnumerator inactivate () {
        yield return new WaitForSeconds(1.5f);
        resetCombo();
    }
}
