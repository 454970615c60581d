/*
 * Lists the event-point shop for one stage, lets the player filter it by reward category, and runs
 * purchases against the server. SetupEventShop has to run first: it stores the stage ID that every
 * later lookup reads, shows the point balance and builds an unfiltered list. The sort/filter popup
 * hands its chosen lists back to setupPetListWithSortFilter, which rebuilds the list. Both
 * builders go through SetDataList, which orders rows by each setting's sort value. A purchase
 * click stores the cell, row and setting in fields that the confirm and server-success callbacks
 * read later, so only one purchase is tracked at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using System.Linq;

public class EventShopNavPage : MonoBehaviour{
	[SerializeField] protected UILabel m_EventPoint;
	public ClockTowerStagePage stagePage;
	public UI2DSprite eventPointIcon;
	[SerializeField] protected UIButtonModule m_BtnRefresh;
	public GameObject sortFilterPrefab;
	public ShopCellGroup shopCellGroup;
	private int _eventPoint;
	private string _stageID;

	private ShopItemCell _currentCell;
	private ShopItemData _currentShopItemData;
	private EventShopItemSetting _currentItemSetting;
	/// <summary>
	/// Active category filters. It starts with all four, so nothing is hidden until the popup
	/// narrows them; the popup's lists then replace it wholesale.
	/// </summary>
	protected List<ItemFilterPopup.FilterEnum> current_filterList = new List<ItemFilterPopup.FilterEnum>() {
		ItemFilterPopup.FilterEnum.Fragment,
		ItemFilterPopup.FilterEnum.Item,
		ItemFilterPopup.FilterEnum.Material,
		ItemFilterPopup.FilterEnum.Glyph,
	};
	protected List<ItemFilterPopup.SortingEnum> current_sortList = new List<ItemFilterPopup.SortingEnum>();


	private void UpdateEventPoint(){
		// A stage with no entry in the user's point dictionary shows 0 instead of raising a
		// missing-key error.
		EventPoint = !MainGameController.RunningGame.userEventShopData.eventPoints.ContainsKey (_stageID) ? 0 : MainGameController.RunningGame.userEventShopData.eventPoints [_stageID];
	}

	public void OpenSortFilterPopup(PopupPageContainer popup) {
		var targetPage = popup as ItemFilterPopup;
		targetPage.importSortFilterData(current_filterList, current_sortList);
		// The current lists are passed in first so the popup opens on the last selection. Closing
		// the popup then calls the rebuild with the new choice.
		targetPage.OnSortingFilterColsed = setupPetListWithSortFilter;
	}

	protected void setupPetListWithSortFilter(List<ItemFilterPopup.FilterEnum> filterList, List<ItemFilterPopup.SortingEnum> sortList) {
		current_filterList = filterList;
		current_sortList = sortList;
		var source = new List<object>();

		var userShopData = MainGameController.RunningGame.userEventShopData;

		// Only settings whose time slot is open right now are listed, and _stageID must already
		// have been set by SetupEventShop.
		foreach (EventShopItemSetting itemSetting in ServerSettingManager.Instance.dict_EventShopContentSetting[_stageID].Where(x => x.timeSlot.inTime())) {
			bool isAllow = false;
			var rewardType = itemSetting.item.RewardType;
			switch (rewardType) {
			case RewardType.PetFragment:
			case RewardType.GodFragment:
				isAllow = current_filterList.Contains(ItemFilterPopup.FilterEnum.Fragment);
				break;
			case RewardType.Item:
				// Items are split further by their base info. Evolution and god level-up items
				// count as Material and everything else as Item; an entry whose base info is null
				// is always shown.
				var itemData = ServerSettingManager.Instance.dict_AllItemBaseInfo[itemSetting.item.AssetId];
				if (itemData == null) {
					isAllow = true;
				} else {
					if (itemData.Item_Type == ItemData.ItemType.evolute_item || itemData.Item_Type == ItemData.ItemType.god_level_up_item) {
						isAllow = current_filterList.Contains(ItemFilterPopup.FilterEnum.Material);
					} else {
						isAllow = current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
					}
				}
				break;
			case RewardType.Glyph:
				isAllow = current_filterList.Contains(ItemFilterPopup.FilterEnum.Glyph);
				break;
			// Any other reward type is grouped under the Item filter.
			default:
				isAllow = current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
				break;
			}

			if (isAllow) {
				// A limit of 0 or below is kept as is, and OnBtnPurhcaseClicked treats 0 as no
				// cap. Otherwise this is the limit minus past purchases, e.g. limit 5 with 2
				// bought gives 3.
				var purchaseAmount = itemSetting.limit <= 0 ? itemSetting.limit : itemSetting.limit - (!userShopData.purchaseRecord.ContainsKey(itemSetting.settingId) ? 0 : userShopData.purchaseRecord[itemSetting.settingId]);
				var title = Converter.GetAssetName(itemSetting.item.RewardType, itemSetting.item.AssetId);
				source.Add(new ShopItemData(itemSetting, itemSetting.item, ShopItemData.ItemPayment.EventPoint, itemSetting.cost, purchaseAmount, itemSetting.limit, itemSetting.eventId, title, string.Empty));
			}
		}

		SetDataList(source);
	}

	public void Start(){
	}

	public int EventPoint{
		get {
			return _eventPoint;
		}
		set {
			// Setting the property also refreshes the label, so assign through EventPoint rather
			// than _eventPoint.
			_eventPoint = value;
			m_EventPoint.text = _eventPoint.ToString() + string.Empty;
		}
	}

	/*
	 * Setup the UI layer
	 */
	public void SetupEventShop(string stageID){
		Utility.hideHalfLoadingIndicator ();

		// Stored first because UpdateEventPoint, the filtered rebuild and purchases all read
		// _stageID.
		_stageID = stageID;
		eventPointIcon.sprite2D = Converter.GetEventPointIcon (stageID);

		UpdateEventPoint ();
		var source = new List<object>();

		var userShopData = MainGameController.RunningGame.userEventShopData;

		// Unlike the filtered rebuild, every in-time setting is listed here, regardless of
		// current_filterList.
		foreach (EventShopItemSetting itemSetting in ServerSettingManager.Instance.dict_EventShopContentSetting[stageID].Where(x => x.timeSlot.inTime())) {
			var purchaseAmount = itemSetting.limit <= 0 ? itemSetting.limit : itemSetting.limit - (!userShopData.purchaseRecord.ContainsKey(itemSetting.settingId) ? 0 : userShopData.purchaseRecord[itemSetting.settingId]);
			var title = Converter.GetAssetName(itemSetting.item.RewardType, itemSetting.item.AssetId);
			source.Add(new ShopItemData(itemSetting, itemSetting.item, ShopItemData.ItemPayment.EventPoint, itemSetting.cost, purchaseAmount, itemSetting.limit, itemSetting.eventId, title, string.Empty));
		}
		
		SetDataList (source);
	}

	/// <summary>
	/// Orders ascending by each setting's sort field. Every row must be a ShopItemData wrapping an
	/// EventShopItemSetting, or the casts throw.
	/// </summary>
	private int SortReward(object a, object b){
		var a1 = (EventShopItemSetting)((ShopItemData)a).oriDataObject;
		var b1 = (EventShopItemSetting)((ShopItemData)b).oriDataObject;
		
		var startA = a1.sort;
		var startB = b1.sort;
		
		if(startA > startB)
			return 1;
		
		if(startA < startB)
			return -1;
		
		return 0;
	}

	public void SetDataList(List<object> dataList){
		// Sorts the caller's list in place, then hands it to the cell group together with the
		// purchase handler.
		dataList.Sort (SortReward);
		shopCellGroup.Setup (dataList, OnBtnPurhcaseClicked);
	}

	public void OnBtnPurhcaseClicked(ShopItemCell cell, ShopItemData data){
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);

		_currentCell = cell;
		_currentShopItemData = data;
		
		_currentItemSetting = (EventShopItemSetting)data.oriDataObject;

		var userShopData = MainGameController.RunningGame.userEventShopData;
		int purchaseAmount = data.limit;
		// Remaining stock is recomputed from the latest purchase record rather than read from the
		// row. Limit 3 with 3 bought gives 0 and shows the sold-out alert; a limit of 0 means no
		// cap and always opens the dialog.
		var remainingAmount = purchaseAmount == 0 ? 0 : purchaseAmount - (!userShopData.purchaseRecord.ContainsKey (_currentItemSetting.settingId) ? 0 : userShopData.purchaseRecord [_currentItemSetting.settingId]);
		if (purchaseAmount == 0 || (purchaseAmount > 0 && remainingAmount > 0)) {
			// The dialog gets the current balance and the cost, and the chosen amount comes back
			// through OnConfirmPurchaseClicked.
			Utility.ShowMultiPurchaseDialog(_currentItemSetting.eventId, EventPoint, _currentItemSetting.cost, _currentItemSetting.item, remainingAmount, OnConfirmPurchaseClicked);
		} else {
			PopupAlert.ShowAlertMessage(Localization.Get("sellout"), 2f, "eb3b1e", 10002, false);
		}
	}

	private void OnConfirmPurchaseClicked(int amount){
		var settingId = _currentItemSetting.settingId;
		var pms = new Hashtable();
		pms.Add("setting_id", settingId);
		pms.Add("amount", amount);

		Utility.showLoadingIndicator (false, 0.5f);
		// The response handler relies on _currentItemSetting and _currentShopItemData still
		// describing the clicked row when the reply arrives.
		APIRequest.APICall(APIPath.PurchaseItem, NetworkHandler.HTTP_METHOD_POST, pms, (SimpleJSON.JSONNode response) => {
			SuccessPurchase(response);
		});
	}

	/*
	 * Callbacks
	 */
	private void SuccessPurchase(SimpleJSON.JSONNode node){
		Utility.hideHalfLoadingIndicator ();

		SoundManger.PlaySound(SoundManger.SoundEffectType.func_buy_success);

		// The returned shop data is loaded into the running game before the balance and stock are
		// read back from it, so this order matters.
		MainGameController.GetUserEventShopDataCallback(node);
		var userShopData = MainGameController.RunningGame.userEventShopData;
		UpdateEventPoint ();
		// The stage page's own point label is not bound to EventPoint, so it is updated here by
		// hand.
		stagePage.stageLayer.eventPointLabel.text = EventPoint.ToString ();

		// Applies the same remaining-stock rule as the list builders to the stored row, so
		// RefreshDisplay shows the new count without rebuilding the list.
		_currentShopItemData.currentAmount = _currentItemSetting.limit <= 0 ? _currentItemSetting.limit : _currentItemSetting.limit - (!userShopData.purchaseRecord.ContainsKey(_currentItemSetting.settingId) ? 0 : userShopData.purchaseRecord[_currentItemSetting.settingId]);
		shopCellGroup.RefreshDisplay ();

		PopupAlert.ShowAlertMessage (Localization.Get ("popup_exchange_success"));
	}
}
