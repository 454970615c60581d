/*
 * Runs a points-priced shop page. On start it fetches the shop record from the server and merges
 * it with the locally held shop settings to work out how many of each entry remain. It then keeps
 * only the entries whose reward category passes the current filters, sorts them by each entry's
 * "sort" value and hands them to the cell group. Clicking a cell opens a multi-purchase dialog,
 * and confirming it posts the purchase; the reply updates the cached record, the clicked entry's
 * remaining count and the point label. Closing the filter popup re-enters the same list-building
 * path, which reads shopNode, so the shop data must have arrived first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using Newtonsoft.Json;

public class DeathMatchShopPage :MonoBehaviour
{

	public ShopCellGroup shopCellGroup;
	public UILabel resetTimeLabel;
	public UILabel pointLabel;
	public GameObject sortFilterPrefab;
	
	/// <summary>
	/// The default filter holds all four categories, so at first every entry passes the category
	/// switch in the list builder.
	/// </summary>
	protected List<ItemFilterPopup.FilterEnum> current_filterList = new List<ItemFilterPopup.FilterEnum>(){ItemFilterPopup.FilterEnum.Fragment,ItemFilterPopup.FilterEnum.Item,ItemFilterPopup.FilterEnum.Material,ItemFilterPopup.FilterEnum.Glyph};
	/// <summary>
	/// Only handed to the filter popup; the order of the list comes from SortReward.
	/// </summary>
	protected List<ItemFilterPopup.SortingEnum> current_sortList = new List<ItemFilterPopup.SortingEnum>(){};
	
	/// <summary>
	/// Last shop response; its "shop_record" maps an entry key to the count already bought and is
	/// overwritten in place after each purchase.
	/// </summary>
	JSONNode shopNode;
	JSONNode _itemNode;
	ShopItemCell _currentCell;
	ShopItemData _currentShopItemData;

	public void Start()
	{
		StartCoroutine(SetupPage());
		UpdatePointLabel();
	}

	void OnEnable()
	{
		// The grid is refreshed only once data has arrived; on the first enable Start has not
		// loaded anything yet.
		if(shopNode != null)
		{
			shopCellGroup.scrollModule._listGrid.UpdateAllItems();
		}
	}

	public IEnumerator SetupPage ()
	{
		Utility.showLoadingIndicator(false, 0f);
		APIRequest.APICall(
			APIPath.GetDeathMatchShopData, 
			NetworkHandler.HTTP_METHOD_GET, 
			null, 
			json =>
			{
				Utility.hideHalfLoadingIndicator();
				SetupShop(json);
			}, 
			() =>
			{
				Utility.hideHalfLoadingIndicator();
			}
		);

		// The reset countdown is filled only after the request has finished, whether it succeeded
		// or failed.
		yield return APIRequester.WaitAPIFinish();
		resetTimeLabel.text = GameTime.Instance.GetDailyResetCountdownString();
		yield return null;
	}
	
	public void SetupShop (JSONNode node)
	{
		Utility.hideHalfLoadingIndicator();
		shopNode = node;
		if(shopNode != null)
		{
			// sortList is null on this path, and the initial filter list is reused.
			SetupProductListWithSortFilter(current_filterList, null);
		}
	}

	public void SetDataList(List<object> dataList)
	{
		// Sorting before Setup makes the cells appear in ascending "sort" order.
		dataList.Sort(SortReward);
		shopCellGroup.Setup(dataList, OnProductClicked);
	}

	public void OpenSortFilterPopup(PopupPageContainer popup)
	{
		ItemFilterPopup popup_ = popup as ItemFilterPopup;
		popup_.importSortFilterData(current_filterList,current_sortList);

		// Assigning, rather than adding, the callback means closing the popup rebuilds the list
		// exactly once with the chosen filters.
		popup_.OnSortingFilterColsed = SetupProductListWithSortFilter;
	}

	protected void SetupProductListWithSortFilter(List<ItemFilterPopup.FilterEnum> filterList, List<ItemFilterPopup.SortingEnum> sortList)
	{

		current_filterList = filterList;

		List<object> dataList = new List<object>();

		JSONNode record = this.shopNode["shop_record"];

		if(record != null)
		{
			Dictionary<string,int> itemRecord = new Dictionary<string, int>();
			
			foreach(KeyValuePair<string,JSONNode> kvp in record.JSONDict)
			{
				itemRecord[kvp.Key] = kvp.Value.AsInt;
			}
			
			foreach(var itemData in ServerSettingManager.Instance.dict_DeathMatchShopSetting)
			{
				ShopItemData sd = itemData.Value.Clone();
				sd.itemPayment = ShopItemData.ItemPayment.DeathMatchPoint;
                // Remaining count is the limit minus the purchases on record, e.g. limit 5 with
                // record 3 leaves 2, and no record entry leaves all 5.
                sd.currentAmount = sd.limit - (!itemRecord.ContainsKey(itemData.Key) ? 0 : itemRecord[itemData.Key]);
				
				bool add_ = false;

                switch (sd.rewardData.RewardType)
                {
					case RewardType.PetFragment:
					case RewardType.GodFragment:
						add_ = current_filterList.Contains(ItemFilterPopup.FilterEnum.Fragment);
                        break;
                    case RewardType.Item:
						// Items are split into Material or Item by their item type; an entry whose
						// lookup returns null is added whatever the filters.
						var itemData_ = ServerSettingManager.Instance.dict_AllItemBaseInfo[sd.assetID];
						
						if(itemData_ == null)
						{
							//Exception
							add_ = true;
							break;
						}
						
						if(itemData_.Item_Type == ItemData.ItemType.evolute_item || itemData_.Item_Type == ItemData.ItemType.god_level_up_item)
						{
							add_ = current_filterList.Contains(ItemFilterPopup.FilterEnum.Material);
						}
						else
						{
							add_ = current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
						}
                        break;
                    case RewardType.Glyph:
						add_ = current_filterList.Contains(ItemFilterPopup.FilterEnum.Glyph);
						break;
                    // Any other reward type is shown under the Item filter.
                    default:
						add_ = current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
						break;
                }
				if(add_)
				{
                    dataList.Add(sd);
				}
			}
		}
		SetDataList(dataList);
	}
	
	/// <summary>
	/// Orders entries by the integer "sort" field of their original JSON, e.g. 3 against 7 returns
	/// -1, so the lower value comes first, while equal values return 0.
	/// </summary>
	int SortReward (object a, object b)
	{
		JSONNode nodeA = (JSONNode)((ShopItemData)a).oriDataObject;
		JSONNode nodeB = (JSONNode)((ShopItemData)b).oriDataObject;
		
		int sortNumA = nodeA["sort"].AsInt;
		int sortNumB = nodeB["sort"].AsInt;
		
		if(sortNumA > sortNumB)
			return 1;
		else if(sortNumA < sortNumB)
			return -1;
		else
			return 0;
	}

	public void OnProductClicked (ShopItemCell cell, ShopItemData data)
	{
		_currentShopItemData = data;

		int amount = data.currentAmount;
		// The discount price is used only when discount is positive; both prices are truncated to
		// int.
		int displayCost = data.discount <= 0? (int)data.price : (int)data.discountPrice;

		// amount is the remaining count, so both checks test the same value; zero or less shows
		// the sold-out alert.
		if (data.currentAmount > 0 && amount > 0)
		{
			Utility.ShowMultiPurchaseDialog(
						RewardType.DeathMatchPoint, 
						displayCost
						, data.rewardData
						, amount
						, OnConfirmPurchaseClicked);
		}
		else
		{
			PopupAlert.ShowAlertMessage(Localization.Get("sellout"),2f,"eb3b1e"); 
		}
	}
	
	/// <summary>
	/// Depends on _currentShopItemData having been set by OnProductClicked; the total sent is unit
	/// cost times amount, e.g. 30 × 2 = 60.
	/// </summary>
	void OnConfirmPurchaseClicked (int amount)
	{
		int displayCost = _currentShopItemData.discount <= 0? (int)_currentShopItemData.price : (int)_currentShopItemData.discountPrice;
		int costSs = displayCost * amount;
        Hashtable table = new Hashtable();
		table.Add("gift_id",((JSONNode)_currentShopItemData.oriDataObject)["gift_id"].Value);
		table.Add("amount",amount);
        table.Add("cost", costSs);

        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest.APICall(
            APIPath.DeathMatchShopPurchaseItem,
            NetworkHandler.HTTP_METHOD_POST,
            table,
            response =>
            {
                SuccessPurchase(amount, response);
            },
            () =>
            {
                Utility.hideHalfLoadingIndicator();
            }
            );
        
	}
	
	void SuccessPurchase(int amount ,JSONNode purchaseNode)
	{
        Utility.hideHalfLoadingIndicator();
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_buy_success);
		string gift_id = (string)purchaseNode["shop_record"]["gift_id"];
		// Storing the server's count in the cached record lets a later filter rebuild compute the
		// remaining amount from it.
		shopNode["shop_record"][gift_id] = purchaseNode["shop_record"]["count"];
		// The local decrement updates the clicked cell without rebuilding the whole list.
		_currentShopItemData.currentAmount -= amount;

		shopCellGroup.RefreshDisplay();
		UpdatePointLabel();
		PopupAlert.ShowAlertMessage(Localization.Get("popup_exchange_success"),2f,"FFFFFFFF");
	}
	
	public void UpdatePointLabel()
	{
		// Shows the point balance held in the running game's player info.
		pointLabel.text = MainGameController.RunningGame.playerInfo.DeathMatchPoint.ToString();
	}
}
