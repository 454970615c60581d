/*
 * Wrap content whose Start destroys children named "GlyphEffect" and then runs the first sort and
 * wrap. It also hooks the scroll panel's clip-move callback to OnMove. Clearing mFirstTime marks
 * that initial setup as done.
 */
using System.Collections.Generic;

public class PetDetailWrapContent : UIWrapContent
{
    void Start()
    {
        // check all child(UI Vertical Set Container)

        UnityEngine.Transform tempTransform = transform;
        List<UnityEngine.Transform> list = new List<UnityEngine.Transform>();

        int nChildCount = transform.childCount;

        // Walking from the last child down means destroying a child never shifts the index of one
        // not yet visited.
        for (int i = nChildCount - 1; i >= 0; --i)
        {
            var child = transform.GetChild(i);

            if (child.name != "GlyphEffect")
            {
                child.SetParent(tempTransform);
            }

            if (child.name == "GlyphEffect")
            {
                NGUITools.Destroy(child.gameObject);
            }
        }

        mTrans = tempTransform;

        {
            SortBasedOnScrollMovement();
            WrapContent();

            if (mScroll != null)
                mScroll.GetComponent<UIPanel>().onClipMove = new UIPanel.OnClippingMoved(OnMove);

            mFirstTime = false;

        }
    }
}
