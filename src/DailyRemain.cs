/*
 * Shows how many daily battle entries are left out of the server limit and lets the player buy a
 * reset with gems. OnEnable derives remain from the limit and the player's dailyBattleCount, and
 * keeps it current through a subscription. It also tracks the reset count and the reset cap from
 * the current progression setting. OnResetButtonClick prices the next reset from that state, and
 * once the purchase is confirmed ResetLimit posts the cost and redraws.
 */
using UnityEngine;
using System.Collections;
using System;
using UniRx;

public class DailyRemain : MonoBehaviour {

    public ProgressionSetting progressionSetting;
    
    public int remain = 3, resetCount = 0, maxResetCount = 0;
    public int total = 3, cost = 999;
    public UILabel dailyRemainLabel;
    public UIButton resetButton;

  	void Start () {
  	}
    void OnEnable()
    {
        this.total = ServerSettingManager.Instance.dailyBattleEnterLimit;
        this.remain = this.total - MainGameController.RunningGame.playerInfo.dailyBattleCount.Value;
        // AddTo ties the subscription's disposal to this component, keeping the label and button
        // in step with the count meanwhile.
        MainGameController.RunningGame.playerInfo.dailyBattleCount.Subscribe(valueChange =>
        {
            this.remain = this.total - valueChange;

            // Reset is offered only once entries are used up: total 3 with count 3 gives remain 0
            // and enables it.
            this.resetButton.isEnabled = this.remain <= 0;
            this.dailyRemainLabel.text = Localization.Get("PortalDailyChances") + this.remain + "/" + this.total;

        }).AddTo(this);
        this.resetButton.isEnabled = this.remain <= 0;
        this.dailyRemainLabel.text = Localization.Get("PortalDailyChances") + this.remain + "/" + this.total;


        this.resetCount = MainGameController.RunningGame.playerInfo.dailyBattleResetCount.Value;
        MainGameController.RunningGame.playerInfo.dailyBattleResetCount.Subscribe(valueChange =>{
            this.resetCount = valueChange;
        }).AddTo(this);

        this.progressionSetting = MainGameController.RunningGame.playerInfo.GetCurrentProgressionSetting();
        this.maxResetCount = this.progressionSetting.resetDailyChapterCountLimit;
        
    }

  	public void OnResetButtonClick()
    {
        if(resetCount < maxResetCount)
        {
            // The price table is indexed by resets already bought and clamped to its last entry,
            // so with three prices and resetCount 5 the third price is used. The value stays in
            // the cost field for ResetLimit to send.
            cost = ServerSettingManager.Instance.dailyBattleResetCost[Math.Min(resetCount, ServerSettingManager.Instance.dailyBattleResetCost.Length - 1)];
            string title = Localization.Get("popup_reset_challenge");
            string desc = Localization.Get("popup_reset_challenge_confirm");
            RewardType rewardType = RewardType.Gem;
            int rewardAmount = cost;
            string detailText = String.Empty;
            Action callBack = ResetLimit;
            // Shows the resets still purchasable, for example 3/5 when maxResetCount is 5 and
            // resetCount is 2.
            string additionalText = "(" + Localization.Get("purchaseChances") + " " + (maxResetCount - resetCount) + "/" + maxResetCount + ")";

            

            Utility.ShowConfirmPurchaseDialog(title, desc, rewardType, rewardAmount, detailText, callBack, chances: additionalText);
        }else{
            // Out of resets: at the top progression level only a notice is shown; below it, the
            // dialog leads to the VIP page.
            if(MainGameController.RunningGame.playerInfo.progressionLevel >= ServerSettingManager.Instance.dict_ProgressionSetting.Count)
            {
                Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get("outOfResetChances_VIPMax"), null, null);
            }else{
                Utility.ShowConfirmVIPDialog(Localization.Get("notice"), Localization.Get("outOfResetChances"), confirmCallback: delegate(){
                    NavBar.Instance.navTopBar.OnVIPButtonClick();
                });
            }
        }
        
    }
    void ResetLimit()
    {
        string url = APIPath.ResetDailyBattleCount;
        Hashtable postParams = new Hashtable();
        postParams.Add("cost", cost);
        APIRequest.APICall(url, NetworkHandler.HTTP_METHOD_POST, postParams, delegate(SimpleJSON.JSONNode responseJSONNode)
        {   
            // The new remain is read from the current dailyBattleCount, not from the response
            // body; the failure callback leaves the display as it was.
            remain = total - MainGameController.RunningGame.playerInfo.dailyBattleCount.Value;
            dailyRemainLabel.text = Localization.Get("PortalDailyChances")  + remain + "/" + total;
            resetButton.isEnabled = remain <= 0;
        }
             , delegate()
             {
             }
        );
    }
}
