/*
 * Wraps a UI widget in a chain of instantiated effect objects and drives their StoryTween
 * animations. Ride picks prefabs by index for this element's target, tears down any current chain
 * with LeaveEffect, then nests each new effect around the previous one, so carrier names the
 * outermost wrapper. Play starts the tweens and waits for the longest delay plus duration.
 * NextStep plays tweens backward before LeaveEffect moves the element out and destroys the chain.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoryElement : MonoBehaviour
{
    public StoryPlayer player;

    public UIWidget widget;

    public GameObject carrier;
    /// <summary>
    /// Tweens of the current chain; cleared only by LeaveEffect, so it matches the objects under
    /// carrier.
    /// </summary>
    public List<StoryTween> effects = new List<StoryTween>();

    public virtual StoryTween.Target element
    {
        get { return StoryTween.Target.Unknown; }
    }

    protected GameObject FindPrefab(List<GameObject> effects, int id)
    {
        // Out-of-range ids, including negatives, and null slots yield null instead of throwing.
        if (id >= 0 && id < effects.Count && effects[id] != null)
        {
            return effects[id];
        }
        return null;
    }

    public virtual System.Collections.IEnumerator Fade(float a, float b, float dur = 0.3f)
    {
        widget.alpha = a;
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        float s = Time.time;
        float e = s + dur;
        float p;
        // With dur of zero or less the loop never runs and alpha jumps straight to b.
        while (Time.time < e)
        {
            p = Mathf.InverseLerp(s, e, Time.time);
            widget.alpha = Mathf.Lerp(a, b, p);
            yield return wait;
        }
        widget.alpha = b;
    }

    public System.Collections.IEnumerator Ride(List<GameObject> effects, params int[] carriers)
    {
        return Ride(effects, new List<int>(carriers));
    }

    public virtual System.Collections.IEnumerator Ride(List<GameObject> effects, List<int> carriers)
    {
        List<GameObject> list = RideEffect(effects, carriers);
        if (list.Count > 0)
        {
            // Teardown happens only when at least one prefab matched, so a ride with no usable ids
            // keeps the current effect.
            LeaveEffect();

            foreach (GameObject effect in list)
            {
                this.effects.Add(RideEffect(effect));
            }

            yield return StartCoroutine(Play(this.effects, true));
        }
    }

    public virtual System.Collections.IEnumerator Play<T>(IEnumerable<T> list, bool forward) where T : StoryTween
    {
        float dur = 0;
        foreach (T tween in list)
        {
            if (forward)
            {
                tween.PlayForward();
                dur = Mathf.Max(dur, tween.delay + tween.duration);
            }
            else if (tween.backIfNext)
            {
                tween.PlayBackward();
                dur = Mathf.Max(dur, tween.delay + tween.duration);
            }
        }
        // If no tween played, dur stays 0 and nothing waits; tweens with delay/duration 0/0.5 and
        // 0.2/0.5 give a 0.7 s wait.
        if (dur.CompareTo(0) > 0)
        {
            yield return new WaitForSeconds(dur);
        }
    }

    public virtual StoryTween RideEffect(int id)
    {
        return RideEffect(player.GetEffect(id));
    }

    public virtual StoryTween RideEffect(GameObject prefab)
    {
        if (prefab != null)
        {
            GameObject effect = GameObject.Instantiate(prefab);

            // Wraps whatever is outermost: the element itself the first time, otherwise the
            // previous effect, so repeated calls add nested layers.
            Transform parent = carrier == null ? transform : carrier.transform;
            effect.transform.parent = parent.parent;
            effect.transform.Reset();
            // Passing true keeps the wrapped object's world position while it moves under the new
            // effect.
            parent.SetParent(effect.transform, true);
            carrier = effect;

            return effect.GetComponent<StoryTween>();
        }
        return null;
    }

    public virtual List<GameObject> RideEffect(List<GameObject> effects, List<int> carriers)
    {
        List<GameObject> list = new List<GameObject>();
        // Walking ids backward means carriers {3, 5} instantiate prefab 5 first, innermost, and
        // prefab 3 last, outermost.
        for (int i = carriers.Count - 1; i >= 0; i--)
        {
            int id = carriers[i];
            GameObject prefab = FindPrefab(effects, id);
            if (prefab != null)
            {
                StoryTween tween = prefab.GetComponent<StoryTween>();
                if (tween != null)
                {
                    // Keeps only non-transition prefabs aimed at this element's target; the base
                    // target is Unknown.
                    if (tween.target == element)
                    {
                        if (!tween.isTransition)
                        {
                            list.Add(prefab);
                        }
                    }
                }
            }
        }
        return list;
    }

    public virtual void LeaveEffect()
    {
        if (carrier != null)
        {
            foreach (StoryTween tween in carrier.GetComponentsInChildren<StoryTween>())
            {
                tween.QuickFinish();
            }
            effects.Clear();
            // The element must leave the chain before DestroyImmediate, which would otherwise
            // destroy it with the carrier.
            transform.parent = carrier.transform.parent;
            transform.Reset();
            GameObject.DestroyImmediate(carrier);
            carrier = null;
        }
    }

    public System.Collections.IEnumerator NextStep()
    {
        if (carrier != null)
        {
            StoryTween[] list = carrier.GetComponentsInChildren<StoryTween>();
            // Backward play only runs tweens flagged backIfNext, and the element stays wrapped
            // until they finish.
            yield return StartCoroutine(Play(list, false));
        }
        LeaveEffect();
    }
}
