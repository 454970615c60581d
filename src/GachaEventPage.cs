/*
 * Drives a step gacha event page: it shows the cost and progress of the player's current step,
 * sends a summon to the server, plays the result, and then moves the display to the next step. The
 * caller passes in the event settings through GetGachadata, and Setup lays out one banner per
 * step. loading then fetches the user record, and its success path fills userRecord and calls
 * RefreshSetup. A summon runs OnClickSummon, the confirm dialog, OnConfirmSummonClick,
 * onSuccessDrawCallback and PlayResultAnimation, and the result page's close callback copies the
 * new step and round into userRecord before refreshing. userRecord.current_step is 1-based and
 * serves, minus one, as the index into StepSettingDataList; once it passes totalStep the page
 * shows its finished state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using SimpleJSON;
using UniRx;


public class GachaEventPage : PageControllerBase
{
    [SerializeField]
    private GameObject _summonResultPrefab;
    [SerializeField]
    private GameObject _summonResultPopup;
    
    public ImageFromFile backgroundImage;
    public ImageFromFile eventPageImage;
    public UILabel remainTimesLable;
    public AssetIconModule ticketIcon;
    public UILabel playerTicketQtyLable;
    public UILabel summonTimesLable;
    public UILabel currencyLable;
    public RewardIconController currencyRewardIcon;
    public Transform stepPool;
    public UISprite summonBtn;
    public UILabel finishLable;
    public GameObject clickBlock;

    /// <summary>
    /// Event settings, replaced as a whole by GetGachadata. That call must come before Setup,
    /// loading or any summon, because eventid, the step list, totalStep and roundLimit are all read
    /// from here.
    /// </summary>
    private StepGaChaEvent Gachadata = new StepGaChaEvent();
    /// <summary>
    /// Server-side progress for this event. current_step is 1-based, so step 1 maps to
    /// StepSettingDataList[0]. round is subtracted from roundLimit to show how many rounds remain.
    /// </summary>
    private StepDownGaChaUserRecord userRecord = new StepDownGaChaUserRecord();
    /// <summary>
    /// Banner slots in step order, filled by Setup. The entry at current_step - 1 is the one shown
    /// white with its marker.
    /// </summary>
    public List<ImageFromFile> stepIFFList = new List<ImageFromFile>();
    /// <summary>
    /// Copy of the player's pet id map, taken just before a summon request and handed to the result
    /// page.
    /// </summary>
    private Dictionary<string, string> petMap = new Dictionary<string, string>();
    /// <summary>
    /// Response of the latest draw. It is kept until the result page closes, so the new step and
    /// round are applied only at that point.
    /// </summary>
    private JSONNode _nodeData;
    private GameObject summonAnimationGo;
    private DataDrawMachine _currentMachineData;

    public override void Start()
    {
        base.Start();

        title = Localization.Get("StepGacha_PageTitle");
    }

    public override void pageSignature()
    {
        signature = PageSignature.GachaEventPage;
    }

    public override IEnumerator willAppear()
    {
        // The nav bar mode is set before the base coroutine runs, so the page comes in with only
        // the top bar shown.
        NavBar.Instance.SetUIMode(NavBar.NavBarMode._11ShowTopBarOtherHide, true);
        yield return StartCoroutine(base.willAppear());
    }

    public override void didAppear()
    {
        base.didAppear();
    }

    protected override IEnumerator loading()
    {
        // GetUserRecord yields until one of its callbacks sets its flag. Base loading therefore
        // starts only after RefreshSetup has run on success, or after an error alert has been
        // raised.
        yield return StartCoroutine(GetUserRecord());
        yield return base.loading();
    }

    public override void TitleBarAfterIn()
    {
        base.TitleBarAfterIn();
		// The instruction button's listeners are cleared before the rules handler is added, so
		// that handler does not pile up each time the title bar comes in.
		NavBar.Instance.navTitleBar.instructionBtn.onClick.RemoveAllListeners();
		NavBar.Instance.navTitleBar.instructionBtn.SetActive(true);
		NavBar.Instance.navTitleBar.informationBtn.SetActive(true);
		NavBar.Instance.navTitleBar.informationBtn.onClick.AddListener(() => {
			Utility.ShowScrollAlertMessageBox(Localization.Get("StepGacha_Information_Title"), Localization.Get("StepGacha_Information_Content"), string.Empty);
		});
		NavBar.Instance.navTitleBar.instructionBtn.onClick.AddListener(() => {
			Utility.ShowScrollAlertMessageBox(Localization.Get("StepGacha_Rule_Title"), Localization.Get("StepGacha_Rule_Content"), string.Empty);
		});
    }

    public void GetGachadata(StepGaChaEvent stepGaChaEventdata)
    {
        Gachadata = stepGaChaEventdata;
    }

    public void Setup()
    {
        string bgPath = "/menu/Summon_Main_BG.png";
        backgroundImage.LoadTex(bgPath);
        // The event's own picture path comes from the event data. The background path is fixed.
        eventPageImage.LoadTex(Gachadata.backgroundImage);

        finishLable.text = Localization.Get("StepGaCha_EventFinish_Button");

        for (int i = 0; i < Gachadata.StepSettingDataList.Count; i++)
        {
            // stepPool holds one layout per possible step count, chosen by the count minus one.
            // For 3 steps, child 2 is used, and its children 0, 1 and 2 are the slots for steps 1,
            // 2 and 3.
            var stepIFF = stepPool.GetChild(Gachadata.StepSettingDataList.Count - 1).GetChild(i).GetComponent<ImageFromFile>();
            stepIFF.LoadTex(Gachadata.StepSettingDataList[i].banner_path);
            stepIFFList.Add(stepIFF);
            // Each slot starts grey with its first child, the current-step marker, hidden.
            // RefreshSetup later lights the current slot.
            stepIFF.gameObject.GetComponent<UITexture>().color = Color.gray;
            stepIFF.gameObject.transform.GetChild(0).gameObject.SetActive(false);
        }
        // Only the layout matching the step count is switched on.
        stepPool.GetChild(Gachadata.StepSettingDataList.Count - 1).gameObject.SetActive(true);
        GetUserRecord();
    }

    void RefreshSetup()
    {
        
        // A current_step up to totalStep means a step can still be drawn; beyond that the finished
        // state is shown. Every index below is current_step - 1, so current_step must be at least
        // 1 here.
        if(userRecord.current_step <= Gachadata.totalStep)
        {
            // The draw count, cost icon and cost amount all come from the current step's settings.
            // The icon's own amount label and frame are hidden so that only currencyLable shows
            // the price.
            summonTimesLable.text = Localization.Format("StepGacha_Summon_Format", Gachadata.StepSettingDataList[userRecord.current_step - 1].drawCount);
            currencyRewardIcon.SetupRewardData(Gachadata.StepSettingDataList[userRecord.current_step - 1].cost);
            currencyRewardIcon.CommonAmountLabel.gameObject.SetActive(false);
            currencyRewardIcon.itemBound.gameObject.SetActive(false);
            currencyLable.text = Gachadata.StepSettingDataList[userRecord.current_step - 1].cost.Value.ToString();
            if (Gachadata.roundLimit > 0)
            {
                // With roundLimit 3 and round 1, the format gets 2 and 3, meaning 2 of 3 rounds
                // are left. A limit of 0 or less hides the label instead.
                remainTimesLable.text = Localization.Format("StepGacha_Remaintimes_Format", Gachadata.roundLimit - userRecord.round, Gachadata.roundLimit);
            }
            else
            {
                remainTimesLable.gameObject.SetActive(false);
            }

            // All banners are reset to grey first, so only the current step ends up white with its
            // marker shown.
            foreach (var stepIFF in stepIFFList)
            {
                stepIFF.gameObject.GetComponent<UITexture>().color = Color.gray;
                stepIFF.gameObject.transform.GetChild(0).gameObject.SetActive(false);
            }
            stepIFFList[userRecord.current_step - 1].gameObject.GetComponent<UITexture>().color = Color.white;
            stepIFFList[userRecord.current_step - 1].gameObject.transform.GetChild(0).gameObject.SetActive(true);
            {
                var assetCost = Gachadata.StepSettingDataList[userRecord.current_step - 1].cost;
                PlayerData playerData = MainGameController.RunningGame.playerInfo;
                ticketIcon.SetAsset(assetCost.RewardType, assetCost.AssetId);

                // Balance in the cost's currency. For an item the player doesn't hold it counts as
                // 0. For a cost type other than Gem or Item it stays 0 and the quantity label is
                // left as it was.
                int currentAmount = 0;
                if (assetCost.RewardType == RewardType.Gem)
                {
                    playerTicketQtyLable.text = playerData.GemsAmount.ToString();
                    currentAmount = playerData.GemsAmount;
                }
                else if (assetCost.RewardType == RewardType.Item)
                {
                    playerTicketQtyLable.text = playerData.itemDict.ContainsKey(assetCost.AssetId) ? playerData.itemDict[assetCost.AssetId].ItemQTY.ToString() : "0";
                    currentAmount = playerData.itemDict.ContainsKey(assetCost.AssetId) ? playerData.itemDict[assetCost.AssetId].ItemQTY : 0;
                }
                // With enough balance the normal colours are kept; otherwise both the cost and the
                // summon count turn red. Pressing is still allowed, because OnClickSummon checks
                // the balance again.
                if (currentAmount >= assetCost.Value)
                {
                    currencyLable.color = Color.white;
                    summonTimesLable.color = new Color(71f / 255f, 81f / 255f, 101f / 255f);
                }
                else
                {
                    currencyLable.color = Color.red;
                    summonTimesLable.color = Color.red;
                }
            }
        }
        else
        {
            FinishEvent();
        }

        // Both branches end here: the half loading indicator is hidden and the button collider
        // turned back on, after OnConfirmSummonClick had disabled it for the request.
        Utility.hideHalfLoadingIndicator();
        ResetSummonBtn();
    }

    void FinishEvent()
    {
        // No step remains, so the cost display is hidden and every banner greyed.
        summonTimesLable.gameObject.SetActive(false);
        currencyRewardIcon.gameObject.SetActive(false);
        currencyLable.gameObject.SetActive(false);
        if (Gachadata.roundLimit > 0)
        {
            // The remaining-rounds label is still updated here, so the final count stays visible
            // after the event ends.
            remainTimesLable.text = Localization.Format("StepGacha_Remaintimes_Format", Gachadata.roundLimit - userRecord.round, Gachadata.roundLimit);
        }
        else
        {
            remainTimesLable.gameObject.SetActive(false);
        }

        foreach (var stepIFF in stepIFFList)
        {
            stepIFF.gameObject.GetComponent<UITexture>().color = Color.gray;
            stepIFF.gameObject.transform.GetChild(0).gameObject.SetActive(false);
        }
        // The press effect and UIButton are turned off and the click handler replaced. A tap then
        // only shows the finished tip and no longer opens the confirm dialog.
        summonBtn.gameObject.GetComponent<UIButton>().onWhenPress = new GameObject[0];
        summonBtn.gameObject.GetComponent<UIButton>().enabled = false;
        summonBtn.gameObject.GetComponent<UIEventTrigger>().onClick.Clear();
        summonBtn.gameObject.GetComponent<UIEventTrigger>().onClick.Add(new EventDelegate(() =>
        {
            PopupAlert.ShowAlertMessage(Localization.Get("StepGacha_FinishEvent_MessageTip"));
        }));
        summonBtn.color = Color.gray;
        finishLable.gameObject.SetActive(true);
        {
            // When the event is finished, current_step may pass the last step, so the index is
            // kept within the step list and the last step's cost is shown.
            var assetCost = Gachadata.StepSettingDataList[Math.Min(userRecord.current_step, Gachadata.StepSettingDataList.Count) - 1].cost;
            PlayerData playerData = MainGameController.RunningGame.playerInfo;
            ticketIcon.SetAsset(assetCost.RewardType, assetCost.AssetId);
            if (assetCost.RewardType == RewardType.Gem)
            {
                playerTicketQtyLable.text = playerData.GemsAmount.ToString();
            }
            else if (assetCost.RewardType == RewardType.Item)
            {
                playerTicketQtyLable.text = playerData.itemDict.ContainsKey(assetCost.AssetId) ? playerData.itemDict[assetCost.AssetId].ItemQTY.ToString() : "0";
            }
        }
    }

    public void ResetSummonBtn()
    {
        summonBtn.GetComponent<BoxCollider>().enabled = true;
    }

    public void OnClickSummon()
    {
        // The balance is checked again before confirming. The current step's cost type decides
        // whether item quantity or gems are compared with the price.
        RewardData cost = Gachadata.StepSettingDataList[userRecord.current_step - 1].cost;
        PlayerData player = MainGameController.RunningGame.playerInfo;
        if (cost.RewardType == RewardType.Item && (!player.itemDict.ContainsKey(cost.AssetId) || player.itemDict[cost.AssetId].ItemQTY < cost.Value))
        {
            // On a shortage, clickBlock covers the page for one second while the alert shows, and
            // then the purchase flow opens. AddTo ties the timer to this component, so it is
            // disposed if the page is destroyed first.
            clickBlock.SetActive(true);
            PopupAlert.ShowAlertMessage(Localization.Get("StepGacha_Insufficient_Item"));
            Observable.Timer(TimeSpan.FromSeconds(1))
                .Subscribe(x => {
                    OnClickBuyTicket();
                    clickBlock.SetActive(false);
                }).AddTo(this);
            return;
        }
        else if (cost.RewardType == RewardType.Gem && player.GemsAmount < cost.Value)
        {
            clickBlock.SetActive(true);
            PopupAlert.ShowAlertMessage(Localization.Get("GemNoEnoughTitle"));
            Observable.Timer(TimeSpan.FromSeconds(1))
                .Subscribe(x => {
                    OnClickBuyTicket();
                    clickBlock.SetActive(false);
                }
                ).AddTo(this);
            return;
        }
        // Confirming runs the summon request; cancelling only turns the button collider back on.
        Utility.ShowConfirmPurchaseDialog(Localization.Get("popup_summon_confirm"), Localization.Get("summon"), cost.RewardType, cost.Value, cost.AssetId, OnConfirmSummonClick, ResetSummonBtn);
    }

    private IEnumerator GetUserRecord()
    {
        Utility.showLoadingIndicator();
        // GET request carrying only the event id from GetRecordParam. Errors are handled by the
        // callbacks below rather than by the requester's own display.
        APIRequest request = new APIRequest(APIPath.StepDownRecord, NetworkHandler.HTTP_METHOD_GET, GetRecordParam());
        request.dontShowError = true;
        // Each callback sets this flag. The loop at the end polls it once per frame, so a caller
        // that yields on this coroutine waits for the response.
        bool done = false;
        APIRequester.Instance.SendAPIRequestWithResponse(request,
            (responseJSONNode) =>
            {
                // Record fields are parsed before RefreshSetup, so the refreshed labels reflect
                // the server's step and round.
                OnSuccessGetUserRecord(responseJSONNode);
                RefreshSetup();
                done = true;
            },
            (www, apiError) =>
            {
                done = true;
                // An expired event sends the player back to the summon page once the alert is
                // closed. Any other error just shows the server's message.
                if (apiError.code == APIErrorCode._OPENING_TIME_EXPIRED)
                {
                    Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("11024_OPENING_TIME_EXPIRED"), callback: () =>
                    {
                        MainSceneController.Instance.SwitchRootView(() =>
                        {
                            MainSceneController.Instance.OnClick_PageSummon();
                        });
                    });
                }
                else
                {
                    Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message);
                }
                Utility.hideHalfLoadingIndicator();

            }, updatedObj =>
            {
                // The third callback receives a partial user update. It also releases the wait
                // loop.
                Utility.hideHalfLoadingIndicator();
                //server respond does not include the entire user object, hence handle manually
                done = true;
                if (updatedObj["item"] != null && MainGameController.RunningGame.playerInfo.itemDict.ContainsKey("4001006"))
                {
                    // The update payload is written to item "4001006" when that entry exists.
                    MainGameController.RunningGame.playerInfo.itemDict["4001006"].ItemQTY = updatedObj["item"].AsInt;
                }

            }, 10.0f);

        while (!done)
        {
            yield return new WaitForEndOfFrame();
        }
    }

    private Hashtable GetRecordParam()
    {
        Hashtable hash = new Hashtable();
        hash.Add("event_id", Gachadata.eventid);
        return hash;
    }

    /// <summary>
    /// Each field is copied only when the key is present, so a missing key leaves the previous
    /// value, such as the record's initial default, in place.
    /// </summary>
    private void OnSuccessGetUserRecord(JSONNode node)
    {
        // The indicator shown here is closed at the end of RefreshSetup, which the success
        // callback calls right after this method.
        Utility.showLoadingIndicator();
        if (node["user_id"] != null)
        {
            userRecord.userId = (string)node["user_id"];
        }
        if (node["event_id"] != null)
        {
            userRecord.event_id = node["event_id"].AsInt;
        }
        if (node["round"] != null)
        {
            userRecord.round = node["round"].AsInt;
        }
        if (node["current_step"] != null)
        {
            userRecord.current_step = node["current_step"].AsInt;
        }
        
    }

    /// <summary>
    /// Builds the summon body: event_id, the current step's step_id, and asset_cost as a
    /// one-element array holding that step's cost type as an int, its asset id and its amount. At
    /// step 2, all three cost fields come from StepSettingDataList[1].
    /// </summary>
    private Hashtable GetSummonParam()
    {
        Hashtable hash = new Hashtable();
        hash.Add("event_id", Gachadata.eventid);
        JSONArray array = new JSONArray();
        JSONNode node = JSON.Parse("{}");
        node["asset_type"].AsInt = (int)Gachadata.StepSettingDataList[userRecord.current_step-1].cost.RewardType;
        node["asset_id"] = Gachadata.StepSettingDataList[userRecord.current_step - 1].cost.AssetId;
        node["value"].AsInt = Gachadata.StepSettingDataList[userRecord.current_step - 1].cost.Value;

        array.Add(node);
        hash.Add("asset_cost", array);
        hash.Add("step_id", Gachadata.StepSettingDataList[userRecord.current_step - 1].stepid);
        return hash;
    }

    void OnConfirmSummonClick()
    {
        // Back handling is cleared and the collider disabled, so a second tap cannot send another
        // request while this one is pending. The error path turns the button back on through
        // ResetSummonBtn.
        backButtonHandler = null;
        summonBtn.GetComponent<BoxCollider>().enabled = false;

        // A copy is taken before the request goes out, so the result page gets the pet map as it
        // stood before this draw's response.
        petMap = new Dictionary<string, string>(MainGameController.RunningGame.playerInfo.PetIdMap);

        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
        Utility.showLoadingIndicator();
        APIRequest request = new APIRequest(APIPath.StepDownGaChaSummonPet, NetworkHandler.HTTP_METHOD_POST, GetSummonParam());
        request.dontShowError = true;
        APIRequester.Instance.SendAPIRequestWithResponse(
            request,
            responseJSONNode =>
            {
                // On success the whole draw is handled in onSuccessDrawCallback. The button
                // collider stays off until RefreshSetup runs from the result page's close
                // callback.
                onSuccessDrawCallback(responseJSONNode);
            },
            (www, apiError) =>
            {
                //show simple pop up instead of retrying request (otherwise ok to user won't be too meaningful)
                if (apiError.code == APIErrorCode._OPENING_TIME_EXPIRED)
                {
                    Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("11024_OPENING_TIME_EXPIRED"), callback:() =>
                    {
                        MainSceneController.Instance.SwitchRootView( ()=>
                        {
                            MainSceneController.Instance.OnClick_PageSummon();
                        });
                    });
                }
                else
                {
                    Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message);
                }
                Utility.hideHalfLoadingIndicator();
                ResetSummonBtn();
            }, updatedObj =>
            {
                Utility.hideHalfLoadingIndicator();
                //server respond does not include the entire user object, hence handle manually
                if (updatedObj["item"] != null && MainGameController.RunningGame.playerInfo.itemDict.ContainsKey("4001006"))
                {
                    // The update payload's item count overwrites item "4001006" only when that
                    // entry already exists in the player's items.
                    MainGameController.RunningGame.playerInfo.itemDict["4001006"].ItemQTY = updatedObj["item"].AsInt;
                }
            }, 10.0f);
    }

    void onSuccessDrawCallback(JSONNode node)
    {
        Utility.showLoadingIndicator();
        //update countdown
        if (MainSceneController.Instance != null)
        {
            MainSceneController.Instance.CountDownFreeDraw();
        }

        int gemSpend = 0;
        int itemSpend = 0;

        // The spend type and amount are read from the first entry of the response's cost array.
        RewardType spendType = (RewardType)node["cost"].AsArray[0]["asset_type"].AsInt;
        int spendQty = node["cost"].AsArray[0]["value"].AsInt;

        if (spendType == RewardType.Gem)
        {
            gemSpend = spendQty;
        }
        else if (spendType == RewardType.Item)
        {
            itemSpend = spendQty;
        }
        NM.ScheduleFreeDraw();
        Utility.hideHalfLoadingIndicator();


        // Stored so the new current_step and round from this response take effect only after the
        // result page closes.
        _nodeData = node;

        JSONArray rewardList = node["rewards"].AsArray;

        // The bonus list of the step just drawn is rebuilt on each draw, step bonuses first and
        // then event bonuses. When both arrays are empty it stays empty and no bonus popup
        // appears.
        Gachadata.StepSettingDataList[userRecord.current_step - 1].bonusRewardList.Clear();

        if ((node["step_bonus_rewards"] != null && node["step_bonus_rewards"].AsArray.Count > 0)
            || (node["event_bonus_rewards"] != null && node["event_bonus_rewards"].AsArray.Count > 0))
        {
            foreach(JSONNode bonusReward in node["step_bonus_rewards"].AsArray)
            {
                RewardData reward = new RewardData();
                reward.AssetId = bonusReward["asset_id"];
                reward.Value = bonusReward["value"].AsInt;
                reward.RewardType = (RewardType)bonusReward["asset_type"].AsInt;
                Gachadata.StepSettingDataList[userRecord.current_step - 1].bonusRewardList.Add(reward);
            }
            foreach (JSONNode bonusReward in node["event_bonus_rewards"].AsArray)
            {
                RewardData reward = new RewardData();
                reward.AssetId = bonusReward["asset_id"];
                reward.Value = bonusReward["value"].AsInt;
                reward.RewardType = (RewardType)bonusReward["asset_type"].AsInt;
                Gachadata.StepSettingDataList[userRecord.current_step - 1].bonusRewardList.Add(reward);
            }
        }

        string[] assetIds;
        {
            int size = rewardList.Count;
            assetIds = new string[size];

            for (int i = 0; i < size; i++)
            {
                RewardData reward = new RewardData(rewardList[i]);
                assetIds[i] = reward.AssetId; 
            }
        }
        

        // The raw reward array goes on to the result page. Step advancement waits for that page's
        // close callback.
        PlayResultAnimation(rewardList);
        return;
    }

    public void PlayResultAnimation(JSONArray rewardList)
    {
        // Back navigation is locked while the result page plays. The close callback shows the back
        // button again.
        MainSceneController.Instance.blockBackButton = true;
        NavBar.Instance.navBackButton.DirectMoveOut();

        //create reward data list
        List<RewardData> rewards = new List<RewardData>();
        foreach (JSONNode node in rewardList)
        {
            RewardData reward = new RewardData(node);
            // Rewards without an asset id are dropped before the list reaches the result page.
            if (!String.IsNullOrEmpty(reward.AssetId))
            {
                rewards.Add(reward);
            }
        }

        //create and push result page
        int sortordernum = ContentPanel.sortingOrder;
        // This page's sorting order is saved and set to 0 while the result page is on top. It is
        // restored in the close callback.
        ContentPanel.sortingOrder = 0;

        GachaResultPage page = Instantiate(_summonResultPrefab).GetComponent<GachaResultPage>();
        // The pre-draw pet map snapshot is handed to the result page.
        page.petMap = petMap;
        NavBar.Instance.SetUIMode(NavBar.NavBarMode._6FullScreen);
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page);

        page.isStepGachaEvent = true;

        // Runs when the result page is done. It restores this page, shows any bonus, then advances
        // the record and refreshes.
        page.ShowRewards(rewards, () =>
        {
            ContentPanel.sortingOrder = sortordernum;

            //set back button state
            summonAnimationGo = null;

            NavBar.Instance.navBackButton.Visible();
            NavBar.Instance.navBackButton.eventTrigger.GetComponent<BoxCollider>().enabled = true;


            // The bonus check reads the list at current_step - 1 before current_step is replaced
            // below. Swapping these steps would look up the next step's list instead of the one
            // just drawn.
            didAppear();
            Resources.UnloadUnusedAssets();
            //Show bonus popup
            if (Gachadata.StepSettingDataList[userRecord.current_step - 1].bonusRewardList.Count > 0)
            {
                ShowResultBonusPopup();
            }
            if (_nodeData["current_step"] != null)
            {
                // The new step and round from the draw response replace the record only now.
                // RefreshSetup then highlights the next step, or switches to the finished state
                // once current_step passes totalStep.
                userRecord.current_step = _nodeData["current_step"].AsInt;
            }
            if(_nodeData["round"] != null)
            {
                userRecord.round = _nodeData["round"].AsInt;
            }

            RefreshSetup();
            NavBar.Instance.navBackButton.DirectMoveIn();
        });

        Utility.hideHalfLoadingIndicator();
    }

    void ShowResultBonusPopup()
    {
        // The bonus rewards are handed over only when the opened popup carries a GachaBoxPopup
        // component.
        GameObject popup = CommonMethod.ShowPopUpPage(_summonResultPopup);
        if (popup.GetComponent<GachaBoxPopup>() != null)
        {
            GachaBoxPopup p = popup.GetComponent<GachaBoxPopup>();
            p.InitPage();
            p.SetRewards(Gachadata.StepSettingDataList[userRecord.current_step - 1].bonusRewardList, false);
           
        }

        MainSceneController.ActivateMainScene(true);
    }

    public void OnClickBuyTicket()
    {
        // Looks up a shop entry that sells the current step's cost asset.
        RewardData summonCost = Gachadata.StepSettingDataList[userRecord.current_step - 1].cost;
        PurchaseItem purchaseItem = PurchaseItemManager.FindPurchaseItem(summonCost.AssetId);

        if (purchaseItem != null)
        {
            // The maximum buyable count is gems divided by the unit price, rounded down: 250 gems
            // at 100 each allows 2.
            Utility.ShowMultiPurchaseDialog(purchaseItem.purchaseItemCost.RewardType
                , purchaseItem.purchaseItemCost.Value
                , purchaseItem.purchaseItem
                , MainGameController.RunningGame.playerInfo.GemsAmount / purchaseItem.purchaseItemCost.Value
                , (amount) =>
                {
                    StartCoroutine(PurchaseItemManager.BuyPurchaseItem(amount, purchaseItem.purchaseItem, purchaseItem.purchaseItemCost, () =>
                    {
                        // Refreshing after the purchase updates the shown balance and the red or
                        // normal cost colours.
                        RefreshSetup();
                    }));
                });
        }
        else
        {
            // With no matching purchase entry, a gem cost opens the shop page unless the shop is
            // already current. Any other cost type does nothing.
            if (summonCost.RewardType == RewardType.Gem)
            {
                if (MainSceneController.Instance.currentPage != MenuPageEnum.Shop)
                    MainSceneController.Instance.OnClick_PageShop();
            }
        }
    }
}
