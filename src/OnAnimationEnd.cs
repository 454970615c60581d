/*
 * Runs the optional end callback when the animation-end event fires, then destroys this
 * GameObject.
 */
using UnityEngine;
using System.Collections;

public class OnAnimationEnd : MonoBehaviour
{
    public delegate void OnAnimationEndDelegate();
    public OnAnimationEndDelegate onAnimationEnd;

    public void OnAnimationEndEvent()
    {
        if (onAnimationEnd != null)
        {
            onAnimationEnd();
        }

        Destroy(this.gameObject);

        StartCoroutine(destroyAfterDelay());
    }

    IEnumerator destroyAfterDelay()
    {
        yield return new WaitForSeconds(1);
        // Unity treats a destroyed object as false here, so Destroy runs again only if the object
        // still exists.
        if (this.gameObject)
        {
            Destroy(this.gameObject);

        }
    }
}
