/*
 * Shows a list of pets, a countdown bar and an exit animation for one panel. Set fills the pet
 * slots, SetTime updates the bar, and FadeOut is a coroutine that callers start or yield on.
 */
using System.Collections;
using UnityEngine;

public class AdmissionUI : MonoBehaviour
{
    public UIWidget widget;

    public UIGrid grid;

    public AdmissionPet[] pets;

    public GameObject timer;

    public UISprite timeBar;

    internal void Set(GameEngine_Pet.PetSerializedData_v2[] petList)
    {
        for (int i = 0; i < pets.Length; i++)
        {
            // Slots past petList.Length are hidden, and entries past pets.Length are ignored.
            pets[i].gameObject.SetActive(i < petList.Length);
            if (pets[i].gameObject.activeInHierarchy)
            {
                pets[i].Set(petList[i]);
            }
        }
        grid.repositionNow = true;
    }

    internal void SetTime(float tm)
    {
        if (tm < 0f)
        {
            tm = 0f;
        }
        timer.SetActive(tm > 0f);
        // The bar is the share of Config.coopStartWait left: with a wait of 10 and tm 5 it is half
        // full.
        timeBar.fillAmount = Mathf.Clamp01(tm / Config.coopStartWait);
    }

    internal IEnumerator FadeOut()
    {
        yield return StartCoroutine(Utility.Timer(0.25f, delegate (float t)
        {
            // The grid slides 640 units right over 0.25 seconds, and only then does the second
            // timer fade the widget.
            grid.transform.localPosition = Vector3.LerpUnclamped(Vector3.zero, new Vector3(640f, 0f), t);
        }, true));
        yield return StartCoroutine(Utility.Timer(0.25f, delegate (float t)
        {
            widget.alpha = 1f - t;
        }, true));
    }
}
