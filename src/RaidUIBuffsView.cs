/*
 * Runs the raid buff strip. A compact grid of groups is kept in simple, and a detail row can slide
 * in to list individual buff icons. ShowBoostDetail fills the detail grid and runs SlideDetail.
 * That coroutine slides the row in, waits until the scroll bar has been still for 3 seconds,
 * slides the row out and clears it. ScrollTo animates the scroll bar, and only one such animation
 * runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RaidUIBuffsView : MonoBehaviour
{
    public RaidUI ui;

    public UIWidget widget;
    public UIWidget groupBuffs;
    public UIScrollView view;
    public UIScrollBar scroll;
    public UIButton btnLeft;
    public UIButton btnRight;

    public UIGrid simple;
    public UIGrid detail;

    public bool isShowDetail;

    Coroutine coDetail;
    Coroutine coScroll;

    public void ShowBoostDetail(Dictionary<string, RaidBuff> buffs)
    {
        // Ignored while a detail view is already open or when there are no buffs. Buffs that have
        // already ended get no icon.
        if (!isShowDetail && buffs.Count > 0)
        {
            isShowDetail = true;
            var unix = GameTime.Instance.ServerUnixForCountDown;
            foreach (var pair in buffs)
            {
                var buff = pair.Value;
                if (buff != null && buff.endTime > unix)
                {
                    CreateIcon(buff);
                }
            }

            detail.repositionNow = true;
            coDetail = StartCoroutine(SlideDetail());
        }
    }

    void CreateIcon(RaidBuff buff)
    {
        GameObject obj = GameObject.Instantiate(ui.prefabBuffIcon);
        obj.transform.parent = detail.transform;
        obj.transform.Reset();

        RaidBuffIcon icon = obj.GetComponent<RaidBuffIcon>();
        icon.Set(buff);
    }

    IEnumerator SlideDetail()
    {
        var elapsed = new WaitForEndOfFrame();

        yield return StartCoroutine(Slide(0, 80));

        ScrollTo(0);
        var start = Time.time;
        var value = scroll.value;
        // The 3-second timer restarts whenever the scroll value changes, so the row stays open
        // while the player is scrolling.
        while (Time.time - start < 3)
        {
            if (scroll.value != value)
            {
                start = Time.time;
                value = scroll.value;
            }
            yield return elapsed;
        }

        ScrollTo(0);
        yield return StartCoroutine(Slide(80, 0));

        // The icons are destroyed only after the slide-out, and then the flag is reset so the
        // detail view can open again.
        Utility.DestroyChildren(detail.transform);
        coDetail = null;
        isShowDetail = false;
    }

    IEnumerator Slide(float from, float to)
    {
        var elapsed = new WaitForEndOfFrame();

        // Moves groupBuffs on y only, from from to to over 0.3 seconds with linear interpolation.
        // It snaps to the end value after the loop in case the last frame fell short.
        groupBuffs.transform.localPosition = new Vector3(-200, from, 0);
        var start = Time.time;
        var over = start + 0.3f;

        while (Time.time < over)
        {
            float t = Mathf.InverseLerp(start, over, Time.time);
            float value = Mathf.Lerp(from, to, t);
            groupBuffs.transform.localPosition = new Vector3(-200, value, 0);

            yield return elapsed;
        }

        groupBuffs.transform.localPosition = new Vector3(-200, to, 0);
    }

    public void ScrollTo(float to)
    {
        // Stops any running scroll animation first, so two animations never fight over the scroll
        // bar.
        if (coScroll != null)
        {
            StopCoroutine(coScroll);
        }

        coScroll = StartCoroutine(Scroll(to));
    }

    IEnumerator Scroll(float to)
    {
        WaitForEndOfFrame elapsed = new WaitForEndOfFrame();

        var f = scroll.value;
        var start = Time.time;
        // The duration is 0.3 seconds per unit of distance, clamped to 0.2 to 0.3 seconds. A move
        // from 1 to 0 takes 0.3 s, and a move from 0.5 to 0.4 (0.03 s) is raised to 0.2 s.
        var over = start + Mathf.Clamp(Mathf.Abs(to - f) * 0.3f, 0.2f, 0.3f);

        while (Time.time < over)
        {
            float t = Mathf.InverseLerp(start, over, Time.time);
            scroll.value = Mathf.Lerp(f, to, t);
            yield return elapsed;
        }

        scroll.value = to;
        coScroll = null;
    }

    public void OnClick_Left()
    {
        // Each arrow click moves the scroll bar by 0.1 of its range.
        ScrollTo(scroll.value - 0.1f);
    }

    public void OnClick_Right()
    {
        ScrollTo(scroll.value + 0.1f);
    }
}
