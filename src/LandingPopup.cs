/*
 * Base class for login popups that fade and scale in on Show and reverse on Hide. After the
 * reverse, Hide restores the shared LoginManager controls.
 */
using System.Collections;
using UnityEngine;

public abstract class LandingPopup : MonoBehaviour
{
    public LoginManager login;
    public TweenAlpha tweenAlpha;
    public TweenScale tweenScale;

    public virtual void Show()
    {
        gameObject.SetActive(true);

        if (tweenAlpha == null)
        {
            // The tweens are created on the first Show and replayed after that, so the show sound
            // plays only on the first call.
            tweenAlpha = TweenAlpha.BeginFrom(gameObject, 0.18f, 0);
        }
        else
        {
            tweenAlpha.PlayForward();
        }

        if (tweenScale == null)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.popup_show_normal);
            tweenScale = TweenScale.BeginFrom(gameObject, 0.18f, Vector3.zero);
        }
        else
        {
            tweenScale.PlayForward();
        }
    }

    public virtual IEnumerator Hide()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.popup_close);
        // Show must have run first so that both tweens exist.
        tweenAlpha.PlayReverse();
        tweenScale.PlayReverse();

        // The 0.2 second wait is slightly longer than the 0.18 second tweens, so the popup is
        // fully hidden before the login controls return.
        yield return new WaitForSeconds(0.2f);

        login.clickedLogin = false;
        if (!login.foundAccount)
        {
            login.LoginButtons.SetActive(true);
        }
        login.ResetObj.SetActive(login.foundAccount);
    }

    public virtual void OnClick_Cancel()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_back);
        StartCoroutine(Hide());
    }
}
