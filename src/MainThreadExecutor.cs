/*
 * Runs registered callbacks once per frame from a component that is created on demand and kept
 * across scenes: the first read of instance builds the object, Start keeps it through loads, and
 * Update invokes the subscribed actions in order.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class MainThreadExecutor : MonoBehaviour
{
    private static MainThreadExecutor _executor = null;

    public static MainThreadExecutor instance
    {
        get
        {
            // A destroyed component also compares equal to null here, so a new object is created
            // in its place.
            if (_executor == null)
            {
                var executorObject = new GameObject("MainThreadExecutor");
                _executor = executorObject.AddComponent<MainThreadExecutor>();
            }

            return _executor;
        }
    }


    private Action updateActions;

    public void SubscribeUpdate(Action updateAction)
    {
        // Adding the same action twice makes it run twice per frame, and each removal drops one
        // occurrence.
        updateActions += updateAction;
    }

    public void UnSubscribeUpdate(Action updateAction)
    {
        updateActions -= updateAction;
    }


    void Start()
    {
        DontDestroyOnLoad(gameObject);
    }

    private IEnumerator GCEverySeconds(float seconds)
    {
        while (true)
        {
            yield return new WaitForSeconds(seconds);
            System.GC.Collect();
        }        
    }

    void Update()
    {
        if (updateActions != null)
        {
            updateActions();
        }
    }
}
