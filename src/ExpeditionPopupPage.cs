/*
 * Runs a popup where the player picks how many times to sweep an already known battle and then
 * starts the sweep. Start works out the allowed count from the battle's rules and server settings
 * and sets up the slider. SliderChange turns the slider position into a count and its AP cost.
 * SetUpExpeditionData redraws the labels and buttons from those fields. StartSweep sends the sweep
 * when enough sweep items and AP are held, and otherwise offers to buy whichever is short.
 * SetBattle must be called before Start, because Start reads battleObj.
 */
using UnityEngine;
using System.Collections;

public class ExpeditionPopupPage : PopupPageContainer {
    /// <summary>
    /// Called after a successful sweep, once the result popup has been opened, with the number of
    /// sweeps done.
    /// </summary>
    public delegate void UpdateCellDelegate(int sweepCount);
    public UpdateCellDelegate updateBattleCell;

    public UILabel CurrentNumlabel;
    public UILabel LimitNumlabel;
    public UILabel ExpectAplabel;
    public UILabel confirmLabel;

    public UISlider slider;

    public UISprite BarSprite;
    public UISprite ThumbSprite;

    public UIButton AddBtn;
    public UIButton PrevBtn;

    /// <summary>
    /// Chosen sweep count. It runs from 1 to ExpeditionLimit and is set only by Start and
    /// SliderChange.
    /// </summary>
    protected int ExpeditionFreq;
    protected float expectTime;
    protected int expectAP;
    protected int ExpeditionLimit;

    /// <summary>
    /// Upper bound for ExpeditionFreq, capped at the server sweepLimit at the end of Start.
    /// </summary>
    protected ExpeditionData data;

    public StageObject StageObj;
    protected GameEngine_Battle.BattleObject battleObj;

    [Header("Sweep")]
    public UILabel costValueLabel;
    public UILabel itemValueLabel;
    public UIButton maxBtn;
    public UIButton minBtn;
    /// <summary>
    /// Quantity of the sweep item the player holds, read from itemDict under the fixed key
    /// "4001007".
    /// </summary>
    int itemHold;

    /// <summary>
    /// The smaller of the progression level's purchase limit and the length of sweepPurchaseCost,
    /// so any purchase index below it is a valid index into that array.
    /// </summary>
    int sweepItemPurchaseLimit;

    void Start() {
        base.Start();
        ExpeditionFreq = 1;

        DataEventBattle eventBattle = null;
        if (MainGameController.RunningGame.playerInfo.DataEventBattleList.ContainsKey(battleObj.BattleId)) {
            eventBattle = MainGameController.RunningGame.playerInfo.DataEventBattleList[battleObj.BattleId];
            eventBattle.CheckVersion(battleObj.Meta.version);
        }

        // 掃蕩上限計算
        if (battleObj.Meta.NeedUnlock) {
            ExpeditionLimit = 1;
        }
        else if (battleObj.ChapterId == "997") {
            int remainingTimes = ServerSettingManager.Instance.dailyBattleEnterLimit - MainGameController.RunningGame.playerInfo.dailyBattleCount.Value;
            ExpeditionLimit = remainingTimes;
        }
        else if (battleObj.ChapterId == "998") {
            if (StageObj != null) {
                int stageDailyEnterLimit = 0;
                int count = 0;
                DataEventStage dataEventStage;
                if (MainGameController.RunningGame.playerInfo.DataEventStageList.TryGetValue(StageObj.StageId, out dataEventStage)) {
                    stageDailyEnterLimit = StageObj.DailyEntering;
                    count = dataEventStage.DailyCompleteCount;
                }
                else {
                    stageDailyEnterLimit = StageObj.DailyEntering;
                    count = 0;
                }

                // A stage daily limit of 0 is treated as a count of 10, which the cap below can
                // lower further. Example: DailyEntering 5 with 2 completions today gives 3.
                if (stageDailyEnterLimit == 0) {
                    ExpeditionLimit = 10;
                }
                else {
                    ExpeditionLimit = stageDailyEnterLimit - count;
                }
            }
        }
        else {
            // CompleteLimit wins over DailyEntering. Example: CompleteLimit 5 and CompleteCount 2
            // leave 3 sweeps. With no record for this battle, nothing is subtracted.
            if (battleObj.Meta.CompleteLimit > 0) {
                ExpeditionLimit = battleObj.Meta.CompleteLimit - (eventBattle == null ? 0 : eventBattle.CompleteCount);
            }
            else if (battleObj.Meta.DailyEntering > 0) {
                ExpeditionLimit = battleObj.Meta.DailyEntering - (eventBattle == null ? 0 : eventBattle.DailyCompleteCount);
            }
            else {
                ExpeditionLimit = ServerSettingManager.Instance.sweepLimit;
            }
        }

        if (ExpeditionLimit > ServerSettingManager.Instance.sweepLimit) {
            ExpeditionLimit = ServerSettingManager.Instance.sweepLimit;
        }

        int sweepPurchaseLimit = ServerSettingManager.Instance.dict_ProgressionSetting[MainGameController.RunningGame.playerInfo.progressionLevel].sweepPurchaseLimit;
        int sweepPurchaseCostMax = ServerSettingManager.Instance.sweepPurchaseCost.Length;
        sweepItemPurchaseLimit = (sweepPurchaseLimit <= sweepPurchaseCostMax) ? sweepPurchaseLimit : sweepPurchaseCostMax;

        confirmLabel.text = Localization.Get("Sweep");

        // A single allowed sweep puts the thumb at the end, so SliderChange and the buttons see
        // the top value. Any other limit starts at 0, which is one sweep.
        slider.value = (ExpeditionLimit == 1) ? 1.0f : 0;
        // One step per count. A limit of 1 or 2 still needs 2 steps, because SliderChange divides
        // by numberOfSteps - 1.
        slider.numberOfSteps = (ExpeditionLimit <= 2) ? 2 : ExpeditionLimit;

        // fix btn operation when only one step
        if (ExpeditionLimit == 1) {
            slider.enabled = false;
        }
        UpdateSweepItemHold();
        SetUpExpeditionData();
    }

    /// <summary>
    /// In Unity, OnEnable runs before Start on first activation, so this first redraw shows the
    /// default field values until Start runs.
    /// </summary>
    void OnEnable() {
        SetUpExpeditionData();
    }

    public override void OnClose() {
        base.OnClose();
    }

    /// <summary>
    /// Counts are shown as two zero-padded digits, for example 3 becomes "03". expectAP is 0 until
    /// SliderChange first runs.
    /// </summary>
    public void SetUpExpeditionData() {
        CurrentNumlabel.text = ExpeditionFreq.ToString("00");
        LimitNumlabel.text = "/ " + ExpeditionLimit.ToString("00");
        costValueLabel.text = ExpeditionFreq.ToString("00");

        if (MainGameController.RunningGame.playerInfo.APAmount >= expectAP) {
            CurrentNumlabel.color = new Color32(75, 99, 123, 255);
            BarSprite.spriteName = "ProgressBar";
            ExpectAplabel.color = new Color32(93, 133, 173, 255);
        }
        else {
            CurrentNumlabel.color = Color.red;
            BarSprite.spriteName = "ProgressBar4";
            ExpectAplabel.color = Color.red;
        }

        // The cost label turns red when the chosen count is more than the sweep items held.
        // StartSweep checks the same comparison.
        costValueLabel.color = (ExpeditionFreq <= itemHold) ? new Color(93f / 255f, 133f / 255f, 173f / 255f) : Color.red;

        // Max and add are disabled at the limit, and min and prev at one, so the slider cannot be
        // pushed past either bound.
        maxBtn.isEnabled = AddBtn.isEnabled = (ExpeditionFreq != ExpeditionLimit);
        minBtn.isEnabled = PrevBtn.isEnabled = (ExpeditionFreq != 1);

        ExpectAplabel.text = expectAP.ToString();
    }

    void UpdateSweepItemHold() {
        itemHold = MainGameController.RunningGame.playerInfo.itemDict.ContainsKey("4001007") ? MainGameController.RunningGame.playerInfo.itemDict["4001007"].ItemQTY : 0;
        itemValueLabel.text = " / " + itemHold.ToString("00");
    }

    public void SetBattle(GameEngine_Battle.BattleObject battleObj) {
        this.battleObj = battleObj;
    }

    public void StartSweep() {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // Sweep items are checked before AP, so a player short of both is offered the item
        // purchase first.
        if (itemHold >= ExpeditionFreq) {
            if (MainGameController.RunningGame.playerInfo.APAmount >= expectAP) {
                Hashtable bodyArgs = new Hashtable();
                bodyArgs.Add("battle_id", battleObj.BattleId);
                bodyArgs.Add("count", ExpeditionFreq);
                APIRequest request = new APIRequest(APIPath.BattleRaid, NetworkHandler.HTTP_METHOD_POST, bodyArgs);
                Utility.showLoadingIndicator();

                // Level, AP and friend limit are captured before the request so the result popup
                // can compare them with the values after the sweep.
                int oldLevel = MainGameController.RunningGame.playerInfo.Level;
                int oldAP = MainGameController.RunningGame.playerInfo.APMaxLimit;
                int oldCurrentAP = MainGameController.RunningGame.playerInfo.APAmount;
                int oldFD = MainGameController.RunningGame.playerInfo.FriendLimit;
                APIRequester.Instance.SendAPIRequestWithResponse(request, (responseJSONNode) => {
                    Utility.hideHalfLoadingIndicator();

                    // Takes the spent sweep items off the local count to match the count sent in
                    // the request.
                    MainGameController.RunningGame.playerInfo.itemDict["4001007"].ItemQTY -= ExpeditionFreq;

                    //event battle
                    if (responseJSONNode["event_currency_reward"] != null) {
                        // Each event currency in the response is added to the existing point
                        // total, or starts a new entry if none exists.
                        foreach (var p in responseJSONNode["event_currency_reward"].JSONDict) {
                            string key = p.Key;
                            if (MainGameController.RunningGame.userEventShopData.eventPoints.ContainsKey(key)) {
                                MainGameController.RunningGame.userEventShopData.eventPoints[key] += p.Value.AsInt;
                            }
                            else {
                                MainGameController.RunningGame.userEventShopData.eventPoints[key] = p.Value.AsInt;
                            }
                        }
                    }

                    //reward
                    this.onCloseDelegate = () => {
                        GameObject tmpGO = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/Expedition/SweepResultPopup") as GameObject, false);
                        if (tmpGO.GetComponent<SweepResultPopup>() != null) {
                            SweepResultPopup popup = tmpGO.GetComponent<SweepResultPopup>();
                            popup.coinType = battleObj.Meta.coinType;

                            popup.SetPlayerOldData(oldLevel, oldAP, oldCurrentAP, oldFD);
                            popup.Setup(responseJSONNode);
                        }

                        if (updateBattleCell != null) {
                            updateBattleCell(ExpeditionFreq);
                        }
                    };
                    OnClose();
                }, (www, apiError) => {
                    Utility.hideHalfLoadingIndicator();
                });
            }
            else
            {
                ProgressionSetting progressionSetting;
                // If there is no setting for the player's progression level, nothing happens and
                // no dialog is shown.
                if (!ServerSettingManager.Instance.dict_ProgressionSetting.TryGetValue(MainGameController.RunningGame.playerInfo.progressionLevel, out progressionSetting)) {
                    return;
                }
                // While AP purchases remain for today, an AP purchase dialog for 100 is offered
                // and the labels are redrawn on submit. Once they run out, the player is pointed
                // to the VIP page instead.
                if (MainGameController.RunningGame.playerInfo.dailyAPPurchaseTimes < progressionSetting.goldPurchaseLimit) {
                    int purchaseQuantity = 100;
                    System.Action dialogSubmitAction = () => {
                        SetUpExpeditionData();
                    };
                    ProgressionSetting localProgressionSetting = progressionSetting;
                    Utility.showAPPurchaseDialog(purchaseQuantity, dialogSubmitAction, null, localProgressionSetting);
                }
                else {
                    Utility.ShowConfirmVIPDialog(Localization.Get("notice"), Localization.Get("outOfPurchaseChances"), delegate() {
                        NavBar.Instance.navTopBar.OnVIPButtonClick();
                    }, null);

                }
            }
        }
        else {
            int currentSweepPurchaseIndex = MainGameController.RunningGame.playerInfo.SweepPurchaseCount;
            // SweepPurchaseCount is the index of the next purchase's gem price. Example: a limit
            // of 3 with 1 bought shows "1/3"... more precisely it shows "(… 2/3)" and charges
            // sweepPurchaseCost[1].
            if (currentSweepPurchaseIndex < sweepItemPurchaseLimit) {
                string title = Localization.Get("notice");
                string message = Localization.Format("SweepPurchase", ServerSettingManager.Instance.sweepPurchaseValue);
                var rewardType = RewardType.Gem;
                int rewardQuantity = ServerSettingManager.Instance.sweepPurchaseCost[currentSweepPurchaseIndex];
                string itemPath = string.Empty;
                var dialogSubmitAction = new System.Action(PurchaseSweepTicket);
                string tipMsg = "(" + Localization.Get("purchaseChances") + " " + (sweepItemPurchaseLimit - currentSweepPurchaseIndex) + "/" + sweepItemPurchaseLimit + ")";
                Utility.ShowConfirmPurchaseDialog(title, message, rewardType, rewardQuantity, itemPath, dialogSubmitAction, null, true, tipMsg);
            }
            else {
                Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("SweepPurchaseMax"));
            }
        }
    }

    private void PurchaseSweepTicket() {
        Hashtable bodyArgs = new Hashtable();
        // The gem cost is looked up again at the current purchase count, the same index the dialog
        // price used.
        bodyArgs.Add("gem_cost", ServerSettingManager.Instance.sweepPurchaseCost[MainGameController.RunningGame.playerInfo.SweepPurchaseCount]);
        APIRequest request = new APIRequest(APIPath.PurchaseSweepTicket, NetworkHandler.HTTP_METHOD_POST, bodyArgs);
        Utility.showLoadingIndicator();
        APIRequester.Instance.SendAPIRequestWithResponse(request, (responseJSONNode) => {
            Utility.hideHalfLoadingIndicator();
            // After the purchase, the held item count is read again so the labels and the item
            // check in StartSweep see the new tickets.
            UpdateSweepItemHold();
            SetUpExpeditionData();
        }, (www, apiError) => {
            Utility.hideHalfLoadingIndicator();
        });
    }

    public void SliderChange() {
        if (ExpeditionLimit > 1) {
            var sliderValue = slider.value;
            // offset is the slider distance between two counts. Adding offset / 10 guards against
            // float results such as 1.9999 rounding down a step. Example: a limit of 5 gives
            // offset 0.25, and value 0.5 gives floor(2.025) = 2, so the count is 3.
            float offset = 1f / (slider.numberOfSteps - 1);
            int offsetInt = Mathf.FloorToInt(sliderValue / offset + offset / 10f);
            ExpeditionFreq = offsetInt + 1;
        }
        else {
            ExpeditionFreq = 1;
        }
        // The AP cost grows linearly with the count. Example: ApCost 6 and 3 sweeps expect 18 AP.
        expectAP = ExpeditionFreq * battleObj.Meta.ApCost;
        expectTime = expectAP * ServerSettingManager.Instance.expeditionTimePerAP;
        SetUpExpeditionData();
    }

    /// <summary>
    /// These step buttons only move the slider by one step. ExpeditionFreq itself changes only in
    /// SliderChange.
    /// </summary>
    public void AddExpeditionFreq() {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (ExpeditionFreq < ExpeditionLimit) {
            slider.value += 1f / (slider.numberOfSteps - 1f);
        }
    }

    public void PrevExpeditionFreq() {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (ExpeditionFreq > 1) {
            slider.value -= 1f / (slider.numberOfSteps - 1f);
        }
    }

    /// <summary>
    /// The ends of the slider map to ExpeditionLimit and to 1 in SliderChange.
    /// </summary>
    public void MaxFreq() {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        slider.value = 1;
    }

    public void MinFreq() {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        slider.value = 0;
    }
}
