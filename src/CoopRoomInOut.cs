/*
 * Plays an entry animation: FadeIn hides the panel and drops the buttons 150 units, then after a
 * 0.15 s delay two parallel coroutines run for 0.15 s. One fades the panel to opaque and the other
 * slides the buttons up to the origin, each driven by Time.time.
 */
using UnityEngine;
using System.Collections;

public class CoopRoomInOut : MonoBehaviour
{
    public UIPanel panel;
    public Transform buttons;
	
    public void FadeIn()
    {
        // Resetting here keeps the panel hidden and the buttons lowered during the delay.
        panel.alpha     = 0;
        buttons.localPosition  = new Vector3(0, -150, 0);
        StartCoroutine(EffectIn(0.15f, 0.15f));
    }
    public IEnumerator EffectIn(float delay, float dur)
    {
        yield return new WaitForSeconds(delay);
        StartCoroutine(PanelFadeIn(dur));
        StartCoroutine(ButtonsMoveIn(dur));
    }
    private IEnumerator PanelFadeIn(float dur)
    {
        WaitForEndOfFrame weof      = new WaitForEndOfFrame();
        float start     = Time.time;
        float end       = start + dur;
        float norm;
        panel.alpha      = 0;
        while(Time.time < end)
        {
            // Progress is the elapsed fraction of dur, e.g. 0.075 s into 0.15 s gives alpha 0.5.
            norm            = Mathf.Clamp01(Mathf.InverseLerp(start, end, Time.time));
            panel.alpha      = Mathf.Lerp(0, 1, norm);
            yield return weof;
        }
        // The loop can exit before norm reaches 1, so the end value is set explicitly.
        panel.alpha      = 1;
    }
    private IEnumerator ButtonsMoveIn(float dur)
    {
        WaitForEndOfFrame weof      = new WaitForEndOfFrame();
        float start     = Time.time;
        float end       = start + dur;
        float norm;
        Vector3 from    = new Vector3(0, -150, 0);
        Vector3 to      = Vector3.zero;
        buttons.localPosition    = from;
        while(Time.time < end)
        {
            norm            = Mathf.Clamp01(Mathf.InverseLerp(start, end, Time.time));
            buttons.localPosition    = Vector3.Lerp(from, to, norm);
            yield return weof;
        }
        buttons.localPosition    = to;
    }
}
