/*
 * Positions a title bar between a point above the top-center screen anchor and a resting point
 * below it, and manages the bar's optional buttons. SetDock picks the resting point, and Visible
 * reapplies it from isOnScreenTop before handing off to the base tween. Before a move-in that
 * starts from zero progress, five buttons are shown or hidden according to their shouldShow flags.
 * After a move-out, all seven buttons are hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UniRx;

public class NavTitleBar : NavTween
{
    /// <summary>
    /// One configurable bar button: shouldShow decides its state on the next move-in, and notice is
    /// an optional badge object that ShowNotice skips when unset.
    /// </summary>
    [Serializable]
    public class TitleButton
    {
        public bool shouldShow;
        public UIButton button;
        public UILabel btnLabel;
        public GameObject notice = null;
        public UnityEvent onClick;

        public void SetActive(bool active)
        {
            button.gameObject.SetActive(active);
        }
        public void ShowNotice(bool show)
        {
            if (notice != null)
                notice.SetActive(show);
        }
    }

    public bool isOnScreenTop;

    public UIWidget widget;

    public UILabel title;

    public TitleButton leftBtn;
    public TitleButton rightBtn;
    public TitleButton confirmBtn;
    public TitleButton sortBtn;
    public TitleButton searchBtn;
    public TitleButton instructionBtn;
    public TitleButton informationBtn;
    public SortFilterMenuButton sortFilter;

    public override void Visible(bool show = true, bool withTween = true)
    {
        SetDock(isOnScreenTop);
        base.Visible(show, withTween);
    }

    /// <summary>
    /// Both layouts start 100 units above the anchor. The resting point is 40 units below when
    /// docked on top and 136 units below otherwise, with all offsets taken in the anchor's local
    /// space.
    /// </summary>
    public void SetDock(bool onTop = false)
    {
        var target = MainSceneController.Instance.ScreenAnchor.TopCenter.transform;

        isOnScreenTop = onTop;
        if (isOnScreenTop)
        {
            posA = target.TransformPoint(target.localPosition + new Vector3(0, 100, 0));
            posB = target.TransformPoint(target.localPosition + new Vector3(0, -40, 0));
        }
        else
        {
            posA = target.TransformPoint(target.localPosition + new Vector3(0, 100, 0));
            posB = target.TransformPoint(target.localPosition + new Vector3(0, -136, 0));
        }
    }

    public override IEnumerator MoveIn()
    {
        // This runs only when the tween reports exactly 0 progress, so a move-in that is already
        // underway keeps the current button states. The instruction and information buttons are
        // not restored here.
        if (InLerp().CompareTo(0f) == 0)
        {
            leftBtn.button.gameObject.SetActive(leftBtn.shouldShow);
            rightBtn.button.gameObject.SetActive(rightBtn.shouldShow);
            confirmBtn.button.gameObject.SetActive(confirmBtn.shouldShow);
            sortBtn.button.gameObject.SetActive(sortBtn.shouldShow);
            searchBtn.button.gameObject.SetActive(searchBtn.shouldShow);
        }

        yield return StartCoroutine(base.MoveIn());
    }

    public override IEnumerator MoveOut()
    {
        // The buttons are hidden only after the base slide-out finishes, so they stay visible
        // while the bar moves away.
        yield return StartCoroutine(base.MoveOut());

        leftBtn.button.gameObject.SetActive(false);
        rightBtn.button.gameObject.SetActive(false);
        confirmBtn.button.gameObject.SetActive(false);
        sortBtn.button.gameObject.SetActive(false);
        searchBtn.button.gameObject.SetActive(false);
        instructionBtn.SetActive(false);
        informationBtn.SetActive(false);
    }

    public void SetTitle(string title)
    {
        this.title.text = title;
    }

    /// <summary>
    /// Sets the sort filter label text and then yields once, so a caller's coroutine resumes on a
    /// later frame.
    /// </summary>
    public IEnumerator playSortFilter(string text, bool rewind = false)
    {
        sortFilter.lb_text.text = text;
        yield return null;
    }

    /// <summary>
    /// Each OnClick_ handler only invokes the UnityEvent configured on the matching TitleButton
    /// entry.
    /// </summary>
    public void OnClick_LeftBtn()
    {
        leftBtn.onClick.Invoke();
    }

    public void OnClick_RightBtn()
    {
        rightBtn.onClick.Invoke();
    }

    public void OnClick_ConfirmBtn()
    {
        confirmBtn.onClick.Invoke();
    }

    public void OnClick_SearchBtn()
    {
        searchBtn.onClick.Invoke();
    }

    public void OnClick_InstructionBtn()
    {
        instructionBtn.onClick.Invoke();
    }

    public void OnClick_InformationBtn()
    {
        informationBtn.onClick.Invoke();
    }
}
