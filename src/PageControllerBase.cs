using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Base for every UI page; subclasses must implement pageSignature, which Awake calls once
/// whichever UI root lookup path is taken.
/// </summary>
public abstract class PageControllerBase : MonoBehaviour
{
	public enum contentFitType
	{
		fitWidth = 0,
		fitHeight,
		full,
		fixedAspect,
	}
	protected PageSignature signature;
	public PageSignature Signature
	{
		get { return signature; }
	}
	
	public enum PageContentType
	{
		NavigationPage = 0,
		NormalPage,
	}
    
    [SerializeField] protected NavBar.NavBarMode startupUIMode;
	public NavBar.NavBarMode StartupUIMode { get {return startupUIMode;} set{startupUIMode = value;} }
    
    [SerializeField] protected NavBar.TtileBarUIMode startupTitleUIMode;
	public NavBar.TtileBarUIMode StartupTitleUIMode { get{return startupTitleUIMode;} }
	
	[SerializeField] protected NavBar.BackButtonUIMode backButtonUIMode;
	public NavBar.BackButtonUIMode BackButtonUIMode { get {return backButtonUIMode;} set{backButtonUIMode = value;} }
    
	public PagesManagerLayerMaskColor TransitionMaskColor;
    
    
    public bool isSkipPageAnimation = false;
    public bool needUnLoadUnuseAsset = false; //when transition pages, unload unuse asset
    
    public bool pageMoveIn = true; //page in when init;
    
    public bool destroyWhenPop = true;
    //------------------------------------------------------
	
	protected string title;
	public string Title {
		get {return title;}
		set {
			title = value;			
			NavBar.Instance.TitleLabel.text = title;
		}
	}
	
	[SerializeField] protected bool isRootPage = false;
    //------------------------------------------------------	
	
	public Action backButtonHandler;
	
	[HideInInspector]
	public PagesManager pageManager;
	
	public UIPanel ContentPanel;
	[SerializeField] protected UI2DSprite bgSprite;
	
	private GameObject rootObj;
	private UIRoot root;

	public void SetSignature(PageSignature signature)
	{
		this.signature = signature;
	}
	public bool IsRootPage
	{
		get {return isRootPage;}
		set {isRootPage = value;}
	}
	
	public bool alreadyAppear = false;
	
	public abstract void pageSignature();

	protected PageControllerBase ()
	{
	}
	
	/// <summary>
	/// Prefers the scene controller's UIRoot and only searches for "UI Root" by name when no
	/// controller exists, so rootObj stays null in the usual case.
	/// </summary>
	public virtual void Awake()
	{
        if(MainSceneController.Instance != null)
        {
            this.root = MainSceneController.Instance.uiRoot;
        }else{
            this.rootObj = GameObject.Find("UI Root");
        }
		
		if(this.root == null && this.rootObj != null)
		{
			this.root = this.rootObj.GetComponentInParent<UIRoot>();
		}
		
		// The 640 clip width is only applied when the root was found by name, because that path is
		// the only one that has a root panel to read the height from.
		if(this.rootObj)
		{
			UIPanel rootPanel = this.rootObj.GetComponent<UIPanel>();
			
			UIPanel mainPanel = this.gameObject.GetComponent<UIPanel>();
			// Assumes both this object and the root object carry a UIPanel; without one this line
			// throws before pageSignature runs.
			mainPanel.baseClipRegion = new Vector4(0,0,640,rootPanel.height);
            this.pageSignature();
		}else{
			this.pageSignature();
		}
	}
	
	public virtual void Start()
	{
		Utility.Trace("[" + this.name + "] change NavBar UI Mode to :" +  StartupUIMode.ToString());
	}
	
	private void OnEnable()
	{
		if(this.ContentPanel != null)
		{
			this.ContentPanel.gameObject.SetActive(true);
		}
	}
	
	public virtual void Update()
	{
	}
	
	//Use back to close this page
	public virtual bool canCloseThisPage()
	{
		return true;
	}

	//call when this page will be destroy
	public virtual void PreDestroy()
	{
		
	}

	//call before the page will be actived, and call again , If the page was hidden by [hidePage] and now active again.
	public virtual IEnumerator willAppear() {
		
		// A page hidden earlier is reactivated here, so willAppear can be awaited again after
		// hidePage without the caller reactivating it.
		if(!gameObject.activeSelf) {
			gameObject.SetActive(true);
		}
		
		yield return StartCoroutine(this.loading());
	}
    
    //---------------------------------
    //	Will Be back from the real back button
	public virtual void WillBeBack()
	{
		// Root pages hide the back button; every other page shows it using its own
		// BackButtonUIMode.
		NavBar.Instance.SetNavigateMode(this.IsRootPage ? NavBar.NavigateMode.RootPage : NavBar.NavigateMode.NavigationPage,this.BackButtonUIMode);
		NavBar.Instance.SetUIMode(startupUIMode,true);
	}

	/// <summary>
	/// Function of title bar callback
	/// In order to avoid it stops callback function, we putting this two function here.
	/// Which allow page decide how to sync the navTitleBar function to page.
	/// </summary>
	
	public virtual void TitleBarBeforeIn()
	{
		NavTitleBar titleBar = NavBar.Instance.navTitleBar;
		titleBar.leftBtn.button.gameObject.SetActive(false);
		titleBar.sortBtn.button.gameObject.SetActive(false);
	}

	public virtual void TitleBarBeforeOut()
	{
	}
	
	public virtual void TitleBarAfterIn()
	{
	}

	/// <summary>
	/// Resets the title bar to hide all function buttons on exit so the next page does not inherit
	/// this page's buttons.
	/// </summary>
	public virtual void TitleBarAfterOut()
	{
		//reset it when we out of the page
        NavBar.Instance.setupTitleBarMode(
            NavBar.TtileBarUIMode._0HiddenAllFunButton ,
            null,
            string.Empty,
            true);
	}
    //----------------------------------------
	
	//call after willAppear
	public virtual void didAppear()
	{
		this.alreadyAppear = true;
	}

	//call before willDisappear, in case you need save.
	public virtual void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
	{
	}

	//call when willDisappear, all object by current screen would be destory.
	public virtual void didDisappear()
	{
		this.alreadyAppear = false;
	}
	
	//loading function.
	protected virtual IEnumerator loading()
	{
		yield break;
	}
	
	public virtual void restorePageActionImplementation() {
		
	}

    
	//Handle func, Please return true if function stop further process, otherwise return false.	
	public virtual bool HandleHwBack()
	{
		return false;
	}
	
	
	/// <summary>
	/// Resizes the content panel , Using a RectOffset to defined the range.
	/// </summary>
	/// <param name='offsetZone'>
	/// Offset zone contain top bottom left and right, each value is the space it occupied in the unit of real pixel
	/// </param>
	/// <param name='fitType'>
	/// Resize with fix width or fix height
	/// </param>
	protected virtual void resizeContentPanel(RectOffset offsetZone, contentFitType fitType)
	{
		// Retries the root lookup because this can run before Awake; when only the named object is
		// found, root stays null and the resize is skipped.
		if(this.root == null){
            if(MainSceneController.Instance != null)
            {
                this.root = MainSceneController.Instance.uiRoot;
            }else{
                this.rootObj = GameObject.Find("UI Root");
            }
			if(this.root == null)
			{
				return;
			}
		}
		
		/*
		 * Calculate the desired area after remove all the offsetZone
		 */
		float calcWidth;
		float calcHeight;
		// Height uses activeHeight but width uses manualWidth, so the width is the configured
		// design width rather than the scaled screen width.
		calcHeight = this.root.activeHeight - (offsetZone.top + offsetZone.bottom);		
		calcWidth = this.root.manualWidth - (offsetZone.left + offsetZone.right);
		
		/*
		 * Calculate which value should be used and fix the orthoMode 
		 */
		float currentAspect = calcWidth/calcHeight;
		// If the content panel is 0 high this aspect is infinite or NaN and the fit branches below
		// give no usable size.
		float contentAspect = this.ContentPanel.width / this.ContentPanel.height;

		switch(fitType)
		{
		case contentFitType.fixedAspect:
			// For example, a 640x900 area with content 640x1136 gives 0.71 < 0.56 false, so width
			// becomes 900 * 0.56, about 507.
			if(currentAspect < contentAspect)
			{
				//width is the bottle necker
				calcHeight = (calcWidth) / contentAspect;
			}else{
				//height is the bottle necker
				calcWidth = calcHeight * contentAspect;
			}
			break;
		case contentFitType.fitWidth:
			float fixWidthAssumedHeight = (calcWidth) / contentAspect;
			// fitWidth only ever shrinks the height so that content scaled to the full width fits;
			// fitHeight mirrors this for the width.
			if(fixWidthAssumedHeight < calcHeight)
			{
				calcHeight = fixWidthAssumedHeight;
			}
			break;
		case contentFitType.fitHeight:
			float fixHeightAssumedWidth = calcHeight * contentAspect;
			if(fixHeightAssumedWidth < calcWidth)
			{
				calcWidth = fixHeightAssumedWidth;
			}
			break;
		}
		
		/*
		 * Adjust the panel according to the value it has changed
		 */
		this.ContentPanel.clipping = UIDrawCall.Clipping.ConstrainButDontClip;

		// The content is shifted by half the top/bottom offset difference and grown by a few
		// pixels so it overlaps the bars without a visible seam.
		this.ContentPanel.SetRect(0,
                                  (offsetZone.bottom-offsetZone.top)/2 - 3,
                                  calcWidth + 6,
                                  calcHeight + 3);	


		if(this.bgSprite != null){
			calcHeight = this.root.activeHeight;		
			calcWidth = this.root.manualWidth;
			currentAspect = calcWidth/calcHeight;
			
			float bgSpriteAspect = this.bgSprite.width*1f / this.bgSprite.height;

			// The background does the reverse of the content: it scales to cover the whole root
			// area, cropping overflow, instead of fitting inside it.
			if(currentAspect > bgSpriteAspect)
			{
				//width is the bottle necker
				calcHeight = (calcWidth) / bgSpriteAspect;
			}else{
				//height is the bottle necker
				calcWidth = calcHeight * bgSpriteAspect;
			}
			
			// The extra 6 pixels cover rounding lost by the int cast at the edges.
			this.bgSprite.width = (int)calcWidth+ 6;
			this.bgSprite.height = (int)calcHeight+ 6;
			
			this.bgSprite.transform.localPosition = Vector3.zero;
		}
	}
}
