/*
 * Shows a display widget while this welfare page is open: PageIn runs the base transition first,
 * then moves display under widget, resets its transform and turns it on. PageOut moves it back
 * under this object and hides it before the base exit runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class Welfare_DoubleExp : WelfareSub 
{
    public UIWidget widget;
    public UIWidget display;

    public override string Title
    {
        get { return Localization.Get("welfare_doubleexp"); }
    }

    public override string FileBanner
    {
        get { return "Welfare_TopBG_5.png"; }
    }

    public override string FileCatalog
    {
        get { return "Welfare_5.png"; }
    }

    public override bool IsAvailable()
    {
        return false;
    }

    public override IEnumerator PageIn()
    {
        yield return StartCoroutine(base.PageIn());
        display.transform.parent = widget.transform;
        display.transform.Reset();
        display.gameObject.SetActive(true);
    }

    public override IEnumerator PageOut()
    {
        display.transform.parent = this.transform;
        display.gameObject.SetActive(false);
        return base.PageOut();
    }
}
