/*
 * Toggles a prize panel: each click swaps the tween's from and to positions and replays it from
 * the start, so alternate clicks slide the panel in and out.
 */
using UnityEngine;

public class EventPanel : MonoBehaviour {

    public TweenPosition prizePanelTween;

    public UIScrollModule scrollModule;

    void Start () {
    
    }

    void OnEnable()
    {
    }

    public void OnShowPrizeButtonClick() {
        if (prizePanelTween != null) {
            prizePanelTween.tweenFactor = 0;
            Vector3 oldfrom = prizePanelTween.from;
            prizePanelTween.from = prizePanelTween.to;
            prizePanelTween.to = oldfrom;
            prizePanelTween.enabled = true;
        }
    }
}
