/*
 * Runs the welfare page. On appearing, it refreshes each catalog's buttons, keeps the catalogs
 * that have any in availableCatalogs and hides the rest, then passes that count to the slider,
 * whose page callback shows the matching catalog. Switching catalogs runs as a coroutine that
 * hides the grid, pages the old catalog out and the new one in, and resets the scroll view, with
 * the catalog collider off while it runs. Other code sets the time labels through the two update
 * methods.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class WelfarePage : PageControllerBase
{
    public ImageFromFile bgLoader;
    public ImageFromFile topLoader;
    public UISprite bannerMask;

    [Header("- Page Content -")]
    public UIScrollView contentView;
    public UIBetterGrid contentGrid;
	public UIWidget contentWidget;

    [Header("- Bottom Bar -")]
	public UIWidget bottom;

    //references
    public BoxCollider catalogBox;
    public SliderModule sliderModule;

	[Header("- Runtime -")]
	public WelfareSub which;

    public UILabel timeSlotLabel;
    public UILabel timeLeftLabel;

    private Coroutine coChangeSubPage;

    public List<string> catalogImagePaths = new List<string>();
    public List<WelfareSub> catalogs = new List<WelfareSub>();
    /// <summary>
    /// Filled in willAppear, so slider indices refer to positions in this list, not in catalogs.
    /// </summary>
    public List<WelfareSub> availableCatalogs = new List<WelfareSub>();
    
    /// <summary>
    /// didAppear animates the bottom bar only while this holds -1.
    /// </summary>
    public int showing = -1;

    
    public override void pageSignature()
    {
        signature = PageSignature.WelfarePage;
    }
        
    public override IEnumerator willAppear()
    {
        foreach (WelfareSub c in catalogs)
        {
            yield return StartCoroutine(c.updateButtons());

            if (c.displayButtons.Count > 0)
            {
                availableCatalogs.Add(c);
            }
            else

            {
                c.gameObject.SetActive(false);
            }

        }

        sliderModule.Init(availableCatalogs.Count, showPage);


        yield return base.willAppear();
    }

    public override void WillBeBack()
    {
        base.WillBeBack();
        bgLoader.LoadTex();
        topLoader.LoadTex();
    }

    public override void didAppear()
    {
        base.didAppear();

        NavBar.Instance.navBackButton.SetDock(false);
        StartCoroutine(NavBar.Instance.navBackButton.MoveIn());

        if (showing == -1)
        {
            int count = catalogs.Count;
            float delay = 0.2f;
            
            // The bar slides from y -665 to -515 over 0.2 seconds, a rise of 150 units.
            Vector3 hidePos = new Vector3(0, -665, 0);
            Vector3 showPos = new Vector3(0, -515, 0);            

            bottom.transform.localPosition = hidePos;           

            StartCoroutine(Utility.Timer(delay, 
                (float t)=>{
                    bottom.transform.localPosition = Vector3.Lerp(hidePos, showPos, t);
                }));
        }
    }

    private void showPage(int index)
    {
        ShowCatalog(availableCatalogs[index]);
    }

    public override void didDisappear()
    {
        base.didDisappear();

        bgLoader.Unload();
        topLoader.Unload();

        NavBar.Instance.ShowChatButton(true, true);
        StartCoroutine(NavBar.Instance.navBottomBar.MoveIn());
    }    
        
	public void ShowCatalog(WelfareSub sub)
	{
		// Choosing the catalog already shown does nothing. Otherwise any switch in progress is
		// stopped before a new one starts, so only one switch runs at a time.
		if (which != sub)
        {

            if (coChangeSubPage != null)
            {
                StopCoroutine(coChangeSubPage);
                coChangeSubPage = null;
            }

            // The collider stays off until ChangeSubPage finishes, which blocks further taps
            // during the switch. A newer switch that replaces this one turns it back on when it
            // completes.
            catalogBox.enabled = false;
            coChangeSubPage = StartCoroutine(ChangeSubPage(sub));
        }
	}

    private IEnumerator ChangeSubPage(WelfareSub sub)
    {
        
        Utility.showLoadingIndicator(false);

        UIWidget alpha = contentGrid.gameObject.GetComponent<UIWidget>();
        // The grid stays hidden while content is swapped and is shown again at the end.
        alpha.alpha = 0;

        if (which != null)
            yield return StartCoroutine(which.PageOut());

        // which changes only after the old page has finished paging out.
        which = sub;
        yield return StartCoroutine(contentView.reset());
        
        timeSlotLabel.transform.parent.gameObject.SetActive(false);

        if (which != null)        
            yield return StartCoroutine(which.PageIn());


        contentView.restrictWithinPanel = true;
		yield return StartCoroutine(contentView.reset());

		coChangeSubPage = null;
        catalogBox.enabled = true;

        alpha.alpha = 1;
        Utility.hideHalfLoadingIndicator();
    }

	public void TimeSlotLabelUpdate(DateTime startTime, DateTime endTime)
	{
		timeSlotLabel.text = 
			Utility.TimeSlotString(startTime) + "-" +
				Utility.TimeSlotString(endTime);
	}

	public void TimeLeftLabelUpdate(TimeSpan remainTime)
	{
        // A span of exactly zero shows the time-up text. Any other span, negative ones included,
        // is formatted from its whole seconds.
        if (remainTime == TimeSpan.Zero)
        {
            timeLeftLabel.text = Localization.Get("Timeup");
        }
        else
        {
            timeLeftLabel.text =
                Localization.Get("battleBeforeEndTime") +
                    Utility.TimeLeftString((long)remainTime.TotalSeconds);
        }
	}

    public bool HadNewNotification(int index)
    {
        // index refers to availableCatalogs, the same numbering the slider uses.
        return availableCatalogs[index].HadNewNotification();
    }

}
