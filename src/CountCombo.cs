/*
 * Shows a combo count and its bonus percentage, and replays a short pop-in on the count label each
 * time Counter steps to a new value.
 */
using UnityEngine;
using UnityEngine.UI;

public class CountCombo : Counter
{
    public CoreGameSystem core;
    public UILabel comboCount;
    public UILabel comboMultiple;
    public override void Show(int count)
    {
        base.Show(count);
        comboCount.text = count.ToString();
        // The fraction from GetComboMultiple becomes a floored percent, so 0.255 shows as "+25%".
        comboMultiple.text = string.Format("+{0}%", Mathf.FloorToInt(core.GetComboMultiple(count) * 100));
        ShowAnimation();
    }

    void ShowAnimation()
    {
        // Starting from zero alpha and zero scale makes every step replay the whole 0.1 s
        // fade-and-grow.
        comboCount.alpha = 0;
        comboCount.transform.localScale = Vector3.zero;
        var tweener = TweenAlpha.Begin(comboCount.gameObject, 0.1f, 1);
        tweener.from = 0;
        tweener.style = UITweener.Style.Once;
        var tweener2 = TweenScale.Begin(comboCount.gameObject, 0.1f, Vector3.one);
        tweener2.from = Vector3.zero;
        tweener2.style = UITweener.Style.Once;
    }
}
