/*
 * Builds a shop page. ShopItemData turns items from several sources (JSON nodes, mall settings,
 * carnival items or store pool entries) into one shape that the shop cells display and the
 * purchase flow reads. StorePage first picks the active StoreSetting, then asks the server for
 * that store's record. SetupShop joins the record's item pool with the cached item and discount
 * settings to build the cell list. Purchases and paid refreshes post back to the server and
 * rebuild or adjust that list. storeSetting, _refreshCount and _currentShopItemData are shared
 * between these steps, so Start must have set storeSetting before any request or label update uses
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


using SimpleJSON;

/// <summary>
/// Common item model for shop cells; price, discount and discountPrice are read together when the
/// purchase cost is chosen.
/// </summary>
public class ShopItemData {
    public enum ItemPayment {
        Cash,
        Gem,
        GuildPoint,
        PvPPoint,
        EventPoint,
        SpiritPoint,
        GodSpiritPoint,
        PVPTowerPoint,
        CarnivalPoint,
        DeathMatchPoint,
        GameCurrency,
        WheelCoin,
        Gold,
    }

    public ItemPayment itemPayment;
    public RewardData rewardData;
    public float price;
    public int currentAmount;
    public int limit;
    public string assetID;
    public string name;
    public string extraDescription;

    public int discount;
    public float discountPrice;

    /// <summary>
    /// Raw source of the item, such as a JSONNode, a mall setting, a carnival item or a store item
    /// id string; the store purchase request sends it as item_id.
    /// </summary>
    public object oriDataObject;

    public int itemId = -1;
    public string iconPath = string.Empty;

    /// <summary>
    /// Field-by-field constructor; Clone and SetupShop use it, and any argument left out keeps its
    /// default value.
    /// </summary>
    public ShopItemData( object oriDataObject, RewardData rewardData, ItemPayment itemPayment, float price,  
                         int currentAmount = 0, int limit = 0, string assetID = "", string name = "", string extraDescription = "", 
                         int discount = 0, float discountPrice = 0, int itemId = -1, string iconPath = "" ) {
        this.oriDataObject = oriDataObject;
        this.rewardData = rewardData;
        this.itemPayment = itemPayment;
        this.price = price;
        this.currentAmount = currentAmount;
        this.limit = limit;
        this.assetID = assetID;
        this.name = name;
        this.extraDescription = extraDescription;
        this.discount = discount;
        this.discountPrice = discountPrice;
        this.itemId = itemId;
        this.iconPath = iconPath; 
    }

    public ShopItemData( MallItemSetting mailItemSetting ) {
        itemId = -1;
        iconPath = string.Empty;
        oriDataObject = mailItemSetting;
        itemPayment = ItemPayment.Cash;
        price = mailItemSetting.price;
        // The display name is a localized template with "@num" replaced by the gem count, so 120
        // gems puts "120" in its place.
        name = Localization.Get( "gemCountName" ).Replace( "@num", mailItemSetting.gems.ToString() );
    }

    /// <summary>
    /// itemPayment is never assigned here, so it keeps the enum's first member, Cash.
    /// </summary>
    public ShopItemData(JSONNode dataNode){
        oriDataObject       = dataNode;
        rewardData          = new RewardData((RewardType)dataNode["asset_type"].AsInt, dataNode["asset_id"], dataNode["value"].AsInt);
        price               = dataNode["cost"].AsFloat;
        limit               = dataNode["purchase_limit"].AsInt;
        assetID             = dataNode["asset_id"];
        name                = Converter.GetAssetName(rewardData.RewardType, assetID);
        extraDescription    = string.Empty;
        // item_id and url are optional keys; when a check fails, itemId stays at its -1
        // initializer and iconPath stays empty.
        if(dataNode["item_id"] != null){
            itemId = dataNode["item_id"].AsInt;
        }
        if(dataNode["url"] != null){
            iconPath = dataNode["url"];
        }
    }

    public ShopItemData(CarnivalShopItem carnivalShopItem){
        oriDataObject       = carnivalShopItem;
        rewardData          = carnivalShopItem.item;
        itemPayment         = ItemPayment.CarnivalPoint;
        price               = carnivalShopItem.cost;
        currentAmount       = carnivalShopItem.currentAmmount;
        limit               = carnivalShopItem.limit;
        assetID             = rewardData.AssetId;
        extraDescription    = string.Empty;
        name                = Converter.GetAssetName(rewardData.RewardType, assetID);
    }

    /// <summary>
    /// The copy shares rewardData and oriDataObject with the original, gets an empty iconPath, and
    /// has its name looked up again from the reward type and asset id.
    /// </summary>
    public ShopItemData Clone(){
        ShopItemData clone = new ShopItemData(oriDataObject, 
                                              rewardData, 
                                              itemPayment, 
                                              price,  currentAmount, 
                                              limit, 
                                              assetID, 
                                              name, 
                                              extraDescription, 
                                              discount, 
                                              discountPrice, 
                                              itemId, 
                                              string.Empty );    
        clone.name = Converter.GetAssetName(rewardData.RewardType, assetID);
        return clone;
    }
}

/// <summary>
/// Page for the regular timed store or the secret shop, chosen by isSecretShop; it loads items,
/// handles purchases and handles paid refreshes.
/// </summary>
public class StorePage : PageControllerBase {
    public ShopCellGroup shopCellGroup;
    public UILabel resetTimeTitleLabel;
    public UILabel resetTimeLabel;
    public UILabel resetCountLabel;

    public bool isSecretShop;

    private StoreSetting storeSetting;

    private int    _refreshCount;
    private JSONNode _nodeData;

    private ShopItemData _currentShopItemData;

    /// <summary>
    /// Time.time after which the secret shop countdown may be redrawn; Update pushes it one second
    /// ahead each time it redraws.
    /// </summary>
    private float updateTime = 0;

    public override void pageSignature() {
        signature = PageSignature.StorePage;
    }
    
    /// <summary>
    /// Gem cost of the next refresh: costList is indexed by the refresh count, capped at
    /// _maxRefreshCount, so a count of 1 with costs [10,20,30] gives 20.
    /// </summary>
    int refreshCost{
        get{
            return m_RefreshCostData[ _refreshCount < _maxRefreshCount ? _refreshCount : _maxRefreshCount ];
        }
    }
    /// <summary>
    /// The secret shop takes its limit from the player's progression setting; the regular store
    /// allows one refresh per entry in costList.
    /// </summary>
    int _maxRefreshCount{
        get{
            if( isSecretShop ){
                return MainGameController.RunningGame.playerInfo.GetCurrentProgressionSetting().secretShopRefreshLimit;
            }else{
                return m_RefreshCostData.Count;
            }
        }
    }
    List<int>  m_RefreshCostData{
        get{
            return storeSetting.costList;
        }
    }

    public override void Start() {
        base.Start();

        // Picks the active store before anything else; every later step reads storeSetting.
        storeSetting = SetCurrentShop( isSecretShop );
        // With no open store, the player sees a notice and leaves the page when it is dismissed;
        // the return stops any request from being sent.
        if( storeSetting == null ) {
            Utility.ShowAlertMessageBox( "notice",
                                         "Store_NoOpeningShop",
                                         string.Empty,
                                         () => {
                                                MainGameController.RunningGame.pageManager.OnBackButtonTapped();
                                              },
                                         NGUIText.Alignment.Center );

            return;
        }

        title                       = !isSecretShop ? Localization.Get("store") : Localization.Get("SecretShop");
        resetTimeTitleLabel.text    = !isSecretShop ? Localization.Get( "nextRefreshTime" ) : Localization.Get( "SecretShopRemindTime" );
                
        Utility.showLoadingIndicator(false, 0.5f);        

        Hashtable form = new Hashtable();
        form.Add("store_id", storeSetting.storeID );

		APIRequest request = new APIRequest(APIPath.GetStoreData, NetworkHandler.HTTP_METHOD_POST, form);
		APIRequester.Instance.SendAPIRequestWithResponse(request, 
        (responseJSONNode) => {
            SetupShop( responseJSONNode );
		}, (www, apiError) => {
            Utility.hideHalfLoadingIndicator();
            // When the store's opening time has expired, the page is left; other errors only hide
            // the loading indicator.
            if(apiError.code == APIErrorCode._OPENING_TIME_EXPIRED){
                MainGameController.RunningGame.pageManager.OnBackButtonTapped();
            }
        }, null, 10, shouldRetry: false);
        
        // Runs right after the request is sent, not when the response arrives, so the visit time
        // is saved even if loading fails.
        SaveLastInTime();
    }

    public override void TitleBarAfterIn() {
        base.TitleBarAfterIn();

        // The nav bar is shared between pages, so old listeners are removed first; otherwise
        // handlers would stack each time the title bar comes in.
        NavBar.Instance.navTitleBar.rightBtn.onClick.RemoveAllListeners();
        NavBar.Instance.navTitleBar.rightBtn.onClick.AddListener( OnClickRefresh );
        NavBar.Instance.navTitleBar.rightBtn.btnLabel.text = Localization.Get( "refresh" );
        NavBar.Instance.navTitleBar.rightBtn.button.gameObject.SetActive( true );
    }

    public override void didDisappear() {
        base.didDisappear();
        // Turns the shared right button back on when this page goes away.
        NavBar.Instance.navTitleBar.rightBtn.button.isEnabled = true;
    }

    public override void Update() {
        if(storeSetting != null) {
            if( isSecretShop ) {
                // Limits the secret shop countdown to one redraw per second, and leaves the page
                // once server time reaches expireTime.
                if( ( Time.time - updateTime ) > 0 ) {
                    updateTime = Time.time + 1.0f;
                    resetTimeLabel.text = Utility.TimeString( storeSetting.expireTime, GameTime.Instance.ServerUnixForCountDown, true );
                    if( GameTime.Instance.ServerUnixForCountDown >= storeSetting.expireTime ) {
                        Utility.CloseLastAlert();
                        MainGameController.RunningGame.pageManager.OnBackButtonTapped();
                    }
                }                    
            } else {
                // For each untriggered store, shows the time left in today's window from startHour
                // to startHour plus duration/60 hours; duration is in minutes with integer
                // division, so 90 adds one hour.
                foreach( KeyValuePair<string, StoreSetting> pair in ServerSettingManager.Instance.dict_StoreSetting ) {
                    var hour = GameTime.Instance.ServerTime.Hour;
                    bool isOverDate = pair.Value.startHour + pair.Value.duration / 60 > 24 ? true : false;
                    DateTime closeTime = GameTime.Instance.ServerTime.Date.AddHours( pair.Value.startHour );
                    DateTime expireTime = GameTime.Instance.ServerTime.Date.AddHours( pair.Value.startHour + pair.Value.duration / 60 );
                    if( !pair.Value.triggered && GameTime.Instance.ServerTime >= closeTime && GameTime.Instance.ServerTime < expireTime ) {
                        resetTimeLabel.text = Utility.TimeLeftStringByDateTime( expireTime );
                    } else if( !pair.Value.triggered ) {
                        // A window past midnight is also checked from yesterday: startHour 22 with
                        // duration 240 ends at hour 26, so at 01:00 yesterday's 22:00–02:00 window
                        // matches and the label counts down to 02:00.
                        if( isOverDate && GameTime.Instance.ServerTime >= closeTime.AddDays( -1 ) && GameTime.Instance.ServerTime < expireTime.AddDays( -1 ) ) {
                            resetTimeLabel.text = Utility.TimeLeftStringByDateTime( expireTime.AddDays( -1 ) );
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Also handles the bodies of refresh responses and modified-data callbacks; when store_record
    /// is missing it only hides the loading indicator.
    /// </summary>
    public void SetupShop( SimpleJSON.JSONNode node ) {
        Utility.hideHalfLoadingIndicator();
        _nodeData = node["store_record"];
        if( _nodeData != null ) {
            _refreshCount = _nodeData["reset_count"].AsInt;
            // Shows the refreshes left over the maximum, so 1 used of 3 reads "2/3".
            resetCountLabel.text =  (_maxRefreshCount - _refreshCount) + "/" + _maxRefreshCount;

            // Maps each item id to the count the player has already bought in this store cycle.
            Dictionary<string, int> purchaseRecord = new Dictionary<string, int> ();
            foreach( KeyValuePair<string, SimpleJSON.JSONNode> pair in _nodeData["purchase_record"].JSONDict ) {
                purchaseRecord[pair.Key] = pair.Value.AsInt;
            }

            List<object> purchaseItemList = new List<object>();
            foreach( SimpleJSON.JSONNode itemNode in _nodeData["item_pool"].AsArray ) {

                // Price, discount, limit and amount come from the discount setting keyed by the
                // store's poolID and the item id.
                int price               = ServerSettingManager.Instance.dict_StoreDiscountSetting[ storeSetting.poolID ][ itemNode ].GetPrice();
                int discount            = ServerSettingManager.Instance.dict_StoreDiscountSetting[ storeSetting.poolID ][ itemNode ].discount;
                int discountedPrice     = ServerSettingManager.Instance.dict_StoreDiscountSetting[ storeSetting.poolID ][ itemNode ].discountPrice;
                int limit               = ServerSettingManager.Instance.dict_StoreDiscountSetting[ storeSetting.poolID ][ itemNode ].limit;
                // Remaining stock is the limit minus purchases; an item with no record keeps its
                // full limit, so limit 5 with 2 bought gives 3.
                int currentAmount       = limit - ( !purchaseRecord.ContainsKey( itemNode.Value ) ? 0 : purchaseRecord[ itemNode.Value ] );

                RewardData reward       = new RewardData( ServerSettingManager.Instance.dict_StoreItemSetting[ itemNode ].itemType, ServerSettingManager.Instance.dict_StoreItemSetting[ itemNode ].itemID, ServerSettingManager.Instance.dict_StoreDiscountSetting[ storeSetting.poolID ][ itemNode ].amount );
                string discountName     =  Converter.GetAssetName( reward.RewardType, reward.AssetId );

                // Gold-priced items are marked Gold, and every other cost type is treated as Gem.
                if( ServerSettingManager.Instance.dict_StoreDiscountSetting[ storeSetting.poolID ][ itemNode ].costType == RewardType.Gold ) {
                    purchaseItemList.Add( new ShopItemData ( itemNode.Value, reward, ShopItemData.ItemPayment.Gold,
                                                             price  , currentAmount, limit, string.Empty, discountName, string.Empty, discount, discountedPrice, -1, string.Empty) );
                } else {
                    purchaseItemList.Add( new ShopItemData ( itemNode.Value, reward, ShopItemData.ItemPayment.Gem,
                                                             price  , currentAmount, limit, string.Empty, discountName, string.Empty, discount, discountedPrice, -1, string.Empty) );
                }
            }

            // Each cell's purchase button calls OnBtnPurhcaseClicked with that cell's
            // ShopItemData.
            shopCellGroup.Setup( purchaseItemList, OnBtnPurhcaseClicked );
         }        
    }

    /// <summary>
    /// Remembers the item so the confirm callback, which receives only an amount, knows what is
    /// being bought.
    /// </summary>
    public void OnBtnPurhcaseClicked( ShopItemCell cell, ShopItemData data ) {
        _currentShopItemData = data;

        int amount = data.currentAmount;
        // The discounted price is used only when discount is positive; otherwise the base price is
        // truncated to an int.
        int costPrice = data.discount <= 0 ? (int)data.price : (int)data.discountPrice;
		if( data.currentAmount > 0 && amount > 0 ) {
            // Every payment type other than Gold falls to default and is shown as a gem price; the
            // remaining stock is passed on as the amount.
            switch(data.itemPayment){
            default:
                 Utility.ShowMultiPurchaseDialog(RewardType.Gem, costPrice, data.rewardData , amount, OnConfirmPurchaseClicked, 
                 onClose: () => {
                     // Redraws the cells after the dialog closes so their displayed counts match
                     // the data.
                     shopCellGroup.scrollModule.RefreshDisplayData();
                 } );
                break;
            case ShopItemData.ItemPayment.Gold:
                 Utility.ShowMultiPurchaseDialog(RewardType.Gold , costPrice, data.rewardData , amount, OnConfirmPurchaseClicked,
                 onClose: () => {
                     shopCellGroup.scrollModule.RefreshDisplayData();
                 } );
                break;
            }
		} else {
            // Shows a sold-out alert when no stock is left.
            PopupAlert.ShowAlertMessage( Localization.Get("sellout"), 2.0f, "eb3b1e", 10002, false );
        }
	}

    void OnConfirmPurchaseClicked(int amount){
        int item_id     = int.Parse(_currentShopItemData.rewardData.AssetId);
        // Computes the cost the same way as OnBtnPurhcaseClicked, so the server receives the price
        // the dialog showed.
        int costPrice   = _currentShopItemData.discount <= 0 ? (int)_currentShopItemData.price : (int)_currentShopItemData.discountPrice;
        
        Hashtable form = new Hashtable();
        form.Add("store_id"  , storeSetting.storeID        );
        form.Add("cost"      , costPrice                   );
        form.Add("item_id"   , _currentShopItemData.oriDataObject                 );
        form.Add("amount"    , amount                       );
        // Gold payments are sent as cost type 25 and all others as 1.
        form.Add("cost_type" , _currentShopItemData.itemPayment != ShopItemData.ItemPayment.Gold ? 1 : 25 );
        
        Utility.showLoadingIndicator(false, 0.5f);    

        APIRequest request = new APIRequest(APIPath.StorePurchaseItem, NetworkHandler.HTTP_METHOD_POST, form);
        APIRequester.Instance.SendAPIRequestWithResponse(request, 
        ( responseJSONNode ) => {
            SuccessPurchase(amount);
        }, (www, apiError) => {
            Utility.hideHalfLoadingIndicator();
            if(apiError.code == APIErrorCode._OPENING_TIME_EXPIRED){
                // An expired opening time runs Start again, which selects the store that is open
                // now and reloads it.
                Start();
            }
        }, (modifiedDataNode) => {
            Utility.hideHalfLoadingIndicator();
            SetupShop( modifiedDataNode );
		}, 10, shouldRetry: false);
    }

	/// <summary>
	/// Updates local stock without reloading: the chosen item's remaining count drops by the amount
	/// bought before the cells are redrawn.
	/// </summary>
	void SuccessPurchase(int amount) {
        Utility.hideHalfLoadingIndicator();
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_buy_success);
        _currentShopItemData.currentAmount -= amount;
        shopCellGroup.RefreshDisplay();
        PopupAlert.ShowAlertMessage( Localization.Get( "popup_exchange_success" ), 2.0f, "FFFFFFFF", 10002, false );
	}

    public void OnClickRefresh() {
        // With refreshes left, the confirm dialog shows the gem cost and the remaining chances,
        // such as "(2/3)".
        if(_refreshCount < _maxRefreshCount) {
             Utility.ShowConfirmPurchaseDialog(Localization.Get( "popup_reset_shop" ),
                                               Localization.Get( "popup_reset_shop_confirm" ),
                                               RewardType.Gem, refreshCost, string.Empty, 
                                               ConfirmRefresh,
                                               null, 
                                               true, "(" + Localization.Get("purchaseChances") + " " + (_maxRefreshCount - _refreshCount) + "/" + _maxRefreshCount + ")" );
        } else {
            if( !isSecretShop ) {
                Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get("outOfRefreshChances"), null, null, true, showChancesResetTime: true);
            } else {
                // Secret shop players at or above the top progression level get a plain notice;
                // players below it get a dialog whose button opens the VIP page.
                if( MainGameController.RunningGame.playerInfo.progressionLevel >= ServerSettingManager.Instance.dict_ProgressionSetting.Count ) {
                    Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get("outOfRefreshChances_VIPMax"), null, null, true, showChancesResetTime: true);
                } else {
                    Utility.ShowConfirmVIPDialog(Localization.Get("notice"), Localization.Get("outOfRefreshChances"), () => {
                        NavBar.Instance.navTopBar.OnVIPButtonClick();
                    }, null, true);
                }
            }
        }
    }

    public void ConfirmRefresh() {
        // Checks gems on the client first; if there are too few, no request is sent.
        if( MainGameController.RunningGame.playerInfo.GemsAmount >= refreshCost ) {

            Utility.showLoadingIndicator(false, 0.5f);
            // The nav bar blocker stays on for the whole request and is turned off in both the
            // success and the error callback.
            NavBar.Instance.EnableBlocker();
            Hashtable form = new Hashtable();
            form.Add("store_id", storeSetting.storeID);
            form.Add("cost" , refreshCost );
            
            APIRequest request = new APIRequest(APIPath.StoreRefreshItem, NetworkHandler.HTTP_METHOD_POST, form);
            APIRequester.Instance.SendAPIRequestWithResponse(request, 
            ( responseJSONNode ) => {
                NavBar.Instance.DisableBlocker();
                PopupAlert.ShowAlertMessage( Localization.Get( "popup_reset_success" ), 2.0f, "FFFFFFFF", 10002, false );
                // SetupShop hides the loading indicator, which is why the success path does not
                // hide it here.
                SetupShop( responseJSONNode );
            }, (www, apiError) => {
                Utility.hideHalfLoadingIndicator();
                NavBar.Instance.DisableBlocker();
                if(apiError.code == APIErrorCode._OPENING_TIME_EXPIRED){
                    Start();
                }
            }, null, 10, shouldRetry: false);
        } else {
            Utility.ShowAlertMessageBox( Localization.Get("guild_shop_refreshfail"), Localization.Get( "popup_no_gem" ), string.Empty);
        }
        

    }
    
    /// <summary>
    /// With isTrigger, returns the first triggered store, starts its countdown and colors the label
    /// yellow. Without it, returns the first untriggered store whose daily window, or yesterday's
    /// window past midnight, contains the server time. It returns null if nothing matches.
    /// </summary>
    public StoreSetting SetCurrentShop( bool isTrigger ) {
        if( isTrigger ) {
            foreach( KeyValuePair<string, StoreSetting> pair in ServerSettingManager.Instance.dict_StoreSetting ) {
                if( pair.Value.triggered ) {
                    resetTimeLabel.text = Utility.TimeString( pair.Value.expireTime, GameTime.Instance.ServerUnixForCountDown, true );
                    resetTimeLabel.color = new Color32( ( byte )244, ( byte )254, ( byte )95, ( byte )255 );
                    return pair.Value;
                }
            }
        } else {
            // Any exception during the window scan is swallowed, and the method then returns null.
            try {
                foreach( KeyValuePair<string, StoreSetting> pair in ServerSettingManager.Instance.dict_StoreSetting ) {
                    var hour = GameTime.Instance.ServerTime.Hour;
                    bool isOverDate = pair.Value.startHour + pair.Value.duration / 60 > 24 ? true : false;
                    DateTime closeTime = GameTime.Instance.ServerTime.Date.AddHours( pair.Value.startHour );
                    DateTime expireTime = GameTime.Instance.ServerTime.Date.AddHours( pair.Value.startHour + pair.Value.duration / 60 );
                    if( !pair.Value.triggered && GameTime.Instance.ServerTime >= closeTime && GameTime.Instance.ServerTime < expireTime ) {
                        return pair.Value;
                    } else if( !pair.Value.triggered ) {
                        if( isOverDate && GameTime.Instance.ServerTime >= closeTime.AddDays( -1 ) && GameTime.Instance.ServerTime < expireTime.AddDays( -1 ) ) {
                            return pair.Value;
                        }
                    }
                }
            } catch {
                // 時間超過最大尾數
            }
        }
        return null;
    }

    /// <summary>
    /// Only the regular store saves the current server Unix time under "StoreLastTime" and tells
    /// the nav bar the store was seen; the secret shop saves nothing.
    /// </summary>
    public void SaveLastInTime() {
        if( !isSecretShop) {
            PlayerPrefs.SetInt( "StoreLastTime", ( int )GameTime.Instance.ServerUnixForCountDown );
            PlayerPrefs.Save();
            NavBar.Instance.ShowStoreRefreshed();
        }
    }
}

/// <summary>
/// Store configuration parsed from server JSON; startHour and the duration in minutes define the
/// store's daily opening window.
/// </summary>
public class StoreSetting {
    public int storeID; 
    public string poolID;
    public bool triggered;
    public int startHour;
    public int duration; 
    public List<int> costList;
    public long expireTime;   

    public StoreSetting( SimpleJSON.JSONNode json ) {
        storeID = json["id"].AsInt;
        poolID = json["pool_id"];
        // Any nonzero "triggered" value counts as true.
        triggered = Convert.ToBoolean( json["triggered"].AsInt );
        startHour = json["start_hour"].AsInt;
        duration = json["duration"].AsInt;
        // Refresh costs in order; refreshCost indexes this list by the number of refreshes already
        // used.
        costList = json["refresh_cost_list"].AsArray.Childs.Select( x => x.AsInt ).ToList();
    }
}

/// <summary>
/// Base item definition keyed by store item id, with separate gem and gold unit prices.
/// </summary>
public class StoreItemSetting {
    public string storeItemID;
    public RewardType itemType;
    public string itemID;
    public double gem_price;
    public double gold_price;

    public StoreItemSetting( SimpleJSON.JSONNode json ) {
        storeItemID = json["id"];
        itemType = ( RewardType )json["asset_type"].AsInt;
        itemID = json["asset_id"];
        gem_price = json["gem_price"].AsDouble;
        gold_price = json["gold_price"].AsDouble;
    }
}

/// <summary>
/// Per-pool entry that sets the quantity, purchase limit, discount and payment type for one store
/// item.
/// </summary>
public class StoreItemDiscountSetting {
    public string poolID;
    public string storeItemID;
    public int amount;
    public int limit;
    public int discount;
    public int discountPrice;
    public RewardType costType;

    public StoreItemDiscountSetting( SimpleJSON.JSONNode json ) {
        poolID = json["pool_id"];
        storeItemID = json["store_item_id"];
        amount = json["amount"].AsInt;
        limit = json["purchase_limit"].AsInt;
        discount = json["discount"].AsInt;
        discountPrice = json["discounted_price"].AsInt;
        costType = ( RewardType )json["cost_type"].AsInt;
    }

	/// <summary>
	/// Uses the item's gold_price when costType is Gold and gem_price otherwise, multiplied by the
	/// amount.
	/// </summary>
	internal int GetPrice() {
        StoreItemSetting data = ServerSettingManager.Instance.dict_StoreItemSetting[ storeItemID ];
        double price = data.gem_price;
        if( costType == RewardType.Gold ) {
                price = data.gold_price;
        }
        // The total is scaled by 1000, truncated to an int, scaled back and rounded up; for
        // example, 1.5 × 3 gives 4500, then 4.5, then 5.
        return Mathf.CeilToInt( ( int ) ( price * 1000 * amount ) / 1000f );
    }
}
