/*
 * Lets the player browse and use owned items through a paged backpack with item, material and
 * glyph lists, each held in a pooled scroll module with one tab per list. On load,
 * setupItemBackPack sorts the player's item dictionary into the item and material dictionaries,
 * the scroll modules are filled from those and from the glyph manager, and the Mode setter fades
 * in the active list and points the drag area at it. Clicking an item opens a confirm dialog, a
 * reward chooser or a quantity popup, which sets itemUseAmount before ItemUseCall posts the use
 * request. The response handler then shows rewards and refreshes the affected lists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Pet;
using SimpleJSON;
using UniRx;

public class ItemBackpackPage : PageControllerBase
{
	/// <summary>
	/// Picks which of the three scroll views is visible, which dictionary feeds the empty-list
	/// label, and the navigation bar title.
	/// </summary>
	public enum ItemBackpackMode
	{
		AccItemBackPack,
		MaterialItemBackpack,
		GlyphBackPack
	};

	public delegate void ConfirmSelectionDelegate(List<CharacterBaseInfo_v2> selectedPetDatalist = null);
	
	public ConfirmSelectionDelegate confirmSelection;

	private Dictionary<string,ItemData> dict_originData = new Dictionary<string, ItemData>();
	private Dictionary<string,ItemData> dict_accItems = new Dictionary<string, ItemData>();
	private Dictionary<string,ItemData> dict_materialItems = new Dictionary<string, ItemData>();
    private List<string> canUseList = new List<string> { "9001001", "9001002", "9001003", "9001004", "9001005" };
	public ItemBackpackMode mode;
	/// <summary>
	/// Setting the mode fades the matching scroll view to alpha 1 and the other two to 0 over 0.2
	/// seconds, so exactly one list shows at a time. It also shows the empty label when the active
	/// source has no entries, retargets the shared drag area and resizes its collider. In glyph
	/// mode the empty check reads the glyph manager's map, because glyphs have no dictionary here.
	/// </summary>
	public ItemBackpackMode Mode
	{
		get
		{
			return mode;
		}
		protected set{
			mode = value;

			CommonMethod.faldInOut(accItemScrollView.gameObject,  (mode != ItemBackpackMode.AccItemBackPack) ? 0 : 1, 0.2f, 0, UITweener.Style.Once, UITweener.Method.Linear, null);
			CommonMethod.faldInOut(materialItemScrollView.gameObject,  (mode != ItemBackpackMode.MaterialItemBackpack) ? 0 : 1, 0.2f, 0, UITweener.Style.Once, UITweener.Method.Linear, null);
			CommonMethod.faldInOut(glyphScrollView.gameObject, (mode != ItemBackpackMode.GlyphBackPack) ? 0 : 1, 0.2f, 0f, UITweener.Style.Once, UITweener.Method.Linear, null);

			string title = string.Empty;
			Dictionary<string,ItemData> showedDict = null;
			switch(mode)
			{
				case ItemBackpackMode.AccItemBackPack:
					showedDict = dict_accItems;	
					title = Localization.Get ("resourceBackPack");
					if(lb_noItem!=null)CommonMethod.faldInOut(lb_noItem.gameObject, (showedDict.Count != 0) ? 0 : 1, 0.2f, 0, UITweener.Style.Once, UITweener.Method.Linear, null);
					myDragScroll.TargetScrollView = accItemScrollView;
					myDragScroll.resizeCollisionBox();
					break;
				case ItemBackpackMode.MaterialItemBackpack:
					showedDict = dict_materialItems;
					title = Localization.Get ("MaterialBackPack");
					if(lb_noItem!=null)CommonMethod.faldInOut(lb_noItem.gameObject, (showedDict.Count != 0) ? 0 : 1, 0.2f, 0, UITweener.Style.Once, UITweener.Method.Linear, null);
					myDragScroll.TargetScrollView = materialItemScrollView;
					myDragScroll.resizeCollisionBox();
					break;
				case ItemBackpackMode.GlyphBackPack:
					title = Localization.Get("glyph_button");
					if(lb_noItem!=null)CommonMethod.faldInOut(lb_noItem.gameObject, (ServerSettingManager.Instance.userGlyphManager.InfoMap.Count != 0) ? 0 : 1, 0.2f, 0, UITweener.Style.Once, UITweener.Method.Linear, null);
					myDragScroll.TargetScrollView = glyphScrollView;
					myDragScroll.resizeCollisionBox();
					break;
			}
			NavBar.Instance.TitleLabel.text = title;
		}
	}
	
	[SerializeField]
	protected SymeniaDragScrollView myDragScroll;
	
	public UIScrollView accItemScrollView;
	public UIScrollView materialItemScrollView;
	public UIScrollView glyphScrollView;
	public UIGrid accItemGrid;
	public UIGrid materialItemGrid;
	public UIGrid glyphItemGrid;

	[SerializeField]
	protected UIScrollModule _accItemScrollModule;
	[SerializeField]
	protected UIScrollModule _materialItemScrollModule;
	[SerializeField]
	protected UIScrollModule _glyphScrollModule;
	
	/// <summary>
	/// Number of pooled cells each scroll module creates; the modules recycle these cells rather
	/// than making one per item.
	/// </summary>
	protected const int itemCellDisplatLimit = 60;

	[SerializeField]
	private TabBar tabBar;
	[SerializeField]
	private UILabel lb_noItem;

	[SerializeField]
	protected GameObject GachaBoxPopup;
    [SerializeField]
    protected GameObject SummonResultPrefab;

	public TabButton[] buttonList;

	public override void pageSignature()
	{
		signature = PageSignature.CharacterBackpackPage;
	}
	void OnDestroy()
	{
	}
	public override void Start()
	{
		base.Start ();
		
		
		destroyWhenPop = true;
		Title = Localization.Get("resourceBackPack");

		tabBar.OnTabBarSelected = this.onTabBarSelected;
		if(pageManager!=null) 
		{
			pageManager.freezeLayer.SetActive(true);
		}
        
        // Hides the third tab and shrinks buttonList to its first two entries before the layout
        // loop, so only the item and material tabs are laid out and counted in the bar width.
        GameObject button = buttonList[2].gameObject;
        button.SetActive(false);
        buttonList[2] = null;
        TabButton[] tempButtonList = new TabButton[2];
        for (int i = 0; i < 2; i++)
        {
            tempButtonList[i] = buttonList[i];
        }
        buttonList = tempButtonList;

        int index = 0;
        int tabBarWidth = 0;
        int tabItemWidth = 0;
        float posX = 0;

        // Centres the tabs around x = 0 using the last tab's sprite width. With two tabs 100 wide,
        // posX = -1*100/2*(2-1) = -50, the first tab sits at -50 and the second at -50+100 = 50.
        // The division is on integers, so an odd width such as 101 gives -50, not -50.5.
        foreach (var tab in buttonList)
        {
            tabItemWidth = tab.GetComponent<UISprite>().width;
            if (index == 0)
            {
                tab.Button.normalSprite = "Tap_3_Left_Off";
                posX = -1 * tabItemWidth / 2 * (buttonList.Length - 1);
                tab.Button.transform.localPosition = new Vector3(posX, 0, 0);
            }
            else if (index == buttonList.Length - 1)
            {
                tab.Button.normalSprite = "Tap_3_Right_Off";
                tab.Button.transform.localPosition = new Vector3(posX + (tabItemWidth * index), 0, 0);
            }
            else
            {
                tab.Button.normalSprite = "Tap_3_Middle_Off";
                tab.Button.transform.localPosition = new Vector3(posX + (tabItemWidth * index), 0, 0);
            }
            

            tabBarWidth += tabItemWidth;
            index++;
        }

        // Bar width is the sum of the tab widths plus 2 per tab; two 100-wide tabs give 204.
        tabBar.GetComponent<UISprite>().width = tabBarWidth + (buttonList.Length * 2);
	}

	/// <summary>
	/// Keeps the content panel drawn above the page manager's panel: whenever the manager's depth
	/// reaches or passes it, the content panel is pushed to one more than the manager's depth.
	/// </summary>
	void Update()
	{
		if(pageManager!=null && ContentPanel != null)
		{
			if(pageManager.GetComponent<UIPanel>().depth >= ContentPanel.depth)
				ContentPanel.depth = pageManager.GetComponent<UIPanel>().depth+1;
		}
	}
	
	protected override IEnumerator loading()
	{
		List<System.Object> itemDataList = new List<object>();
		foreach(KeyValuePair<string, ItemData> tempDictionary in MainGameController.RunningGame.playerInfo.itemDict)
		{
			dict_originData[tempDictionary.Key] = tempDictionary.Value;
			if(((ItemData)tempDictionary.Value).ItemQTY > 0  &&  ((ItemData)tempDictionary.Value).Item_Type != ItemData.ItemType.event_item) {itemDataList.Add (tempDictionary.Value);}
		}

		foreach(KeyValuePair<string, UserGlyph> var in ServerSettingManager.Instance.userGlyphManager.InfoMap)
		{
			itemDataList.Add(var.Value);
		}
		
		// Waits for the pools and data lists to be built before setupUI hides the panels and
		// resets their scroll positions.
		yield return StartCoroutine(LoadSubRoutine());

		StartCoroutine(setupUI());
	}
	
	/// <summary>
	/// Fills the three lists (items, materials and glyphs, five icons a row) from the player's data
	/// and opens on the item tab.
	/// </summary>
	protected IEnumerator LoadSubRoutine()
	{
		setupItemBackPack();

		// Each pool is built before SetDataList is called on it, and each is awaited in turn. Item
		// and material cells share one update callback that casts to ItemData, while glyph cells
		// cast to UserGlyph, so the data lists must match those types.
		yield return StartCoroutine(_accItemScrollModule.initPool(itemCellDisplatLimit, scrollingUpdate_ItemCell, 5, 2));
		yield return StartCoroutine(_materialItemScrollModule.initPool(itemCellDisplatLimit, scrollingUpdate_ItemCell, 5, 2));
		yield return StartCoroutine(_glyphScrollModule.initPool(itemCellDisplatLimit, scrollingUpdate_GlyphCell, 5, 2));

		_accItemScrollModule.SetDataList(new List<System.Object>(dict_accItems.Values));
		_materialItemScrollModule.SetDataList(new List<System.Object>(dict_materialItems.Values));
		List<System.Object> glyphs = new List<System.Object>();
		foreach (KeyValuePair<string, UserGlyph> item in ServerSettingManager.Instance.userGlyphManager.InfoMap)
		{
			glyphs.Add(item.Value);
		}
		_glyphScrollModule.SetDataList(glyphs);

		// Set last so that the empty-label check and drag-area target see the filled dictionaries.
		Mode = ItemBackpackMode.AccItemBackPack;
	}

	/// <summary>
	/// Starts all three panels transparent so that only the Mode setter's fade reveals a list. The
	/// grids are placed at their top-left start, and after a short delay each scroll view resets to
	/// its top.
	/// </summary>
	protected IEnumerator setupUI()
	{
		accItemScrollView.GetComponent<UIPanel>().alpha = 0;
		materialItemScrollView.GetComponent<UIPanel>().alpha = 0;
        glyphScrollView.GetComponent<UIPanel>().alpha = 0;
        accItemGrid.transform.localPosition = new Vector3(-248, 328,0);
        materialItemGrid.transform.localPosition = new Vector3(-248, 328, 0);
        glyphItemGrid.transform.localPosition = new Vector3(-248, 328, 0);
        Utility.hideHalfLoadingIndicator();

		yield return new WaitForSeconds (0.05f);
		
		accItemScrollView.ResetPosition ();
		materialItemScrollView.ResetPosition ();
        glyphScrollView.ResetPosition();
	}
	
	protected void onTabBarSelected(int selectedIndex)
	{
		switch(selectedIndex)
		{
			case 0:
				Mode = ItemBackpackMode.AccItemBackPack;
				break;
			case 1:
				Mode = ItemBackpackMode.MaterialItemBackpack;
				break;
			case 2:
				Mode = ItemBackpackMode.GlyphBackPack;
				break;
		}
	}

	public override void didAppear()
	{
		base.didAppear();
	
		if(MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.ItemBackpack)
		{
			MainGameController.RunningGame.RestorePageActionEnd();
		}
	}

	/// <summary>
	/// Pool callback for a recycled item cell: rebinds it to the given ItemData and routes clicks
	/// to itemClicked.
	/// </summary>
	protected void scrollingUpdate_ItemCell(GameObject go, object data)
	{
		ItemData dataItem = (ItemData) data;
		
		ItemIconController iconController = go.GetComponent<ItemIconController>();

        iconController.setupItemData(dataItem,RestorePageId.ItemBackpack);
		
		iconController._iconClicked = this.itemClicked;
	}

	protected void scrollingUpdate_GlyphCell(GameObject go, object data)
	{
		UserGlyph userGlyph = (UserGlyph) data;		
		GlyphIcon icon = go.GetComponent<GlyphIcon>();
        icon.Setup(userGlyph);
        icon.onClick = GlyphIconOnClick;
	}
	
	protected override void resizeContentPanel(RectOffset offsetZone, contentFitType fitType)
	{
		base.resizeContentPanel(offsetZone,fitType);
		
		resizeTableAndSelector(offsetZone);
	}
	
	/// <summary>
	/// Gives each scroll view's clip panel a 640-wide rect with the content panel's full height.
	/// Because height equals ContentPanel.height, the centring term is 0 and each rect's y is
	/// simply the content panel's clip centre. Afterwards the item and material grids are returned
	/// to (-248, 328).
	/// </summary>
	private void resizeTableAndSelector(RectOffset offsetZone)
	{
		float width = 0f;
		float height = 0f;
		float wScale = 0f;
		float hScale = 0f;
		
		width = this.ContentPanel.width;
		
		Vector3 vecPos = Vector3.zero;
		Vector3 curScrollPos = accItemGrid.transform.localPosition;
		
		height = ContentPanel.height;
		
		// resize container - UIPanel
		accItemScrollView.GetComponent<UIPanel>().SetRect(
				0,
				ContentPanel.finalClipRegion.y + (ContentPanel.height/2 - height/2),
				640,
				height);
		accItemScrollView.ResetPosition();


    	// resize container - UIPanel
    	materialItemScrollView.GetComponent<UIPanel>().SetRect(
    			0,
    			ContentPanel.finalClipRegion.y + (ContentPanel.height/2 - height/2),
    			640,
    			height);
      	materialItemScrollView.ResetPosition();

    	// resize container - UIPanel
    	glyphScrollView.GetComponent<UIPanel>().SetRect(
    			0,
    			ContentPanel.finalClipRegion.y + (ContentPanel.height/2 - height/2),
    			640,
    			height);
      	glyphScrollView.ResetPosition();



		curScrollPos.y = materialItemScrollView.GetComponent<UIPanel>().height/2 
			- materialItemScrollView.GetComponent<UIPanel>().clipSoftness.y
			+ materialItemScrollView.GetComponent<UIPanel>().clipOffset.y
			- 50;
		

		
		curScrollPos.y =  328;
		curScrollPos.x=-(248);

		this.accItemGrid.transform.localPosition = curScrollPos;
		this.materialItemGrid.transform.localPosition = curScrollPos;
	
	}

    /// <summary>
    /// Rebuilds the dictionaries from scratch, so repeated calls do not keep stale entries. Items
    /// with zero quantity and the two listed ids are skipped. Evolution and god-level-up items go
    /// to the material list, every other type except event items goes to the item list, and event
    /// items appear only in dict_originData.
    /// </summary>
    public void setupItemBackPack()
    {
        PlayerData player = MainGameController.RunningGame.playerInfo;
        
        dict_originData.Clear();
        dict_materialItems.Clear();
        dict_accItems.Clear();

        foreach (KeyValuePair<string, ItemData> tempDictionary in player.itemDict)
        {
            if (tempDictionary.Value.ItemQTY > 0)
            {
                if (tempDictionary.Key == "4001010" || tempDictionary.Key == "4002009")
                    continue;

                dict_originData[tempDictionary.Key] = tempDictionary.Value;

                if (tempDictionary.Value.Item_Type == ItemData.ItemType.evolute_item || tempDictionary.Value.Item_Type == ItemData.ItemType.god_level_up_item)
                    dict_materialItems[tempDictionary.Key] = tempDictionary.Value;
                else if (tempDictionary.Value.Item_Type != ItemData.ItemType.evolute_item && tempDictionary.Value.Item_Type != ItemData.ItemType.god_level_up_item && tempDictionary.Value.Item_Type != ItemData.ItemType.event_item)
                    dict_accItems[tempDictionary.Key] = tempDictionary.Value;
            }
        }
    }

	/// <summary>
	/// On returning to this page, quantities may have changed elsewhere, so the dictionaries are
	/// rebuilt. Only the list for the current mode is refreshed; in glyph mode no list is refreshed
	/// here.
	/// </summary>
	public override void WillBeBack()
	{
		base.WillBeBack();
        setupItemBackPack();
		
		List<System.Object> tempList;
		switch(mode)
		{
			case ItemBackpackMode.AccItemBackPack:

				tempList = new List<System.Object>();
				
				foreach(KeyValuePair<string, ItemData> tempDictionary in dict_accItems)
				{
					tempList.Add(tempDictionary.Value);
				}
				_accItemScrollModule.RefreshDataList(tempList);

				break;
			case ItemBackpackMode.MaterialItemBackpack:

				tempList = new List<System.Object>();
				
				foreach(KeyValuePair<string, ItemData> tempDictionary in dict_materialItems)
				{
					tempList.Add(tempDictionary.Value);
				}
				_materialItemScrollModule.RefreshDataList(tempList);
				break;
		}

	}

	/// <summary>
	/// Chooses how an item is used. Consumables, gacha tickets and items with an effect value and
	/// select-box options get a confirm dialog for one unit. Gacha boxes get the quantity popup,
	/// and other types, or zero quantity, do nothing. sender.isUsing is set before either popup
	/// opens.
	/// </summary>
	protected virtual void itemClicked(ItemIconController sender)
	{
		ItemData item = sender.MyItemData;
		if(item.ItemQTY > 0)
		{
            List<RewardData> selectOptions = new List<RewardData>();
            if (ServerSettingManager.Instance.dict_SelectBoxSetting.ContainsKey(item.Item_id))
            {
                selectOptions = ServerSettingManager.Instance.dict_SelectBoxSetting[item.Item_id];
            }

			if(item.Item_Type == ItemData.ItemType.consumable || item.Item_Type == ItemData.ItemType.gacha_ticket ||  (item.EffectValue != 0 && selectOptions.Count > 0))
			{
				sender.isUsing = true;
				itemUseAmount = 1;
				Utility.ShowConfirmPurchaseDialog(Localization.Get("itemUse"), Localization.Format("itemUseStringFormat", new object[1]{item.ItemName}), RewardType.Item, itemUseAmount, item.Item_id, 
				delegate 
				{
					
					// Runs when the confirm dialog is accepted; if the item cannot be used now, no
					// request is sent.
					if(!Utility.CheckUseItemAvailable (item)) return;
					
					// Items with configured options first show a chooser, and the chosen
					// RewardData is sent with the use request; otherwise the request goes out at
					// once.
					if(selectOptions.Count > 0)
					{
						GameObject selectRewardPopupPrefab =  Resources.Load ("Prefabs/PageControllers/PetTablePage/SelectRewardPopup") as GameObject;
						GameObject selectRewardPopupObj = CommonMethod.ShowPopUpPage( selectRewardPopupPrefab);
						SelectRewardPopup selectRewardPopup = selectRewardPopupObj.GetComponent<SelectRewardPopup>();
						if(selectRewardPopup != null)
						{
							selectRewardPopup.InitPage();
							
							selectRewardPopup.SetOptions(selectOptions);
                            selectRewardPopup.onConfirm = delegate(int index) {
								ItemUseCall(sender,selectOptions[index]);
							};
						}
					}
					else
					{
						ItemUseCall(sender);
					}

				}, null);

			}
			else if(item.Item_Type == ItemData.ItemType.gacha_box)
			{
				sender.isUsing = true;
				GameObject multiItemUsePopupPrefab =  Resources.Load ("Prefabs/PageControllers/PetTablePage/MultiItemUsePopup") as GameObject;
				GameObject multiItemUsePopupObj = CommonMethod.ShowPopUpPage( multiItemUsePopupPrefab);

				MultiItemUsePopup multiItemUsePopup = multiItemUsePopupObj.GetComponent<MultiItemUsePopup>();
				
				if(multiItemUsePopup != null)
				{
					multiItemUsePopup.SetupData(item);
					// The popup writes the chosen amount into itemUseAmount before closing. The
					// close callback then calls ItemUseCall, which sends nothing when a cancel
					// left the amount at 0.
					multiItemUsePopup.SetitemUseAmount = SetitemUseAmount;
                    multiItemUsePopup.onCloseDelegate = 
						delegate() 
						{
						
						ItemUseCall (sender);
						};
				}
			}
		}
	}
	
	/// <summary>
	/// Static, so it is shared by every instance of this page. While it holds a popup a second
	/// glyph click opens nothing, and the popup's close callback clears it.
	/// </summary>
	private static GameObject redirectPopupObj;
	public void GlyphIconOnClick(GlyphIcon icon)
	{
        UserGlyph glyph = icon.glyph;
        RedirectData redirectData = RedirectSetting.Instance.getRedirectDataBy(RewardType.Glyph, glyph.setting_id);
        if (redirectData != null && redirectPopupObj == null)
        {
            redirectPopupObj = CommonMethod.ShowPopUpPage(Resources.Load<GameObject>("Prefabs/Pages UI/RedirectSys/ItemRedirectPopup"), false);
            RedirectPopup comp = redirectPopupObj.GetComponent<RedirectPopup>();
            if (comp != null)
            {
                comp.onCloseDelegate = () => redirectPopupObj = null;
                string path = string.Empty;

                Hashtable args = new Hashtable();
                args.Add("page_id", RestorePageId.None);

                comp.setupPopup(redirectData, args);
            }
        }
	}

	private int itemUseAmount;
	private void SetitemUseAmount(int amount = 0)
	{
		itemUseAmount = amount;
	}

	/// <summary>
	/// Sends the use request for itemUseAmount units and returns early when the amount is 0 or
	/// less. A chosen select-box reward adds its asset type and id to the payload.
	/// </summary>
	private void ItemUseCall(ItemIconController sender, RewardData selectReward = null )
	{
		if(itemUseAmount <= 0)
			return;
		ItemData item = sender.MyItemData;
		Hashtable temp = new Hashtable();
		temp.Add("itemID", item.Item_id);
		temp.Add("amount", itemUseAmount);
		if(selectReward != null)
		{
			temp.Add("selected_asset_type", (int)selectReward.RewardType);
			temp.Add("selected_asset_id", selectReward.AssetId);
		}
		Utility.showLoadingIndicator(false,0);
		
		APIRequest request = new APIRequest(APIPath.UseItem,NetworkHandler.HTTP_METHOD_POST,temp);
		APIRequester.Instance.SendAPIRequestWithResponse (request, 
			(JSONNode responseJSONNode) =>
		{
			// Set true by OpenGachaBox when it has already rebuilt the lists, so the fallback
			// refresh below is skipped.
			bool refreshed = false;
			
			switch(item.Item_Type)
			{
			case ItemData.ItemType.gacha_box:
				OpenGachaBox(responseJSONNode,ref refreshed);
				break;
			case ItemData.ItemType.gacha_ticket:
				SummonTicketResult(responseJSONNode);
				break;
			case ItemData.ItemType.consumable:
				break;
			default:
				OpenGachaBox(responseJSONNode,ref refreshed);
				break;
			}

			// When no full rebuild happened, this reads the item's quantity after the handlers
			// have run. If some remain, only the clicked cell is rebound; otherwise the item list
			// is reset without zero-quantity entries. This fallback touches only the item list.
			if(!refreshed)
			{
				if(item.ItemQTY > 0)
					sender.setupItemData(item,RestorePageId.None);
				else
				{
					List<System.Object> tempList = new List<System.Object>();
					foreach(KeyValuePair<string, ItemData> tempDictionary in dict_accItems)
					{
						if(tempDictionary.Value.ItemQTY > 0)
							tempList.Add(tempDictionary.Value);
					}
					_accItemScrollModule.SetDataList(tempList);
				}
			}
			
			Utility.hideHalfLoadingIndicator();

		},(WWW www, APIError apiError)=>{
			Utility.hideHalfLoadingIndicator();
		});
	}
    
    
	/// <summary>
	/// Shows the rewards from the response's "rewards" field in a popup. Item rewards trigger a
	/// full rebuild of the item and material lists and set refreshed. Glyph rewards re-sort and
	/// refresh the glyph list but leave refreshed false, so the caller still updates the clicked
	/// cell.
	/// </summary>
	private void OpenGachaBox(JSONNode response, ref bool refreshed)
	{
		GameObject tempObj = CommonMethod.ShowPopUpPage( GachaBoxPopup );
		GachaBoxPopup gachaBoxPopup = tempObj.GetComponent<GachaBoxPopup>();
		if(gachaBoxPopup != null)
		{
			gachaBoxPopup.InitPage();

            SoundManger.PlaySound(SoundManger.SoundEffectType.reward_getAll);

			RewardType rewardType = gachaBoxPopup.SetRewards(response, "rewards", false);
			if(rewardType == RewardType.Item)
			{
                setupItemBackPack();

				List<System.Object> tempList = new List<System.Object>();
				foreach(KeyValuePair<string, ItemData> tempDictionary in dict_accItems)
				{
					if(tempDictionary.Value.ItemQTY > 0)
						tempList.Add(tempDictionary.Value);
				}

				_accItemScrollModule.RefreshDataList(tempList);
				tempList = new List<System.Object>();
				foreach(KeyValuePair<string, ItemData> tempDictionary in dict_materialItems)
				{
					if(tempDictionary.Value.ItemQTY > 0)
						tempList.Add(tempDictionary.Value);
				}

				_materialItemScrollModule.RefreshDataList(tempList);
				refreshed = true;
			}
			else if (rewardType == RewardType.Glyph)
			{
				List<System.Object> data = new List<System.Object>();
				foreach(KeyValuePair<string, UserGlyph> item in ServerSettingManager.Instance.userGlyphManager.InfoMap)
				{
					data.Add(item.Value);
				}
				// Weighted sum of comparisons: shape ascending dominates, then grade, star and
				// level, each descending. With CompareTo giving -1, 0 or 1 and equal shapes, a
				// higher grade on x contributes -100, which star and level (at most ±11) cannot
				// outweigh, so x sorts first.
				data.Sort( (x,y) =>
				{
					UserGlyph glyphX = (UserGlyph)x;
					UserGlyph glyphY = (UserGlyph)y;
					int result = glyphX.info.shape.CompareTo(glyphY.info.shape) * 1000;
					result += glyphY.info.glyphGrade.CompareTo(glyphX.info.glyphGrade) * 100;
					result += glyphY.star.CompareTo(glyphX.star) * 10;
					result += glyphY.level.CompareTo(glyphX.level);
					return result;
					
				}
				);
				_glyphScrollModule.RefreshDataList(data);
			}
		}
	}

    /// <summary>
    /// Shows gacha ticket results on a full-screen result page pushed as a new navigation layer.
    /// The back button is blocked and the chat button hidden until ShowRewardsFuture emits, then
    /// the chat button returns. Rewards with an empty AssetId are dropped before display.
    /// </summary>
    private void SummonTicketResult(JSONNode response)
    {
        MainSceneController.Instance.blockBackButton = true;
        
		NavBar.Instance.SetUIMode(NavBar.NavBarMode._6FullScreen);
        //reward show
        GameObject summonResult = (GameObject)Instantiate(SummonResultPrefab);
        // Parented beside the controller container rather than inside it, with position and scale
        // reset after reparenting.
        summonResult.transform.parent = MainSceneController.Instance._controllerContainer.transform.parent;
        summonResult.transform.localPosition = Vector3.zero;
        summonResult.transform.localScale = Vector3.one;
        GachaResultPage resultPanel = summonResult.GetComponent<GachaResultPage>();
        // Ticket results offer no repeat pull from this page.
        resultPanel.DisableAgainBtn();

        JSONArray rewardArray = response["rewards"].AsArray;
        List<RewardData> rewardList = new List<RewardData>();
        foreach (JSONNode rewardNode in rewardArray)
        {
            RewardData data = new RewardData(rewardNode);
            if (!string.IsNullOrEmpty(data.AssetId))
            {
                rewardList.Add(data);
            }
        }
        NavBar.Instance.ShowChatButton(false, true);
        resultPanel.ShowRewardsFuture(rewardList).Subscribe(r => { NavBar.Instance.ShowChatButton(true, true); });
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(resultPanel, null, true);        
    }
}
