/*
 * Base MonoBehaviour for one welfare tab shown inside a WelfarePage. Subclasses supply the title,
 * image file names, availability and notification answers. PageIn clears the page's grid and hides
 * the content view's children. It then runs Init once per instance, starts the title and banner
 * transitions and logs a page view. updateButtons reruns CheckAvail before reading IsAvailable,
 * and UpdateNotification refreshes only the slider banners that map back to this tab.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public abstract class WelfareSub : MonoBehaviour
{
    public bool isDLBanner = false;
    public WelfarePage page;
    public WelfareCatalog catalog;
    public GameObject banner;
    protected bool init = false;
    protected bool isAvail = true;
    public virtual string EventId { get; protected set; }

    #region Methods  
    public virtual string Title { get { return string.Empty; } }
    public virtual string FileBanner { get {return string.Empty;} }
    public virtual string FileCatalog { get { return string.Empty; } }
    /// <summary>
    /// Both the banner and the catalog image must exist under the persistent menu/Welfare folder;
    /// either one missing gives false.
    /// </summary>
    public virtual bool FileExist()
    {
        var menuPath = Config.PersistentAssetsDirectory + "/menu/Welfare";
        return File.Exists(menuPath + "/Banner/" + FileBanner) && File.Exists(menuPath + "/Catalog/" + FileCatalog);
    }
    public virtual bool IsAvailable(){
        return isAvail;
    }
    public virtual IEnumerator PageIn()
    {           
        Utility.DestroyChildren(page.contentGrid.transform);

        for (int i = 0; i < page.contentView.transform.childCount; i++)
            page.contentView.transform.GetChild(i).gameObject.SetActive(false);

        // init is set before Init is awaited, so a second PageIn started during the first Init
        // does not run Init again.
        if ( !init )
        {
            init = true;
            yield return StartCoroutine(Init());
        }

        // These coroutines are started but not awaited, so PageIn finishes while the title and
        // banner are still animating.
        StartCoroutine(ChangeTitle());
        StartCoroutine(ChangeBanner());

		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["Name"] = Title;
		UserActivityStream.Instance.ViewPage("WelfareDetail_" + Title);
    }

    public virtual IEnumerator PageOut()
    {
        yield return null;
    }
    
    protected virtual IEnumerator Init()
    {
        yield return null;
    }

	protected internal virtual IEnumerator CheckAvail()
    {
		yield return null;
    }

    /// <summary>
    /// Sets the page title at once, then slides the nav bar title out, swaps its text and slides it
    /// back in.
    /// </summary>
    private IEnumerator ChangeTitle()
    { 
        page.Title = Title;

        NavTitleBar navTitleBar = NavBar.Instance.navTitleBar;
        yield return StartCoroutine(navTitleBar.MoveOut());
        navTitleBar.SetTitle(Title);
        yield return StartCoroutine(navTitleBar.MoveIn());
    }

    private IEnumerator ChangeBanner() 
    { 
        // Fades the banner mask in over 0.2 seconds, swaps the texture while it is covered, then
        // fades the mask back out.
        yield return StartCoroutine(Utility.Timer(0.2f, delegate(float t) { page.bannerMask.alpha = t; }));

        // A downloaded banner passes FileBanner to the loader unchanged; otherwise the name is
        // joined to the bundled Banner folder path.
        if(isDLBanner)
            page.topLoader.LoadTex(FileBanner);
        else
            page.topLoader.LoadTex("/menu/Welfare/Banner/" + FileBanner);

        yield return StartCoroutine(Utility.Timer(0.2f, delegate(float t) { page.bannerMask.alpha = 1 - t; }));
    }
    /// <summary>
    /// The catalog buttons shown for this tab: its own catalog while the tab is available, none
    /// otherwise. Filled by updateButtons.
    /// </summary>
    public List<WelfareCatalog> displayButtons = new List<WelfareCatalog>();

    /// <summary>
    /// Checks availability again, then rebuilds displayButtons.
    /// </summary>
    public IEnumerator updateButtons()
    {
        // CheckAvail runs first so that IsAvailable reads fresh state.
        yield return StartCoroutine(CheckAvail());
        displayButtons.Clear();
        if (IsAvailable())
        {
            displayButtons.Add(catalog);
        }
    }

    /// <summary>
    /// The base tab never reports a notification.
    /// </summary>
    public virtual bool HadNewNotification() { return false; }
    public void UpdateNotification()
    {
        foreach (SliderBanner banner in page.sliderModule.bannerList)
        {
            var i = banner.bannerIndex;
            // Banner indices wrap by the catalog count, e.g. count 3 and bannerIndex 7 gives 7-3-3
            // = 1, before indexing availableCatalogs.
            while (i >= page.catalogImagePaths.Count)
            {
                i -= page.catalogImagePaths.Count;
            }
            if (page.availableCatalogs[i] == this)
            {
                banner.UpdateNotification();
            }
        }
    }

    public virtual bool IsNewEvent() { return false; }

    #endregion
}
