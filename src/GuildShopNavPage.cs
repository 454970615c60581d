/*
 * Runs the guild shop page. It fetches the shop JSON once, keeps it in _nodeData, and rebuilds the
 * item list from that node whenever the filter, a purchase or a reset changes it. SetupGuildShop
 * reads the reset-cost table and reset count, then hands off to setupPetListWithSortFilter. That
 * method filters store_items by asset type, turns each kept node into a ShopItemData, sorts by the
 * node's sort field and fills shopCellGroup. A purchase flows from OnBtnPurhcaseClicked, which
 * remembers the clicked item node, through OnConfirmPurchaseClicked to SuccessPurchase, which
 * patches the cached node's count and redraws. A reset calls the server and rebuilds the page from
 * the returned node.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class GuildShopNavPage : GuildSubPage {

    [SerializeField]
    protected UILabel m_GuildPoint = null;
    [SerializeField]
    protected UILabel m_LabelReset = null;
    [SerializeField]
    protected UILabel m_ResetTime = null;
    [SerializeField]
    protected UIButtonModule m_BtnRefresh = null;

    public GameObject sortFilterPrefab;

    private int _guildPoint = 0;
    private int _refreshCount = 0;
    private int _maxRefreshCount = 0;
    private Dictionary<int, RewardData> m_RefreshCostData = null;
    /// <summary>
    /// Cached shop response. SetupGuildShop replaces it, while refreshStore and SuccessPurchase
    /// edit it in place.
    /// </summary>
    private JSONNode _nodeData = null;
    /// <summary>
    /// Raw node of the item last clicked, read later by the purchase callbacks.
    /// </summary>
    private JSONNode _itemNode = null;
    private ShopItemCell _currentCell;
    private ShopItemData _currentShopItemData;

    public override void pageSignature()
    {
        this.signature = PageSignature.GuildShopNavPage;
    }

    public override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Repeats the title bar setup from Start so the shared NavBar's filter button again points at
    /// this page's popup.
    /// </summary>
    public override void WillBeBack()
    {
        base.WillBeBack();

        NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, this.sortFilterPrefab, Localization.Get("Filter"), false);
        this.startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;

        NavBar.Instance.sortFilterButton.openSortFilter = this.OpenSortFilterPopup;
    }

    /// <summary>
    /// Cost of the next reset, looked up by id in m_RefreshCostData and clamped at the tier count.
    /// With 1 reset done and 3 tiers it reads id 2; with 3 or more resets done it stays on id 3.
    /// The lookup only succeeds if the ids from guild_reset_cost cover 1 through the array length.
    /// </summary>
    private int refreshCost
    {
        get
        {
            return m_RefreshCostData[(_refreshCount < _maxRefreshCount ? _refreshCount+1 : _maxRefreshCount)].Value;
        }
    }

    private void UpdateGuildPoint()
    {
        GuildPoint = MainGameController.RunningGame.playerInfo.GuildCoin;
    }

	private void UpdateCell(GameObject go, System.Object data)
	{
		JSONNode node = (JSONNode)data;

		GuildShopElement item = go.GetComponent<GuildShopElement>();
		item.EndOfTranUpdate = new GuildShopElement.GuildShopEndofTranDelegate(refreshStore);
		item.SetupEleData(node);

    }
	
    /// <summary>
    /// Gives the popup the current filter and sort lists and registers setupPetListWithSortFilter,
    /// so closing the popup rebuilds the list with the chosen filters. The popup is expected to be
    /// an ItemFilterPopup.
    /// </summary>
    protected void OpenSortFilterPopup(PopupPageContainer popup)
    {
        ItemFilterPopup filterPopup = popup as ItemFilterPopup;
        filterPopup.importSortFilterData(current_filterList, current_sortList);
        filterPopup.OnSortingFilterColsed = setupPetListWithSortFilter;
    }

    /// <summary>
    /// The default has all four categories on, and every asset type maps to one of them, so every
    /// item shows until the player narrows the filter.
    /// </summary>
    protected List<ItemFilterPopup.FilterEnum> current_filterList = new List<ItemFilterPopup.FilterEnum>
        {
            ItemFilterPopup.FilterEnum.Fragment,
            ItemFilterPopup.FilterEnum.Item,
            ItemFilterPopup.FilterEnum.Material,
            ItemFilterPopup.FilterEnum.Glyph,
        };
    protected List<ItemFilterPopup.SortingEnum> current_sortList = new List<ItemFilterPopup.SortingEnum>();

    /// <summary>
    /// Rebuilds the visible list from the cached store_items using the given filter, so _nodeData
    /// must already be set.
    /// </summary>
    protected void setupPetListWithSortFilter(List<ItemFilterPopup.FilterEnum> filterList, List<ItemFilterPopup.SortingEnum> sortList)
    {
        current_filterList = filterList;
        
        List<object> petList = new List<object>();

        // create pet data from list;
        foreach (JSONNode node in _nodeData["store_items"].AsArray)
        {
            RewardType rewardType = (RewardType)node["asset_type"].AsInt;
			bool filter = false;
			// Maps each asset type to a filter category. Both fragment kinds go under Fragment.
			// Items split into Material (evolution and god level-up items) or Item. Glyphs go
			// under Glyph, and any other type falls under Item.
			switch(rewardType)
            {
            case RewardType.PetFragment:
			case RewardType.GodFragment:
				filter = current_filterList.Contains(ItemFilterPopup.FilterEnum.Fragment);
				break;
		    case RewardType.Item:
                // A missing key in the base info dictionary leaves itemMaster null, so the null
                // branch covers both missing entries and entries stored as null.
                ItemData itemMaster;
                ServerSettingManager.Instance.dict_AllItemBaseInfo.TryGetValue((string)node["asset_id"], out itemMaster);
				// An item with no base info always shows, whatever the filter.
				if(itemMaster == null)
					filter = true;
				else if(itemMaster.Item_Type == ItemData.ItemType.evolute_item || itemMaster.Item_Type == ItemData.ItemType.god_level_up_item)
					filter = current_filterList.Contains(ItemFilterPopup.FilterEnum.Material);
				else
					filter = current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
				break;
		    case RewardType.Glyph:
				filter = current_filterList.Contains(ItemFilterPopup.FilterEnum.Glyph);
				break;
		    default:
				filter = current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
				break;
			}

	        if (!filter)
				continue;
            
            // Price is the base guild_point_cost plus cost_add times monthly_count, but only when
            // floating_cost is positive. For example, base 100, cost_add 20 and monthly_count 3
            // give 160.
            int price = node["guild_point_cost"].AsInt + (node["floating_cost"].AsInt <= 0 ? 0 : node["cost_add"].AsInt * node["monthly_count"].AsInt);
            int limit = node["qty_limit"].AsInt;
            // The value passed as bought is qty_limit minus current_count, the same figure
            // OnBtnPurhcaseClicked uses as the most that can still be bought: limit 5 with
            // current_count 2 gives 3. Items with qty_limit 0 or less, or with no current_count,
            // get 0.
            int bought = (limit <= 0 || node["current_count"] == null) ? 0 : (limit - node["current_count"].AsInt);

            RewardData rewardData = new RewardData(node);
            string assetname = Converter.GetAssetName(rewardData.RewardType, rewardData.AssetId);
            ShopItemData item = new ShopItemData(node, rewardData, ShopItemData.ItemPayment.GuildPoint, price, bought, limit, string.Empty, assetname, string.Empty, 0, 0.0f, -1, string.Empty);

            petList.Add(item);
        }

		// SetDataList sorts by each node's sort field before filling the cell group.
		this.SetDataList(petList);

        // save filter
        JSONArray jsonArray = new JSONArray();
        foreach (ItemFilterPopup.FilterEnum filter in current_filterList)
            jsonArray.Add(new JSONData((int)filter));
        
		JSONNode filtedData = JSON.Parse("{}");
		filtedData["filter"] = jsonArray;
	    PlayerPrefs.SetString("GuildShopSort", filtedData.ToString());
		PlayerPrefs.Save();
    }

    /// <summary>
    /// Orders ascending by the node's sort value, returning 0 for equal values. List.Sort is not
    /// stable, so items with equal sort values may come out in any order.
    /// </summary>
    private int SortReward(System.Object a, System.Object b) //ascending
    {
        JSONNode dataA = (JSONNode)((ShopItemData)a).oriDataObject;
        JSONNode dataB = (JSONNode)((ShopItemData)b).oriDataObject;

        int sortA = dataA["sort"].AsInt;
        int sortB = dataB["sort"].AsInt;

        if (sortA > sortB)
        {
            return 1;
        }
        else if (sortA < sortB)
        {
            return -1;
        }
        else
        {
            return 0;
        }
    }

	/// <summary>
	/// Writes the player's current guild coin into the cached node, updates the label, then
	/// rebuilds the whole page from the cache. This shows new counts after a purchase without
	/// another request.
	/// </summary>
	private void refreshStore()
	{
        _nodeData["guild_point"] = MainGameController.RunningGame.playerInfo.GuildCoin.ToString();
		UpdateGuildPoint();
		SetupGuildShop(_nodeData);
	}
	
	public override void Start()
	{
		base.Start();
		title = Localization.Get("guild_shop");
        m_LabelReset.text = Localization.Get("resetTime") + ":";

		NavBar.Instance.setupTitleBarMode (NavBar.TtileBarUIMode._1SortFilterButton, this.sortFilterPrefab, Localization.Get("Filter"), false);
		this.startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;

		NavBar.Instance.sortFilterButton.openSortFilter = this.OpenSortFilterPopup;
		this.startupUIMode = NavBar.NavBarMode._0Normal;

		//Update Reset UI
		UpdateResetTime();
        //Talk to Server
		getGuildStoreData();
	}
	

    /// <summary>
    /// Requests shop data only when nothing is cached. The success callback is SetupGuildShop and
    /// the error callback only hides the loader. Later calls reuse _nodeData.
    /// </summary>
    private void getGuildStoreData()
	{
        if (_nodeData == null)
        {
            Utility.showLoadingIndicator(false);
            APIRequest.APICall(APIPath.GuildShopData, NetworkHandler.HTTP_METHOD_GET, null, SetupGuildShop, delegate()
            {
                Utility.hideHalfLoadingIndicator();
            }, timeout: 10);
        }
        else
        {
            SetupGuildShop(_nodeData);
        }

    }

    public int GuildPoint
    {
        get
        {
            return _guildPoint;
        }
        // Setting the value also writes it to the label, so m_GuildPoint must be assigned before
        // the first set.
        set
        {
            _guildPoint = value;
            m_GuildPoint.text = _guildPoint + "";
        }
    }

    public int RefreshCount
    {
        get
        {
            return _refreshCount;
        }
        set
        {
            _refreshCount = value;
        }
    }
    
	public ShopCellGroup shopCellGroup;

    /// <summary>
    /// Takes any fresh shop JSON: the first load, a reset response or the cached node. A null node
    /// still hides the loader and clears the cache, so the next getGuildStoreData fetches again,
    /// but the displayed list is left as it was.
    /// </summary>
    public void SetupGuildShop(JSONNode node) 
    {
        Utility.hideHalfLoadingIndicator();
            
        _nodeData = node;
        if (_nodeData != null)
        {
            // Builds the reset cost table keyed by each entry's id, with the cost taken from the
            // first reset_cost element. A repeated id makes Dictionary.Add throw.
            m_RefreshCostData = new Dictionary<int, RewardData>();
            JSONArray costArray = _nodeData["guild_reset_cost"].AsArray;
            // The number of cost tiers, which refreshCost clamps to.
            _maxRefreshCount = costArray.Count;
            foreach(JSONNode cNode in costArray)
            {
                m_RefreshCostData.Add(cNode["id"].AsInt, new RewardData(cNode["reset_cost"][0]));
            }
            UpdateGuildPoint();
            RefreshCount = _nodeData["store_reset_count"].AsInt;

            List<object> petList = new List<object>();

            // create pet data from list;
            foreach (JSONNode node1 in _nodeData["store_items"].AsArray)
            {
                int price = node1["guild_point_cost"].AsInt + (node1["floating_cost"].AsInt <= 0 ? 0 : node1["cost_add"].AsInt * node1["monthly_count"].AsInt);
                int limit = node1["qty_limit"].AsInt;
                int bought = (limit <= 0 || node1["current_count"] ==null) ? 0 : (limit - node1["current_count"].AsInt);

                RewardData rewardData = new RewardData(node1);
                string assetname = Converter.GetAssetName(rewardData.RewardType, rewardData.AssetId);
                ShopItemData item = new ShopItemData(node1, rewardData, ShopItemData.ItemPayment.GuildPoint, price, bought, limit, string.Empty, assetname, string.Empty, 0, 0.0f, -1, string.Empty);

                petList.Add(item);
            }
            // The page is filled through the filter path so the current filter applies, with a
            // null sort list.
            this.setupPetListWithSortFilter(current_filterList, null);
        }
    }

    /// <summary>
    /// Sorts the passed list in place, then gives it to shopCellGroup with OnBtnPurhcaseClicked as
    /// the buy handler for each cell.
    /// </summary>
    public void SetDataList(List<object> dataList)
    {
        dataList.Sort(SortReward);
        shopCellGroup.Setup(dataList, OnBtnPurhcaseClicked);
    }

    public void UpdateResetTime()
    {
        m_ResetTime.text = GameTime.Instance.GetDailyResetCountdownString();
    }

    public void OnBtnRefreshClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // The dialog shows refreshCost as it is at click time. OnConfirmBtnCallback reads it again
        // and checks the player's coin before sending.
        Utility.ShowConfirmPurchaseDialog(Localization.Get("popup_reset_shop"),Localization.Get("popup_reset_shop_confirm"), RewardType.GuildCoin, this.refreshCost, string.Empty, OnConfirmBtnCallback);
    }

    private void OnConfirmBtnCallback()
    {
        if (MainGameController.RunningGame.playerInfo.GuildCoin >= this.refreshCost)
        {
            //Refresh action here
            Utility.showLoadingIndicator(false);
            // The success and error callbacks each turn the blocker off again.
            NavBar.Instance.EnableBlocker();

            APIRequest.APICall(APIPath.GuildShopReset, NetworkHandler.HTTP_METHOD_GET, null,
                (JSONNode response) =>
                {
                    // refreshCost is read here before OnSuccessReset runs SetupGuildShop, so it
                    // still uses the old reset count and logs the cost of the reset just made.
                    UserActivityStream.Instance.UseGemOnFeature("GuildShop_Reset", refreshCost);

                    NavBar.Instance.DisableBlocker();

                    OnSuccessReset(response);

                }, delegate()
                {
                    Utility.hideHalfLoadingIndicator();
                    NavBar.Instance.DisableBlocker();
                },
                timeout: 10);
        }
        else
        {
            //Insufficient currency action here
            Utility.ShowAlertMessageBox(Localization.Get("guild_shop_refreshfail"), Localization.Get("guild_coin_notEnough"));
        }
    }

    private void OnSuccessReset(JSONNode node)
    {
        PopupAlert.ShowAlertMessage(Localization.Get("popup_reset_success"), 2.0f, "FFFFFFFF");
        SetupGuildShop(node);
    }

    #region Buy

    private int MonthlyCost(int value, int cost)
    {
        if (value > 1)
            return value * cost + MonthlyCost(value - 1, cost);

        return value * cost;
    }

    /// <summary>
    /// Stores the cell, data and raw node for OnConfirmPurchaseClicked, which runs later from the
    /// dialog. amountMax stays 0 for items with no limit; for limited items it is qty_limit minus
    /// current_count, so 5 and 2 give 3. The dialog opens for unlimited items or when at least one
    /// purchase remains; otherwise a sold-out alert shows.
    /// </summary>
    public void OnBtnPurhcaseClicked(ShopItemCell cell, ShopItemData data)
    {
        _currentCell = cell;
        _currentShopItemData = data;
        _itemNode = data.oriDataObject as JSONNode;

        int amountMax = 0;
        if (_itemNode["qty_limit"].AsInt > 0)
        {
            amountMax = (_itemNode["qty_limit"].AsInt - _itemNode["current_count"].AsInt);
        }

        int addCost = 0;
        int month = 0;
        // Floating price details are passed only when floating_cost is positive, in the same way
        // the list price is built.
        if (_itemNode["floating_cost"].AsInt > 0)
        {
            addCost = _itemNode["cost_add"].AsInt;
            month = _itemNode["monthly_count"].AsInt;
        }

        if (_itemNode["qty_limit"].AsInt <= 0 || amountMax > 0)
        {
            Utility.ShowMultiPurchaseDialog(RewardType.GuildCoin, _itemNode["guild_point_cost"].AsInt, data.rewardData, amountMax, OnConfirmPurchaseClicked, addCost, month, null);
        }
        else
        {
            PopupAlert.ShowAlertMessage(Localization.Get("sellout"), 2.0f, "eb3b1e");
        }
    }

    /// <summary>
    /// Reads the item from _itemNode, so OnBtnPurhcaseClicked must have run first. The analytics
    /// call receives the base guild_point_cost.
    /// </summary>
    private void OnConfirmPurchaseClicked(int amount)
    {
        int id = _itemNode["gift_id"].AsInt;
        int cost = _itemNode["guild_point_cost"].AsInt;

        Hashtable param = new Hashtable();
        param.Add("gift_id", id);
        param.Add("amount", amount);


        Utility.showLoadingIndicator(false);
        APIRequest.APICall(APIPath.GuildPurchaseGift, NetworkHandler.HTTP_METHOD_POST, param,
                (JSONNode response) =>
                {
                    UserActivityStream.Instance.ShopPurchase("GuildShop", id.ToString(), amount, cost);
                    SuccessPurchase(response);
                });
    }

    /// <summary>
    /// Finds the bought item in the cached store_items by gift_id and rebuilds the page from the
    /// patched cache. Only limited items get their count changed.
    /// </summary>
    private void SuccessPurchase(JSONNode node)
    {
        Utility.hideHalfLoadingIndicator();
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_buy_success);

        int count = _nodeData["store_items"].AsArray.Count;
        for(int i=0; i<count; ++i)
        {
            if (_nodeData["store_items"][i]["gift_id"] == _itemNode["gift_id"])
            {
                if (_nodeData["store_items"][i]["qty_limit"].AsInt > 0)
                {
                    // Adds the amount returned by the server to current_count and stores the sum
                    // as a string: 2 plus an amount of 1 gives "3".
                    _nodeData["store_items"][i]["current_count"] = _nodeData["store_items"][i]["current_count"].AsInt + node["amount"].AsInt + "";
                }
                refreshStore();
                break;
            }
        }

        PopupAlert.ShowAlertMessage(Localization.Get("popup_exchange_success"), 2.0f, "FFFFFFFF");
    }
    #endregion

}
