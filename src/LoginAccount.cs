/*
 * Login popup whose Hide also clears the typed username and password and deactivates the popup.
 */
using System.Collections;
using UnityEngine;

public class LoginAccount : LandingPopup
{
    #region Scene Refs
    public UIInput username;
    public UIInput passowrd;
    #endregion

    public override IEnumerator Hide()
    {
        // An inactive popup is skipped.
        if (gameObject.activeInHierarchy)
        {
            yield return StartCoroutine(base.Hide());

            username.value = string.Empty;
            passowrd.value = string.Empty;

            gameObject.SetActive(false);
        }
    }
}
