/*
 * Page where the player spends a wheel event's coins on shop items. SetupPage stores the event,
 * binds the coin label and returns an observable that fetches how many of each item the player has
 * bought. SetupProductListWithSortFilter clones each shop entry, works out how many are left and
 * keeps the entry if its reward type passes the current filter; SetDataList then sorts the entries
 * by their sort field and passes them to the cell group. Clicking a product opens a quantity
 * dialog, and confirming posts the purchase, subtracts the coins and updates the local record and
 * cells.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;

public class WheelShopPage : PageControllerBase
{
	public ShopCellGroup shopCellGroup;
	public UILabel resetTimeLabel;
	public UILabel pointLabel;	// 剩餘轉盤代幣
	public GameObject sortFilterPrefab;

	ShopItemCell _currentCell;
	ShopItemData _currentShopItemData;

	Dictionary<string, int> purchaseRecord;
	WheelEventSetting eventInfo;

	/// <summary>
	/// By default all four categories are enabled, so the first listing shows every reward type.
	/// </summary>
	protected List<ItemFilterPopup.FilterEnum> current_filterList = new List<ItemFilterPopup.FilterEnum>(){
		ItemFilterPopup.FilterEnum.Fragment,
		ItemFilterPopup.FilterEnum.Item,
		ItemFilterPopup.FilterEnum.Material,
		ItemFilterPopup.FilterEnum.Glyph,
	};
	protected List<ItemFilterPopup.SortingEnum> current_sortList = new List<ItemFilterPopup.SortingEnum>();

	public void Start()
	{
		base.Start();
		// Buttons stay hidden until WillBeBack switches the title bar to filter mode.
		startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
	}

	public IObservable<Unit> SetupPage(WheelType wheelType, WheelEventSetting eventInfo)
	{
		Utility.showHalfLoadingIndicatorNow();
		this.eventInfo = eventInfo;

		if (pointLabel != null)
		{
			// The label follows every change to the coin value, including the subtraction after a
			// purchase, until the label is disabled or the page is destroyed.
			WheelEventHelper.GetUserRecord (eventInfo.wheelType).coin
				.TakeUntilDisable(pointLabel)
				.Subscribe(x => pointLabel.text = x.ToString())
				.AddTo(this);
		}

		// CatchIgnore turns a failed query into plain completion, so callers see no error and
		// purchaseRecord keeps its earlier value.
		return
			WheelService.instance.QueryUserPurchaseRecord(eventInfo.id)
				.Do(purchaseRecord =>
					{
						// The indicator is hidden on both the success path and the error path.
						Utility.hideHalfLoadingIndicator();
						this.purchaseRecord = purchaseRecord;
					})
					.DoOnError(ex =>
					{
						Utility.hideHalfLoadingIndicator();
					})
					.CatchIgnore()
					.AsUnitObservable();
	}

	public void SetDataList(List<object> dataList)
	{
		// Sorts the caller's list in place.
		dataList.Sort(SortReward);
		shopCellGroup.Setup(dataList, OnProductClicked);
	}

	public void OpenSortFilterPopup(PopupPageContainer popup)
	{
		ItemFilterPopup tmpScript = popup as ItemFilterPopup;
		tmpScript.importSortFilterData(current_filterList,current_sortList);
		// Filters picked in the popup are applied when it closes.
		tmpScript.OnSortingFilterColsed = SetupProductListWithSortFilter;
	}

	public void SetupProductListWithSortFilter(List<ItemFilterPopup.FilterEnum> filterList = null, List<ItemFilterPopup.SortingEnum> sortList = null)
	{
		// A null filter list keeps the current filters.
		if (filterList == null)
		{
			filterList = current_filterList;
		}
		current_filterList = filterList;

		var tmpDataList = new List<object>();

		// Without a purchase record, nothing is listed.
		if (purchaseRecord != null)
		{
			foreach (var item in WheelEventHelper.GetShopList(eventInfo)) 
			{
				var tmpShopData = item.Clone();
				tmpShopData.itemPayment = ShopItemData.ItemPayment.WheelCoin;
				// Items left equal the limit minus the count bought, looked up by the item ID as a
				// string: a limit of 5 with 2 bought leaves 3, and an item never bought leaves 5.
				tmpShopData.currentAmount = tmpShopData.limit - (purchaseRecord.ContainsKey(item.itemId.ToString()) ? purchaseRecord[item.itemId.ToString()] : 0);
				var tmpIsContain = false;
				switch (tmpShopData.rewardData.RewardType) {
				case RewardType.PetFragment:
				case RewardType.GodFragment:
					tmpIsContain = current_filterList.Contains(ItemFilterPopup.FilterEnum.Fragment);
					break;

				case RewardType.Item:
					// An item with no base info entry is shown whatever the filters are; evolve
					// items and god level-up items count as Material.
					var itemData = ServerSettingManager.Instance.dict_AllItemBaseInfo[tmpShopData.assetID];
					if (itemData == null)
					{
						tmpIsContain = true;
					}
					else if(itemData.Item_Type == ItemData.ItemType.evolute_item
						 || itemData.Item_Type == ItemData.ItemType.god_level_up_item)
					{
						tmpIsContain = current_filterList.Contains(ItemFilterPopup.FilterEnum.Material);
					}
					else
					{
						tmpIsContain = current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
					}
					break;

				case RewardType.Glyph:
					tmpIsContain = current_filterList.Contains(ItemFilterPopup.FilterEnum.Glyph);
					break;

				// Any other reward type falls under the Item filter.
				default:
					tmpIsContain = current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
					break;
				}

				if (tmpIsContain)
				{
					tmpDataList.Add(tmpShopData);
				}
			}
		}

		SetDataList(tmpDataList);
	}

	int SortReward(object a, object b)
	{
		// Both objects must be ShopItemData whose original data is a JSON node. Entries are
		// ordered by ascending sort value, so 3 comes before 7.
		var shopA = (SimpleJSON.JSONNode)((ShopItemData)a).oriDataObject;
		var shopB = (SimpleJSON.JSONNode)((ShopItemData)b).oriDataObject;
		var valueA = shopA["sort"].AsInt;
		var valueB = shopB["sort"].AsInt;

		if (valueA > valueB) return 1;
		else if (valueA < valueB) return -1;
		else return 0;
	}

	public void OnProductClicked(ShopItemCell cell, ShopItemData data)
	{
		_currentShopItemData = data;

		// The discount price applies only when the discount is positive.
		int discountPrice = data.discount <= 0 ? (int)data.price : (int)data.discountPrice;
		int currentAmount = data.currentAmount;
		// When nothing is left, a sold-out alert is shown instead of the dialog.
		if (data.currentAmount > 0 && currentAmount > 0)
		{
			Utility.ShowMultiPurchaseDialog(RewardType.Wheel_Coin, (int)discountPrice, data.rewardData, currentAmount, OnConfirmPurchaseClicked);
		}
		else
		{
			PopupAlert.ShowAlertMessage(Localization.Get("sellout"), 2f, "eb3b1e", 10002, false);
		}
	}

	void OnConfirmPurchaseClicked(int amount)
	{
		// The unit cost is found the same way as in OnProductClicked, and the posted cost is the
		// total: a unit price of 30 for 4 items posts 120.
		int cost = _currentShopItemData.discount <= 0 ? (int)_currentShopItemData.price : (int)_currentShopItemData.discountPrice;

		Hashtable postData = new Hashtable();
		postData.Add("wheel_id", eventInfo.id);
		postData.Add("item_id", _currentShopItemData.itemId);
		postData.Add("amount", amount);
		postData.Add("cost", cost * amount);

		Utility.showLoadingIndicator();
		APIRequest.APICall(APIPath.WheelShopPurchase, NetworkHandler.HTTP_METHOD_POST, postData,
		                   response =>
		   {
			   var totalCoin = WheelEventHelper.GetUserRecord (eventInfo.wheelType).coin;
			   // Subtracting here also updates the coin label through the subscription made in
			   // SetupPage.
			   totalCoin.Value -= cost * amount;
			   SuccessPurchase(amount, response);
		   },
		                  () =>
		   {
			   Utility.hideHalfLoadingIndicator();
		   }, 10);
	}

	void SuccessPurchase(int amount, SimpleJSON.JSONNode purchaseNode)
	{
		Utility.hideHalfLoadingIndicator();
		
		SoundManger.PlaySound(SoundManger.SoundEffectType.func_buy_success);
		// update local data
		var userRecord = purchaseNode["user_shop_record"];
		// The server's purchase_count becomes the stored record, while currentAmount is reduced
		// here so the cell shows the change without a new query.
		WheelEventManager.Instance.UpdatePurchaseRecord(eventInfo.id, _currentShopItemData.itemId.ToString(), userRecord["purchase_count"].AsInt);
		_currentShopItemData.currentAmount -= amount;

		shopCellGroup.RefreshDisplay();

		PopupAlert.ShowAlertMessage(Localization.Get("popup_exchange_success"), 2f, "FFFFFFFF", 10002, false);

	}

	public override void WillBeBack()
	{
		base.WillBeBack();
		// Shows the filter button and sends its clicks to OpenSortFilterPopup.
		NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, Localization.Get("Filter"), false);
		startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;
		NavBar.Instance.sortFilterButton.openSortFilter = OpenSortFilterPopup;
	}

	public override void pageSignature()
	{
		signature = PageSignature.WheelPage;
	}

	public override void didAppear()
	{
		base.didAppear();

		// Ends a pending page restore only when it targets this page's SpinBoard ID.
		if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.SpinBoard)
		{
			MainGameController.RunningGame.RestorePageActionEnd();
		}
	}
}
