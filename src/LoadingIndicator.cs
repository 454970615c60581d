/*
 * Shows the icon only after showIconDelay seconds of being enabled, so a load that disables the
 * object sooner never shows it; disabling hides the icon again.
 */
using UnityEngine;
using System.Collections;

public class LoadingIndicator : MonoBehaviour {
    [SerializeField]
    private GameObject IconObj;
    public float showIconDelay = 0.5f;

    void OnEnable()
    {
        StartCoroutine(displayIconAfterDelay());
    }

    void OnDisable()
    {
        StopCoroutine(displayIconAfterDelay());
        IconObj.SetActive(false);
    }

    IEnumerator displayIconAfterDelay()
    {
        Utility.Log("Going to show indicator after " + showIconDelay + " seconds");
        yield return new WaitForSeconds(showIconDelay);
        this.IconObj.SetActive(true);
    }
}
