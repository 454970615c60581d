/*
 * Counts a shown number up toward a running total one step at a time and calls the subclass Show
 * for each visible value. Add raises target and restarts the stepping coroutine. Hide either cuts
 * the counter off at once or waits comboHideDelay first, and selfFadeout adds its own hide after
 * fadeTime.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public abstract class Counter : MonoBehaviour
{
    public UIWidget widget;
    private Coroutine co;
    private int current = 0;
    private int target = 0;
    /// <summary>
    /// Each shown step holds for 0.08 s, and this one wait object is reused for every step.
    /// </summary>
    private readonly WaitForSeconds w005 = new WaitForSeconds(0.08f);
    public bool selfFadeout = false;
    public float fadeTime = 2.8f;

    public void Hide(bool force = false, int combo = 0)
    {
        if (force)
        {
            if (co != null)
                StopCoroutine(co);
            // Both values take the passed combo, so the next Add counts on from that base.
            current = target = combo;
            widget.alpha = 0;
            gameObject.SetActive(false);
        }
        else
        {
            if (co != null)
                StartCoroutine(Hide(Config.Data.comboHideDelay, true)); // Hide after step done
            else
                current = target = combo; // Already stopped
        }
    }

    IEnumerator Hide(float delay, bool reset)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);
        if (reset)
            current = target = 0;
        widget.alpha = 0;
        gameObject.SetActive(false);
    }

    public void Add(int count)
    {
        target += count;
        // A first Add(1) leaves target at 1 and shows nothing; the next Add(1) reaches 2 and
        // starts stepping.
        if (target > 1)
        {
            gameObject.SetActive(true);
            if (co != null)
                StopCoroutine(co);
            co = StartCoroutine(ShowOneByOne());
        }
    }

    IEnumerator ShowOneByOne()
    {
        CancelInvoke();
        while (current < target)
        {
            current += 1;
            // The value 1 is passed over without a wait, so counting from 0 to 3 shows 2 and then
            // 3.
            if (current >= 2)
            {
                widget.alpha = 1;
                Show(current);
                yield return w005;
            }
        }

        if (selfFadeout)
        {
            // The hide runs inside this coroutine, so a later Add that stops co also cancels the
            // pending fade.
            IEnumerator hide = Hide(fadeTime, false);
            while (hide.MoveNext())
                yield return hide.Current;
        }
    }

    public virtual void Show(int count)
    {

    }
}
