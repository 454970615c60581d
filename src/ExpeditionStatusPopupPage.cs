/*
 * Runs an expedition status popup. It loads or receives an expedition record, shows the battle it
 * is tied to, adds one cell per stage as each earlier stage ends, and ticks a once-per-second
 * countdown that drives a progress bar, a remaining-time label and the gem price for finishing
 * everything at once. One of the SetupExpedition overloads must run first, because it creates
 * Expeditionlist and sets data, FinishTime and TotalTime, which AddExpedition and the countdown
 * read. Cells call back through delegates to add the next stage, refresh rewards and skip a stage.
 * Claiming or speeding up the whole run first snapshots the player's level data for the result
 * page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using GameEngine_Battle;

public class ExpeditionStatusPopupPage : PopupPageContainer {

    public UIGrid ExpeditionGrid;

    [SerializeField]
    protected UIScrollView ScrollView;

    [SerializeField]
    protected UIScrollBar ScrollBar;

    [SerializeField]
    protected UIProgressBar ProgressBar;

    [SerializeField]
    protected UILabel TotalTimeLabel;

    [SerializeField]
    protected UILabel FinishAllCostLabel;

    public GameObject ButtonGroup;

    public GameObject FinishButtonGroup;

    public GameObject ExpeditionCellPrefab;

    public GameObject BattleCellPrefab;

    public GameObject ExpeditionResultPrefab;


    /// <summary>
    /// Set once by SetBattle(BattleObject); while it is non-null both SetBattle overloads return
    /// early, so at most one battle card is created per popup.
    /// </summary>
    protected BattleObject battleObj;

    /// <summary>
    /// The current expedition record, replaced by the record each server response carries;
    /// totalStages, duration, endTime and rewards are all read from it.
    /// </summary>
    protected ExpeditionData data;

    /// <summary>
    /// One entry per stage cell created so far; its Count is used as the 1-based number of the
    /// newest stage and to index data.rewards.
    /// </summary>
    protected List<ExpeditionCell> Expeditionlist;

    private bool hasBattle = false;
    /// <summary>
    /// Vertical position of the newest stage cell; together with lastOffset it stacks cells 115
    /// units apart, starting at 0.
    /// </summary>
    private int currentY;
    /// <summary>
    /// Zero until the first cell is placed, so the first cell sits at currentY 0 and each later one
    /// is shifted down by -115.
    /// </summary>
    private int lastOffset = 0;

    /// <summary>
    /// Server time at which the whole expedition ends, in the same seconds scale as
    /// GameTime.Instance.ServerUnixForCountDown; the countdown loop keeps running while it is
    /// positive.
    /// </summary>
    private long FinishTime;

    /// <summary>
    /// Whole expedition length in seconds, taken from data.duration and used as the denominator of
    /// the progress bar.
    /// </summary>
    private int TotalTime;

    /// <summary>
    /// Gem price to finish everything now, recomputed on each countdown tick and used both for the
    /// label and for the gem check in FinishAllExpedition.
    /// </summary>
    private int FinishAllCost;

    //LVUP
    public int oldLevel;
    /// <summary>
    /// The old* fields are a snapshot of player stats taken by OldLvData before a claim or
    /// speed-up, and handed to the result page so it can show the change.
    /// </summary>
    public int oldAP;
    public int oldCurrentAP;
    public int oldFD;

    /// <summary>
    /// The countdown coroutine started by StartCountDown; it is kept so StopCountDown can stop that
    /// exact enumerator, and it is cleared when the loop ends by itself.
    /// </summary>
    private IEnumerator ICountdown;   

    /// <summary>
    /// Gems charged per CostTime-sized slice of remaining time, read from server settings on each
    /// access.
    /// </summary>
    private static int GemCostPerMin
    {
        get
        {
            return ServerSettingManager.Instance.expeditionSpeedCostPerMin;
        }
    }

    /// <summary>
    /// Seconds of remaining time covered by one GemCostPerMin charge; the finish-all price is
    /// ceil(remainingSeconds / CostTime) * GemCostPerMin.
    /// </summary>
    private static float CostTime
    {
        get
        {
            return ServerSettingManager.Instance.expeditionTimePerAP;
        }
    }

    /// <summary>
    /// Created on the first tick and then reused, so the loop does not allocate a new one-second
    /// wait every second.
    /// </summary>
    private WaitForSeconds CountDownDelay;

    void Start()
    {
        base.Start();
        // Takes a stat snapshot when the popup starts, so the old* fields hold values even before
        // any claim.
        OldLvData();
    }

    void Update()
    {
        
    }

    public override void OnClose()
    {
        base.OnClose();
    }

    /// <summary>
    /// Copies the player's current level, AP limit, AP amount and friend limit into the old*
    /// fields; the claim and speed-up paths call it before sending their request so the snapshot
    /// predates any level-up.
    /// </summary>
    public void OldLvData()
    {
        oldLevel = MainGameController.RunningGame.playerInfo.Level;
        oldAP = MainGameController.RunningGame.playerInfo.APMaxLimit;
        oldCurrentAP = MainGameController.RunningGame.playerInfo.APAmount;
        oldFD = MainGameController.RunningGame.playerInfo.FriendLimit;
    }

    public void RulePopUp()
    {
        Utility.ShowScrollAlertMessageBox(Localization.Get("expeditionSystem"), Localization.Get("expeditionInstruction"));
    }

    /// <summary>
    /// Swaps the normal buttons for the finish buttons once server time reaches FinishTime; nothing
    /// here swaps them back. It is called on every countdown tick and after setup.
    /// </summary>
    public void ButtonGroupChange()
    {
        if (GameTime.Instance.ServerUnixForCountDown >= FinishTime)
        {
            ButtonGroup.SetActive(false);
            FinishButtonGroup.SetActive(true);
        }
    }

    /// <summary>
    /// Fetches the expedition's battle from the server and shows it as a card. The battle id comes
    /// from the record stored on playerInfo when there is one, otherwise from this.data. Request
    /// errors are ignored, so no card appears on failure.
    /// </summary>
    public void SetBattle()
    {
        // Skips the request when a battle card already exists.
        if (battleObj != null)
        {
            return;
        }
        int battleID;
        if (MainGameController.RunningGame.playerInfo.ExpeditionRecord != null)
        {
            battleID = MainGameController.RunningGame.playerInfo.ExpeditionRecord.battleID;
        }
        else
        {
            battleID = data.battleID;
        }
        Hashtable hash = new Hashtable();
        hash.Add("battle_id", battleID);
        var request = new APIRequest(APIPath.GetBattleObj,
                                     NetworkHandler.HTTP_METHOD_GET,
                                     hash);
        APIRequester.Instance.SendAPIRequestWithResponse(request,
                                                         battleResponseJSONNode =>
                                                         {
                                                             // A response without a "battle" node is dropped
                                                             // silently.
                                                             if (battleResponseJSONNode["battle"] != null)
                                                             {
                                                                 BattleObject battleObj = new BattleObject(battleResponseJSONNode["battle"]);
                                                                 SetBattle(battleObj);
                                                             }
                                                         }, (www, apiError) => { },
                                                         null,
                                                         10f,
                                                         false);
    }

    /// <summary>
    /// Places a battle card for the given battle under ContentContainer, 300 units above its origin
    /// and with render order 400. It returns without doing anything when the container's GameObject
    /// is null or a battle is already set, which also covers a response that arrives after another
    /// call has filled battleObj.
    /// </summary>
    public void SetBattle(BattleObject battleObj)
    {
        if (ContentContainer.gameObject == null)
            return;

        if (this.battleObj != null)
            return;

        this.battleObj = battleObj;
        GameObject battleCard = null;

        battleCard = GameObject.Instantiate(BattleCellPrefab);
        battleCard.transform.SetParent(ContentContainer.transform);
        battleCard.transform.Reset();
        battleCard.transform.localPosition = new Vector3(0, 300f, 0);
        Utility.AddRenderOrder(battleCard, 400);
        BattleSelectionCell battleCell = battleCard.GetComponent<BattleSelectionCell>();
        battleCell.BattleObj = this.battleObj;
        // The card's button, crowns and stage sprite are hidden in a coroutine rather than here,
        // so the change lands on a later frame.
        StartCoroutine(SetBattleCellData(battleCell));
    }

    /// <summary>
    /// WaitForSeconds(0) resumes no earlier than the next frame, by which time any Start method on
    /// the new cell has run. The cell must expose at least three Crowns entries, because indices 0
    /// to 2 are hidden.
    /// </summary>
    private IEnumerator SetBattleCellData(BattleSelectionCell cell)
    {
        yield return new WaitForSeconds(0.0f);
        cell.battleButton.gameObject.SetActive(false);
        for (int i = 0; i < 3; i++)
        {
            cell.Crowns[i].gameObject.SetActive(false);
        }
        cell.stageSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Loads the expedition record from the server and builds the popup from it. Unlike the other
    /// request handlers, the record is stored only in this.data and not on playerInfo. The loading
    /// indicator is hidden on both success and error.
    /// </summary>
    public void SetupExpedition()
    {
        // The battle request is sent first; at this point this.data may still be the old value, so
        // the battle id normally comes from playerInfo.ExpeditionRecord.
        SetBattle();
        APIRequest request = new APIRequest(APIPath.GetExpeditionRecord,
                                            NetworkHandler.HTTP_METHOD_GET);
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequester.Instance.SendAPIRequestWithResponse(request,
                                                         responseJSONNode =>
                                                         {
                                                             if (responseJSONNode["expedition_record"] != null)
                                                             {
                                                                 SimpleJSON.JSONNode recordNode = responseJSONNode["expedition_record"];
                                                                 ExpeditionData data = new ExpeditionData(recordNode);
                                                                 this.data = data;
                                                                 // Example price: with 250 seconds left, CostTime 60
                                                                 // and GemCostPerMin 2, this gives ceil(250 / 60) = 5
                                                                 // slices, so 10 gems.
                                                                 FinishAllCost = Mathf.CeilToInt((data.endTime - GameTime.Instance.ServerUnixForCountDown) / CostTime) * GemCostPerMin;
                                                                 FinishTime = data.endTime;
                                                                 TotalTime = data.duration;

                                                                 TitleLabel.text = Localization.Get("expeditionStatus");
                                                                 // The list is recreated here, so AddExpedition
                                                                 // restarts stage numbering at 1 for this record.
                                                                 Expeditionlist = new List<ExpeditionCell>();
                                                                 AddExpedition();
                                                                 ButtonGroupChange();
                                                                 ScrollView.ResetPosition();
                                                                 StartCountDown();
                                                             }
                                                             Utility.hideHalfLoadingIndicator();
                                                         }, (www, apiError) =>
                                                         {
                                                             Utility.hideHalfLoadingIndicator();
                                                         }, 
			                                             null, 
			                                             10f, 
			                                             false);
    }

    /// <summary>
    /// Builds the popup synchronously from a record the caller already holds. data is assigned
    /// before SetBattle so SetBattle can fall back to data.battleID. The steps after that match the
    /// success branch of the parameterless overload.
    /// </summary>
    public void SetupExpedition(ExpeditionData data)
    {
        this.data = data;
        SetBattle();
        FinishAllCost = Mathf.CeilToInt((data.endTime - GameTime.Instance.ServerUnixForCountDown) / CostTime) * GemCostPerMin;
        FinishTime = data.endTime;
        TotalTime = data.duration;

        TitleLabel.text = Localization.Get("expeditionStatus");
        Expeditionlist = new List<ExpeditionCell>();
        AddExpedition();
        ButtonGroupChange();
        ScrollView.ResetPosition();
        StartCountDown();
    }

    /// <summary>
    /// Bound to each cell's SkipProcess delegate. It posts a speed-up request with current_stage 1,
    /// the cell's gem cost and remaining time. On success it refreshes the shared timing fields and
    /// the label, and hands the last entry of data.rewards to OnSucess. The third callback receives
    /// a node holding an updated expedition_record; it recomputes the current stage's end time and
    /// passes it to Datamodified.
    /// </summary>
    public void SkipExpedition(int gemCost, long remainTime, System.Action<List<RewardData>> OnSucess, System.Action<long> Datamodified)
    {
        Hashtable hash = new Hashtable();
        hash.Add("current_stage", 1);
        hash.Add("gem_cost", gemCost);
        hash.Add("remain_time", remainTime);
        APIRequest request = new APIRequest(APIPath.SpeedExpedition, NetworkHandler.HTTP_METHOD_POST, hash);
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequester.Instance.SendAPIRequestWithResponse(request,
                                     responseJSONNode =>
                                     {
                                         if (responseJSONNode["expedition_record"] != null)
                                         {
                                             SimpleJSON.JSONNode recordNode = responseJSONNode["expedition_record"];
                                             ExpeditionData data = new ExpeditionData(recordNode);
                                             this.data = data;
                                             MainGameController.RunningGame.playerInfo.ExpeditionRecord = data;
                                             FinishAllCost = Mathf.CeilToInt((data.endTime - GameTime.Instance.ServerUnixForCountDown) / CostTime) * GemCostPerMin;
                                             FinishTime = data.endTime;
                                             TotalTime = data.duration;
                                             UpdateCountDownText();
                                             // data.rewards.Last() assumes at least one reward
                                             // list is present in the returned record.
                                             OnSucess(data.rewards.Last());
                                             NM.ScheduleExpeditonEnd();
                                         }
                                         Utility.hideHalfLoadingIndicator();
                                     }, (www, apiError) =>
                                     {
                                         Utility.hideHalfLoadingIndicator();

                                     }, (modifiedDataNode) =>
                                         {
                                             Utility.hideHalfLoadingIndicator();
                                             data = new ExpeditionData(modifiedDataNode["expedition_record"]);
                                             MainGameController.RunningGame.playerInfo.ExpeditionRecord = data;
                                             FinishTime = data.endTime;
                                             // Same per-stage end-time formula as in
                                             // AddExpedition, applied to the newest cell:
                                             // FinishTime minus the stages still after it times
                                             // the stage length.
                                             var duration = FinishTime - ((data.totalStages - Expeditionlist.Count) * (data.duration / data.totalStages));
                                             Datamodified(duration);
                                         }, 10f);

    }

    /// <summary>
    /// Bound to each cell's GetRewardData delegate. It refetches the record, stores it, and calls
    /// OnComplete with the reward list of the newest stage (index Expeditionlist.Count - 1).
    /// OnComplete is not called when that list does not exist yet, is empty, or the request fails.
    /// </summary>
    public void RefreshExpeditionReward(System.Action<List<RewardData>> OnComplete)
    {
        APIRequest request = new APIRequest(APIPath.GetExpeditionRecord,
                                            NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(request,
                                                         responseJSONNode =>
                                                         {
                                                             if (responseJSONNode["expedition_record"] != null)
                                                             {
                                                                 SimpleJSON.JSONNode recordNode = responseJSONNode["expedition_record"];
                                                                 ExpeditionData data = new ExpeditionData(recordNode);
                                                                 this.data = data;
                                                                 MainGameController.RunningGame.playerInfo.ExpeditionRecord = data;
                                                                 if (data.rewards.Count >= Expeditionlist.Count)
                                                                 {
                                                                     if (data.rewards[Expeditionlist.Count - 1].Count != 0)
                                                                     {
                                                                         OnComplete(data.rewards[Expeditionlist.Count - 1]);
                                                                     }
                                                                 }
                                                             }
                                                         }, (www, apiError) =>
                                                         {


                                                         },
                                                         null,
                                                         10f,
                                                         false);
    }

    /// <summary>
    /// Adds the next stage cell while fewer than data.totalStages exist. It is also the cell's
    /// CellProcessEnd callback, so each stage ending adds the following one until all stages are
    /// shown.
    /// </summary>
    public void AddExpedition()
    {
        if (Expeditionlist.Count < data.totalStages)
        {
            StopCoroutine(StartCountDownCR());
            GameObject expeditionCard = null;
            currentY = currentY + lastOffset;
            expeditionCard = GameObject.Instantiate(ExpeditionCellPrefab);
            lastOffset = -115;
            // The GameObject name uses the 0-based index before the Add below, while the stage
            // label uses the 1-based Count after it; the first cell is named "Expedition0" and
            // labelled stage 1.
            expeditionCard.name = "Expedition" + Expeditionlist.Count;
            expeditionCard.transform.parent = ExpeditionGrid.gameObject.transform;
            expeditionCard.transform.localScale = Vector3.one;
            expeditionCard.transform.localPosition = new Vector3(0, currentY, 0);
            expeditionCard.GetComponent<UIDragScrollView>().scrollView = ScrollView;
            ExpeditionCell expeditionCell = expeditionCard.GetComponent<ExpeditionCell>();
            // Hooks the cell back into this page: end of a stage adds the next cell, reward
            // refresh goes to RefreshExpeditionReward, and skipping goes to SkipExpedition.
            expeditionCell.CellProcessEnd = new ExpeditionCell.ProcessEndDelegate(AddExpedition);
            expeditionCell.GetRewardData = new ExpeditionCell.GetRewardDataDelegate(RefreshExpeditionReward);
            expeditionCell.SkipProcess = new ExpeditionCell.SkipPrcoessDelegate(SkipExpedition);
            Expeditionlist.Add(expeditionCell);
            expeditionCell.BattleNumberLabel.text = Localization.Get("expediton_stage").Replace("@num", Expeditionlist.Count.ToString());
            // End time of this stage. Example: duration 3600 and totalStages 4 give 900 seconds
            // per stage. The second cell (Count 2) ends at FinishTime - 2 * 900, and the fourth
            // ends at FinishTime itself.
            var finishStageTime = FinishTime - ((data.totalStages - Expeditionlist.Count) * (data.duration / data.totalStages));
            // Rewards are attached only when the record already holds a non-empty list for this
            // stage.
            if (data.rewards.Count >= Expeditionlist.Count)
            {
                if (data.rewards[Expeditionlist.Count - 1].Count != 0)
                {
                    expeditionCell.SetUpReward(data.rewards[Expeditionlist.Count - 1]);
                }
            }
            expeditionCell.SetUpExpeditionCell(finishStageTime);

            // Once more than four cells exist, the scroll bar is set to 1 so the view moves to the
            // end of the list.
            if (Expeditionlist.Count > 4)
            {
                ScrollView.ResetPosition();
                ScrollBar.value = 1f;
            }
            // Starts a new countdown coroutine for this cell; it is separate from the one stored
            // in ICountdown.
            StartCoroutine(StartCountDownCR());
        }
        // Runs even when no cell was added, so the scroll view is re-laid out on every call.
        ScrollView.ResetPosition();
    }

    /// <summary>
    /// Reuses the stored countdown when one exists rather than creating a second one.
    /// </summary>
    private void StartCountDown()
    {
        if (ICountdown == null)
        {
            ICountdown = StartCountDownCR();
        }
        StartCoroutine(ICountdown);
    }

    /// <summary>
    /// Every second, refreshes the label, progress bar, price and buttons. It loops while
    /// FinishTime is positive and clears ICountdown when it ends on its own.
    /// </summary>
    private IEnumerator StartCountDownCR()
    {
        while (FinishTime > 0)
        {

            UpdateCountDownText();
            if (CountDownDelay == null)
            {
                CountDownDelay = new WaitForSeconds(1.0f);
            }
            yield return CountDownDelay;
        }
        ICountdown = null;

    }

    private void StopCountDown()
    {
        if (ICountdown != null)
        {
            StopCoroutine(ICountdown);
        }
    }

    /// <summary>
    /// Derives the remaining time from FinishTime and server time and updates every
    /// countdown-driven display. Example: 3725 seconds left shows 1 hour, 2 minutes and 5 seconds.
    /// At or below zero it shows the finish text and calls StopCountDown.
    /// </summary>
    private void UpdateCountDownText()
    {
        TimeSpan remainTime;
        remainTime = TimeSpan.FromSeconds(FinishTime - GameTime.Instance.ServerUnixForCountDown);
        // Progress is the elapsed fraction: with TotalTime 3600 and 900 seconds left the bar reads
        // 0.75.
        ProgressBar.value = (TotalTime - ((float)remainTime.TotalSeconds)) / TotalTime;
        FinishAllUpdate();
        ButtonGroupChange();
        if (remainTime.TotalSeconds > 3599)
        {
            TotalTimeLabel.text = remainTime.Hours + Localization.Get("hour") + remainTime.Minutes + Localization.Get("minute") + remainTime.Seconds + Localization.Get("second");
        }
        else if (remainTime.TotalSeconds > 59)
        {
            TotalTimeLabel.text = remainTime.Minutes + Localization.Get("minute") + remainTime.Seconds + Localization.Get("second");
        }
        else if (remainTime.TotalSeconds > 0)
        {
            TotalTimeLabel.text = remainTime.Seconds + Localization.Get("second");
        }
        else if (remainTime.TotalSeconds <= 0)
        {
            TotalTimeLabel.text = Localization.Get("finish");
            StopCountDown();
        }

    }

    /// <summary>
    /// Recomputes the finish-all price from the remaining time, using the same formula as setup. It
    /// clamps to 0 once the end has passed, where the ceiling of a negative remainder would
    /// otherwise be negative.
    /// </summary>
    private void FinishAllUpdate()
    {
        FinishAllCost = Mathf.CeilToInt((FinishTime - GameTime.Instance.ServerUnixForCountDown) / CostTime) * GemCostPerMin;
        if (FinishAllCost <= 0)
        {
            FinishAllCost = 0;
        }
        FinishAllCostLabel.text = FinishAllCost.ToString();
    }

    /// <summary>
    /// Claims the expedition as it stands. It takes a stat snapshot and raises the nav bar's
    /// expeditonLevelUp flag before the request. On success it stores the record, shows the result
    /// page only if the record has rewards, and closes the popup either way. On error it only
    /// lowers the flag and hides the indicator.
    /// </summary>
    public void CancelExpedition()
    {
        
        OldLvData();
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        NavBar.Instance.navTopBar.expeditonLevelUp = true;
        APIRequest request = new APIRequest(APIPath.ClaimExpedition, NetworkHandler.HTTP_METHOD_GET);
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequester.Instance.SendAPIRequestWithResponse(request,
                                                         responseJSONNode =>
                                                         {
                                                             NM.ScheduleExpeditonCancel();
                                                             Utility.hideHalfLoadingIndicator();
                                                             if (responseJSONNode["expedition_record"] != null)
                                                             {
                                                                 SimpleJSON.JSONNode recordNode = responseJSONNode["expedition_record"];
                                                                 ExpeditionData data = new ExpeditionData(recordNode);
                                                                 this.data = data;
                                                                 MainGameController.RunningGame.playerInfo.ExpeditionRecord = data;
                                                                 if (data.rewards.Count != 0)
                                                                 {
                                                                     
                                                                     ShowExpeditonResult(responseJSONNode);

                                                                     
                                                                 }

                                                             }
                                                             OnClose();
                                                         }, (www, apiError) =>
                                                         {
                                                             Utility.hideHalfLoadingIndicator();
                                                             NavBar.Instance.navTopBar.expeditonLevelUp = false;
                                                         },
			                                             null, 
			                                             10f, 
			                                             false);
    }

    /// <summary>
    /// Ends the whole expedition. When gems cover FinishAllCost and the price is positive, it asks
    /// for confirmation and then posts a speed-up with current_stage 0 and the full remaining time.
    /// When the price is 0, because the end has passed, it claims directly. When gems are short, it
    /// shows the not-enough-gems dialog instead.
    /// </summary>
    public void FinishAllExpedition()
    {
        OldLvData();
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // FinishAllCost is the value from the most recent countdown tick, so the check and the
        // price sent match what the label showed.
        if (MainGameController.RunningGame.playerInfo.GemsAmount >= FinishAllCost)
        {
            if (FinishAllCost > 0)
            {
                Utility.ShowConfirmDialog(Localization.Get("expeditionSpeed"),
                                          Localization.Get("speedConfirm").Replace("@num", FinishAllCost.ToString()), () =>
                {
                    NavBar.Instance.navTopBar.expeditonLevelUp = true;
                    Hashtable hash = new Hashtable();
                    hash.Add("current_stage", 0);
                    hash.Add("gem_cost", FinishAllCost);
                    hash.Add("remain_time", FinishTime - GameTime.Instance.ServerUnixForCountDown);
                    APIRequest request = new APIRequest(APIPath.SpeedExpedition, NetworkHandler.HTTP_METHOD_POST, hash);
                    Utility.showLoadingIndicator(false, 0.5f);
                    APIRequester.Instance.SendAPIRequestWithResponse(request,
                                                                     responseJSONNode =>
                                                                     {
                                                                         NM.ScheduleExpeditonCancel();
                                                                         Utility.hideHalfLoadingIndicator();
                                                                         ShowExpeditonResult(responseJSONNode);
                                                                         OnClose();
                                                                     }, (www, apiError) =>
                                                                     {
                                                                         Utility.hideHalfLoadingIndicator();

                                                                     }, 
                             (modifiedDataNode) =>
                             {
                                                                                 Utility.hideHalfLoadingIndicator();
                                                                                 // The updated-record callback only refreshes data
                                                                                 // and FinishTime; the popup stays open and the
                                                                                 // countdown picks up the new end time on its next
                                                                                 // tick.
                                                                                 data = new ExpeditionData(modifiedDataNode["expedition_record"]);
                                                                                 MainGameController.RunningGame.playerInfo.ExpeditionRecord = data;
                                                                                 FinishTime = data.endTime;
                             }, 10f);
                }, null, true, false);
            }
            else
            {
                NavBar.Instance.navTopBar.expeditonLevelUp = true;
                APIRequest request = new APIRequest(APIPath.ClaimExpedition, NetworkHandler.HTTP_METHOD_GET);
                Utility.showLoadingIndicator(false, 0.5f);
                APIRequester.Instance.SendAPIRequestWithResponse(request,
                                                                 responseJSONNode =>
                                                                 {
                                                                     NM.ScheduleExpeditonCancel();
                                                                     Utility.hideHalfLoadingIndicator();
                                                                     ShowExpeditonResult(responseJSONNode);
                                                                     OnClose();
                                                                 }, (www, apiError) =>
                                                                 {
                                                                     Utility.hideHalfLoadingIndicator();
                                                                 },
                                                                 null, 10f);
            }
        }
        else
        {
            Utility.ShowGemNotEnoughDialog();
        }
    }
    
    /// <summary>
    /// Flattens the nested reward dictionary under the given key into one list, in the
    /// dictionaries' enumeration order. A missing key gives an empty list rather than null.
    /// </summary>
    public List<RewardData> SetAllReward(SimpleJSON.JSONNode responseNode, string key = "reward_list")
    {
        List<RewardData> allReward = new List<RewardData>();
        if (responseNode[key] != null)
        {
            Dictionary<int, Dictionary<string, RewardData>> reward_list = Utility.ConvertJsonToRewardData(responseNode[key]);
            foreach (var kvp in reward_list)
            {
                foreach (var kvp2 in kvp.Value)
                {
                    allReward.Add(kvp2.Value);
                }
            }
        }
        return allReward;
    }

    /// <summary>
    /// Opens the result page over the main controller container and blocks the back button until it
    /// is confirmed. Experience and coin rewards are summed into single values, and every other
    /// reward type is passed on as a list. Confirming unblocks back, clears the player's stored
    /// expedition record and destroys the page.
    /// </summary>
    public void ShowExpeditonResult(SimpleJSON.JSONNode responseObject)
    {
        MainSceneController.Instance.blockBackButton = true;
        GameObject expeditionResultObj = GameObject.Instantiate(ExpeditionResultPrefab);
        expeditionResultObj.transform.parent = MainSceneController.Instance._controllerContainer.transform.parent;
        expeditionResultObj.transform.localScale = Vector3.one;
        expeditionResultObj.transform.localPosition = new Vector3(0, 0, -CostTime);

        List<RewardData> ListReward = new List<RewardData>();
        ListReward = SetAllReward(responseObject, "reward_list");
        int addExp = 0, addCoin = 0;

        List<RewardData> addPetReward = new List<RewardData>();

        // Example: two AccExp rewards of 30 and 20 plus one COIN reward of 100 give AddExpValue 50
        // and AddCoinValue 100, with neither kept in the rewards list.
        foreach (var reward in ListReward)
        {
            if (reward.RewardType == RewardType.AccExp)
            {
                addExp += reward.Value;
            }
            else if (reward.RewardType == RewardType.COIN)
            {
                addCoin += reward.Value;
            }
            else
            {
                addPetReward.Add(reward);
            }
        }

        ExpeditonResultPage expeditionResultPage = expeditionResultObj.GetComponent<ExpeditonResultPage>();
        // The stage labels are filled only when battleObj has been loaded.
        if (battleObj != null)
        {
            expeditionResultPage.StageNumberLabel.text = battleObj.BattleNumber;
            expeditionResultPage.StageNameLabel.text = battleObj.BattleName;
        }
        expeditionResultPage.rewards = addPetReward;
        // These values come from the last OldLvData snapshot, taken before the claim or speed-up
        // request.
        expeditionResultPage.oldAP = oldAP;
        expeditionResultPage.oldCurrentAP = oldCurrentAP;
        expeditionResultPage.oldFD = oldFD;
        expeditionResultPage.oldLevel = oldLevel;
        expeditionResultPage.AddExpValue = addExp;
        expeditionResultPage.AddCoinValue = addCoin;
        // Passed through unchanged; it may be null when the response has no "user_add_exp" node.
        expeditionResultPage.UserRankUpNode = responseObject["user_add_exp"];


        expeditionResultPage.OnConfirmed = () =>
        {
            MainSceneController.Instance.blockBackButton = false;
            MainGameController.RunningGame.playerInfo.ExpeditionRecord = null;
            Destroy(expeditionResultObj);
        };
    }
}
