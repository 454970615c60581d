/*
 * Shows whose turn it is in a co-op match. Either the player's own banner is shown, or a member
 * banner counts the turns left until the player's turn. ShowMemberTurn slides the member banner in
 * the first time and plays a number effect when the count drops. ShowMyTurn plays the own banner's
 * tween and slides the member banner out. Each animation is a coroutine timed with Time.time that
 * sets its end values after the loop.
 */
using System.Collections;
using UnityEngine;

public class CoopNotice : MonoBehaviour
{
    public UIWidget uiMyTurn;

    public UIWidget uiMemberTurn;

    public Transform uiMemberOffset;

    public UILabel turnRemainToMe;

    public UILabel effect;

    /// <summary>
    /// This is the last count shown, and ShowMemberTurn compares against it to decide whether the
    /// count dropped.
    /// </summary>
    public int remain;

    public AnimationCurve moveInCurve;

    public AnimationCurve moveOutCurve;

    public void Hide()
    {
        if (uiMyTurn != null)
        {
            uiMyTurn.gameObject.SetActive(false);
        }
        if (uiMemberTurn != null)
        {
            uiMemberTurn.gameObject.SetActive(false);
        }
    }

    public void ShowMyTurn()
    {
        uiMyTurn.gameObject.SetActive(true);
        TweenPosition component = uiMyTurn.GetComponent<TweenPosition>();
        if (component != null)
        {
            component.ResetToBeginning();
            component.PlayForward();
        }
        // StartCoroutine can't run on an inactive object, so the slide-out is skipped while this
        // notice is hidden.
        if (base.gameObject.activeInHierarchy)
        {
            StartCoroutine(BannerMoveOut());
        }
    }

    public void ShowMemberTurn(int turnToMe = 1)
    {
        // Both flags are read before the banners and remain change, because those steps would hide
        // the true earlier state.
        bool wasHidden = !uiMemberTurn.gameObject.activeInHierarchy;
        bool turnDecreased = turnToMe < remain;
        uiMyTurn.gameObject.SetActive(false);
        uiMemberTurn.gameObject.SetActive(true);
        remain = turnToMe;
        if (wasHidden)
        {
            // On first show the label is set at once. Later drops update it only when TextEffect
            // ends, and a count that rises or stays the same changes remain but not the label.
            turnRemainToMe.text = turnToMe.ToString();
            if (base.gameObject.activeInHierarchy)
            {
                StartCoroutine(BannerMoveIn());
            }
        }
        else if ((turnDecreased && base.gameObject.activeInHierarchy))
        {
            StartCoroutine(TextEffect(turnToMe));
        }
    }

    private IEnumerator BannerMoveIn()
    {
        Vector3 to = new Vector3(-300f, 0f);
        Vector3 from = Vector3.zero;
        // The banner starts 300 units left and fully transparent. Over 0.3 seconds alpha rises
        // linearly while position follows moveInCurve.
        uiMemberOffset.localPosition = to;
        uiMemberTurn.alpha = 0f;
        WaitForEndOfFrame eof = new WaitForEndOfFrame();
        float start = Time.time;
        float end = start + 0.3f;
        while (Time.time.CompareTo(end) < 0)
        {
            float pos = Mathf.Clamp01(Mathf.InverseLerp(start, end, Time.time));
            uiMemberTurn.alpha = pos;
            pos = moveInCurve.Evaluate(pos);
            uiMemberOffset.localPosition = Vector3.Lerp(to, from, pos);
            yield return eof;
        }
        uiMemberTurn.alpha = 1f;
        uiMemberOffset.localPosition = from;
    }

    private IEnumerator BannerMoveOut()
    {
        Vector3 from = Vector3.zero;
        Vector3 to = new Vector3(-300f, 0f);
        uiMemberOffset.localPosition = from;
        uiMemberTurn.alpha = 1f;
        WaitForEndOfFrame eof = new WaitForEndOfFrame();
        float start = Time.time;
        float end = start + 0.3f;
        // When the loop ends, the banner is hidden. A later ShowMemberTurn then sees it as hidden
        // and slides it in again.
        while (Time.time.CompareTo(end) < 0)
        {
            float pos = Mathf.Clamp01(Mathf.InverseLerp(start, end, Time.time));
            uiMemberTurn.alpha = 1f - pos;
            pos = moveOutCurve.Evaluate(pos);
            uiMemberOffset.localPosition = Vector3.Lerp(from, to, pos);
            yield return eof;
        }
        uiMemberTurn.alpha = 0f;
        uiMemberTurn.gameObject.SetActive(false);
    }

    private IEnumerator TextEffect(int turn)
    {
        effect.text = turn.ToString();
        effect.alpha = 0f;
        effect.gameObject.SetActive(true);
        WaitForEndOfFrame eof = new WaitForEndOfFrame();
        float start = Time.time;
        float end = start + 0.5f;
        while (Time.time.CompareTo(end) < 0)
        {
            float pos = Mathf.Clamp01(Mathf.InverseLerp(start, end, Time.time));
            effect.alpha = pos;
            turnRemainToMe.alpha = 1f - pos;
            // The new number fades in and shrinks from 1.2 times its size to 1 while the old label
            // fades out. At the end the label takes the new number and full alpha.
            effect.transform.localScale = Vector3.Lerp(new Vector3(1.2f, 1.2f, 1f), Vector3.one, pos);
            yield return eof;
        }
        effect.gameObject.SetActive(false);
        turnRemainToMe.text = turn.ToString();
        turnRemainToMe.alpha = 1f;
    }
}
