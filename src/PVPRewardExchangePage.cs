/*
 * Shows the PvP honor exchange store and runs purchases from it. Start fills labels, starts a
 * once-per-second reset countdown and requests the store list. The response is kept in _node, and
 * setupPetListWithSortFilter filters and sorts its store_items into ShopItemData for
 * shopCellGroup. A cell click stores that cell's data in _nodeData, checks it, opens the purchase
 * dialog and posts the chosen amount. On success the matching store item's count in _node is
 * raised and the list is rebuilt with the current filters.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System;
using UniRx;



public class PVPRewardExchangePage : MonoBehaviour
{
	// local Define
	private const int UPDATE_FRAME = 600;

	/// <summary>
	/// An expiry_time equal to this value means the item never expires, both here and in
	/// PvPRewardExchangeElement.
	/// </summary>
	public const int HARD_CODED_NO_EXPIRY_TIME = 2000000000;

	// Variance
	public PagesManager NavigationPageController;
	//UI region
	
	[SerializeField]
	protected RankIconModule m_ModRankIcon;
	[SerializeField]
	protected UILabel m_LabHonorPoint;
	[SerializeField]
	protected UILabel m_LabCurrentGroup;
	[SerializeField]
	protected UILabel m_LabResetTitle;
	[SerializeField]
	protected UILabel m_LabResetTime;
	

	[SerializeField]
	protected GameObject _listCellPrefab;

	public ShopCellGroup					shopCellGroup;

	//Local Variance
	private JSONNode _node = null;
	private bool isResetPosition = false;
	/// <summary>
	/// Counter for FixUpdate; the countdown label refreshes once it reaches UPDATE_FRAME.
	/// </summary>
	private int _currentFrame = 0;
	
	/// <summary>
	/// Call back 
	/// </summary>
	private ShopItemCell _currentCell = null;
	private ShopItemData _currentShopItemData;
	/// <summary>
	/// Store item under purchase, set by OnBtnExchangeClicked. The confirm and success steps read
	/// it later, so it must stay set until the purchase reply arrives.
	/// </summary>
	private JSONNode _nodeData;



	/// <summary>
	/// All four categories start selected, so every store item shows until the filter popup changes
	/// this.
	/// </summary>
	protected List<ItemFilterPopup.FilterEnum> current_filterList = 
		new List<ItemFilterPopup.FilterEnum>(){ItemFilterPopup.FilterEnum.Fragment, ItemFilterPopup.FilterEnum.Item, ItemFilterPopup.FilterEnum.Material, ItemFilterPopup.FilterEnum.Glyph};
	protected List<ItemFilterPopup.SortingEnum> current_sortList = new List<ItemFilterPopup.SortingEnum>();

	#region command to Server
	private void onGetPVPStpreListCallback(JSONNode responseJSONNode)
	{
		onExchangeListLoaded(responseJSONNode);
		Utility.hideHalfLoadingIndicator();
	}

	#endregion
	
	void UpdateHonor()
	{
		this.m_LabHonorPoint.text = MainGameController.RunningGame.playerInfo.HonorCrystalAmout.ToString();
	}

	void ExchangeCellUpdate(GameObject go, object data)
	{
		JSONNode _nodeData = (JSONNode)data;
		PvPRewardExchangeElement ele = go.GetComponent<PvPRewardExchangeElement>();
		// Purchases made from the element itself then refresh this page's honor label.
		ele.ExechangeClicked =  this.RefreshDisplayData;
		ele.SetupEleData(_nodeData);
	}

	//Get Reward List
	/*------------------------------------------------------------------------------------------------*/
	//Level Reward Reward List
	/// <summary>
	/// Get List		Sort & Update
	/// </summary>
	private void onExchangeListLoaded(JSONNode itemListNode)
	{		
		List<JSONNode> _itemList = new List<JSONNode>();
		List<object> _cellDataList = new List<object>();
		
		// Kept so that filter changes and purchase updates can rebuild the list without a new
		// request.
		_node = itemListNode;
		setupPetListWithSortFilter(current_filterList, current_sortList);
	}
	
	public void SetDataList(List<object> dataList)
	{
		shopCellGroup.Setup(dataList,OnBtnExchangeClicked);
	}

	private int SortReward(object a,object b)
	{
		JSONNode d1 = (JSONNode)a;
		JSONNode d2 = (JSONNode)b;
		// Orders only by the numeric "sort" field, ascending. List.Sort is not stable, so items
		// with equal sort values may come out in any order.
		PvPData.ERank refreshId1 = (PvPData.ERank)d1["store_id"].AsInt;
		PvPData.ERank refreshId2 = (PvPData.ERank)d2["store_id"].AsInt;
		PvPData.ERank userRank = Converter.EloScoreToRank(MainGameController.RunningGame.playerInfo.PvPInfo.ELOScore);
        
		int sort1 = d1 ["sort"].AsInt;
		int sort2 = d2 ["sort"].AsInt;
		if (sort1 > sort2)
		{
			return 1;
		}
		if (sort1 < sort2)
		{
			return -1;
		}
		return 0;

	}


    public void OpenSortFilterPopup(PopupPageContainer popup)
    {
        // The popup must be an ItemFilterPopup; any other type gives null here and the next line
        // throws.
        ItemFilterPopup filterPage = popup as ItemFilterPopup;
        filterPage.importSortFilterData(current_filterList, current_sortList);
        // Closing the popup rebuilds the list with the lists the user chose, which also become the
        // current ones.
        filterPage.OnSortingFilterColsed = new ItemFilterPopup.OnClosedDelegate(this.setupPetListWithSortFilter);
	}
	protected void setupPetListWithSortFilter(List<ItemFilterPopup.FilterEnum> filterList, List<ItemFilterPopup.SortingEnum> sortList)
	{
		this.current_filterList = filterList;
		this.current_sortList = sortList;
		
		List<JSONNode> _itemList = new List<JSONNode>();
		List<object> _cellDataList = new List<object>();

		foreach (JSONNode temp in _node["store_items"].AsArray)
		{
			RewardType type = (RewardType)temp["asset_type"].AsInt;
			bool isCurrentShow = false;

			switch (type)
			{
			case RewardType.PetFragment:
			case RewardType.GodFragment:
				isCurrentShow = this.current_filterList.Contains(ItemFilterPopup.FilterEnum.Fragment);
				break;
			case RewardType.Item:
				// An item whose base info is null is shown whatever the filter. Evolve and
				// god-level-up items count as Material; other items count as Item.
				ItemData _itemdata = ServerSettingManager.Instance.dict_AllItemBaseInfo[(string)temp["asset_id"]];
				if( _itemdata == null)
				{
					isCurrentShow = true;
				}
				else 
				{
					if (_itemdata.Item_Type == ItemData.ItemType.evolute_item ||
						_itemdata.Item_Type == ItemData.ItemType.god_level_up_item) 
					{
						isCurrentShow = this.current_filterList.Contains(ItemFilterPopup.FilterEnum.Material);
					}
					else
					{
						isCurrentShow = this.current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
					}
				}				
				break;
			case RewardType.Glyph:
				isCurrentShow = this.current_filterList.Contains(ItemFilterPopup.FilterEnum.Glyph);
				break;
			// Asset types not named above are grouped under the Item filter.
			default:
				isCurrentShow = this.current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
				break;
			}
			
			if (isCurrentShow)
			{
				_itemList.Add(temp);
			}
		}
		
		_itemList.Sort(SortReward);
		
		foreach (JSONNode node in _itemList)
		{
			int ecost = node["exploits_cost"].AsInt;
			int limit = node["qty_limit"].AsInt;
			// Remaining purchases: with qty_limit 5 and current_count 2 this is 3. With no limit,
			// or no count, it is 0.
			int buyTime = (limit <= 0 || node["current_count"] == null) ? 0 : limit - node["current_count"].AsInt;
			
			RewardData reward = new RewardData(node);
			string rewardName = Converter.GetAssetName(reward.RewardType,reward.AssetId);
			_cellDataList.Add(new ShopItemData(node,reward,ShopItemData.ItemPayment.PvPPoint,ecost,buyTime,limit,"",rewardName,"",0,0,-1,string.Empty));
		}
		SetDataList(_cellDataList);
	}

	void onListEleClicked (ListEleBase sender)
	{

	}

	void UpdatePlayerInfo()
	{
		this.m_ModRankIcon.Rank = Converter.EloScoreToRank(MainGameController.RunningGame.playerInfo.PvPInfo.ELOScore);
		this.UpdateHonor();
	}
	//Call Back Function
	/*------------------------------------------------------------------------------------------*/
	
	void Start()
	{
		this.m_LabHonorPoint.text = Localization.Get("honorCrystal");
		this.m_LabCurrentGroup.text = Localization.Get("group");
		this.m_LabResetTitle.text = Localization.Get("resetTime");

		Observable.Timer(TimeSpan.FromSeconds(0),TimeSpan.FromSeconds(1)).
			Subscribe(s=>{
			m_LabResetTime.text =  GameTime.Instance.GetDailyResetCountdownString();
		}).AddTo(this);

		UpdatePlayerInfo();
		GetExchangeList ();
	}
	
	void Update()
	{
		
	}

	void FixUpdate()
	{
		_currentFrame ++;

		// Every 600th call refreshes the countdown and restarts the count.
		if( _currentFrame >= UPDATE_FRAME)
		{
			_currentFrame = 0;
			this.m_LabResetTime.text =  GameTime.Instance.GetDailyResetCountdownString();
		}
	}

	// Request List
	/*--------------------------------------------------------------------------------------------*/
	public void GetExchangeList()
	{
		Utility.showLoadingIndicator(false);
		// Success goes through onGetPVPStpreListCallback into the list build. Failure only hides
		// the loading indicator.
		APIRequest.APICall(APIPath.PVP_store_list, NetworkHandler.HTTP_METHOD_GET, null,
		                   new Action<JSONNode>(this.onGetPVPStpreListCallback),
		                   new Action(Utility.hideHalfLoadingIndicator),
		                   10f, false, false, false, null);
	}

	public void RefreshDisplayData()
	{
		this.UpdateHonor();
	}

	/// <summary>
	/// Purchase Cell Clicked
	/// </summary>
	private void SuccessPurchase(JSONNode node)
	{
		
		Utility.hideHalfLoadingIndicator();
		SoundManger.PlaySound(SoundManger.SoundEffectType.func_buy_success);
		
		// Only the first purchase_reward entry is used to find the store item and to log the
		// purchase.
		JSONNode purchases = node["purchase_reward"][0];
		//Update Single Data
		int count = _node["store_items"].AsArray.Count;
		for (int i = 0; i < count; i ++) {
			// Matches on asset_type and asset_id together and updates only the first match.
			if( _node["store_items"][i]["asset_type"].Value == purchases["asset_type"].Value 
			   && _node["store_items"][i]["asset_id"].Value ==  purchases["asset_id"].Value){
				// Stored as a string. With current_count 2 and amount 3 the count becomes "5", and
				// the list is rebuilt from it.
				_node["store_items"][i]["current_count"] = _node["store_items"][i]["current_count"].AsInt + node["amount"].AsInt+"";
				int spentHonor = _nodeData["exploits_cost"].AsInt * node["amount"].AsInt;
				onExchangeListLoaded(_node);
				break;
			}
		}
		PlayerData player = MainGameController.RunningGame.playerInfo;
		// The cost of one unit is logged, together with the current honor balance plus that cost.
		int spentHonor2 =  _nodeData["exploits_cost"].AsInt;
		UserActivityStream.Instance.AreanaPurchase (player.HonorCrystalAmout + spentHonor2, spentHonor2, new List<RewardData>(){new RewardData(purchases)});
		RefreshDisplayData();
		PopupAlert.ShowAlertMessage(Localization.Get("popup_exchange_success"), 2.0f);
	}

	public void OnBtnExchangeClicked(ShopItemCell cell,ShopItemData data)
	{

		_currentCell = cell;
		_currentShopItemData = data;
		// The cell's original JSON node; all later checks and the confirm step read from it.
		_nodeData = data.oriDataObject as JSONNode;
		
		
		PvPExchangeError ErrorCode = this.CheckItemPurchasable();
		if(ErrorCode == PvPExchangeError.PEE_None)
		{
			
			int limit = 0;
			// Remaining count: qty_limit 5 with current_count 5 gives 0, which shows the sold-out
			// alert instead of the dialog.
			if(_nodeData["qty_limit"].AsInt > 0)
			{
				limit = _nodeData["qty_limit"].AsInt - _nodeData["current_count"].AsInt;
			}
			//Purchase
			if (_nodeData["qty_limit"].AsInt <= 0 || limit > 0)
			{
				// Passed to the dialog as 0 when the item has no quantity limit.
				int leftPurchaseTime = 0;
				
				if (_nodeData["qty_limit"].AsInt > 0)
				{
					leftPurchaseTime = _nodeData["qty_limit"].AsInt - _nodeData["current_count"].AsInt;
				}
	
				Utility.ShowMultiPurchaseDialog(RewardType.Honor,
				                                _nodeData["exploits_cost"].AsInt,
				                                _currentShopItemData.rewardData,
				                                leftPurchaseTime,
				                                OnConfirmPurchaseClicked);

			}
			else
			{
				PopupAlert.ShowAlertMessage(Localization.Get("sellout"), 2.0f, "eb3b1e");
			}

		}
		else
		{
			this.ShowErrorMsg(ErrorCode);
		}
	}

	private void OnConfirmPurchaseClicked(int amount)
	{
		// Id and price are copied into locals here, so the success callback logs these values even
		// if _nodeData is replaced before the reply.
		int id = this._nodeData["gift_id"].AsInt;
		int price = this._nodeData["exploits_cost"].AsInt;
		Hashtable para = new Hashtable();
		para.Add("gift_id",id);
		para.Add("amount",amount);
		Utility.showLoadingIndicator(false);
		APIRequest.APICall(APIPath.PVP_purchase_gift, NetworkHandler.HTTP_METHOD_POST, para,
		                   new Action<JSONNode>(delegate(JSONNode json) {
			UserActivityStream.Instance.ShopPurchase ("PVPShop", id.ToString(), amount, price);
			SuccessPurchase(json);
		}), null, 10f, false, false, false, null);
	}

	private void ShowErrorMsg(PvPExchangeError ErrorCode)
	{
		string msg = string.Empty;

		// PEE_None, PEE_MAX and any other code leave msg empty, so no box is shown.
		switch(ErrorCode)
		{
		case PvPExchangeError.PEE_Rank:
			msg = Localization.Get("peeRank");
			break;
		case PvPExchangeError.PEE_Quantity:
			msg = Localization.Get("peeQuantity");
			break;
		case PvPExchangeError.PEE_Expired:
			msg = Localization.Get("peeExpired");
			break;
		}
		
		if(msg != string.Empty)
		{
			Utility.ShowAlertMessageBox(Localization.Get("notice"), msg);
		}
	}

	private PvPExchangeError CheckItemPurchasable()
	{
		// PEE_MAX marks "no item selected". ShowErrorMsg shows nothing for it.
		if(_nodeData == null)
		{
			return PvPExchangeError.PEE_MAX;
		}


		//Compare Rank from Node rank
		if((int)this.m_ModRankIcon.Rank > (int)Converter.EloScoreToRank(MainGameController.RunningGame.playerInfo.PvPInfo.ELOScore))
		{
			return PvPExchangeError.PEE_Rank;
		}
		int qty = _nodeData["qty_limit"].AsInt;

		// A qty_limit of 0 or below means unlimited and is never refused for quantity.
		if(qty > 0 &&  _nodeData["current_count"].AsInt >= qty)
		{
			return PvPExchangeError.PEE_Quantity;
		}

		int expiry = _nodeData["expiry_time"].AsInt;
		// Expired when expiry_time is before the server time, unless it equals the no-expiry
		// marker.
		if (expiry != PVPRewardExchangePage.HARD_CODED_NO_EXPIRY_TIME && expiry < GameTime.Instance.ServerUnixForCountDown)
		{
			return PvPExchangeError.PEE_Expired;
		}

		return PvPExchangeError.PEE_None;
	}
}
