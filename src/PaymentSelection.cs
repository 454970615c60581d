/*
 * Popup that passes the player's payment store choice to the callback given in Setup and then
 * closes. Each button sends its own value (Google Play, OneStore or Cancel) and closes the popup
 * even when no callback was set.
 */
using UnityEngine;

public class PaymentSelection : PopupPageContainer
{
    private System.Action<PayKit.Payment> _callback;

    public void Setup(System.Action<PayKit.Payment> callback)
    {
        _callback = callback;
    }

    public void OnGooglePlayClicked()
    {
        if (_callback != null)
        {
            _callback(PayKit.Payment.GooglePlay);
        }
        OnClose();
    }

    public void OnOneStoreClicked()
    {
        if (_callback != null)
        {
            _callback(PayKit.Payment.OneStore);
        }
        OnClose();
    }

    public void OnCloseClicked()
    {
        if (_callback != null)
        {
            _callback(PayKit.Payment.Cancel);
        }
        OnClose();
    }
}
