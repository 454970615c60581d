/*
 * Renders one row of the event shop and runs its purchase. SetupEleData fills the icon, name,
 * description, price and remaining-purchase label from an EventShopItemSetting and the player's
 * purchase record, and enables or disables the button by limit and points. A purchase click opens
 * the multi-purchase dialog, whose confirmation posts the order. On success the response goes to
 * MainGameController, the row is redrawn and EndOfTranUpdate is notified; on failure the row is
 * only redrawn.
 */
using UnityEngine;
using System.Collections;
using System;

public class EventShopElement  :ListEleBase {

	EventShopItemSetting itemSetting;
	
	private int cost;
	private int eventPoint = 1000;

	public delegate void GuildShopEndofTranDelegate();
	/// <summary>
	/// Listener called after each successful purchase, when one is assigned.
	/// </summary>
	public GuildShopEndofTranDelegate EndOfTranUpdate;

	[SerializeField]
	protected RewardIconController m_ItemIcon = null;
	[SerializeField]
	protected UILabel m_LabItemName = null;

	[SerializeField]
    public UIButton purchaseBtn;
    public UILabel costLabel;

	[SerializeField]
	protected UILabel m_LabelDescription = null;

	[SerializeField]
	protected UILabel m_LabRemain = null;
    public UI2DSprite eventPointIcon;

	private void SuccessPurchase(SimpleJSON.JSONNode node)
	{
		Utility.hideHalfLoadingIndicator();
		SoundManger.PlaySound (SoundManger.SoundEffectType.func_buy_success);
		// The response is handed on before UpdateCellData, so the redraw reads purchase counts
		// after that call.
		MainGameController.GetUserEventShopDataCallback (node);
		UpdateCellData ();
		if (EndOfTranUpdate != null)
			EndOfTranUpdate ();

		PopupAlert.ShowAlertMessage(Localization.Get("popup_exchange_success"),2,"FFFFFFFF");
	}
	
	private void UpdateCellData()
	{
		Utility.hideHalfLoadingIndicator();
		SetupEleData (itemSetting);
	}
	
	/// <summary>
	/// Sums value*cost + (value-1)*cost + ... + 1*cost, which is cost * value * (value + 1) / 2:
	/// value 3 with cost 10 gives 30 + 20 + 10 = 60. For value 1 or less it returns value*cost.
	/// </summary>
	private int MonthlyCost(int value, int cost)
	{
		if(value > 1){
			return value * cost + MonthlyCost(value - 1, cost);
		}
		else{
			return value * cost;
		}
	}

	void Awake () {
	
	}

	void Start () {

	}
	public void SetupEleData(EventShopItemSetting itemSetting)
	{
		m_LabItemName.text = string.Empty;
        UserEventShopData data = MainGameController.RunningGame.userEventShopData;
		this.itemSetting = itemSetting;

        if (eventPointIcon.sprite2D == null)
        {
            eventPointIcon.sprite2D = Converter.GetEventPointIcon(itemSetting.eventId);
        }
		if(itemSetting != null)
		{
			RewardData rewardData = itemSetting.item;
			if(m_ItemIcon == null)
			{
				// With no icon assigned, one is created from the prefab once and kept in
				// m_ItemIcon for later calls.
				m_ItemIcon = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab"))).GetComponent<RewardIconController>();
				m_ItemIcon.transform.parent = this.transform;
				m_ItemIcon.transform.localPosition = new Vector3(-234, 0, 0);
				m_ItemIcon.transform.localScale = new Vector3(0.85f,0.85f,0.85f);
			}
			m_ItemIcon.SetupRewardData(rewardData);
			m_ItemIcon.setDepth(20);
			m_LabelDescription.text = rewardData.Setting == null ? string.Empty : ((ItemData)rewardData.Setting).Description;
			m_LabItemName.text = Converter.GetAssetName(rewardData.RewardType, rewardData.AssetId);
			costLabel.text = itemSetting.cost.ToString();

			int limit = itemSetting.limit;
			// Items never bought have no record entry and count as 0; limit 5 with 2 bought shows
			// 3/5, and a limit of 0 or less shows nothing.
			int purchaseAmount = !data.purchaseRecord.ContainsKey(itemSetting.settingId)?0:data.purchaseRecord[itemSetting.settingId];
			m_LabRemain.text = limit > 0? ((limit - purchaseAmount) + "/" + limit):string.Empty;

			// A limit of 0 or less means no cap; otherwise the button is enabled only while
			// purchases remain. In both cases it also needs eventPoint to exceed cost.
			if((limit <= 0 || (limit > 0 && limit > purchaseAmount)) && eventPoint > cost)
            {
                purchaseBtn.onWhenPress[0].GetComponent<UISprite>().color = purchaseBtn.pressed = purchaseBtn.hover = purchaseBtn.defaultColor = Color.white;
                purchaseBtn.SetState(UIButtonColor.State.Normal, false);
			}
            else
            {
                purchaseBtn.onWhenPress[0].GetComponent<UISprite>().color = Color.black;
                purchaseBtn.pressed = purchaseBtn.hover = purchaseBtn.defaultColor = new Color(.5f, .5f, .5f, 1);
                purchaseBtn.SetState(UIButtonColor.State.Disabled, true);
			}
		}
	}

	public void OnBtnPurhcaseClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		
		if(cost > eventPoint)
		{
			Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("eventPointNotEnough"), string.Empty);
		}
		else
		{
			UserEventShopData data = MainGameController.RunningGame.userEventShopData;
			int limit = itemSetting.limit;
			int purchaseAmount = !data.purchaseRecord.ContainsKey(itemSetting.settingId)?0:data.purchaseRecord[itemSetting.settingId];
			limit -= purchaseAmount;

			// limit now holds the purchases left: limit 5 with 3 bought gives 2, so the dialog
			// opens with 2 as its ceiling. With one left, or with an uncapped item, no dialog
			// opens.
			if(limit > 1)
			{
				Utility.ShowMultiPurchaseDialog(itemSetting.eventId, eventPoint, itemSetting.cost, m_ItemIcon.MyRewardData, limit,  new MultiPurchasePopup.OnConfirmPurchaseDelegate(OnConfirmPurchaseClicked));
			}
				
		}
	}

	
	private void OnConfirmPurchaseClicked(int amount)
	{
		int settingId = itemSetting.settingId;
		Hashtable postParams = new Hashtable();
		
		postParams.Add("setting_id", settingId);
		postParams.Add("amount", amount);
		Utility.showLoadingIndicator();
		// Both outcomes redraw the row; on failure UpdateCellData also hides the loading
		// indicator.
		APIRequest.APICall(APIPath.PurchaseItem, NetworkHandler.HTTP_METHOD_POST, postParams, delegate(SimpleJSON.JSONNode responseJSONNode)
		                   {		
			SuccessPurchase(responseJSONNode);
		}
		                   , delegate()
		                   {
			UpdateCellData();
		}
		                   );
	}





}
