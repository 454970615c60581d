/*
 * Static factories load an alert prefab from Resources and add it under one shared alert panel.
 * That panel is created once under the UI root and kept in static fields. The factories fill in
 * the title, message and size, then return the alert inactive, with alpha 0 and a full-screen
 * collider. The caller may set more fields, then calls Show or ShowUnlock, which activate the
 * alert, set its size and render order, and run openPopup. That coroutine scales the board up and,
 * after 0.18 seconds, starts any auto-confirm countdown and fires the callback. Close runs
 * closePopup, which shrinks and hides the alert and turns the shared panel off once no active
 * alert remains under it.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EpisodeAlert : MonoBehaviour
{
	public static string ConfirmButtonTemplate = "EpisodeAlert-Button-Confirm";
    public static string CancelButtonTemplate = "EpisodeAlert-Button-Cancel";

	public enum Layout { HORIZONTAL, VERTICAL }

    /// <summary>
    /// All alerts share these statics: CreatePanel builds the panel object once, every alert is
    /// parented under it, and CloseAll searches its children.
    /// </summary>
    public static GameObject uiPanelObj;
    public static UIPanel uiPanel;
    /// <summary>
    /// A second UIPanel that CreatePanel creates as a child of the shared panel object, with depth
    /// and sorting order 11000.
    /// </summary>
    public static UIPanel uiAPIPanel;

    private static string panelName = "EpisodeAlert-Panel";
    
    // scene layout
    public UISprite titleBadge;
    public UILabel titleLabel;
    public UILabel messageLabel;
    public UILabel headingLabel;
    public List<UILabel> conditionLabels;
    public List<UILabel> conditionProgressLabels;
    public List<UISprite> conditionTicks;
    public List<UISprite> consitionMasks;
    public UILabel costLabel;
    public UIGrid table;    

    public UIWidget blackBG;
    public UISprite border;
    public UIButton buttonConfirm;
    public UIButton buttonCancel;
    public UIScrollModule scrollModule;
    
	[SerializeField]
	protected UIWidget pageBoard;
    public BoxCollider touchBlocker;
    
    // general
	public Layout layout = Layout.HORIZONTAL;
    /// <summary>
    /// Base depth used by Reorder and ShowUnlock; ShowUnlock adds 50 for each active alert under
    /// the panel.
    /// </summary>
    public int startDepth = 800;
    /// <summary>
    /// Only x is used, truncated to int, as the left and right inset for table children in the
    /// vertical layout.
    /// </summary>
    public Vector2 padding = new Vector2(0f,0f);
    /// <summary>
    /// Container size seen by the last Resize; anchors are reassigned only when this changes.
    /// </summary>
    public Vector2 lastScreenSize;
    public string title;
    public string message;
    public UIPanel panel;
    /// <summary>
    /// Copied from the factory arguments and applied to the root widget by Resize.
    /// </summary>
    public int width = 0;
    public int height = 0;
    
    public AssetIconModule m_AssetIcon;
    public string consume;
	/// <summary>
	/// Read in Start to build the costLabel text and colour.
	/// </summary>
	public int cost;
	/// <summary>
	/// Both strings are set by createUnlock; after already carries its colour markup.
	/// </summary>
	public string before;
	public string after;
	public RewardIconController rewardIcon	;
	public ImageFromFile itemIcon;
	public BoxCollider panelBox;

    /// <summary>
    /// Stored by Show or ShowUnlock and invoked at the end of openPopup.
    /// </summary>
    protected EventDelegate.Callback _onPopupFinished;
	/// <summary>
	/// An absolute Time.time deadline set by AddAutoConfirm; 0 means no countdown.
	/// </summary>
	protected float autoConfirmTime = 0;

	/// <summary>
	/// If no collider is assigned, adds a 4096 by 4096 BoxCollider to this object first, so
	/// enabling it covers the screen and catches touches meant for UI behind the alert.
	/// </summary>
	public void TouchBlocker (bool enable)
	{
		if (touchBlocker == null) {
			touchBlocker = gameObject.AddComponent<BoxCollider> ();
			touchBlocker.size = new Vector3 (4096, 4096, 1);

		}
		if (touchBlocker != null) {
			touchBlocker.enabled = enable;
		}
		
	}
	
	/// <summary>
	/// GetComponentsInChildren without the include-inactive flag skips hidden alerts, so only
	/// alerts that are showing are closed here.
	/// </summary>
	public static void CloseAll(bool destroyOnClose = false){
        if(uiPanelObj != null){
           EpisodeAlert[] comps = uiPanelObj.GetComponentsInChildren<EpisodeAlert>();
           foreach(EpisodeAlert comp in comps){
               comp.Close(destroyOnClose);
           }
        }
	}
	
    /// <summary>
    /// Returns null when no UIRoot is found or the panel can't be obtained; a non-null template
    /// replaces the default prefab path.
    /// </summary>
    public static EpisodeAlert create(string title, string message = "", Layout layout = Layout.HORIZONTAL, int width = 550, int height = 400, string template = null)
    {
        string alertTemplate = "Prefabs/Pages UI/Epsiode/EpisodeAlert";


        if(layout == Layout.VERTICAL)
            alertTemplate = "Prefabs/Pages UI/Epsiode/EpisodeAlert";

		if(template != null)
			alertTemplate = template;

        UIRoot root = GetUIRoot();

		if (root != null) 
        {
			// The panel is created on the first call and reused on later calls.
			if(uiPanel == null){
            	uiPanel = CreatePanel(root);
			}

            if (uiPanel != null)
            {
                uiPanel.enabled = true;
                uiPanel.name = EpisodeAlert.panelName;

                // set on top layers
                uiPanel.depth = (int)MessageDepth.MessageBox;
                uiPanel.sortingOrder = (int)MessageDepth.MessageBox;

                EpisodeAlert alertScreen = EpisodeAlert.Instantiate(alertTemplate, uiPanel);
                alertScreen.transform.Reset();


                // Alpha stays 0 until openPopup sets it to 1, so the alert stays invisible even if
                // it is activated early.
                alertScreen.GetComponent<UIWidget>().alpha = 0f;
                alertScreen.title = title;
                alertScreen.message = message;
                alertScreen.layout = layout;
                alertScreen.panel = uiPanel;
                alertScreen.width = width;
                alertScreen.height = height;

                Utility.UpgradeBundleAtlas(alertScreen.transform, true);

                // Falls back to the collider on the prefab root, which is the one Block resizes.
                if(alertScreen.touchBlocker == null){
                    alertScreen.touchBlocker = alertScreen.GetComponent<BoxCollider>();
                }

                if(alertScreen.titleBadge != null){
                    // The badge is hidden when the title is null or empty.
                    alertScreen.titleBadge.gameObject.SetActive(!string.IsNullOrEmpty(title));
                }

                // Hiding here means Start, which writes the labels, runs only after Show, so
                // fields set between create and Show still appear.
                alertScreen.Hide();
                alertScreen.Block();

                return alertScreen;
            }
        
        }
        else
        {
            Debug.Log("EpisodeAlert Warning! UIRoot script not found");
        }

		return null;
	}

    /// <summary>
    /// Uses the same flow as create with a fixed scroll-view template name and a default height of
    /// 700; unlike create, it does not fill touchBlocker from the prefab's collider.
    /// </summary>
    public static EpisodeAlert CreateWithScrollView(string title, string message = "", Layout layout = Layout.HORIZONTAL, int width = 550, int height = 700, string template = null)
    {
        string alertTemplate = "EpisodeAlert-ScrollView-Template";

        UIRoot root = GetUIRoot();

        if (root != null) 
        {
            if(uiPanel == null){
                uiPanel = CreatePanel(root);
            }

            if (uiPanel != null)
            {
                uiPanel.enabled = true;
                uiPanel.name = EpisodeAlert.panelName;

                // set on top layers
                uiPanel.depth = (int)MessageDepth.MessageBox;
                uiPanel.sortingOrder = (int)MessageDepth.MessageBox;

                EpisodeAlert alertScreen = EpisodeAlert.Instantiate(alertTemplate, uiPanel);
                alertScreen.transform.Reset();


                alertScreen.GetComponent<UIWidget>().alpha = 0f;
                alertScreen.title = title;
                alertScreen.message = message;
                alertScreen.layout = layout;
                alertScreen.panel = uiPanel;
                alertScreen.width = width;
                alertScreen.height = height;

                Utility.UpgradeBundleAtlas(alertScreen.transform, true);

                if(alertScreen.titleBadge != null){
                    alertScreen.titleBadge.gameObject.SetActive(!string.IsNullOrEmpty(title));
                }

                alertScreen.Hide();
                alertScreen.Block();

                return alertScreen;
            }

        }
        else
        {
            Debug.Log("EpisodeAlert Warning! UIRoot script not found");
        }

        return null;
    }


    /// <summary>
    /// For Item costs, returns null when the player holds the item with quantity 0 or less, and
    /// otherwise takes its icon path. Items missing from the dictionary, and all other asset types,
    /// keep an empty path and use the asset icon module instead.
    /// </summary>
    public static EpisodeAlert createConfirm(string title, RewardType assetType, int cost,  string message, string assetID)
	{
		string iconPath = string.Empty;
	
		if(assetType == RewardType.Item)
		{
			PlayerData playerData = MainGameController.RunningGame.playerInfo;
			if(playerData.itemDict.ContainsKey(assetID)) 
			{	
				ItemData itemData = playerData.itemDict[assetID];
				if(itemData.ItemQTY <= 0)
					return null;

				iconPath = itemData.ItemIconPath;
			}				
		}

        EpisodeAlert alert = EpisodeAlert.create(title, message, Layout.HORIZONTAL, 550, 338, "EpisodeAlert-Confirm-Template"); // Create alert
        
		if (alert != null)
		{
            // The asset icon is shown only when no item icon path was found; otherwise it is
            // hidden and the item texture is loaded from file.
            bool showAssetIcon = string.IsNullOrEmpty(iconPath);
			if(alert.m_AssetIcon != null)
			{
				alert.m_AssetIcon.gameObject.SetActive(showAssetIcon);
				if(showAssetIcon)
				{
					alert.m_AssetIcon.AssetType = assetType;
					alert.m_AssetIcon.AssetID = assetID;
				}
			}

			if(!string.IsNullOrEmpty(iconPath))
			{
				alert.itemIcon.gameObject.SetActive(true);
				alert.itemIcon.filePath = iconPath;
				alert.itemIcon.LoadTex();
			}

			// Start later turns cost into the costLabel text.
			alert.cost = cost;
			alert.consume = Localization.Get("consume") + ": ";
			return alert;
		}
		return null;
	}

    /// <summary>
    /// Prefers the main scene controller's root and falls back to a scene-wide search, which may
    /// return null.
    /// </summary>
    public static UIRoot GetUIRoot()
    {
        if(MainSceneController.Instance != null)
            return MainSceneController.Instance.uiRoot;

        return GameObject.FindObjectOfType(typeof(UIRoot)) as UIRoot;
    }


	/// <summary>
	/// Example: after 5 shows "5" in light green, after 0 shows "0" in light red, and after -3 also
	/// shows "0" in light red.
	/// </summary>
	public static EpisodeAlert createUnlock(string title, RewardData costData, string message, int before, int after)
	{
        EpisodeAlert alert = EpisodeAlert.create(title, message, Layout.HORIZONTAL, 562, 426, "EpisodeAlert-Unlock-Template"); // Create alert

		if (alert != null)
		{
			if(alert.rewardIcon != null)
			{
				alert.rewardIcon.SetupRewardData (costData);
				alert.rewardIcon.setDepth (240);
			}

			alert.before = before+ string.Empty;
			alert.after = Converter.ColorString((after >= 0 ? after.ToString() : "0"), after <= 0 ? EColor.LIGHT_RED : EColor.LIGHT_GREEN);
			return alert;
		}
		return null;
	}
	
	// -----
	// Use this function to add UI elements into AlertScreen // table // grid
	// -----
	public T Add<T>(string template) where T : Component
	{
		// Logs and returns null when the prefab can't be loaded.
		GameObject go = Resources.Load(template) as GameObject;

		if (go == null)
        {
			Debug.Log("! NGUI-Alert Warning cannot load: " + template);
        }
		else
			return Add<T>(go);

		return null;
	}
	
	/// <summary>
	/// Parents a copy under the table and sets the cell width to 230. It passes 230 to
	/// AddRenderOrder for a root widget and moves that widget to z -100, then returns T from the
	/// new object's root.
	/// </summary>
	public T Add<T>(GameObject go) where T : Component
	{
		GameObject goo = NGUITools.AddChild(table.gameObject, go);
		table.cellWidth = 230;
		
		UIWidget w = goo.GetComponent<UIWidget>();
		if (w != null){

			Utility.AddRenderOrder(w.gameObject, 230);
			w.transform.localPosition = new Vector3 (w.transform.localPosition.x, w.transform.localPosition.y, -100);
		}
		
		return goo.GetComponent<T>();
	}
	
	/// <summary>
	/// Activates the object while alpha is 0, so Start can run with nothing visible.
	/// </summary>
	public void Preload()
	{
        GetComponent<UIWidget>().alpha = 0f;
		NGUITools.SetActive (gameObject, true);
	}
	
	public void Block()
	{
        // Stretches this object's collider to 4096 square so taps outside the board land on the
        // alert rather than on UI below it.
        GetComponent<BoxCollider>().size = new Vector3(4096f, 4096f, -1f);
	}
	
	public void Hide()
	{
		NGUITools.SetActive (gameObject, false);
	}
	
	/// <summary>
	/// The first UISprite under the panel becomes the dim background, and its collider becomes
	/// panelBox, which openPopup and closePopup switch on and off.
	/// </summary>
	private static EpisodeAlert Instantiate(string alertTemplate, UIPanel panel)
	{
        GameObject uiAlert = Resources.Load(alertTemplate) as GameObject;

        UIWidget blackBG = panel.GetComponentInChildren<UISprite>();
		// instatiate UIAlert into UIRoot scene
        GameObject obj = NGUITools.AddChild(panel.gameObject, uiAlert);
		
        EpisodeAlert alert = obj.GetComponent<EpisodeAlert>();
        alert.blackBG = blackBG;

        alert.panelBox = blackBG.GetComponent<BoxCollider>();

        return obj.GetComponent<EpisodeAlert>();
	}

    /// <summary>
    /// Builds the panel object only once, from the UIAlert-Panel prefab. It adds a child UIPanel at
    /// depth and sorting order 11000 on the same layer, and returns the UIPanel of the shared
    /// object.
    /// </summary>
    private static UIPanel CreatePanel(UIRoot root)
    {
        if (uiPanelObj == null)
        {
            GameObject uiAlert = Resources.Load("UIAlert-Panel") as GameObject;

            uiPanelObj = NGUITools.AddChild(root.gameObject, uiAlert);
            uiAlert.transform.localPosition = Vector3.zero;

            uiPanelObj.name = panelName;

            uiAPIPanel = new GameObject().AddComponent<UIPanel>();
            uiAPIPanel.transform.parent = uiPanelObj.transform;
            if (uiAPIPanel.transform.parent != null)
            {
                uiAPIPanel.gameObject.layer = uiAPIPanel.transform.parent.gameObject.layer;
            }
            uiAPIPanel.transform.localPosition = Vector3.zero;
            uiAPIPanel.transform.localScale = Vector3.one;            
            uiAPIPanel.depth = uiAPIPanel.sortingOrder = 11000;
        }

        return uiPanelObj.GetComponent<UIPanel>();
    }

    /// <summary>
    /// Setup NGUIText label alignment
    /// </summary>
    /// <param name="alignment">NGUIText.Alignment</param>
    public void SetLabelAlignment(NGUIText.Alignment alignment)
    {
        foreach(UILabel lab in conditionLabels){
            lab.alignment = alignment;
        }
    }
	
	public void SetAnchors()
	{
		UIWidget thisWidget = GetComponent<UIWidget> ();
		thisWidget.SetAnchor (panel.gameObject);
	}
	
	//Set size of the big container, resize dynamically
	//Assume Lefttop container uses "Top-Pivot"
	public virtual void Resize(){

		// Sets the root widget size. Then, only when the table has children and the parent
		// container's size changed since the last call, the vertical layout anchors each child's
		// edges to the container. For example, padding.x 20 gives left +20 and right -20; the
		// horizontal layout just records the size.
		GetComponent<UIWidget>().width = width;
		GetComponent<UIWidget>().height = height;
		
		float paddingX = (int)padding.x; 

		//Get mother Lefttop container
		UIWidget container = NGUITools.FindInParents<UIWidget> (table.gameObject);
		
		int count = table.GetChildList().Count;
		if (count > 0) {
			Vector2 newSize = new Vector2(container.width, container.height);
			if(newSize!=lastScreenSize){
				lastScreenSize = newSize;
				
				//Vertical: set "left" and "right" anchor
				if (layout == Layout.VERTICAL) {
                    table.GetChildList().ForEach(child => {
						UIWidget myW = child.GetComponent<UIWidget>();

						myW.leftAnchor.target = container.transform;
						myW.leftAnchor.absolute = (int)paddingX;
						myW.rightAnchor.target = container.transform;
						myW.rightAnchor.absolute = (int)paddingX * -1;


                    });
				}
			}
		}
		
	}
	
	// Use this for initialization
	public void Start()
	{
        // Start runs on first activation, which create delays by hiding the alert, so the labels
        // show the field values set before Show.
        resetStandardFonts();
        
        if(titleLabel != null)
        {
            titleLabel.text = this.title;
        }

        if(messageLabel != null)
        {
            messageLabel.text = this.message;
        }

        // A cost of 0 shows the localized free text; otherwise it shows the number, in light red
        // when HasEnoughAsset fails. Without an asset icon, the cost counts as affordable.
        if(costLabel != null){
            bool costEnough = true;

            if(m_AssetIcon != null){
                costEnough = MainGameController.RunningGame.playerInfo.HasEnoughAsset(m_AssetIcon.AssetType, m_AssetIcon.AssetID, cost);
            }

            if(cost == 0)
            {
                costLabel.text = Converter.ColorString(Localization.Get("freeDraw"), EColor.REGULAR_TEXT);
            }
            else
            {
                costLabel.text = Converter.ColorString(cost.ToString(), costEnough ? EColor.REGULAR_TEXT : EColor.LIGHT_RED);
            }
        }

	}

    /// <summary>
    /// Called first in Start; subclasses can override it.
    /// </summary>
    protected virtual void resetStandardFonts(){
        UILabel[] labels = GetComponentsInChildren<UILabel>(true);
    }
    
    public void Close(bool destroyOnClose = false, bool manulClose = false)
    {
		// The Unity bool check skips an alert whose object was already destroyed.
		if (this) {
			StartCoroutine (closePopup (destroyOnClose, manulClose));
		}
    }
    
    public virtual void Reorder()
    {                
        // Shifts the render order by startDepth minus the root depth; for example, with the
        // default 800 and a depth of 10, AddRenderOrder gets 790.
        Utility.AddRenderOrder(this.gameObject, startDepth - GetComponent<UIWidget>().depth);
    }
	
	public void Show(Vector2 position = new Vector2(), EventDelegate.Callback onPopupFinished = null)
	{
        // Activation has to come before Resize and Reorder, and the callback is stored before
        // openPopup can read it.
        transform.localPosition = Vector3.zero;
		NGUITools.SetActive (gameObject, true);
		Resize ();
		Reorder ();
		_onPopupFinished = onPopupFinished;
		StartCoroutine( openPopup());
	}

    public void ShowUnlock(Vector2 position = new Vector2(), EventDelegate.Callback onPopupFinished = null)
    {
        transform.position = Vector3.zero;
        NGUITools.SetActive (gameObject, true);
        Resize ();

        //Extend depth to show above other EpisodeAlert instances
        int tmpDepth = startDepth + panel.GetComponentsInChildren<EpisodeAlert>().Length * 50;

        GetComponent<UISprite>().depth = tmpDepth;

        UIButton[] btns = gameObject.GetComponentsInChildren<UIButton>(true);
        for(int i = 0,imax = btns.Length; i < imax; i++){
            UIButton b = btns[i];
            UIWidget[] widgets = b.gameObject.GetComponentsInChildren<UIWidget>(true);

            for(int j = 0, jmax = widgets.Length; j < jmax; j++){
                UIWidget w = widgets[j];
                w.depth = tmpDepth + j + 1;
            }
        }

        _onPopupFinished = onPopupFinished;
        StartCoroutine( openPopup());
    }
	
	public virtual IEnumerator openPopup()
	{
		// Turns on the panel and the background collider and sets the board to 1% scale before the
		// 0.18-second tween grows it to full size.
		this.panel.enabled = true;
		this.panelBox.enabled = true;
		pageBoard.transform.localScale = new Vector3 (0.01f, 0.01f, 1f);
		GetComponent<UIWidget>().alpha = 1f;
		
        SoundManger.PlaySound(SoundManger.SoundEffectType.popup_show_normal);
		
		if (pageBoard != null) {
			CommonMethod.scaleTo(pageBoard.gameObject, Vector3.one, 0.18f, 0, UITweener.Style.Once, UITweener.Method.EaseIn, null);
		}
		
		
		// The wait matches the tween, so the countdown and the callback start once the board is
		// full size.
		yield return new WaitForSeconds(.18f);
		
        if(autoConfirmTime > 0){
            StartCoroutine(ConfirmCountDown());
        }

		if (_onPopupFinished != null)
			_onPopupFinished ();
	}
	
	protected virtual IEnumerator closePopup(bool destroyOnClose = false, bool manulClose = false)
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.popup_close);
		if (pageBoard != null) {
			// The shrink tween runs for 0.08 seconds, but the object is hidden after 0.05 seconds.
			CommonMethod.scaleTo(pageBoard.gameObject, new Vector3(0.01f, 0.01f, 1f), 0.08f, 0.0f, UITweener.Style.Once, UITweener.Method.EaseIn, null);
		}
		
		yield return new WaitForSeconds(.05f);
		
		NGUITools.SetActive (gameObject, false);
		// Once this alert is inactive, it is no longer counted, so the shared panel and its
		// collider turn off only when no other active alert remains.
		if (this.panel.GetComponentsInChildren<EpisodeAlert>().Length == 0) {
			this.panel.enabled = false;
			this.panelBox.enabled = false;
		}
		
		if (destroyOnClose)
			MonoBehaviour.Destroy(gameObject.transform.gameObject);
	}

    /// <summary>
    /// Stores a deadline in seconds from now; for example, at Time.time 100 with time 5 the
    /// deadline is 105. The countdown starts only in openPopup, so call this before Show.
    /// </summary>
    public void AddAutoConfirm(int time)
    {
        this.autoConfirmTime = Time.time + time;
    }

    /// <summary>
    /// Each pass rewrites the message with the seconds left, rounded up (4.3 shows 5), waits one
    /// second and calls itself. Once the deadline has passed, it clicks confirm and sets the
    /// deadline to 0.
    /// </summary>
    IEnumerator ConfirmCountDown(){
        if(autoConfirmTime > 0){

            messageLabel.text = message+"\n"+Localization.Format("alertAutoConfirmMessage", Mathf.CeilToInt(autoConfirmTime - Time.time));

            if(Time.time >= autoConfirmTime){
                buttonConfirm.ClickIt();
                autoConfirmTime = 0;
            }else{
                yield return new WaitForSeconds(1);
                yield return StartCoroutine(ConfirmCountDown());
            }
        }else{
            yield return null;
        }
    }

}
