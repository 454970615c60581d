/*
 * One row of the PvP exchange list, bound to a store item JSON node. SetupEleData fills in the
 * icon, name, required rank, remaining count, honor cost and expiry, and decides whether the
 * exchange button is enabled. A click runs the same checks as the page, opens the purchase dialog
 * and posts the chosen amount. On success the row raises its own count and lowers the player's
 * honor locally, redraws itself and calls ExechangeClicked so the owner can refresh.
 */
using UnityEngine;
using System.Collections;

using SimpleJSON;

public class PvPRewardExchangeElement : ListEleBase{
	
	public delegate void ExchangeClickedDelegate();
	/// <summary>
	/// Called after a successful purchase; the page sets it to refresh its honor label.
	/// </summary>
	public ExchangeClickedDelegate ExechangeClicked;
	[SerializeField]
	protected RankIconModule m_RankIcon;
	[SerializeField]
	protected RewardIconController m_ItemIcon;
	[SerializeField]
	protected UILabel m_LabItemName;
	[SerializeField]
	protected BtnExchange m_BtnExchange;
	[SerializeField]
	protected UILabel m_LabExpiryTitle;
	[SerializeField]
	protected UILabel m_LabExpiry;
	[SerializeField]
	protected UILabel m_LabRemain;

	private JSONNode _nodeData;

	void SuccessPurchase(JSONNode node)
	{
		Utility.hideHalfLoadingIndicator();
		SoundManger.PlaySound(SoundManger.SoundEffectType.func_buy_success);
		
		//Update Single Data
				if (_nodeData["qty_limit"].AsInt > 0)
				{
					// Only counted when a limit exists. With current_count 2 and amount 3 it
					// becomes "5", stored as a string.
					_nodeData["current_count"]	= _nodeData["current_count"].AsInt +node["amount"].AsInt+"";
				}
				// With exploits_cost 50 and amount 3, 150 honor is taken from the local balance
				// before the cell redraws.
				int spentHonor = _nodeData["exploits_cost"].AsInt * node["amount"].AsInt;
				MainGameController.RunningGame.playerInfo.HonorCrystalAmout -=  spentHonor;
				UpdateCellData();
		if(ExechangeClicked != null)
		{
			ExechangeClicked();
		}
		
		PopupAlert.ShowAlertMessage(Localization.Get("popup_exchange_success"), 2.0f);
	}

	void UpdateCellData()
	{
		Utility.hideHalfLoadingIndicator();
		SetupEleData(_nodeData);	
	}

	void Awake()
	{
		
	}
	
	// Use this for initialization
	void Start () {
		m_BtnExchange.LabelString = Localization.Get("exchange");
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void SetupEleData(JSONNode node)
	{
		this.m_LabItemName.text = string.Empty;
		_nodeData = node;
		
		if (node != null) {
			
			RewardData data = new RewardData (node); 
			
			if(m_ItemIcon == null)
			{
				// When no icon is assigned, one is built from the prefab, placed at x -235 and
				// scaled to 0.9. Later calls reuse it.
				GameObject go = Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject;
				
				m_ItemIcon = go.GetComponent<RewardIconController>();
				m_ItemIcon.transform.parent = this.transform;
				m_ItemIcon.transform.localScale = new Vector3(0.9f,0.9f,0.9f);
				m_ItemIcon.transform.localPosition = new Vector3(-235f, 0f, 0f);
				
			}
			m_ItemIcon.SetupRewardData(data);
			
			Utility.AddRenderOrder(m_ItemIcon.gameObject,40,true);
			
			this.m_LabItemName.text = Converter.GetAssetName(data.RewardType,data.AssetId);
			if (node ["store_id"] != null)
			{
				// store_id is read as the rank this item requires, and CheckItemPurchasable
				// compares against it.
				this.m_RankIcon.Rank = (PvPData.ERank)node ["store_id"].AsInt;
			}

			int limit = node["qty_limit"].AsInt;
			// A negative limit hides the remaining label and enables the button. A limit of 0 or
			// more shows the count, and a limit of 0 leaves the button disabled.
			if (limit < 0)
			{
				m_LabRemain.gameObject.SetActive(false);
				m_BtnExchange.Btn.isEnabled = true;
			}
			else
			{
				m_LabRemain.gameObject.SetActive(true);
				// NGUI colour tags. With limit 5 and current_count 2 the label reads 3/5, with the
				// 3 in the first colour.
				m_LabRemain.text = "[089744]" + (limit - node["current_count"].AsInt) + "[-][4E3D33]/" + limit + "[-]";
				m_BtnExchange.Btn.isEnabled = node["current_count"].AsInt < limit;
			}
			
			
			if (node ["exploits_cost"] != null) {
				m_BtnExchange.IconType = RewardType.Honor;
				m_BtnExchange.ExchangeCost = node ["exploits_cost"].AsInt;
				// Affordability is checked only when the limit allows the purchase. It also needs
				// this object's UIButton to be enabled and enough honor for a single unit.
				if(m_BtnExchange.Btn.isEnabled)
				{
					m_BtnExchange.Btn.isEnabled = (GetComponent<UIButton>().enabled && MainGameController.RunningGame.playerInfo.HonorCrystalAmout  >= m_BtnExchange.ExchangeCost);
				}
			}

			int expiry = node["expiry_time"].AsInt;
			if(expiry == PVPRewardExchangePage.HARD_CODED_NO_EXPIRY_TIME)
			{
				m_LabExpiryTitle.text = string.Empty;
				m_LabExpiry.text = string.Empty;
			}
			else 
			{
				m_LabExpiryTitle.text = Localization.Get("endTime") +" :";
				m_LabExpiry.text = Utility.TimeLeftStringByDateTime(Converter.UnixtimeToDate(expiry,true));
			}
		}
    }

	private PvPExchangeError CheckItemPurchasable()
	{
		if(_nodeData == null)
		{
			return PvPExchangeError.PEE_MAX;
		}


		//Compare Rank from Node rank
		if((int)this.m_RankIcon.Rank > (int)Converter.EloScoreToRank(MainGameController.RunningGame.playerInfo.PvPInfo.ELOScore))
		{
			return PvPExchangeError.PEE_Rank;
		}
		int qty = _nodeData["qty_limit"].AsInt;

		if(qty > 0 &&  _nodeData["current_count"].AsInt >= qty)
		{
			return PvPExchangeError.PEE_Quantity;
		}

		int expiry = _nodeData["expiry_time"].AsInt;
		if (expiry != PVPRewardExchangePage.HARD_CODED_NO_EXPIRY_TIME && expiry < GameTime.Instance.ServerUnixForCountDown)
		{
			return PvPExchangeError.PEE_Expired;
		}

		return PvPExchangeError.PEE_None;
	}



	public void OnBtnExchangeClicked()
	{
		PvPExchangeError ErrorCode = this.CheckItemPurchasable();
		if(ErrorCode == PvPExchangeError.PEE_None)
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

			int leftPurchaseTime = 0;
			
			if (_nodeData["qty_limit"].AsInt > 0)
			{
				leftPurchaseTime = _nodeData["qty_limit"].AsInt - _nodeData["current_count"].AsInt;
			}
			
			// m_ItemIcon is created in SetupEleData, so that method must have run before a click.
			Utility.ShowMultiPurchaseDialog(RewardType.Honor,
			                                _nodeData["exploits_cost"].AsInt,
			                                m_ItemIcon.MyRewardData,
			                                leftPurchaseTime,
                                            OnConfirmPurchaseClicked);
		}
		else
		{
			this.ShowErrorMsg(ErrorCode);
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
		}
	}

	void OnConfirmPurchaseClicked(int amount)
	{
		Hashtable para = new Hashtable();
		para.Add("gift_id",this._nodeData["gift_id"].AsInt);
		para.Add("amount",amount);
		
		Utility.showLoadingIndicator(false);
		// Success goes to SuccessPurchase. Failure goes to UpdateCellData, which redraws without
		// changing the count.
		APIRequest.APICall(APIPath.PVP_purchase_gift,
		                   NetworkHandler.HTTP_METHOD_POST,
		                   para,
		                   this.SuccessPurchase,
		                   this.UpdateCellData,
		                   10f, false, false, false, null);
	}

	private void ShowErrorMsg(PvPExchangeError ErrorCode)
	{
		string msg = string.Empty;
		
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


}
