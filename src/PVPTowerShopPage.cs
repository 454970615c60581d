/*
 * Runs the tower point shop. SetupPage fetches shop data, waits for the request, then ticks a
 * reset countdown every second. Per-gift purchase counts from the server are subtracted from the
 * configured limits to get the remaining stock. Items are then filtered by category and ordered by
 * their "sort" field. A purchase goes through a quantity dialog and a POST request. On success the
 * local record, remaining stock, cells and point label are updated.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class PVPTowerShopPage : PageControllerBase {
    public ShopCellGroup shopCellGroup;

    public UILabel resetTimeLabel;
    public UILabel pointLabel;

    public GameObject sortFilterPrefab;
    /// <summary>
    /// The default filter holds all four categories, so every product is shown at first.
    /// </summary>
    protected List<ItemFilterPopup.FilterEnum> current_filterList = new List<ItemFilterPopup.FilterEnum> { ItemFilterPopup.FilterEnum.Fragment, ItemFilterPopup.FilterEnum.Item, ItemFilterPopup.FilterEnum.Material, ItemFilterPopup.FilterEnum.Glyph };
    protected List<ItemFilterPopup.SortingEnum> current_sortList = new List<ItemFilterPopup.SortingEnum>();

    private JSONNode shopNode;
    private JSONNode _itemNode;
    private ShopItemCell _currentCell;
    private ShopItemData _currentShopItemData;

    public override void pageSignature() {
        signature = PageSignature.PVPTowerShop;
    }

    public override void Start() {
        base.Start();
        UpdatePointLabel();
        Title = Localization.Get("PVPTowerShop");
        NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, Localization.Get("Filter"), false);
        startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;
        NavBar.Instance.sortFilterButton.openSortFilter = OpenSortFilterPopup;
    }

    public override void didAppear() {
        base.didAppear();
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PVP_Tower_Shop) {
            MainGameController.RunningGame.RestorePageActionEnd();
        }
    }

    public override void WillBeBack() {
        base.WillBeBack();
        NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, Localization.Get("Filter"), false);
        startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;
        NavBar.Instance.sortFilterButton.openSortFilter = OpenSortFilterPopup;
    }

    public IEnumerator SetupPage() {
        Utility.showLoadingIndicator(false, 0f);
        APIRequest.APICall(APIPath.GetPVPTowerShopData, NetworkHandler.HTTP_METHOD_GET, null, (json) => {
            Utility.hideHalfLoadingIndicator();
            SetupShop(json);
        }, () => Utility.hideHalfLoadingIndicator());
        yield return APIRequester.WaitAPIFinish();
        // The timer fires at once and then every second; AddTo(this) ties the subscription to this
        // component's lifetime.
        Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1)).Subscribe(s => {
            resetTimeLabel.text = GameTime.Instance.GetDailyResetCountdownString(18000f, false);
        }).AddTo(this);
        yield return null;
    }

    public void SetupShop(JSONNode node) {
        Utility.hideHalfLoadingIndicator();
        shopNode = node;
        if (shopNode != null) {
            SetupProductListWithSortFilter(current_filterList, null);
        }
    }

    public void SetDataList(List<System.Object> dataList) {
        dataList.Sort(SortReward);
        shopCellGroup.Setup(dataList, OnProductClicked);
    }

    public void OpenSortFilterPopup(PopupPageContainer popup) {
        ItemFilterPopup filterPopup = popup as ItemFilterPopup;
        filterPopup.importSortFilterData(current_filterList, current_sortList);
        // When the filter popup closes, it hands its chosen filters back here, and the product
        // list is rebuilt from the cached shopNode.
        filterPopup.OnSortingFilterColsed = this.SetupProductListWithSortFilter;
    }

    protected void SetupProductListWithSortFilter(List<ItemFilterPopup.FilterEnum> filterList, List<ItemFilterPopup.SortingEnum> sortList) {
        current_filterList = filterList;

        List<System.Object> itemList = new List<System.Object>();
        // shop_record maps each gift key to the amount the player has already bought.
        JSONNode shopRecord = shopNode["shop_record"];
        if (shopRecord != null) {
            Dictionary<string, int> tempDictionary = new Dictionary<string, int>();
            foreach (KeyValuePair<string, JSONNode> kvp in shopRecord.JSONDict) {
                tempDictionary[kvp.Key] = kvp.Value.AsInt;
            }

            foreach (KeyValuePair<string, ShopItemData> kvp in ServerSettingManager.Instance.dict_PVPTowerShopSetting) {
                // Each configured entry is cloned before it is changed, and its payment is set to
                // tower points.
                ShopItemData shopItemData = kvp.Value.Clone();
                shopItemData.itemPayment = ShopItemData.ItemPayment.PVPTowerPoint;
                // Remaining stock is limit minus bought; e.g. a limit of 5 with 2 bought leaves 3,
                // and a key with no record counts as 0 bought.
                shopItemData.currentAmount = shopItemData.limit - (tempDictionary.ContainsKey(kvp.Key) ? tempDictionary[kvp.Key] : 0);
                bool isInGiftDictionary = false;
                // Fragments follow the Fragment filter. Evolution and god level-up items follow
                // Material, and other items follow Item. An item with no base info is always
                // shown, glyphs follow Glyph, and any other reward type follows Item.
                switch (shopItemData.rewardData.RewardType) {
                    case RewardType.PetFragment:
                    case RewardType.GodFragment:
                        isInGiftDictionary = current_filterList.Contains(ItemFilterPopup.FilterEnum.Fragment);
                        break;
                    case RewardType.Item:
                        ItemData itemData = ServerSettingManager.Instance.dict_AllItemBaseInfo[shopItemData.assetID];
                        if (itemData == null) {
                            isInGiftDictionary = true; //force include if itemData not exist
                        } else if (itemData.Item_Type == ItemData.ItemType.evolute_item || itemData.Item_Type == ItemData.ItemType.god_level_up_item) {
                            isInGiftDictionary = current_filterList.Contains(ItemFilterPopup.FilterEnum.Material);
                        } else {
                            isInGiftDictionary = current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
                        }
                        break;
                    case RewardType.Glyph:
                        isInGiftDictionary = current_filterList.Contains(ItemFilterPopup.FilterEnum.Glyph);
                        break;
                    default:
                        isInGiftDictionary = current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
                        break;
                }
                if (isInGiftDictionary) {
                    itemList.Add(shopItemData);
                }
            }
        }
        SetDataList(itemList);
    }

    /// <summary>
    /// Orders products ascending by the integer "sort" field in each item's original JSON.
    /// </summary>
    private int SortReward(object a, object b) {
        JSONNode nodeA = (JSONNode)((ShopItemData)a).oriDataObject;
        JSONNode nodeB = (JSONNode)((ShopItemData)b).oriDataObject;
        int sortA = nodeA["sort"].AsInt;
        int sortB = nodeB["sort"].AsInt;
        if (sortA > sortB) {
            return 1;
        } else if (sortA < sortB) {
            return -1;
        } else {
            return 0;
        }
    }

    public void OnProductClicked(ShopItemCell cell, ShopItemData data) {
        _currentShopItemData = data;

        int purchaseLimit = data.currentAmount;
        // The discounted price applies only when discount is above 0; e.g. price 100 with
        // discountPrice 80 and discount 1 costs 80 per unit.
        int costPerUnit = data.discount <= 0 ? (int)data.price : (int)data.discountPrice;
        // With no stock left, the sold-out alert shows instead of the quantity dialog.
        if (data.currentAmount > 0 && purchaseLimit > 0) {
            Utility.ShowMultiPurchaseDialog(RewardType.PVPTowerPoint, costPerUnit, data.rewardData, purchaseLimit, OnConfirmPurchaseClicked, 0, 0, null);
        } else {
            PopupAlert.ShowAlertMessage(Localization.Get("sellout"), 2f, "eb3b1e", 10002);
        }
    }

    private void OnConfirmPurchaseClicked(int amount) {
        // The unit price is recomputed from the stored item, and the request sends the total; e.g.
        // 80 per unit times 3 gives a cost of 240.
        int costPerUnit = _currentShopItemData.discount <= 0 ? (int)_currentShopItemData.price : (int)_currentShopItemData.discountPrice;

        Hashtable reqHash = new Hashtable();
        reqHash.Add("gift_id", ((JSONNode)_currentShopItemData.oriDataObject)["gift_id"].Value);
        reqHash.Add("amount", amount);
        reqHash.Add("cost", costPerUnit * amount);

        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest.APICall(APIPath.PVPTowerShopPurchaseItem, NetworkHandler.HTTP_METHOD_POST, reqHash, (response) => {
            SuccessPurchase(amount, response);
        }, () => {
            Utility.hideHalfLoadingIndicator();
        });
    }

    private void SuccessPurchase(int amount, JSONNode purchaseNode) {
        Utility.hideHalfLoadingIndicator();
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_buy_success);

        // The server's new count is written into the cached shop record, so later filter rebuilds
        // work out the remaining stock from it.
        string giftID = (string)(purchaseNode["shop_record"]["gift_id"]);
        shopNode["shop_record"][giftID] = purchaseNode["shop_record"]["count"];

        // Remaining stock is also lowered on the live item, so the cells refresh without a
        // rebuild.
        _currentShopItemData.currentAmount -= amount;
        shopCellGroup.RefreshDisplay();

        UpdatePointLabel();

        PopupAlert.ShowAlertMessage(Localization.Get("popup_exchange_success"), 2f, "FFFFFFFF", 10002);
    }

    public void BackPage() {
        MainGameController.RunningGame.pageManager.OnBackButtonTapped();
    }

    /// <summary>
    /// Shows the player's tower point balance; it runs on Start and after each successful purchase.
    /// </summary>
    public void UpdatePointLabel() {
        pointLabel.text = (MainGameController.RunningGame.playerInfo.PVPTowerPoint).ToString();
    }
}
