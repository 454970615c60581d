/*
 * Fades a notice widget out over time: FadeOut waits a delay, then runs FadeTo, which moves alpha
 * from one value to another along fadeoutCurve once per frame. Subclasses share the used flag.
 */
using UnityEngine;
using System.Collections;

public abstract class NoticeBasic : MonoBehaviour {

    public UIWidget widget;

    public AnimationCurve fadeoutCurve;

    protected bool used;

    Coroutine coFade;

    public void FadeOut(float delay = 5f, float dur = 0.5f) {
        this.coFade = StartCoroutine(FadeAfter(delay, dur));
    }

    IEnumerator FadeAfter(float delay, float dur) {
        yield return new WaitForSeconds(delay);
        while (this.widget.alpha > 0) {
            yield return StartCoroutine(this.FadeTo(1, 0, dur));
        }

        this.coFade = null;
    }


    /// <summary>
    /// Elapsed time becomes 0..1 through InverseLerp and is reshaped by fadeoutCurve before alpha
    /// is lerped. The last assignment pins alpha to b because the final frame may stop short of it.
    /// </summary>
    public IEnumerator FadeTo(float a, float b, float dur = 0.5f) {
        WaitForEndOfFrame wfe = new WaitForEndOfFrame();
        float start = Time.time;
        float end = start + dur;
        this.widget.alpha = a;
        float r;
        while (Time.time.CompareTo(end) < 0) {
            r = Mathf.InverseLerp(start, end, Time.time);
            r = this.fadeoutCurve.Evaluate(r);
            this.widget.alpha = Mathf.Lerp(a, b, r);
            yield return wfe;
        }
        this.widget.alpha = b;
    }
}
