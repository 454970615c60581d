/*
 * Shows one guild donation tier as a list cell. SetupEleData fills the reward label, three prize
 * blocks, the purchase cost and the donated state from a JSON node. The DonateType and Donated
 * setters update the UI as a side effect. A purchase click checks the node, the donated flag and
 * the player's assets, then shows a confirm dialog. Confirming posts the tier to the donate API;
 * on success the spend is recorded and the server response goes to OnDonateCallback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuildDonateCell : ListEleBase
{
    /// <summary>
    /// Matches the three prize block fields, and the setup loop reads rewards entries 0 to 2 by
    /// this count.
    /// </summary>
    public const int MAX_DONATE_PRIZE = 3;
    public DonateCallbackDelegate OnDonateCallback;

    [SerializeField]
    protected UILabel m_LabPrize;
    [SerializeField]
    protected DonatePrizeBlock m_Prize1;
    [SerializeField]
    protected DonatePrizeBlock m_Prize2;
    [SerializeField]
    protected DonatePrizeBlock m_Prize3;
    [SerializeField]
    protected PurchaseButtonModule m_BtnPurchase;

    public GameObject mask;

    List<DonatePrizeBlock> m_PrizeList;

    GuildAltar.DonationType _donateType;
    SimpleJSON.JSONNode _nodeData;

    bool _donated;

    #region Delegate

    public delegate void DonateCallbackDelegate(SimpleJSON.JSONNode node);

    #endregion

    /// <summary>
    /// Returns an empty string for None or any other type not listed, so the prize label ends up
    /// blank.
    /// </summary>
    private string GetPrizeTypeLabel(GuildAltar.DonationType type)
    {
        string cellLabel = string.Empty;
        switch (type)
        {
            case GuildAltar.DonationType.Basic:
                cellLabel = Localization.Get("basicDonateReward");
                break;
            case GuildAltar.DonationType.Normal:
                cellLabel = Localization.Get("normalDonateReward");
                break;
            case GuildAltar.DonationType.Advance:
                cellLabel = Localization.Get("advanceDonateReward");
                break;
        }

        return cellLabel;
    }

    private void Awake()
    {
        
    }
    
    private void Start()
    {
        
    }

    private void Update()
    {
        
    }

    public void SetupEleData(SimpleJSON.JSONNode node, GuildAltar.DonationType type = GuildAltar.DonationType.None)
    {
        m_LabPrize.text = string.Empty;
        // Rebuilt on every setup so that index i maps to m_Prize1, m_Prize2 and m_Prize3 in the
        // order of the rewards array.
        m_PrizeList = new List<DonatePrizeBlock>() { m_Prize1, m_Prize2, m_Prize3 };
        m_BtnPurchase.LabelString = Localization.Get("donate");

        this._nodeData = node;
        // Set through the property so the prize label is refilled, replacing the empty text set
        // above.
        this.DonateType = type;

        if (_nodeData != null)
        {
            if (_nodeData["rewards"] != null)
            {
                var prizeData = _nodeData["rewards"].AsArray;
                for (int i = 0; i < MAX_DONATE_PRIZE; ++i)
                {
                    m_PrizeList[i].AssetType = (RewardType)prizeData[i]["asset_type"].AsInt;
                    m_PrizeList[i].Amount = prizeData[i]["value"].AsInt;
                }
            }

            //Btn
            m_BtnPurchase.AssetType = (RewardType)_nodeData["cost"][0]["asset_type"].AsInt;
            // Abs keeps the shown cost positive, so a value of -500 from the server shows as 500
            // and is later checked and reported as 500.
            m_BtnPurchase.Value = Mathf.Abs(_nodeData["cost"][0]["value"].AsInt);

            // An available count of 0 means this tier is already donated; the Donated setter then
            // shows the mask and disables both buttons.
            Donated = (_nodeData["available"].AsInt == 0);
        }
    }

    public GuildAltar.DonationType DonateType
    {
        get { return _donateType; }
        set
        {
            _donateType = value;

            //Label Prize
            m_LabPrize.text = GetPrizeTypeLabel(_donateType);
        }
    }

    public bool Donated
    {
        get { return _donated; }
        set
        {
            _donated = value;
            mask.SetActive(_donated);

            //Btn
            if (_donated)
            {
                m_BtnPurchase.Btn.isEnabled = false;
                m_BtnPurchase.LabelString = Localization.Get("donateReady");
                // The cell also carries its own UIButton, which is switched off and shown as
                // Disabled alongside the purchase button.
                GetComponent<UIButton>().enabled = false;
                GetComponent<UIButton>().SetState(UIButtonColor.State.Disabled, false);
            }
            else
            {
                m_BtnPurchase.Btn.isEnabled = true;
                m_BtnPurchase.LabelString = Localization.Get("donate");
                GetComponent<UIButton>().enabled = true;
                GetComponent<UIButton>().SetState(UIButtonColor.State.Normal, false);
            }
        }
    }

    bool CheckDonateable()
    {
        if (_nodeData == null) return false;

        if (_donated) return false;

        // Uses the cost already copied onto the purchase button by SetupEleData, so that method
        // must run before a click can pass.
        if (!MainGameController.RunningGame.playerInfo.HasEnoughAsset(m_BtnPurchase.AssetType, m_BtnPurchase.AssetID, m_BtnPurchase.Value))
            return false;

        return true;
    }

    public void OnBtnPurchaseClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        if (CheckDonateable())
        {
            // OnConfirmDonateClicked runs only if the player confirms; a failed check plays the
            // click sound and does nothing else.
            Utility.ShowConfirmPurchaseDialog(Localization.Get("donate"), Localization.Get("donate"), m_BtnPurchase.AssetType, m_BtnPurchase.Value, string.Empty, OnConfirmDonateClicked);
        }
    }

    void OnConfirmDonateClicked()
    {
        Utility.showLoadingIndicator(false, 0.5f);

        Hashtable form = new Hashtable();
        // The numeric value of the tier enum is the server's oblation_id.
        form.Add("oblation_id", (int)DonateType);

        // On failure the callback only hides the loading indicator and sends no callback.
        APIRequest.APICall(
            APIPath.GuildDonate,
            NetworkHandler.HTTP_METHOD_POST, 
            form, 
            OnSuccessDonate,
            Utility.hideHalfLoadingIndicator
        );
    }

    void OnSuccessDonate(SimpleJSON.JSONNode node)
    {
        int goldDevote = 0;
        int gemDevote = 0;
        // Only Zeny and Gem costs are reported. For example, a Gem cost of 50 calls
        // UseGemOnFeature with 50; any other asset type reports nothing.
        if (m_BtnPurchase.AssetType == RewardType.Zeny)
        {
            goldDevote += m_BtnPurchase.Value;
        }
        if (m_BtnPurchase.AssetType == RewardType.Gem)
        {
            gemDevote += m_BtnPurchase.Value;
        }
        if (gemDevote > 0)
        {
            UserActivityStream.Instance.UseGemOnFeature("GuildAlter_Devote", gemDevote);
        }
        if (goldDevote > 0)
        {
            UserActivityStream.Instance.GuildAltarDevote((int)DonateType, goldDevote);
        }

        Utility.hideHalfLoadingIndicator();
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_worship);

        if (OnDonateCallback != null)
        {
            // The raw server response is passed on, leaving any refresh of the cells to the owner.
            OnDonateCallback(node);
        }
    }
}
