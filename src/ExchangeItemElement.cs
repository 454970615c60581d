/*
 * A list cell for one item exchange. It shows the cost icons on one grid and the reward icons on
 * another, masks each cost the player cannot cover, and enables the exchange button only when the
 * item can still be bought and every cost is covered. SetupQuestCell stores the data and rebuilds
 * every icon, while MinorUpdateCell refreshes the masks, progress and button on the icons built by
 * the last rebuild. Clicking exchange opens a confirm dialog. Confirming posts the setting id; the
 * reply updates the bought count and status, deducts the costs locally, refreshes event points and
 * is then passed on through ClaimLevelRewardCallback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using GameEngine_Pet;

public class ExchangeItemElement : MonoBehaviour
{
	/// <summary>
	/// The server's integer status is cast straight to this enum when a claim reply arrives, so 0
	/// reads as NotClaimed and 1 as Claimed.
	/// </summary>
	public enum StatusType
	{
		NotClaimed,
		Claimed,
	}

	public UILabel m_Description;
	public UIButtonModule m_BtnModule;
	public UILabel m_ProgressLabel;
	public UISprite m_NewRewardIcon;
	public UISprite m_ClaimedIcon;
	public UISprite m_Mask;
	public UIGrid exchangeGrid;
	public UIGrid rewardGrid;
	public GameObject centerArrow;
	/// <summary>
	/// Instantiated as the confirm dialog on each exchange click; when it is unassigned, clicking
	/// exchange does nothing.
	/// </summary>
	public AddIcon confirmDialogPrefab;
	public UIDragScrollView dragScrollViewArea;

	bool m_IsNewReward = false;
	bool m_Completed = false;
	ExchangeItemData m_exchangeItemData;
	/// <summary>
	/// Cost icons in ExchangeDataList order, so MinorUpdateCell can address each icon by its cost
	/// index; the list is created in Awake and emptied on each rebuild.
	/// </summary>
	List<RewardIconController> m_exchangeIconList;

	/// <summary>
	/// Receives the raw server response, the rewards of this exchange and whether the item now
	/// counts as claimed.
	/// </summary>
	public System.Action<JSONNode, RewardData[], bool> ClaimLevelRewardCallback;

	/// <summary>
	/// Adjusts only the locally cached player assets; it is called after the server has accepted
	/// the exchange, so the cache matches without a reload.
	/// </summary>
	public void ReducePlayerAssetCount(RewardData exchangeData, int cnt){
		PlayerData _tmpPlayerData = MainGameController.RunningGame.playerInfo;
		_tmpPlayerData.ReduceAsset(exchangeData.RewardType, exchangeData.AssetId, cnt);
	}

	/// <summary>
	/// Static, so it is shared by every cell and at most one redirect popup is open at a time; the
	/// popup's close delegate clears it again.
	/// </summary>
	private static GameObject redirectPopupObj = null;
	private void OnIconClicked(RewardIconController itemIcon){
		// Only items and pet fragments have redirect targets; clicks on any other reward type are
		// ignored.
		if(itemIcon.rewardData.RewardType != RewardType.Item && itemIcon.rewardData.RewardType != RewardType.PetFragment)
				return;

		RedirectData redirectData = RedirectSetting.Instance.getRedirectDataBy(itemIcon.rewardData.RewardType, itemIcon.rewardData.AssetId);
		// Nothing opens when the asset has no redirect entry or when a popup from any cell is
		// still showing.
		if(redirectData != null && redirectPopupObj == null)
		{
			redirectPopupObj = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/RedirectSys/ItemRedirectPopup") as GameObject, false);
			RedirectPopup redirectPopup = redirectPopupObj.GetComponent<RedirectPopup>();
			if(redirectPopup != null)
			{
				// Clearing the shared reference on close lets the next click open a fresh popup.
				redirectPopup.onCloseDelegate = ()=>{
					redirectPopupObj = null;
				};
				string _paramString = string.Empty;
				Hashtable _param = new Hashtable();
				_param.Add("page_id", RestorePageId.None);
				redirectPopup.setupPopup(redirectData, _param);
				switch(itemIcon.rewardData.RewardType)
				{
				case RewardType.Coin:
				case RewardType.Gem:
				case RewardType.AP:
				case RewardType.BP:
				case RewardType.SuccinctStone:
				case RewardType.Honor:
				case RewardType.OblationPoint:
				case RewardType.GuildExp:
				case RewardType.GuildCoin:
				case RewardType.EventCurrecny:
				case RewardType.PVPTowerPoint:
				case RewardType.DeathMatchPoint:
					redirectPopup.rewardName.text = Localization.Get(itemIcon.rewardData.RewardType.ToString() + "_title");
					break;
				}
			}
		}
	}

	/// <summary>
	/// Builds the display name used in the description. Plain currencies use the localized
	/// "&lt;Type&gt;_title" key (Coin reads "Coin_title"). Fragments format that title with the pet
	/// or god name, and other types use the asset's own name. The result stays empty when no case
	/// matches or when a god or currency lookup finds nothing.
	/// </summary>
	string GetRewardItemName(RewardData rewardData){
		string rewardItemName = string.Empty;
		switch (rewardData.RewardType){
		case RewardType.Coin:
		case RewardType.Gem:
		case RewardType.AP:
		case RewardType.BP:
		case RewardType.SuccinctStone:
		case RewardType.Honor:
		case RewardType.OblationPoint:
		case RewardType.GuildExp:
		case RewardType.GuildCoin:
		case RewardType.EventCurrecny:
		case RewardType.PVPTowerPoint:
			rewardItemName = Localization.Get(rewardData.RewardType.ToString() + "_title");
			break;
		case RewardType.Gold:
			rewardItemName = Localization.Get("Gold");
			break;
		case RewardType.PetFragment:
		case RewardType.Pet:
			CharacterBaseInfo_v2 tmpMarlinPetInfo = RewardData.FindPetDataByRewardData(rewardData);
			if(rewardData.RewardType == RewardType.Pet){
				rewardItemName = tmpMarlinPetInfo.Name;
			}else{
				rewardItemName = string.Format (Localization.Get (rewardData.RewardType.ToString () + "_title") , 
					tmpMarlinPetInfo.Name);
			}
			break;
		case RewardType.GodPet:
			GodBaseInfo _godBaseInfo = RewardData.FindGodDataByRewardData(rewardData);
			if(_godBaseInfo != null){
				rewardItemName = string.Format(_godBaseInfo.Name);
			}
			break;
		case RewardType.GodFragment:
			GodBaseInfo _godBaseInfo2 = RewardData.FindGodDataByRewardData(rewardData);
			if(_godBaseInfo2 != null){
				rewardItemName = string.Format (Localization.Get (rewardData.RewardType.ToString () + "_title") , 
					_godBaseInfo2.Name);
			}
			break;
		case RewardType.AccExp:
			PlayerData _tmpPlayerData = MainGameController.RunningGame.playerInfo;
			float dropExpRatio = Mathf.InverseLerp ((float)_tmpPlayerData.CurrentLevelBaseExp, (float)_tmpPlayerData.NextLevelBaseExp, (float)_tmpPlayerData.ExpAmount);
			rewardItemName = Localization.Get(rewardData.RewardType.ToString () + "_title");
			break;
		case RewardType.Item:
			ItemData _tmpItemInfo = RewardData.FindItemDataByRewardData(rewardData);
			rewardItemName = _tmpItemInfo.ItemName;
			break;
		case RewardType.Glyph:
			rewardItemName = InfoManagerOf<GlyphInfo>.instance.Get(rewardData.AssetId).name;
			break;
		case RewardType.GameCurrency:
			GameCurrencySetting currencySetting = null;
			// An unknown currency id leaves the name empty instead of throwing on the dictionary
			// lookup.
			if(ServerSettingManager.Instance.dict_GameCurrencySetting.ContainsKey(rewardData.AssetId))
				currencySetting = ServerSettingManager.Instance.dict_GameCurrencySetting[rewardData.AssetId];

			if(currencySetting != null)
				rewardItemName = currencySetting.name;
			
			break;

		case RewardType.Wheel_Chip:
			rewardItemName = Localization.Get("wheel_chip_title");
			break;
		case RewardType.Wheel_Coin:
			rewardItemName = Localization.Get("wheel_coin_title");
			break;
		case RewardType.SpiritPoint:
			rewardItemName = Localization.Get("SpiritPoint_title");
			break;
		}

		return rewardItemName;
	}

	/// <summary>
	/// Writes the player's held count of cost number item into playerItemCnt and reports whether it
	/// reaches the required Value; holding 3 against a cost of 5 returns false.
	/// </summary>
	bool CheckExchangeitemAvailable(int item, ref int playerItemCnt){
		PlayerData _tmpPlayerData = MainGameController.RunningGame.playerInfo;
		playerItemCnt = _tmpPlayerData.GetAssetCount(m_exchangeItemData.ExchangeDataList[item].RewardType, 
			m_exchangeItemData.ExchangeDataList[item].AssetId);
		return playerItemCnt >= m_exchangeItemData.ExchangeDataList[item].Value;
	}

	private void UpdateCellData()
	{
		// Both grids and the icon list are cleared first so that repeated setups do not stack
		// icons.
		exchangeGrid.RemoveAllChild();
		rewardGrid.RemoveAllChild();
		m_exchangeIconList.Clear();
		if (m_exchangeItemData != null)
		{
			// The description uses only the first reward, so the data must have at least one
			// reward entry.
			string rewardItemName = GetRewardItemName(m_exchangeItemData.RewardDataList[0]);
			if(string.IsNullOrEmpty(rewardItemName)){
				// Without a resolved name the text drops it, giving for example "exchange x10"
				// instead of "exchange Coin x10".
				m_Description.text = Localization.Get ("exchange") + " x" + m_exchangeItemData.RewardDataList [0].Value;
			}else{
				m_Description.text = Localization.Get ("exchange") + " "+ rewardItemName + " x" + m_exchangeItemData.RewardDataList [0].Value;
			}

			AdjustProgress(m_exchangeItemData.BoughtCount, m_exchangeItemData.BuyLimit);

			Vector3 exchangeIconPos = new Vector3(0.0f, 0.0f, 0.0f);
			RewardIconController lastExchangeIcon = null;
			// Starts true and is ANDed with each cost check, so a single short cost disables the
			// button; with no costs it stays true.
			bool enoughExchangeRes = true;
			int tmpPlayerItemCnt = 0;
			for (int i = 0; i < m_exchangeItemData.ExchangeDataList.Count; ++i)
			{
				GameObject tmpItemObj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab"));
				var tmpItem = tmpItemObj.GetComponent<RewardIconController>();
				bool resAvail = CheckExchangeitemAvailable (i, ref tmpPlayerItemCnt);
				enoughExchangeRes &= resAvail;
				tmpItem.SetupRewardData (m_exchangeItemData.ExchangeDataList[i]);
				tmpItem.transform.parent = exchangeGrid.transform;
				tmpItem.transform.localScale = new Vector3 (0.7f, 0.7f, 0.7f);
				tmpItem._iconClicked = OnIconClicked;
				m_exchangeIconList.Add (tmpItem);
				// A fresh icon is only switched on here, never off, because every icon is new
				// after the clear above.
				if (resAvail == false) {
					tmpItem.SetMaskEnable (true);
				}
				tmpItem.name = "ExchangeIcon_" + i;
				lastExchangeIcon = tmpItem;
			}

			List<RewardIconController> tmpIconObjList = new List<RewardIconController> ();
			RewardIconController first = null;
			for (int i = 0; i < m_exchangeItemData.RewardDataList.Count; i++)
			{
				GameObject tmpItemObj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab"));
				var tmpItem = tmpItemObj.GetComponent<RewardIconController>();
				tmpItem.SetupRewardData(m_exchangeItemData.RewardDataList[i]);
				tmpItem.transform.parent = rewardGrid.transform;
				tmpItem.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
				tmpItem._iconClicked = OnIconClicked;
				if(i == 0)
					first = tmpItem;
				
				tmpItem.name = "RewardIcon_" + i;
				if(tmpItem.petIcon != null)
					tmpItem.petIcon.setDepth(-2);
			}
			// The grids are laid out before positions are read, so the arrow is placed from the
			// final icon positions.
			exchangeGrid.Reposition();
			rewardGrid.Reposition();
			// The arrow sits midway between the last cost icon and the first reward icon, then is
			// shifted by a fixed offset; this needs at least one cost and one reward icon to
			// exist.
			centerArrow.transform.localPosition = (lastExchangeIcon.transform.localPosition + first.transform.localPosition)*0.5f + new Vector3(-165f, 25f,0f);

			m_ClaimedIcon.gameObject.SetActive(m_exchangeItemData.IsClaimed());
			m_BtnModule.gameObject.SetActive(!(m_exchangeItemData.IsClaimed()));
			// The button is enabled only when CanBuy allows another purchase and every cost is
			// covered.
			m_BtnModule.Btn.isEnabled = !m_exchangeItemData.CanBuy() ? false : enoughExchangeRes;

			m_ProgressLabel.gameObject.SetActive(true);
			m_Mask.gameObject.SetActive(m_exchangeItemData.IsClaimed());
		}
		else
		{
			// With no data the cell is blanked, its completion and new flags are reset, and its
			// drag collider is turned off.
			m_Description.text = string.Empty;
			IsComplete = false;
			IsNewReward = false;

			dragScrollViewArea.GetComponent<BoxCollider>().enabled = false;
			AdjustProgress(0, 333);
		}
	}

	/// <summary>
	/// Refreshes the cell without recreating icons. It needs data that is already set and an icon
	/// list built by UpdateCellData with the same number of costs.
	/// </summary>
	public void MinorUpdateCell(){
		AdjustProgress(m_exchangeItemData.BoughtCount, m_exchangeItemData.BuyLimit);
		bool enoughExchangeRes = true;
		int tmpPlayerItemCnt = 0;
		for (int i = 0; i < m_exchangeItemData.ExchangeDataList.Count; ++i)
		{
			bool resAvail = CheckExchangeitemAvailable (i, ref tmpPlayerItemCnt);
			// Unlike the rebuild, this sets the mask both ways, so a cost that has become
			// affordable loses its mask.
			this.m_exchangeIconList [i].SetMaskEnable (!resAvail);
			enoughExchangeRes &= resAvail;
		}
		m_ClaimedIcon.gameObject.SetActive(m_exchangeItemData.IsClaimed());
		m_BtnModule.gameObject.SetActive(!(m_exchangeItemData.IsClaimed()));
		m_BtnModule.Btn.isEnabled = !m_exchangeItemData.CanBuy() ? false : enoughExchangeRes;

		m_ProgressLabel.gameObject.SetActive(true);
		m_Mask.gameObject.SetActive(m_exchangeItemData.IsClaimed());
	}

	void Awake()
	{
		// The list must exist before the first SetupQuestCell, which clears it.
		this.m_exchangeIconList = new List<RewardIconController>();
	}

	void Start()
	{
		m_BtnModule.LabelString = Localization.Get("exchangeItem");
	}

	/// <summary>
	/// Shows the count as text only, for example "2/5" after two of five purchases.
	/// </summary>
	public void AdjustProgress(int current, int total){
		
		m_ProgressLabel.text = current + "/" + total;
	}

	public bool IsNewReward
	{
		get
		{
			return m_IsNewReward;
		}
		set
		{
			m_IsNewReward = value;
			m_NewRewardIcon.gameObject.SetActive(m_IsNewReward);
		}
	}

	public bool IsComplete
	{
		get
		{
			return m_Completed;
		}
		// Setting the flag also enables the button and switches its visual state, keeping both in
		// step.
		set
		{
			m_Completed = value;
			m_BtnModule.Btn.isEnabled = m_Completed;
			m_BtnModule.Btn.SetState(m_Completed ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, true);
		}
	}

	public void SetupQuestCell(ExchangeItemData exchangeItemData)
	{
		m_exchangeItemData = exchangeItemData;
		UpdateCellData();
	}

	public void OnConfirmExchange(){
		if(m_exchangeItemData != null)
		{
			ClaimReward();
		}
	}

	public void OnCancelExchange(){
	}

	/// <summary>
	/// The dialog gets this cell's data before it builds its sprites and text. Each button destroys
	/// the dialog before running its handler, and only confirm starts the exchange request.
	/// </summary>
	public void OnExchangeClick(){
		if (confirmDialogPrefab != null) {
			var dialog = GameObject.Instantiate (confirmDialogPrefab);
			dialog.m_exchangeItemData = this.m_exchangeItemData;
			dialog.CreateSprite ();
			dialog.UpdateLocalization ();

			dialog.confimBtn.onClick.Add (new EventDelegate (() => {
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
				GameObject.Destroy (dialog.gameObject);
				OnConfirmExchange();
			}));

			dialog.cancelBtn.onClick.Add (new EventDelegate (() => {
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
				GameObject.Destroy (dialog.gameObject);
				OnCancelExchange();
			}));
		}
	}

	/// <summary>
	/// Used when outside changes to the player's assets need the masks and button state
	/// re-evaluated.
	/// </summary>
	public void UpdateUserRecord(){
		MinorUpdateCell ();
	}

	public void ClaimReward()
	{
		Utility.showLoadingIndicator(false);

		Hashtable _param = new Hashtable();
		_param.Add ("setting_id" , m_exchangeItemData.SettingId);

		string apiPath = "exchange/exchangeItem";		
		APIRequest.APICall(apiPath,
			NetworkHandler.HTTP_METHOD_POST,
			_param,
			response =>
			{
				JSONNode userRecord = response["user_record"];
				// Count and status are copied only when the reply includes a user record, and only
				// then is every cost deducted locally at its full Value.
				if (userRecord != null)
				{
					m_exchangeItemData.BoughtCount = userRecord["count"].AsInt;
					m_exchangeItemData.Status = (StatusType)userRecord["status"].AsInt;

					for (int i = 0; i < m_exchangeItemData.ExchangeDataList.Count; ++i)
					{
						ReducePlayerAssetCount (m_exchangeItemData.ExchangeDataList [i], m_exchangeItemData.ExchangeDataList [i].Value);
					}
				}

				JSONNode userEventShopCurInfo = response["user_event_shop_currency"];
				if (userEventShopCurInfo != null) {
					// Each entry overwrites the stored points for its event_id with the amount
					// sent by the server.
					foreach (JSONNode _piece in userEventShopCurInfo.AsArray) {
						MainGameController.RunningGame.userEventShopData.eventPoints [_piece ["event_id"]] = _piece ["amount"].AsInt;
					}
				}
				
				// The callback runs even without a user record, so listeners must inspect the
				// response themselves.
				if (ClaimLevelRewardCallback != null)
					ClaimLevelRewardCallback.Invoke(response, m_exchangeItemData.RewardDataList.ToArray(), m_exchangeItemData.IsClaimed());

			}, Utility.hideHalfLoadingIndicator);
	}

	/// <summary>
	/// Reads through the current data, so it throws if the cell was never set up.
	/// </summary>
	public int SettingId
	{
		get
		{
			return m_exchangeItemData.SettingId;
		}
	}


}
