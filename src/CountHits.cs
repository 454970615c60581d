/*
 * Shows a hit count and pulses its label on each step: it grows from v1 to v2 in 0.075 s, then
 * shrinks back after a 0.05 s pause.
 */
using UnityEngine;
using UnityEngine.UI;

public class CountHits : Counter
{
    public UILabel hitCount;
    /// <summary>
    /// These are assigned from Vector2, so z is 0 and v1 is (0.8, 0.8, 0).
    /// </summary>
    public Vector3 v1 = Vector2.one * 0.8f;
    public Vector3 v2 = Vector2.one * 1.6f;
    public override void Show(int count)
    {
        base.Show(count);
        hitCount.text = count.ToString();
        ShowAnimation();
    }

    void ShowAnimation()
    {
        hitCount.alpha = 0.8f;
        hitCount.transform.localScale = v1;
        var tweener = TweenAlpha.Begin(hitCount.gameObject, 0.075f, 1);
        tweener.from = hitCount.alpha;
        tweener.style = UITweener.Style.Once;
        var tweener2 = TweenScale.Begin(hitCount.gameObject, 0.075f, v2);
        tweener2.from = hitCount.transform.localScale;
        tweener2.style = UITweener.Style.Once;
        // The shrink callback leaves delay at 0.05 s on this same tweener, so resetting it here
        // keeps the next grow from being held back.
        tweener2.delay = 0;
        // The callback is one-shot, so the shrink tween ends without replaying the shrink.
        tweener2.SetOnFinished(new EventDelegate(() =>
        {
            tweener2.from = v2;
            tweener2.to = v1;
            tweener2.delay = 0.05f;
            tweener2.PlayForward();
        }) { oneShot = true });
    }
}
