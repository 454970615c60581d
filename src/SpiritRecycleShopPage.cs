/*
 * Spirit shop tab. It fetches store data for each currency, caches it per type, filters items by
 * category and sorts them by their "sort" field into shop cells. Clicking a cell opens a quantity
 * dialog, and confirming posts the purchase. On success the local purchase count is updated, the
 * list is rebuilt and the parent page's balance is refreshed. refreshPetList is set when the
 * bought fragment belongs to a pet the player holds at or above the star limit. A daily reset
 * countdown label is refreshed every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Pet;
using SimpleJSON;
using UnityEngine;

public class SpiritRecycleShopPage : MonoBehaviour
{

	public SpiritRecyclePage RecycleMainPage;

	public ShopCellGroup shopCellGroup;

	public UILabel resetTimeLabel;
	/// <summary>
	/// shopNode is the node on display; petShopNode and godShopNode are the per-type caches. After
	/// SetupShop runs, shopNode is the same object as the cache for its type, so edits made in
	/// SuccessPurchase stay in the cache.
	/// </summary>
	private JSONNode shopNode;
	private JSONNode petShopNode;
	private JSONNode godShopNode;
	/// <summary>
	/// These hold the last clicked item, which the purchase callbacks read.
	/// </summary>
	private JSONNode _itemNode;
	private ShopItemCell _currentCell;
	private ShopItemData _currentShopItemData;

	void Start ()
	{
		resetTimeLabel.text = GameTime.Instance.GetDailyResetCountdownString(18000, false);
	}

	void Update ()
	{
		// Rewritten every frame so the countdown keeps ticking.
		resetTimeLabel.text = GameTime.Instance.GetDailyResetCountdownString(18000, false);
	}

	private SpiritRecyclePage.SpiritShopType shopType;

	public void GetStoreData(SpiritRecyclePage.SpiritShopType mode)
	{
		// The lambdas below compare this field against their captured mode when the reply arrives.
		// For example: request Pet, switch to God, reply arrives; Pet is cached, but only the
		// indicator is hidden.
		shopType = mode;

		switch(mode)
		{
		case SpiritRecyclePage.SpiritShopType.Pet:

			if(petShopNode == null)
			{
				Utility.showLoadingIndicator(false, 0.5f);

				APIRequest.APICall(
					APIPath.GetSpiritShopData,
					NetworkHandler.HTTP_METHOD_GET,
					null,
					(JSONNode node) => { petShopNode = node; if(shopType == mode) SetupShop(node); else Utility.hideHalfLoadingIndicator(); },
					Utility.hideHalfLoadingIndicator,
					10f
					);
			}
			else
			{
				SetupShop(petShopNode);
			}
			break;

		case SpiritRecyclePage.SpiritShopType.God:
			
			if(godShopNode == null)
			{
				Utility.showLoadingIndicator(false, 0.5f);

				APIRequest.APICall(
					APIPath.GetGodSpiritShopData,
					NetworkHandler.HTTP_METHOD_GET,
					null,
					(JSONNode node) => { godShopNode = node; if(shopType == mode) SetupShop(node); else Utility.hideHalfLoadingIndicator(); },
					Utility.hideHalfLoadingIndicator,
					10f
					);
			}
			else
			{
				SetupShop(godShopNode);
			}
			break;
		}
	}

	/// <summary>
	/// Stores the node under the current type; store requests cache their response under the type
	/// they were made for and only show it if that type is still current.
	/// </summary>
	public void SetupShop(JSONNode node)
	{
		// Also called on the cache path, where no indicator was shown.
		Utility.hideHalfLoadingIndicator();

		shopNode = node;

		switch(shopType)
		{
			case SpiritRecyclePage.SpiritShopType.Pet:
				petShopNode = node;
				break;
			case SpiritRecyclePage.SpiritShopType.God:
				godShopNode = node;
				break;
		}



		// A null node leaves the current cells unchanged.
		if(shopNode != null)
		{
			setupPetListWithSortFilter(current_filterList,null);
		}
	}

	public void SetDataList (List<object> dataList)
	{
		// Sorts the list in place before it reaches the cells, each of which calls
		// OnProductClicked.
		dataList.Sort(SortReward);
		shopCellGroup.Setup (dataList, OnProductClicked);
	}

	public void OpenSortFilterPopup(PopupPageContainer popup)
	{
		// Seeds the popup with the current filter and sort lists. When the popup closes, it calls
		// setupPetListWithSortFilter with the chosen lists.
		ItemFilterPopup SortPopup = popup as ItemFilterPopup;
		SortPopup.importSortFilterData(current_filterList,current_sortList);
		SortPopup.OnSortingFilterColsed = setupPetListWithSortFilter;
	}

	/// <summary>
	/// All four categories start enabled.
	/// </summary>
	protected List<ItemFilterPopup.FilterEnum> current_filterList = new List<ItemFilterPopup.FilterEnum>{ItemFilterPopup.FilterEnum.Fragment, ItemFilterPopup.FilterEnum.Item, ItemFilterPopup.FilterEnum.Material, ItemFilterPopup.FilterEnum.Glyph};
	protected List<ItemFilterPopup.SortingEnum>current_sortList = new List<ItemFilterPopup.SortingEnum>{};

	/// <summary>
	/// Replaces the stored filter, then maps each store item to a category and keeps only the
	/// enabled ones. Order comes from SortReward, not from the sort list.
	/// </summary>
	protected void setupPetListWithSortFilter(List<ItemFilterPopup.FilterEnum> filterList, List<ItemFilterPopup.SortingEnum>sortList)
	{
		current_filterList = filterList;
		List<object> dataList = new List<object>();
		foreach(JSONNode itemNode in shopNode["store_items"].AsArray)
		{
			RewardType type = (RewardType)itemNode["asset_type"].AsInt;

			bool isSelcetFilter = false;
			switch(type)
			{
			case RewardType.PetFragment:
			case RewardType.GodFragment:
				isSelcetFilter = current_filterList.Contains(ItemFilterPopup.FilterEnum.Fragment);
				break;
			case RewardType.Item:
				ItemData itemData;
				// Items missing from the base item table are always left out.
				if(!ServerSettingManager.Instance.dict_AllItemBaseInfo.TryGetValue(itemNode["asset_id"], out itemData))
				{
					isSelcetFilter = false;
				}else
				{
					// Evolution and god level-up items count as Material, and other items count as
					// Item. Unlisted reward types fall under Item as well.
					if(itemData.Item_Type == ItemData.ItemType.evolute_item || itemData.Item_Type == ItemData.ItemType.god_level_up_item)
					{
						isSelcetFilter = current_filterList.Contains(ItemFilterPopup.FilterEnum.Material);
					}else
					{
						isSelcetFilter = current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
					}
				}
				break;
			case RewardType.Glyph:
				isSelcetFilter = current_filterList.Contains(ItemFilterPopup.FilterEnum.Glyph);
				break;
			default:
				isSelcetFilter = current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
				break;

			}

			if(!isSelcetFilter)
				continue;


			int price = itemNode["point_cost"].AsInt;
			int playerDailyLimit = itemNode["qty_limit"].AsInt;
			
			// The remaining count is the limit minus the count so far. For example, limit 5 with 2
			// bought gives 3. It is 0 when there is no limit or no count field.
			int amount = (playerDailyLimit <= 0 || itemNode["current_count"] == null)?0:playerDailyLimit-itemNode["current_count"].AsInt;
			
			RewardData rewardData = new RewardData(itemNode);
			
			string itemName = Converter.GetAssetName(rewardData.RewardType, rewardData.AssetId);
			
			dataList.Add(new ShopItemData(itemNode, rewardData, (shopType == SpiritRecyclePage.SpiritShopType.Pet)?ShopItemData.ItemPayment.SpiritPoint:ShopItemData.ItemPayment.GodSpiritPoint, price, amount, limit:playerDailyLimit, name:itemName ));
		}		
		
	
		SetDataList(dataList);
	}


	private int SortReward (object a, object b)
	{
		// Each element is cast to ShopItemData and its source node is read as JSON.
		JSONNode nodeA = (JSONNode)((ShopItemData)a).oriDataObject;
		
		JSONNode nodeB = (JSONNode)((ShopItemData)b).oriDataObject;
		
		// Orders by "sort" in ascending order. Ties return 0, and List.Sort is not stable, so tied
		// items may swap places.
		int sortA = nodeA["sort"].AsInt;
		int sortB = nodeB["sort"].AsInt;
		
		if (sortA > sortB)
			return 1;
		
		if (sortA < sortB)
			return -1;
		
		return 0;
	}

	public void OnProductClicked(ShopItemCell cell, ShopItemData data)
	{
		_currentCell = cell;
		_currentShopItemData = data;
		
		_itemNode = data.oriDataObject as JSONNode;

		int remainingPurchase = 0;
		// A remainder is computed only for limited items. For example, limit 3 with 3 bought gives
		// 0, which leads to the sold-out alert. Unlimited items pass 0 to the dialog.
		if(_itemNode["qty_limit"].AsInt > 0)
		{
			remainingPurchase = _itemNode["qty_limit"].AsInt - _itemNode["current_count"].AsInt;
		}
		
		if(_itemNode["qty_limit"].AsInt <= 0 || remainingPurchase > 0)
		{
			Utility.ShowMultiPurchaseDialog(shopType == SpiritRecyclePage.SpiritShopType.Pet?RewardType.SpiritCoin:RewardType.GodSpiritCoin, _itemNode["point_cost"].AsInt, data.rewardData, 
				remainingPurchase, OnConfirmPurchaseClicked);
		}
		else
		{
			PopupAlert.ShowAlertMessage(Localization.Get("sellout"), 2f, "eb3b1e");
		}
	}

	private void OnConfirmPurchaseClicked(int amount)
	{		
		// Reads the item stored by the last click and posts its gift_id with the chosen amount to
		// the endpoint for the current type.
		int giftID = _itemNode["gift_id"].AsInt;
		int unitPrice = _itemNode["point_cost"].AsInt;
		
		Hashtable hash = new Hashtable();
		hash.Add("gift_id", giftID);
		hash.Add("amount", amount);

		string path = (shopType == SpiritRecyclePage.SpiritShopType.Pet)?APIPath.SpiritShopPurchaseGift:APIPath.GodSpiritShopPurchaseGift;
		
		Utility.showLoadingIndicator(false, 0.5f);
		
		APIRequest.APICall(
			path,
			NetworkHandler.HTTP_METHOD_POST,
			hash,
			(JSONNode response) => {SuccessPurchase(response);},
			() => {Utility.hideHalfLoadingIndicator();},
			10f
			);
			
	}
	
	private void SuccessPurchase(JSONNode node)
	{
		Utility.hideHalfLoadingIndicator();
		
		SoundManger.PlaySound(SoundManger.SoundEffectType.func_buy_success);

		// Finds the bought item by gift_id. Only limited items have current_count raised by the
		// amount the server reports, stored as a string: 1 plus 2 gives "3". The list is then
		// rebuilt from the edited node.
		for(int i = 0, iMax = shopNode["store_items"].AsArray.Count; i < iMax; i++)
		{
			if(shopNode["store_items"][i]["gift_id"] == _itemNode["gift_id"])
			{
				if(shopNode["store_items"][i]["qty_limit"].AsInt > 0)
					shopNode["store_items"][i]["current_count"] = (shopNode["store_items"][i]["current_count"].AsInt + node["amount"].AsInt) + "";
				
				SetupShop(shopNode);
				break;
			}
		}

		// Refreshes the balance label on the parent page.
		RecycleMainPage.UpdateCurrentPoint();

		PopupAlert.ShowAlertMessage(Localization.Get("popup_exchange_success"), 2f, "FFFFFFFF");

		// For fragment purchases, scans the player's pets of the matching type for that pet at or
		// above the server star limit. If one is found, the pet list is flagged for a rebuild.
		if(_currentShopItemData.rewardData.RewardType == RewardType.GodFragment ||
			_currentShopItemData.rewardData.RewardType == RewardType.PetFragment)
		{
			PlayerData playerData = MainGameController.RunningGame.playerInfo;
			
			string petID = _currentShopItemData.rewardData.AssetId;

			if(shopType == SpiritRecyclePage.SpiritShopType.Pet)
			{
				foreach(var pair in playerData.PetList)
				{
					if(pair.Value.pet_id == petID &&  pair.Value.starData.ID >= ServerSettingManager.Instance.pet_star_limit)
					{
						refreshPetList = true;
						break;
					}
				}
			}
			else
			{
				
				foreach(var pair in playerData.GodPetList)
				{
					if(pair.Value.pet_id == petID && pair.Value.starData.Id >= ServerSettingManager.Instance.god_star_limit)
					{
						refreshPetList = true;
						break;
					}
				}
			}

		}
	}

	/// <summary>
	/// Read and cleared by SpiritRecyclePage when the exchange tab is shown.
	/// </summary>
	public bool refreshPetList = false;

}
