/*
 * Runs one draw banner for one draw machine. SetupBanner loads the machine's settings from
 * ServerSettingManager, fills in the time label, the guarantee progress bar, the ticket toggles
 * and the costs, and subscribes to them. Each draw button sets drawType, checks that the player
 * can pay, and opens a confirm dialog whose confirm runs OnConfirmSummonClick; free draws skip the
 * dialog. OnConfirmSummonClick posts the body built by GetSummonParam. A success opens or reuses
 * the result page, and the update callback refreshes tickets and buttons. Every handler except
 * Awake reads _currentMachineData, so SetupBanner must run before any click or Refresh.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UniRx;
using LitJson;

/// <summary>
/// One banner per draw machine. SetupBanner binds it to a machine, and its reactive subscriptions
/// live in disposables, which are cleared when SetupBanner binds another machine and on destroy.
/// </summary>
public class GachaBanner : MonoBehaviour
{
    /// <summary>
    /// GetSummonParam maps these to the request. Ten sends type "ten" and the other two send
    /// "once". Free always sends cost_type 2; the other two send 0 or 1 depending on their ticket
    /// toggle.
    /// </summary>
    public enum DrawType
    {
        DrawTypeSingle = 0,
        DrawTypeTen = 1,
        DrawTypeFree = 2,
    }

    public ImageFromFile banner;

    public GachaCost btnOne;
    public UILabel btnOneDesc;
    public GachaCost btnTen;
    public UILabel btnTenDesc;

    public UILabel timePeriodLabel;

    // bottom bar
    public UILabel progressLabel;
    public UISprite progressBar;

    // top bar
    public GameObject topBar;

    /// <summary>
    /// Set by the click handlers just before the request is sent, and read by GetSummonParam when
    /// it builds the body.
    /// </summary>
    public DrawType drawType;
    private int _countdownRemainTime;
    private WaitForSeconds _countDownDelay;
    private IEnumerator ICountdown;
    /// <summary>
    /// Handle to the running one-second countdown timer. It is also added to disposables, so
    /// clearing them stops it too.
    /// </summary>
    private IDisposable CountDownDisposable;

    /// <summary>
    /// Starts at 0, and SetupBanner compares new ids against it. After a fallback it can hold a
    /// different id than the one that was passed in.
    /// </summary>
    private int _currentMachineID;
    /// <summary>
    /// Stays null until SetupBanner runs. Only UpdateDrawButtons and StartCountDown check it for
    /// null.
    /// </summary>
    private DataDrawMachine _currentMachineData;
    private JSONNode _nodeData;

    /// <summary>
    /// Holds the current machine's subscriptions. Clear disposes each one and leaves the composite
    /// usable for the next machine.
    /// </summary>
    private UniRx.CompositeDisposable disposables = new UniRx.CompositeDisposable();

    public UIToggleModule UseSingleTicket;
    public AssetIconModule SingleTicketIcon;

    public UIToggleModule UseTenTicket;
    public AssetIconModule TenTicketIcon;

    public UILabel SingleTicketQTY;
    public UILabel TenTicketQTY;

    public UIButton FreeGachaBtn;
    public UIButton GachaOneBtn;
    public UIButton GachaTenBtn;

    public UILabel FreeDrawCountDownLabel;

    /// <summary>
    /// Replaced on every SetupBanner call, even when the machine id is the same. It is invoked at
    /// the end of GoToGachaResultPage.
    /// </summary>
    private System.Action drawSuccessCallback;

    /// <summary>
    /// A copy of the player's PetIdMap, taken just before each draw request. It is handed to the
    /// result page only when that page is first created.
    /// </summary>
    public Dictionary<string, string> petMap;

    /// <summary>
    /// Created on the first successful draw and reused for every later draw.
    /// </summary>
    private GachaResultPage resultPage;

	#region Init
    /// <summary>
    /// The null checks let a banner prefab leave out any of the three buttons.
    /// </summary>
    public void Awake()
    {
        if (FreeGachaBtn != null)
        {
            FreeGachaBtn.onClick.Add(new EventDelegate(GachaFreeClicked));
        }

        if (GachaOneBtn != null)
        {
            GachaOneBtn.onClick.Add(new EventDelegate(GachaOneClicked));
        }

        if (GachaTenBtn != null)
        {
            GachaTenBtn.onClick.Add(new EventDelegate(GachaTenClicked));
        }

    }

    /// <summary>
    /// During the three listed tutorial steps, this points a forced finger at the dialog's confirm
    /// button. Every other step gets nothing.
    /// </summary>
    private void CheckTutorialOn(UIAlert alert)
    {
        TutorialStepID step = TutorialManager.CurrentTutorial.CurrentTutorialStep();
        PagesManager pm = MainGameController.RunningGame.pageManager;

        switch (step)
        {
            case TutorialStepID.IntroConversation:
            case TutorialStepID.PetSummon:
            case TutorialStepID.PetSummon2:
                pm.TutorialControl.ShowFingerOnTarget(alert.buttonConfirm.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, null, false, null);
                break;
        }
    }
    #endregion

    #region Public Interface

    /// <summary>
    /// Ticket counts are refreshed first. A toggle switched off for lack of tickets is then already
    /// off when the button costs are drawn.
    /// </summary>
    public void Refresh()
    {
        UpdateTicketCount();
        UpdateDrawButtons();
    }

    /// <summary>
    /// Example: a single draw with the ticket toggle on gives {id, type "once", cost_type 1, cost =
    /// SingleExtraCost.rawData}. A ten draw without tickets gives type "ten", cost_type 0 and
    /// MultiCost.rawData.
    /// </summary>
    private Hashtable GetSummonParam()
	{
		string single = "once";
        string multi = "ten";

        Hashtable ht = new Hashtable();
        ht.Add("id", _currentMachineID);

        if(drawType == DrawType.DrawTypeTen)
        {
            ht.Add("type", multi);
        }
        else
        {
            ht.Add("type", single);
        }

        switch (drawType)
        {
            case DrawType.DrawTypeSingle:
                if (UseSingleTicket.State.Value)
                {
                    ht.Add("cost_type", 1);
                    ht.Add("cost", _currentMachineData.SingleExtraCost.rawData);
                }
                else
                {
                    ht.Add("cost_type", 0);
                    ht.Add("cost", _currentMachineData.SingleCost.rawData);
                }
                break;

            case DrawType.DrawTypeTen:
                if (UseTenTicket.State.Value)
                {
                    ht.Add("cost_type", 1);
                    ht.Add("cost", _currentMachineData.MultiExtraCost.rawData);
                }
                else
                {
                    ht.Add("cost_type", 0);
                    ht.Add("cost", _currentMachineData.MultiCost.rawData);
                }
                break;
            
            case DrawType.DrawTypeFree:
                    ht.Add("cost_type", 2);
                    ht.Add("cost", string.Empty);
                break;
        }

		return ht;
	}
	#endregion

	#region Private

    /// <summary>
    /// The page is instantiated and pushed as a nav layer only once, and later draws reuse it. Each
    /// child of "rewards" becomes a RewardData in its original order, and every pet reward is
    /// logged to the activity stream. The guarantee record is updated only when the response
    /// carries one. The half loading indicator is then hidden, and finally the banner's callback
    /// runs.
    /// </summary>
    private void GoToGachaResultPage(JSONNode node)
    {
        if (resultPage == null)
        {
            GameObject gpResult = Instantiate(Resources.Load("Prefabs/PageControllers/SummonPage/New Summn/NewSummonEffect/GachaResultPage") as GameObject);
	        resultPage = gpResult.GetComponent<GachaResultPage>();
            resultPage.currentGachaBanner = this;
            resultPage.petMap = petMap;
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(resultPage, null, true);
        }

        List<RewardData> rewards = node["rewards"].AsArray.Childs.Select((x) => new RewardData(x)).ToList();
        resultPage.ShowRewards(rewards);
        rewards.ForEach((r)=>
        {
            if(r.RewardType == RewardType.Pet)
            {
                UserActivityStream.Instance.SummonPet("Gacha", r.AssetId);
            }
        });

        if (node["guarantee_record"] != null)
        {
            GachaManager.Instance.GetRecordOf(_currentMachineID).Update(node["guarantee_record"]);
        }

        Utility.hideHalfLoadingIndicator();

        if (drawSuccessCallback != null)
        {
            drawSuccessCallback();
        }
    }


	#region Callback

    /// <summary>
    /// Shows the loading indicator and switches the nav bar to full screen before the result page
    /// is built. GoToGachaResultPage hides the indicator again.
    /// </summary>
    private void onSuccessDrawCallback(JSONNode node)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        NavBar.Instance.SetUIMode(NavBar.NavBarMode._6FullScreen, false);
        GoToGachaResultPage(node);
    }

    /// <summary>
    /// Used with one second from the update callback, so the buttons are redrawn a moment after the
    /// ticket counts change.
    /// </summary>
    IEnumerator DelayUpdateDrawButtons (float seconds)
    {
        yield return new WaitForSeconds (seconds);
            UpdateDrawButtons ();
    }

    /// <summary>
    /// Dialog cancel. This turns the SSR effect back on; the click handlers switch it off before
    /// they show the dialog.
    /// </summary>
    public void OnConfirmSummonCancle()
    {
        if (resultPage != null)
        {
            resultPage.ShowSSREffect(true);
        }
    }

    /// <summary>
    /// petMap is copied before sending. dontShowError keeps the request from showing its own error
    /// UI, so the error callback shows its own alert here. The call takes three callbacks: success,
    /// error and update.
    /// </summary>
    public void OnConfirmSummonClick()
    {
        PlayerData pd = MainGameController.RunningGame.playerInfo;
        petMap = new Dictionary<string, string>(pd.PetIdMap);
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
        Utility.showLoadingIndicator(false, 0.5f);

        APIRequest request = new APIRequest(APIPath.SummonPet, NetworkHandler.HTTP_METHOD_POST, GetSummonParam());
        request.dontShowError = true;

        APIRequester.Instance.SendAPIRequestWithResponse(request,
            (responseJSONNode) =>
            {
                onSuccessDrawCallback(responseJSONNode);
            },
            (www, apiError) =>
            {
                // When the opening time has expired, the alert's close action switches the root
                // view and then reopens the summon page. Any other error shows the server's
                // message.
                if(apiError.code == APIErrorCode._OPENING_TIME_EXPIRED)
                {
                    Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("11024_OPENING_TIME_EXPIRED"), string.Empty, () => 
                    {
                        MainSceneController.Instance.SwitchRootView(()=> 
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
            },
            (updatedObj) =>
            {
                // The update callback hides the indicator and writes the returned item amount into
                // the player data. Only after that does it recount tickets and redraw the buttons.
                Utility.hideHalfLoadingIndicator();
                // The update is written to "4001006" only when that entry is in itemDict.
                if(updatedObj["item"] != null && MainGameController.RunningGame.playerInfo.itemDict.ContainsKey("4001006"))
                {
                    MainGameController.RunningGame.playerInfo.itemDict["4001006"].ItemQTY = updatedObj["item"].AsInt;
                }
                UpdateTicketCount();
                StartCoroutine(DelayUpdateDrawButtons(1));
            });

        // This runs as soon as the request is sent, without waiting for any response, so the
        // tutorial advances on success and failure alike.
        UpdateTutorial();
    }

    /// <summary>
    /// IntroConversation moves through DrawPet to PetSummon, in that order. PetSummon moves to
    /// PetSummon2. Every other step is left alone.
    /// </summary>
    private void UpdateTutorial()
    {
        TutorialStepID step = TutorialManager.CurrentTutorial.CurrentTutorialStep();
        switch(step)
        {
            case TutorialStepID.IntroConversation:
                TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.DrawPet);
                TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.PetSummon);
                break;
            
            case TutorialStepID.PetSummon:
                TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.PetSummon2);
                break;
        }
    }
    #endregion
    #endregion 
    #region UI Control

    /// <summary>
    /// Shows how many tickets the player owns and forces a toggle off when its count is 0 or below.
    /// Turning a toggle off fires its SetupBanner subscription, which shows the normal cost again.
    /// When the machine has no ten-draw ticket, the ten toggle is hidden instead.
    /// </summary>
    private void UpdateTicketCount()
    {
        var data = MainGameController.RunningGame.playerInfo;

        var singleTicketId = _currentMachineData.SingleExtraCost != null ? _currentMachineData.SingleExtraCost.AssetId : string.Empty;
        var hadSingleTicket = data.itemDict.ContainsKey(singleTicketId) ? data.itemDict[singleTicketId].ItemQTY : 0;
        SingleTicketQTY.text = (data.itemDict.ContainsKey(singleTicketId) ? data.itemDict[singleTicketId].ItemQTY : 0).ToString();
        if(hadSingleTicket <= 0)
        {
            UseSingleTicket.State.Value = false;
        }

        if (_currentMachineData.MultiExtraCost != null)
        {
            var multiTicketId = _currentMachineData.MultiExtraCost.AssetId;
            var hadMultiTicket = data.itemDict.ContainsKey(multiTicketId) ? data.itemDict[multiTicketId].ItemQTY : 0;
            if (hadMultiTicket <= 0)
            {
                UseTenTicket.State.Value = false;
            }

            TenTicketQTY.text = (data.itemDict.ContainsKey(multiTicketId) ? data.itemDict[multiTicketId].ItemQTY : 0).ToString();
        }
        else
        {
            UseTenTicket.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// If both the machine and the player allow a free draw, the free button replaces the single
    /// button. Otherwise the countdown restarts and the single button shows the ticket cost or the
    /// normal cost, following its toggle. The ten button's cost is updated only when CanMultiDraw
    /// is set.
    /// </summary>
    private void UpdateDrawButtons()
    {
        if (_currentMachineData != null)
        {
            if (_currentMachineData.CanFreeDraw && MainGameController.RunningGame.playerInfo.CanFreeDraw)
            {
                FreeGachaBtn.gameObject.SetActive(true);
                GachaOneBtn.gameObject.SetActive(false);
            }
            else
            {
                // Returns early and hides the label when the machine has no free draw. Otherwise
                // it replaces any running timer.
                StartCountDown();

                GachaOneBtn.gameObject.SetActive(true);
                FreeGachaBtn.gameObject.SetActive(false);
                if(UseSingleTicket.State.Value)
                {
                    btnOne.ShowCost(_currentMachineData.SingleExtraCost);
                }
                else
                {
                    btnOne.ShowCost(_currentMachineData.SingleCost);
                }
            }

            if (_currentMachineData.CanMultiDraw)
            {
                if(UseTenTicket.State.Value)
                {
                    btnTen.ShowCost(_currentMachineData.MultiExtraCost);
                }
                else
                {
                    btnTen.ShowCost(_currentMachineData.MultiCost);
                }
            }
        }
    }

    public int GetCurrentMachineId()
    {
        return _currentMachineID;
    }
    #endregion

	#region Handle SubMachine

    public void SetupBanner(int machineId, System.Action drawCallback)
    {
        drawSuccessCallback = drawCallback;

        // Everything past this check, including clearing and renewing the subscriptions, runs only
        // when the id differs from the current one. The field starts at 0. A repeat call with the
        // same id keeps the subscriptions and only swaps the callback.
        if (_currentMachineID != machineId)
        {
            disposables.Clear ();

            _currentMachineID = machineId;

            // An unknown id falls back to the key that FirstKey returns. The stored id then
            // differs from the argument, so a later call with the same unknown id passes the check
            // again and rebuilds everything.
            if (!ServerSettingManager.Instance.dict_GachaSettings.ContainsKey (_currentMachineID) )
            {
                _currentMachineID = ServerSettingManager.Instance.dict_GachaSettings.FirstKey(0);
            }
            _currentMachineData = ServerSettingManager.Instance.dict_GachaSettings[_currentMachineID];
            if (_currentMachineData.timeslot != null)
            {
                var period = _currentMachineData.timeslot.GetNext();
                // The label is shown only for a next period with a non-default type for which
                // inTime(0) is true. In every other case it is hidden.
                if (period.type != default(PlayerData.Timeslot.PeriodType) && period.inTime(0))
                {
                    timePeriodLabel.text = Utility.TimeSlotString(period.from) + " - " + Utility.TimeSlotString(period.to);
                }
                else
                {
                    timePeriodLabel.gameObject.SetActive(false);
                }
            }
            else
            {
                timePeriodLabel.gameObject.SetActive(false);
            }

        // These run before the toggle subscriptions exist. UniRx ReactiveProperty subscriptions
        // emit the current value at once, so each subscriber below then draws its cost for the
        // toggle state left here.
        UpdateTicketCount();
        UpdateDrawButtons();

        var record = GachaManager.Instance.GetRecordOf (_currentMachineID);
        // A requirement of 0 hides the bar, so the division below never runs with 0. Example:
        // point 30 of 100 gives fill 0.3 and "30/100". Point 150 gives fill clamped to 1 with
        // "150/100".
        if (_currentMachineData.guaranteePointRequire == 0)
        {
            topBar.SetActive (false);
        }
        else
        {
            record.point
                .Subscribe (x =>
            {
                progressBar.fillAmount = Mathf.Clamp01 ((float)x / (float)_currentMachineData.guaranteePointRequire);
                progressLabel.text = x + "/" + _currentMachineData.guaranteePointRequire;
            })
                .AddTo (disposables);
        }

        // Turning the toggle on with too few tickets sets it back to false. That re-enters this
        // subscriber, which then shows the normal single cost.
        UseSingleTicket.State.Subscribe((useTicket)=> 
        {
            if (useTicket && _currentMachineData.SingleExtraCost != null)
            {                
                if (MainGameController.RunningGame.playerInfo.HasEnoughAsset(_currentMachineData.SingleExtraCost))
                {
                    btnOne.ShowCost(_currentMachineData.SingleExtraCost);
                }
                else {
                    this.UseSingleTicket.State.Value = false;
                }
            } else
            {
                btnOne.ShowCost(_currentMachineData.SingleCost);
            }
        })
        .AddTo (disposables);

        this.UseTenTicket.State.Subscribe((useTicket) =>
        {
            if (useTicket && _currentMachineData.MultiExtraCost != null)
            {
                if (MainGameController.RunningGame.playerInfo.HasEnoughAsset(_currentMachineData.MultiExtraCost))
                {
                    btnTen.ShowCost(_currentMachineData.MultiExtraCost);
                } else
                {
                    this.UseTenTicket.State.Value = false;
                }
            }
            else
            {
                btnTen.ShowCost(_currentMachineData.MultiCost);
            }
        })
        .AddTo (disposables);

            // A toggle is visible only when the machine has a ticket cost. It starts switched on
            // when the player already holds enough tickets.
            UseSingleTicket.gameObject.SetActive(_currentMachineData.SingleExtraCost != null);
            if (_currentMachineData.SingleExtraCost != null)
            {
                SingleTicketIcon.SetAsset(_currentMachineData.SingleExtraCost.RewardType, _currentMachineData.SingleExtraCost.AssetId);
                if (MainGameController.RunningGame.playerInfo.HasEnoughAsset(_currentMachineData.SingleExtraCost))
                {
                    this.UseSingleTicket.State.Value = true;
                }
            }

            UseTenTicket.gameObject.SetActive(_currentMachineData.MultiExtraCost != null);
            if (_currentMachineData.MultiExtraCost != null)
            {
                TenTicketIcon.SetAsset(_currentMachineData.MultiExtraCost.RewardType, _currentMachineData.MultiExtraCost.AssetId);
                if (MainGameController.RunningGame.playerInfo.HasEnoughAsset(_currentMachineData.MultiExtraCost))
                {
                    this.UseTenTicket.State.Value = true;
                }
            }          
        }
    }

    /// <summary>
    /// CheckNewDayRelogin returning true aborts the click. A free draw is sent straight away, with
    /// no confirm dialog, and only while both the machine and the player allow it.
    /// </summary>
    public void GachaFreeClicked()
    {
        if (MainSceneController.Instance.CheckNewDayRelogin(false))
        {
            return;
        }

        drawType = DrawType.DrawTypeFree;
        if (_currentMachineData.CanFreeDraw && MainGameController.RunningGame.playerInfo.CanFreeDraw)
        {
            OnConfirmSummonClick();
        }
    }

    /// <summary>
    /// Sets drawType before any checks. When a free draw is available, it clears btnOne's asset
    /// type and sends at once, still as a single draw. GetSummonParam then uses the single ticket
    /// or the normal cost.
    /// </summary>
    public void GachaOneClicked()
    {
        if (MainSceneController.Instance.CheckNewDayRelogin(false))
        {
            return;
        }

        drawType = DrawType.DrawTypeSingle;
        if (_currentMachineData.CanFreeDraw && MainGameController.RunningGame.playerInfo.CanFreeDraw)
        {
            btnOne.AssetType = RewardType.NONE;
            OnConfirmSummonClick();
        }
        else
        {
            RewardData cost;
            if(UseSingleTicket.State.Value)
            {
                cost = _currentMachineData.SingleExtraCost;
            }
            else
            {
                cost = _currentMachineData.SingleCost;
            }

            // Too little gold shows a plain notice. Too few gems offers the gem shop. Any other
            // cost type returns without a message.
            if (!MainGameController.RunningGame.playerInfo.HasEnoughAsset(cost))
            {
                if (cost.RewardType == RewardType.Gold)
                {
                    Utility.ShowConfirmDialog(Localization.Get("CoinNoEnoughTitle"), Localization.Get("CoinNoEnoughMessage"), delegate { }, null, false, false);
                }
                else if (cost.RewardType == RewardType.Gem)
                {
                    Utility.ShowConfirmDialog(Localization.Get("GemNoEnoughTitle"), Localization.Get("GemNoEnoughAndAskMessage"),
                        delegate { Utility.ShowGemShopDialog(false); }, null, true, false);
                }
                return;
            }

            // The SSR effect stays off while the dialog is open. OnConfirmSummonCancle turns it
            // back on.
            if (resultPage != null)
            {
                resultPage.ShowSSREffect(false);
            }

            var alert = Utility.ShowConfirmPurchaseDialog(Localization.Get("popup_summon_confirm"), Localization.Get("summon"), cost.RewardType, cost.Value, cost.AssetId, OnConfirmSummonClick, OnConfirmSummonCancle, true, string.Empty);
            CheckTutorialOn(alert);
        } 
    }

    /// <summary>
    /// Has no free-draw path and no tutorial finger. drawType changes only after the asset check
    /// passes.
    /// </summary>
    public void GachaTenClicked()
    {
        if (MainSceneController.Instance.CheckNewDayRelogin(false))
        {
            return;
        }

        RewardData cost;
        if (UseTenTicket.State.Value)
        {
            cost = _currentMachineData.MultiExtraCost;
        }
        else
        {
            cost = _currentMachineData.MultiCost;
        }

        if (!MainGameController.RunningGame.playerInfo.HasEnoughAsset(cost))
        {
            if (cost.RewardType == RewardType.Gold)
            {
                Utility.ShowConfirmDialog(Localization.Get("CoinNoEnoughTitle"), Localization.Get("CoinNoEnoughMessage"), delegate { }, null, false, false);
            }
            else if (cost.RewardType == RewardType.Gem)
            {
                Utility.ShowConfirmDialog(Localization.Get("GemNoEnoughTitle"), Localization.Get("GemNoEnoughAndAskMessage"),
                    delegate { Utility.ShowGemShopDialog(false); }, null, true, false);
            }
            return;
        }

        drawType = DrawType.DrawTypeTen;

        if (resultPage != null)
        {
            resultPage.ShowSSREffect(false);
        }

        Utility.ShowConfirmPurchaseDialog(Localization.Get("popup_summon_confirm"), Localization.Get("summon"), cost.RewardType, cost.Value, cost.AssetId, OnConfirmSummonClick, OnConfirmSummonCancle, true, string.Empty);    
    }
	#endregion

	#region GachaGuarantee
	public void OpenGachaInfo()
    {
        Utility.ShowScrollAlertMessageBox(Localization.Get("summonContent"), _currentMachineData.Description, string.Empty, null, NGUIText.Alignment.Left, true);
    }

    /// <summary>
    /// There are three outcomes. If the reward is VIP-only and the progression setting disables it,
    /// the VIP notice appears. If points are below the requirement, the currency notice appears.
    /// Otherwise the reward is claimed. The description key adds the machine id to the text, so id
    /// 12 gives "guaranteeRewardDescription12".
    /// </summary>
    public void OnTrestureBoxClicked()
    {
        PlayerData pd = MainGameController.RunningGame.playerInfo;
        ProgressionSetting setting = pd.GetCurrentProgressionSetting();

        if (this._currentMachineData.guaranteeRewardVipOnly && setting.gachaponGuaranteeRewardEnabled == 0)
        {
            Utility.ShowScrollAlertMessageBox(Localization.Get("guaranteeReward_vip"), Localization.Get("guaranteeRewardDescription" + this._currentMachineID), string.Empty, null, NGUIText.Alignment.Left, false);
        }
        else if (GachaManager.Instance.GetRecordOf(_currentMachineID).point.Value < _currentMachineData.guaranteePointRequire)
        {
            Utility.ShowScrollAlertMessageBox(Localization.Get("guaranteeReward_currency"), Localization.Get("guaranteeRewardDescription" + this._currentMachineID), string.Empty, null, NGUIText.Alignment.Left, false);
        }
        else
        {   
            // CatchIgnore drops a failed claim without a message. Tying the subscription to
            // disposables ends it when the machine changes or the banner is destroyed.
            GachaManager.Instance.ClaimGuaranteeReward(this._currentMachineID)
                .CatchIgnore()
                .Subscribe ((RewardData[] rewards) => 
                {
                    Utility.ShowRewardListPopup(rewards, false);
                })
                .AddTo (this.disposables);
        }
    }

    #endregion GachaGuarantee

    public void StartCountDown()
    {
        if (_currentMachineData == null || !_currentMachineData.CanFreeDraw)
        {
            FreeDrawCountDownLabel.enabled = false;
            return;
        }        

        if (CountDownDisposable != null)
        {
            CountDownDisposable.Dispose();
            CountDownDisposable = null;
        }

        // A due time of 0 with a period of 1 second ticks once right away and then once every
        // second. Disposing the old timer first keeps only one timer running.
        this.CountDownDisposable = Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1)).Subscribe(s =>
        {
            updateCountDownText();
        }).AddTo (disposables);
    }

    /// <summary>
    /// Once a free draw is available, the timer is stopped and UpdateDrawButtons shows the free
    /// button. That path does not call StartCountDown, so the timer is not restarted.
    /// </summary>
    private void updateCountDownText()
    {
        PlayerData data = MainGameController.RunningGame.playerInfo;

        if (data.CanFreeDraw)
        {
            FreeDrawCountDownLabel.enabled = false;
            if (CountDownDisposable != null)
            {
                CountDownDisposable.Dispose();
                CountDownDisposable = null;
            }

            UpdateDrawButtons();
        }
        else {
            if (!FreeDrawCountDownLabel.isActiveAndEnabled)
            {
                FreeDrawCountDownLabel.enabled = true;
            }

            // Remaining seconds until the next free draw, truncated to int. Example: 3725 gives a
            // TimeSpan shown as "01:02:05", which replaces "@time" in the localized text.
            _countdownRemainTime = (int)(data.NextFreeDraw - GameTime.Instance.ServerUnixForCountDown);

            System.TimeSpan t = TimeSpan.FromSeconds(_countdownRemainTime);

            FreeDrawCountDownLabel.text = Localization.Get("FreeDrawCount").Replace("@time", t.ToString());
        }
    }

    /// <summary>
    /// Disposes all remaining subscriptions, including the countdown timer and any pending claim.
    /// </summary>
    void OnDestroy()
    {
        if (disposables != null)
        {
            disposables.Clear();
        }
    }
}
