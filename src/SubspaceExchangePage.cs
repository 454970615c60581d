/*
 * Drives the event exchange screen. It reads the draw costs, step rewards and pool rewards from
 * SubspaceManager's cached setting and user record, builds two icon grids from them, and enables
 * the draw and next-pool buttons from the remaining counts. A draw runs OnRollClick, then a
 * purchase confirm, then OnConfirmSummonClick, which posts to the server, replaces the cached user
 * record and shows the reward popup. Closing that popup rebuilds the grids with SetData and then
 * runs CheckNextPool, which can lead to NextStep, where both setting and record are replaced and
 * rebuilt. The totals and canNextStep that SetData sets are read by these later steps, so SetData
 * must run before them.
 */
using LitJson;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;

public class SubspaceExchangePage : PageControllerBase
{
    public ImageFromFile backgroundLoader;
    public UIPanel infoBtnPanel;
    public AssetIconModule tokenIcon;
    public UILabel tokenQtyLabel;
    public UILabel collectionRewardTitleLabel;
    public UIGrid collectionRewardGrid;
    public UILabel randomRewardTitleLabel;
    public UIGrid randomRewardGrid;
    public UIButton rollOneBtn;
    public AssetIconModule rollOneCostIcon;
    public UILabel rollOneCostQtyLabel;
    public UILabel rollOneCostLabel;
    public UIButton rollTenBtn;
    public AssetIconModule rollTenCostIcon;
    public UILabel rollTenCostQtyLabel;
    public UILabel rollTenCostLabel;
    public UIButton resetButton;
    public UILabel questBtnLabel;
    public UILabel exchangeBtnLabel;

    private int eventId;

    /// <summary>
    /// Sum of what is still drawable across all pool entries, recomputed by SetData; zero together
    /// with a non-zero totalRewardQty means the pool is exhausted.
    /// </summary>
    private int totalRemainRewardQty = 0;
    private int totalRewardQty = 0;
    /// <summary>
    /// True when the main pool reward has no copies left; it gates both OnClickResetBtn and
    /// NextStep.
    /// </summary>
    private bool canNextStep;
    /// <summary>
    /// The main pool entry's reward, kept so CheckNextPool can spot it among drawn rewards.
    /// </summary>
    private RewardData mainReward;
    private Dictionary<string, string> petMap = new Dictionary<string, string>();

    /// <summary>
    /// Both references are also written back to SubspaceManager.Instance whenever the server
    /// returns new data, so the page and the manager share the same objects.
    /// </summary>
    private SubspaceGachaSetting gachaSetting;
    private UserSubspaceGachaRecord userGachaRecord;

    public override void pageSignature()
    {
        signature = PageSignature.SubspaceExchangePage;
    }

    public override void TitleBarAfterIn()
    {
        base.TitleBarAfterIn();
        infoBtnPanel.gameObject.SetActive(true);
        NavBar.Instance.navTitleBar.leftBtn.btnLabel.text = Localization.Get("shop");
        NavBar.Instance.navTitleBar.leftBtn.shouldShow = true;
        NavBar.Instance.navTitleBar.leftBtn.SetActive(true);
        // Clearing the listeners first keeps repeated title-bar entries from stacking several shop
        // handlers on the same button.
        NavBar.Instance.navTitleBar.leftBtn.onClick.RemoveAllListeners();
        NavBar.Instance.navTitleBar.leftBtn.onClick.AddListener(delegate ()
        {
            OnClickShopBtn();
        });
    }

    public override void Start()
    {
        base.Start();
        infoBtnPanel.sortingOrder = 101;
        Title = Localization.Get("SubspaceExchageTitle");
        backgroundLoader.LoadTex("/subspace/bg/Subspace_main_bg_01");

        questBtnLabel.text = Localization.Get("SubspaceCollectionRewardTitle");
        randomRewardTitleLabel.text = Localization.Get("SubspaceRandomRewardTitle");
        rollOneCostLabel.text = Localization.Get("SubspaceRoll1Button");
        rollTenCostLabel.text = Localization.Get("SubspaceRoll10Button");
        questBtnLabel.text = Localization.Get("SubspaceQuestButton");
        exchangeBtnLabel.text = Localization.Get("SubspaceStoryButton");

        eventId = SubspaceManager.CurrentSubspaceId();

        gachaSetting = SubspaceManager.Instance.gachaSetting;
        userGachaRecord = SubspaceManager.Instance.userGachaRecord;
        // SetData fills the totals that the exhausted-pool check below reads.
        SetData();
        if (totalRemainRewardQty == 0 && totalRewardQty != 0)
        {
            // The pool was already emptied before the page opened, so the next-pool prompt is
            // shown at once; the empty list means no main-reward match is tested.
            CheckNextPool(new List<RewardData>());
        }
    }

    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        base.willDisappear(isPageIn, nextPage);
        infoBtnPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Rebuilds both reward grids and all counters from gachaSetting and userGachaRecord. Both cost
    /// lists must be non-empty, since First() throws on an empty sequence.
    /// </summary>
    public void SetData()
    {
        RewardData cost1 = gachaSetting.drawOnceCost.First();
        RewardData cost2 = gachaSetting.drawTenCost.First();

        tokenIcon.SetAsset(cost1.RewardType, cost1.AssetId);

        rollOneCostIcon.SetAsset(cost1.RewardType, cost1.AssetId);
        rollTenCostIcon.SetAsset(cost2.RewardType, cost2.AssetId);

        int userItemQty = 0;
        // A player who has never owned the token has no entry, which is shown as 0.
        if (MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(cost1.AssetId))
        {
            userItemQty = MainGameController.RunningGame.playerInfo.itemDict[cost1.AssetId].ItemQTY;
        }
        tokenQtyLabel.text = userItemQty.ToString();
        rollOneCostQtyLabel.text = cost1.Value.ToString();
        rollTenCostQtyLabel.text = cost2.Value.ToString();

        // Counters are reset before each rebuild so that repeated calls do not accumulate.
        totalRemainRewardQty = 0;
        totalRewardQty = 0;
        canNextStep = false;

        collectionRewardGrid.RemoveAllChild();
        // Step rewards are looked up by the strings "1" to Count; for example a Count of 3 reads
        // keys "1", "2" and "3", and each must exist.
        for (var i = 1; i <= gachaSetting.stepRewards.Count; ++i)
        {
            var go = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab") as GameObject);
            go.transform.parent = collectionRewardGrid.transform;
            go.transform.Reset();
            go.transform.localScale = new Vector3(0.75f, 0.75f, 1f);

            RewardIconController icon = go.GetComponent<RewardIconController>();
            icon.SetupRewardData(gachaSetting.stepRewards[i.ToString()].First());
            icon.SetRewardOrderIcon(i);

            // Steps with no record yet are shown as not claimable.
            if (userGachaRecord.stepRewardRecord.ContainsKey(i.ToString()))
            {
                icon.SetGetIcon(userGachaRecord.stepRewardRecord[i.ToString()]);
            } else
            {
                icon.SetGetIcon(SubspaceStepRewardStatus.cannotClaim);
            }    
            // Tapping a step icon goes to OnClickClaimStepReward, which acts only on claimable
            // steps.
            icon._iconClicked = OnClickClaimStepReward;
            // Turns off the inner pet icon's collider so it takes no taps.
            icon.petIcon.GetComponent<BoxCollider>().enabled = false;
        }

        collectionRewardGrid.Reposition();

        randomRewardGrid.RemoveAllChild();
        foreach (var reward in gachaSetting.poolRewards)
        {
            var go = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab") as GameObject);
            go.transform.parent = randomRewardGrid.transform;
            go.transform.Reset();
            go.transform.localScale = new Vector3(0.9f, 0.9f, 1f);

            RewardIconController icon = go.GetComponent<RewardIconController>();
            icon.SetupRewardData(reward.reward);

            var remainQty = reward.limit;
            totalRewardQty += reward.limit;
            if (userGachaRecord.drawedRecord.ContainsKey(reward.id) )
            {
                // Remaining equals the limit minus what the user has drawn; for example, a limit
                // of 5 with 3 drawn leaves 2.
                remainQty =  (reward.limit - userGachaRecord.drawedRecord[reward.id].Value);
            }
            totalRemainRewardQty += remainQty;
            icon.setRemainQty(remainQty, reward.limit, reward.isMainReward);

            // If several entries are flagged main, the last one processed decides mainReward and
            // canNextStep; if none is flagged, canNextStep stays false.
            if (reward.isMainReward)
            {
                mainReward = reward.reward;
                canNextStep = remainQty <= 0;
            }
        }
        randomRewardGrid.Reposition();

        rollOneBtn.isEnabled = totalRemainRewardQty > 0;
        // The ten-draw needs at least 10 left; with 9 remaining, only the single draw stays
        // enabled.
        rollTenBtn.isEnabled = totalRemainRewardQty > 9;

        resetButton.isEnabled = canNextStep;
    }

    public void OnClickShopBtn()
    {
        // An id of -1 means the event has ended. This guard, repeated in each handler, alerts and
        // then backs out of the page.
        if (SubspaceManager.CurrentSubspaceId() == -1)
        {
            Utility.ShowAlertMessageBox(Localization.Get("Notice"), Localization.Format("EventIsEnd"), string.Empty, pageManager.OnBackButtonTapped);
            return;
        }

        RewardData cost1 = gachaSetting.drawOnceCost.First();
        var go = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/SubspaceEvent/SubspaceShopPopup") as GameObject, false);
        var page = go.GetComponent<SubspaceShopPopup>();
        page.eventId = SubspaceManager.CurrentSubspaceId();
        page.eventItemType = RewardType.Item;
        page.eventItemId = cost1.AssetId;
        page.gemPackages = SubspaceManager.GetGemPackage();
        page.goldPackages = SubspaceManager.GetNutakuGoldPackage();
        // After the shop closes, only the token count is refreshed, because purchases can change
        // it.
        page.onCloseDelegate = delegate
        {
            int userItemQty = 0;
            if (MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(cost1.AssetId))
            {
                userItemQty = MainGameController.RunningGame.playerInfo.itemDict[cost1.AssetId].ItemQTY;
            }
            tokenQtyLabel.text = userItemQty.ToString();
        };
    }

    public void OnClickInfoBtn()
    {
        if (SubspaceManager.CurrentSubspaceId() == -1)
        {
            Utility.ShowAlertMessageBox(Localization.Get("Notice"), Localization.Format("EventIsEnd"), string.Empty, pageManager.OnBackButtonTapped);
            return;
        }

        CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/SubspaceEvent/SubspaceGuidePopup") as GameObject, false);
    }

    public void OnClickGachaInfoBtn()
    {
        if (SubspaceManager.CurrentSubspaceId() == -1)
        {
            Utility.ShowAlertMessageBox(Localization.Get("Notice"), Localization.Format("EventIsEnd"), string.Empty, pageManager.OnBackButtonTapped);
            return;
        }

        Utility.ShowScrollAlertMessageBox(Localization.Get("SubspaceExchangeInfoTitle"), Localization.Get("SubspaceExchangeInfoContent"), string.Empty, null, NGUIText.Alignment.Left, false);
    }

    public void OnClickClaimStepReward(RewardIconController icon)
    {
        if (SubspaceManager.CurrentSubspaceId() == -1)
        {
            Utility.ShowAlertMessageBox(Localization.Get("Notice"), Localization.Format("EventIsEnd"), string.Empty, pageManager.OnBackButtonTapped);
            return;
        }

        var order = icon.GetRewardOrder();
        var stepId = order.ToString();
        // Only a step in the canClaim state sends a request; claimed or locked steps ignore the
        // tap.
        if (userGachaRecord.stepRewardRecord[stepId] != SubspaceStepRewardStatus.canClaim)
        {
            return;
        }

        Utility.showLoadingIndicator(false, 0.5f);

        Hashtable hashtable = new Hashtable();
        hashtable.Add("id", eventId);
        hashtable.Add("step_id", stepId);
        APIRequest request = new APIRequest(APIPath.SubspaceClaimGachaponStepReward, NetworkHandler.HTTP_METHOD_POST, hashtable);
        // Errors are not shown by the requester; the error callback below shows its own alerts.
        request.dontShowError = true;
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (JSONNode responseJSONNode)
        {
            // The step is marked claimed locally; the icon redraws when SetData runs after the
            // reward popup closes.
            userGachaRecord.stepRewardRecord[stepId] = SubspaceStepRewardStatus.claimed;

            ShowRewardPopup(responseJSONNode);
        }, delegate (WWW www, APIError apiError)
        {
            // An expired-event error sends the user back to the main page after the alert. Any
            // other error shows the server message. The loading indicator is hidden in both cases.
            if (apiError.code == APIErrorCode._OPENING_TIME_EXPIRED)
            {
                Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("11024_OPENING_TIME_EXPIRED"), string.Empty, delegate
                {
                    MainSceneController.Instance.SwitchRootView(delegate
                    {
                        MainSceneController.Instance.OnClick_PageMain();
                    });
                });
            }
            else
            {
                Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty, null);
            }

            Utility.hideHalfLoadingIndicator();
        }, null, 10f, false);
    }

    public void OnClickRollOneBtn()
    {
        OnRollClick(true);
    }

    public void OnClickRollTenBtn()
    {
        OnRollClick(false);
    }

    public void OnRollClick(bool drawOne)
    {
        if (SubspaceManager.CurrentSubspaceId() == -1)
        {
            Utility.ShowAlertMessageBox(Localization.Get("Notice"), Localization.Format("EventIsEnd"), string.Empty, pageManager.OnBackButtonTapped);
            return;
        }

        List<RewardData> costs = new List<RewardData>();
        if (drawOne)
        {
            costs = gachaSetting.drawOnceCost;
        } else
        {
            costs = gachaSetting.drawTenCost;
        }

        // Every cost entry is checked, not just the first one shown in the confirm dialog.
        foreach(RewardData cost in costs)
        {
            if (!MainGameController.RunningGame.playerInfo.HasEnoughAsset(cost))
            {
                PopupAlert.ShowAlertMessage(Localization.Get("InsufficientToken"), 2f, "ff0000", 10002);
                // After the red notice, the shop opens one second later. AddTo(this) ties the
                // timer to this component, so it is disposed if the page is destroyed first.
                Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(x =>
                {
                    OnClickShopBtn();
                    Utility.hideHalfLoadingIndicator();
                }).AddTo(this);
                return;
            }
        }   

        UIAlert confirmPurchaseDialog = Utility.ShowConfirmPurchaseDialog(Localization.Get("popup_summon_confirm"), Localization.Get("summon"), costs.First().RewardType, costs.First().Value, costs.First().AssetId, delegate
        {
            OnConfirmSummonClick(drawOne);
        });
    }

    public void OnConfirmSummonClick(bool drawOne)
    {
        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;

        // Takes a copy of the player's pet id map as it stands before the draw.
        petMap = new Dictionary<string, string>(playerInfo.PetIdMap);

        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);

        Utility.showLoadingIndicator(false, 0.5f);

        RewardData cost = drawOne ? gachaSetting.drawOnceCost.First() : gachaSetting.drawTenCost.First();
        JSONArray jSONArray = new JSONArray();
        JSONObject jSONObject = new JSONObject();
        jSONObject.AddField("asset_id", cost.AssetId);
        jSONObject.AddField("asset_type", (int)cost.RewardType);
        jSONObject.AddField("value", cost.Value);
        jSONArray.Add(JSONNode.Parse(jSONObject.ToString()));

        Hashtable hashtable = new Hashtable();
        hashtable.Add("type", !drawOne ? "ten" : "once");
        hashtable.Add("cost", jSONObject);
        hashtable.Add("id", eventId);
        hashtable.Add("cost_type", 0);
        hashtable.Add("step_id", gachaSetting.stepId);

        APIRequest request = new APIRequest(APIPath.SubspaceDrawGachapon, NetworkHandler.HTTP_METHOD_POST, hashtable);
        request.dontShowError = true;
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (JSONNode responseJSONNode)
        {
            // The server's user_info replaces the whole record, on the page and in the manager, so
            // that remaining counts come from the server.
            userGachaRecord = SubspaceManager.Instance.userGachaRecord = new UserSubspaceGachaRecord(responseJSONNode["user_info"]);
            ShowRewardPopup(responseJSONNode, true);
        }, delegate (WWW www, APIError apiError)
        {
            if (apiError.code == APIErrorCode._OPENING_TIME_EXPIRED)
            {
                Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("11024_OPENING_TIME_EXPIRED"), string.Empty, delegate
                {
                    MainSceneController.Instance.SwitchRootView(delegate
                    {
                        MainSceneController.Instance.OnClick_PageMain();
                    });
                });
            }
            else
            {
                Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty, null);
            }

            Utility.hideHalfLoadingIndicator();
        }, null, 10f, false);
    }

    private void ShowRewardPopup(JSONNode node, bool isDraw = false)
    {
        // Shared popup for both step claims and draws. isDraw tells the close handler whether to
        // run the next-pool check.
        GameObject popupGameObject = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/PageControllers/PetTablePage/GachaBoxPopup") as GameObject, false);

        if (popupGameObject != null)
        {
            // The loading indicator is hidden once the popup exists.
            Utility.hideHalfLoadingIndicator();
            List<RewardData> rewards = new List<RewardData>();
            // A missing rewards field gives an empty list.
            if (node["rewards"] != null)
            {
                foreach (JSONNode jSONNode in node["rewards"].AsArray)
                {
                    rewards.Add(new RewardData(jSONNode));
                }
            }
            GachaBoxPopup component = popupGameObject.GetComponent<GachaBoxPopup>();
            component.InitPage();
            component.SetRewards(rewards, true);
            component.onCloseDelegate = delegate ()
            {
                if (SubspaceManager.CurrentSubspaceId() == -1)
                {
                    Utility.ShowAlertMessageBox(Localization.Get("Notice"), Localization.Format("EventIsEnd"), string.Empty, pageManager.OnBackButtonTapped);
                    return;
                }

                // SetData must run before CheckNextPool so that the totals and canNextStep reflect
                // the record just received.
                SetData();
                if (isDraw)
                {
                    List<RewardData> results = node["rewards"].AsArray.Childs.Select(x => new RewardData(x)).ToList();
                    CheckNextPool(results);
                }
            };
        }
    }

    /// <summary>
    /// Two outcomes: if the pool is exhausted, an alert offers the next pool, and closing it calls
    /// NextStep. Otherwise, drawing the main reward leads to the next-pool confirm through
    /// OnClickResetBtn. A totalRewardQty of zero means no pool, which does not count as exhausted.
    /// </summary>
    public void CheckNextPool(List<RewardData> rewards)
    {
        if (totalRemainRewardQty == 0 && totalRewardQty != 0)
        {
            Utility.ShowAlertMessageBox(Localization.Get("SubspaceNextPoolTitle"), Localization.Get("SubspaceNextPoolMessage"), Localization.Get("close"), NextStep);
            return;
        }

        foreach (RewardData reward in rewards)
        {
            // A reward counts as the main reward only if type, asset id and value all match; the
            // loop stops at the first match.
            if (reward.RewardType == mainReward.RewardType 
                && reward.AssetId == mainReward.AssetId
                && reward.Value == mainReward.Value)
            {
                OnClickResetBtn();
                break;
            }
        }
    }

    public void OnClickResetBtn()
    {
        if (SubspaceManager.CurrentSubspaceId() == -1)
        {
            Utility.ShowAlertMessageBox(Localization.Get("Notice"), Localization.Format("EventIsEnd"), string.Empty, pageManager.OnBackButtonTapped);
            return;
        }

        if (!canNextStep)
        {
            return;
        }

        Utility.ShowConfirmDialog(Localization.Get("SubspaceNextPoolTitle"), Localization.Get("SubspaceNextPoolConfirm"), NextStep);
    }

    /// <summary>
    /// Advances to the next pool only when canNextStep is set. The server then returns a fresh
    /// setting and record, and the page is rebuilt from them.
    /// </summary>
    public void NextStep()
    {
        if (!canNextStep)
        {
            return;
        }

        Utility.showLoadingIndicator(false, 0.5f);
        Hashtable hashtable = new Hashtable();
        hashtable.Add("id", eventId);
        hashtable.Add("step_id", gachaSetting.stepId);
        APIRequest request = new APIRequest(APIPath.SubspaceNextGachaponStep, NetworkHandler.HTTP_METHOD_POST, hashtable);
        request.dontShowError = true;
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (JSONNode responseJSONNode)
        {
            // The totals still describe the old pool here, so the log records whether the pool was
            // fully drained or was advanced after the main reward came out. This must happen
            // before SetData resets the totals.
            if (totalRemainRewardQty == 0 && totalRewardQty != 0)
            {
                UserActivityStream.Instance.NextSubspaceGachaPool(eventId.ToString(), gachaSetting.stepId, true);
            }
            else
            {
                UserActivityStream.Instance.NextSubspaceGachaPool(eventId.ToString(), gachaSetting.stepId);
            }
            // Both the setting and the record are replaced together, so the next SetData works on
            // a matching pair.
            gachaSetting = SubspaceManager.Instance.gachaSetting = new SubspaceGachaSetting(responseJSONNode["gacha_setting"]);
            userGachaRecord = SubspaceManager.Instance.userGachaRecord = new UserSubspaceGachaRecord(responseJSONNode["user_info"]);
            SetData();
            Utility.hideHalfLoadingIndicator();
        }, delegate (WWW www, APIError apiError)
        {
            if (apiError.code == APIErrorCode._OPENING_TIME_EXPIRED)
            {
                Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("11024_OPENING_TIME_EXPIRED"), string.Empty, delegate
                {
                    MainSceneController.Instance.SwitchRootView(delegate
                    {
                        MainSceneController.Instance.OnClick_PageMain();
                    });
                });
            }
            else
            {
                Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty, null);
            }

            Utility.hideHalfLoadingIndicator();
        }, null, 10f, false);
    }

    public void OnClickQuestBtn()
    {
        if (SubspaceManager.CurrentSubspaceId() == -1)
        {
            Utility.ShowAlertMessageBox(Localization.Get("Notice"), Localization.Format("EventIsEnd"), string.Empty, pageManager.OnBackButtonTapped);
            return;
        }

        // The quest button simply returns to the previous page.
        MainGameController.RunningGame.pageManager.OnBackButtonTapped();
    }
}
