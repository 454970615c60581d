/*
 * Drives one row of the guild shop list, where guild coins buy an item. SetupEleData keeps the
 * row's JSON node and draws the icon, name, description, price and remaining stock from it, and it
 * enables or greys the button. A click opens the multi-purchase dialog. Confirming posts the
 * purchase. On success, SuccessPurchase updates the stored node and the player's guild coins, then
 * redraws through SetupEleData and raises EndOfTranUpdate. The node in _nodeData is shared state
 * for every step, so SetupEleData must run before any button handler.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System;

public class GuildShopElement : ListEleBase
{
    [SerializeField] protected RewardIconController m_ItemIcon = null;
    [SerializeField] protected UILabel m_LabItemName = null;
    [SerializeField] protected PurchaseButtonModule m_BtnPurchase = null;
    

    [SerializeField] protected UILabel m_LabelDescription = null;
    /// <summary>
    /// 剩餘個數
    /// </summary>
    [SerializeField] protected UILabel m_LabRemain = null;

    /// <summary>
    /// The row's shop entry, set by SetupEleData. Purchase handlers read and change its fields in
    /// place, such as current_count and monthly_count.
    /// </summary>
    private JSONNode _nodeData = null;

    /// <summary>
    /// Cell 資料內容改變時刷新
    /// </summary>
    public delegate void GuildShopEndofTranDelegate();
    public GuildShopEndofTranDelegate EndOfTranUpdate;

    /// <summary>
    /// Sums cost times each count from value down to 1, which is cost·value(value+1)/2. For value 3
    /// and cost 10 it gives 30+20+10 = 60. A value of 1 or less stops the recursion and returns
    /// value*cost.
    /// </summary>
    int MonthlyCost(int value, int cost)
    {
        if (value > 1)
        {
            return (value * cost) + MonthlyCost(value - 1, cost);
        }

        return value * cost;
    }

    void SuccessPurchase(JSONNode node)
    {
        Utility.hideHalfLoadingIndicator();
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_buy_success);


        // Only items with a purchase limit track how many were bought. The count is written back
        // as a string, so the node holds text like "3".
        if (_nodeData["qty_limit"].AsInt > 0)
        {
            _nodeData["current_count"] = (_nodeData["current_count"].AsInt + node["amount"].AsInt) + string.Empty;
        }

        int cost = _nodeData["guild_point_cost"].AsInt * node["amount"].AsInt;

        // When the response carries monthly_count, the flat cost is replaced by the difference
        // between two running monthly sums. The stored count is then moved to the server's value,
        // so the next price reads the new count.
        if (node["monthly_count"] != null)
        {
            cost = MonthlyCost(node["monthly_count"].AsInt + _nodeData["amount"].AsInt, _nodeData["guild_point_cost"].AsInt) - MonthlyCost(_nodeData["monthly_count"].AsInt, _nodeData["guild_point_cost"].AsInt);
            _nodeData["monthly_count"] = node["monthly_count"];
        }
        
        // The coin balance is lowered on the client from the computed cost, without a fresh
        // balance from the server.
        MainGameController.RunningGame.playerInfo.GuildCoin -= cost;

        UpdateCellData();

        if (EndOfTranUpdate != null) EndOfTranUpdate();

        PopupAlert.ShowAlertMessage(Localization.Get("popup_exchange_success"), 2, "FFFFFFFF");
    }

    /// <summary>
    /// Also used as the request's other callback, so the loading indicator is hidden and the row is
    /// redrawn from the unchanged node.
    /// </summary>
    void UpdateCellData()
    {
        Utility.hideHalfLoadingIndicator();
        SetupEleData(_nodeData);
    }

    void Awake()
    {

    }

	// Use this for initialization
	void Start () 
	{
		
	}

    /// <summary>
    /// The name is cleared first, so a null node leaves a blank name and skips everything else.
    /// </summary>
    public void SetupEleData(JSONNode node)
    {
        m_LabItemName.text = string.Empty;
        _nodeData = node;

        if (_nodeData != null)
        {
            RewardData data = new RewardData(node);

            // If the icon was not wired in the inspector, it is built from the prefab once, then
            // kept and reused for later rows.
            if (m_ItemIcon == null)
            {
                m_ItemIcon = ((GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab"))).GetComponent<RewardIconController>();
                m_ItemIcon.transform.parent = transform;
                m_ItemIcon.transform.localPosition = new Vector3(-234, 0, 0);
                m_ItemIcon.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);

                Utility.AddRenderOrder(m_ItemIcon.gameObject, 13, true);
            }

 

            m_ItemIcon.SetupRewardData(data);
            m_LabelDescription.text = data.Setting == null ? string.Empty : ((ItemData)data.Setting).Description;
            m_LabItemName.text = Converter.GetAssetName(data.RewardType, data.AssetId);

            m_BtnPurchase.AssetType = RewardType.GuildCoin;
            // With floating_cost above 0, the price rises by cost_add per monthly purchase. For
            // example, a base of 100, cost_add of 20 and monthly_count of 3 give 160.
            m_BtnPurchase.Value = _nodeData["guild_point_cost"].AsInt + (_nodeData["floating_cost"].AsInt <= 0 ? 0 : _nodeData["cost_add"].AsInt * _nodeData["monthly_count"].AsInt);
            m_BtnPurchase.LabelString = Localization.Get("exchange");


            int maxBuyAmount = _nodeData["qty_limit"].AsInt;
            int currentAmount = (_nodeData["current_count"] == null ? 0 : _nodeData["current_count"].AsInt);

            m_LabRemain.gameObject.SetActive(maxBuyAmount > 0);
            // For qty_limit 5 and current_count 2 the label reads "3/5". The label is hidden when
            // there is no limit.
            m_LabRemain.text = maxBuyAmount > 0 ? (maxBuyAmount - currentAmount) + "/" + maxBuyAmount : String.Empty;

            // The button stays active only when stock is left, or there is no limit, and the
            // player has enough guild coins. In that case it returns early. Every other case falls
            // through to the grey, disabled state.
            if (maxBuyAmount <= 0 || (maxBuyAmount > 0 && maxBuyAmount > currentAmount))
            {
                if (m_BtnPurchase.HasEnoughAsset())
                {
                    m_BtnPurchase.Btn.onWhenPress[0].GetComponent<UISprite>().color =m_BtnPurchase.Btn.pressed= m_BtnPurchase.Btn.hover = m_BtnPurchase.Btn.defaultColor= Color.white;
                    m_BtnPurchase.Btn.SetState(UIButtonColor.State.Normal, false);
                    return;
                }
            }

            m_BtnPurchase.Btn.onWhenPress[0].GetComponent<UISprite>().color = Color.black;
            m_BtnPurchase.Btn.pressed = m_BtnPurchase.Btn.hover = m_BtnPurchase.Btn.defaultColor = new Color(0.5f, 0.5f, 0.5f, 1);
            m_BtnPurchase.Btn.SetState(UIButtonColor.State.Disabled, true);
        }
    }

    public void OnBtnPurhcaseClicked(PurchaseButtonModule sender)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (!sender.HasEnoughAsset())
        {
            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("guildCoinNotEnough"), string.Empty, null);
            return;
        }

        // Stays 0 when qty_limit is not positive. Otherwise it is the stock left to buy.
        int maxBuyNum = 0;

        if (_nodeData["qty_limit"].AsInt > 0)
        {
            maxBuyNum = _nodeData["qty_limit"].AsInt - _nodeData["current_count"].AsInt;
        }

        int addCost = 0;
        int monthCount=0;

        // The dialog gets the price increment and the current monthly count only for
        // floating-price items, so it can price several units.
        if(_nodeData["floating_cost"].AsInt>0)
        {
            addCost = _nodeData["cost_add"].AsInt;
            monthCount = _nodeData["monthly_count"].AsInt;

        }

        Utility.ShowMultiPurchaseDialog(RewardType.GuildCoin, _nodeData["guild_point_cost"].AsInt, m_ItemIcon.MyRewardData, maxBuyNum, OnConfirmPurchaseClicked,addCost, monthCount);
    }

    void OnConfirmPurchaseClicked(int amount)
    {
        int id = _nodeData["gift_id"].AsInt;

        System.Collections.Hashtable data = new System.Collections.Hashtable();
        data.Add("gift_id", id);
        data.Add("amount", amount);

        Utility.showLoadingIndicator();
        // The activity log records the flat base price times amount, worked out separately from
        // the cost that SuccessPurchase takes from the balance.
        APIRequest.APICall(APIPath.GuildPurchaseGift, NetworkHandler.HTTP_METHOD_POST, data, (JSONNode response) =>
        {
            int cost = _nodeData["guild_point_cost"].AsInt * amount;
            UserActivityStream.Instance.ShopPurchase("GuildShop", id.ToString(), amount, cost);
            SuccessPurchase(response);
        }, UpdateCellData);
    }
}
