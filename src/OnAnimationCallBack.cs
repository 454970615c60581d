/*
 * Passes each animation event's name, together with this GameObject, to the assigned delegate, or
 * ignores it if no delegate is assigned.
 */
using UnityEngine;

public class OnAnimationCallBack : MonoBehaviour
{
    public delegate void OnAnimationEventDelegate(GameObject sender, string eventName);
    public OnAnimationEventDelegate onAnimationEvent;

    void OnAnimationEvent(string eventName)
    {
        if (onAnimationEvent != null)
        {
            onAnimationEvent(this.gameObject, eventName);
        }
    }
}
