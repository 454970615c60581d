/*
 * Shows, hides and pulses a pair of left/right page arrows and reports arrow clicks to one
 * subscriber through OnArrowClickedDelegate. Start creates looping scale tweens for both buttons
 * and hides them. Later visibility is driven by TotalPages, CurrentPage and SetButtonForMap, which
 * all route through the same per-side helpers so each button and its tween are switched together.
 * Because Start hides both arrows, visibility set before Start runs is overridden.
 */
using UnityEngine;
using System;

public class ArrowController : MonoBehaviour
{
    /// <summary>
    /// Receives true for the left arrow and false for the right one.
    /// </summary>
    public delegate void ArrowClickDelegate(bool left);
    public ArrowClickDelegate OnArrowClickedDelegate;
    
    [SerializeField]    protected UIButton m_BtnLeft;
    [SerializeField]    protected UIButton m_BtnRight;
    private TweenScale _tweenLeftBtn;
    private TweenScale _tweenRightBtn;
    private int _totalPages;

    private void Start()
    {
        // PingPong tweens pulse the buttons' scale back and forth; they are kept so each can be
        // paused whenever its button is hidden.
        _tweenLeftBtn = CommonMethod.scaleTo(m_BtnLeft.gameObject, EAnimation.ARROW_CONTROLLER_ARROW_SCALE, EAnimation.ARROW_CONTROLLER_ARROW_SCALE_TWEEN_DURATION, 0, UITweener.Style.PingPong);
        _tweenRightBtn = CommonMethod.scaleTo(m_BtnRight.gameObject, EAnimation.ARROW_CONTROLLER_ARROW_SCALE, EAnimation.ARROW_CONTROLLER_ARROW_SCALE_TWEEN_DURATION, 0, UITweener.Style.PingPong);
        
        activateLeftBtn(false);
        activateRightBtn(false);
    }

    private void activateBtn(UIButton btn, bool activate)
    {
        btn.gameObject.SetActive(activate);
    }

    private void activateLeftBtn(bool activate)
    {
        activateBtn(m_BtnLeft, activate);
        // The tween is only touched once Start has created it, so this helper can be called
        // earlier without failing.
        if (_tweenLeftBtn != null) _tweenLeftBtn.enabled = activate;
    }

    private void activateRightBtn(bool activate)
    {
        activateBtn(m_BtnRight, activate);
        if (_tweenRightBtn != null) _tweenRightBtn.enabled = activate;
    }

    public int TotalPages
    {
        get { return _totalPages; }
        set 
        {
            _totalPages = value;

            // Both arrows appear only when there are at least two pages; 0 or 1 page hides both.
            if (_totalPages < 2)
            {
                activateLeftBtn(false);
                activateRightBtn(false);
            }
            else
            {
                activateLeftBtn(true);
                activateRightBtn(true);
            }
        }
    }

    public int CurrentPage
    {
        set 
        {
            // The assigned page number is not read: with two or more pages both arrows are shown,
            // otherwise nothing changes.
            if(_totalPages > 1)
            {
                activateLeftBtn(true);
                activateRightBtn(true);
            }
        }
    }

    /// <summary>
    /// Hides the arrow pointing past an end, e.g. with 5 pages value 1 shows only the right arrow,
    /// 5 shows only the left, 3 shows both; with fewer than two pages nothing changes.
    /// </summary>
    public void SetButtonForMap(int value) { 
        if(_totalPages > 1)
        {
            if(value == 1) {
                activateLeftBtn(false);
                activateRightBtn(true);
            }else if(value == _totalPages) {
                activateLeftBtn(true);
                activateRightBtn(false);
            }else {
                activateLeftBtn(true);
                activateRightBtn(true);
            }
        }
    }

    public void OnArrowClicked(GameObject sender)
    {
		// Both saved preference keys are deleted before subscribers are notified of the click.
		PlayerPrefs.DeleteKey("LastBattleChapter");
		PlayerPrefs.DeleteKey("LastBattleDifficulty");
				
		if (OnArrowClickedDelegate != null)
			OnArrowClickedDelegate(sender.name.Equals("LeftArrow"));
	}

    public void OnClick_Left()
    {
        if (OnArrowClickedDelegate != null)
            OnArrowClickedDelegate(true);
    }

    public void OnClick_Right()
    {
        if (OnArrowClickedDelegate != null)
            OnArrowClickedDelegate(false);
    }


}
