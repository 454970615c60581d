/*
 * Sets fixed upper and lower slide positions for the chat button and records whether it sits at
 * the screen bottom.
 */
using UnityEngine;

public class NavChatButton : NavTweenSlide
{
    public UIWidget widget;


    public override void SetDock(bool onBottom = false)
    {
        var target = MainSceneController.Instance.ScreenAnchor.BottomRight.transform;

        Vector3 pos = transform.position;

        posUpIn = new Vector3(435f, -428, 0);
        posUpOut = new Vector3(320f, -428, 0);
        posDnIn = new Vector3(435f, -533, 0);
        posDnOut = new Vector3(320f, -533, 0);

        transform.position = pos;

        // posA and posB keep any nonzero value from an earlier call; only a zero one falls back to
        // the upper pair.
        if (posA == Vector3.zero)
            posA = posUpIn;
        if (posB == Vector3.zero)
            posB = posUpOut;

        isOnScreenBottom = onBottom;
    }
}
