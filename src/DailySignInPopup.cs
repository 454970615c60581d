/*
 * Shows a daily sign-in calendar and lets the player claim today's reward through an API request,
 * then a final reward once every day has been claimed. importSigninData builds one cell per
 * reward, works out each day's state from the record string and sets the starting stage. Each
 * press of the claim button, or each attempt to close, moves through the stages.
 * beforeNormalReward sends the request and animates today's cells, beforeFinalReward animates the
 * final cells, and afterReward lets the popup close. The cells are kept in two lists so that the
 * day being claimed and the final row can be animated as groups.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using SimpleJSON;

public class DailySignInPopup : PopupPageContainer
{
    protected enum GetRewardStage
    {
        beforeNormalReward,
        beforeFinalReward,
        afterReward,
    }

    public ImageFromFile banner;
    [SerializeField]
    private GameObject dailyRewardIconPrefab;
    [SerializeField]
    private UIGrid grid;
    [SerializeField]
    private GameObject getRewardAnimationPrefab;

    /// <summary>
    /// Holds one inner list per day, in the order of signinData.normalRewards, so
    /// currentRewardsDayIndex picks out the cells of the day to claim.
    /// </summary>
    private List<List<DailyRewardController>> normal_RewardControllerList = new List<List<DailyRewardController>>();
    private List<DailyRewardController> final_RewardControllerList = new List<DailyRewardController>();

    private SignInEventData signinData;
    /// <summary>
    /// Zero-based index of the claimable day. It has meaning only when importSigninData put the
    /// popup in beforeNormalReward.
    /// </summary>
    private int currentRewardsDayIndex;
    private GetRewardStage stage;

    public UIScrollView scrollView;
    float viewPosY;
    float viewOffY;

    protected override void Start()
    {
        base.Start();
        PagesManager.RecycleFinger();
    }

    void OnDestroy()
    {
        banner.Unload();
    }

    protected override IEnumerator openPopup()
    {
        banner.LoadTex();
        return base.openPopup();
    }

    public void OnClick_GetDaily()
    {
        if (stage == GetRewardStage.beforeNormalReward)
        {
            // Guards against a day index beyond the rows that were built. If the check fails, the
            // press does nothing and the stage stays as it is.
            if (normal_RewardControllerList.Count > currentRewardsDayIndex)
            {
                List<DailyRewardController> rewardList = normal_RewardControllerList[currentRewardsDayIndex];
                //player get reward
                //player reward receive update
                Hashtable sendData = new Hashtable();
                sendData.Add("group_id", signinData.signInGroup);
                APIRequest loginRequest = new APIRequest(APIPath.SiginGetReward, NetworkHandler.HTTP_METHOD_POST, sendData);
                Utility.showLoadingIndicator();
                APIRequester.Instance.SendAPIRequestWithResponse(loginRequest, responseJSONNode =>
                {
                    Debug.Log("Yeah... sign in reward work fine");
                    Utility.hideHalfLoadingIndicator();
                    int rewardIndex = 0;
                    foreach (DailyRewardController dailyReward in rewardList)
                    {
                        // Cells of the claimed day start 0.2 s apart, each with its own particle
                        // at normal scale. With three rewards, the last one starts at 0.4 s.
                        float delay = 0.2f * rewardIndex;
                        StartCoroutine(dailyReward.playGetReward(DailyRewardController.CellMode.owned, true, delay));
                        StartCoroutine(playGetAnimation(delay, dailyReward.transform, Vector3.one));
                        ++rewardIndex;
                    }
                    
                    // The stage is set before the response is read. A response without
                    // sign_in_reward still ends the flow, and the next close then shuts the popup.
                    stage = GetRewardStage.afterReward;

                    if (responseJSONNode["sign_in_reward"] != null)
                    {
                        if (responseJSONNode["sign_in_reward"][signinData.ID] != null)
                        {
                            if (responseJSONNode["sign_in_reward"][signinData.ID]["final_reward"] != null)
                            {
                                // Final cells become claimable 0.2 s apart, and the message
                                // follows one step after the last of them. With two final rewards,
                                // the cells start at 0 and 0.2 s and the message at 0.6 s.
                                float delay = 0.2f;     //delay between animation
                                int allRewardCount = 0;
                                //final reward controller set owned
                                foreach (DailyRewardController dailyReward in final_RewardControllerList)
                                {
                                    StartCoroutine(dailyReward.playGetReward(DailyRewardController.CellMode.toGet, true, delay * allRewardCount));
                                    ++allRewardCount;
                                }
                                
                                stage = GetRewardStage.beforeFinalReward;
                                if (signinData.beforeFinalReward.Count > 0)
                                    StartCoroutine(changeMessageWithAnimation(signinData.beforeFinalReward[0], delay * (allRewardCount + 1)));
                            }
                            else
                            {
                                stage = GetRewardStage.afterReward;
                                if (signinData.afterReward.Count > 0)
                                    StartCoroutine(changeMessageWithAnimation(signinData.afterReward[0], 0.5f));
                            }

                            // When a record exists, it takes the response's update_time, or the
                            // current server time if that value is missing or fails to parse. It
                            // also takes the new count string.
                            SignInRecord record = MainGameController.RunningGame.playerInfo.playerDailySignInRecord;
                            JSONNode updateNode = null;
                            if (record != null)
                            {
                                updateNode = responseJSONNode["sign_in_reward"][signinData.ID]["update_time"];
                                if (updateNode != null)
                                {
                                    if (!DateTime.TryParse(updateNode.Value, out record.updateTime))
                                        record.updateTime = GameTime.Instance.ServerTime;
                                }
                                else
                                    record.updateTime = GameTime.Instance.ServerTime;
                            }

                            JSONNode countNode = responseJSONNode["sign_in_reward"][signinData.ID]["count"];
                            if (record != null && countNode != null)
                                record.count = countNode.Value;

                            MainSceneController.GetMails();
                        }
                        else
                            CheckTutorialFingerBeforeClose();
                    }
                }, (www, apiError) =>
                {
                    // On failure only the indicator is hidden. The stage is still
                    // beforeNormalReward, so the next press or close sends the request again.
                    Debug.Log("[sign in reward fail]!!!!!");
                    Utility.hideHalfLoadingIndicator();
                });
            }
        }
        else if (stage == GetRewardStage.beforeFinalReward)
        {
            // The stage is set first so that a second press during the animations falls through to
            // the afterReward branch instead of playing them again.
            stage = GetRewardStage.afterReward;

            int finalRewardIndex = 0;
            foreach (DailyRewardController dailyReward in final_RewardControllerList)
            {
                float delay = 0.2f * finalRewardIndex;
                StartCoroutine(dailyReward.playGetReward(DailyRewardController.CellMode.owned, true, delay));
                StartCoroutine(playGetAnimation(delay, dailyReward.transform, new Vector3(1.5f, 1.5f, 1.5f))); 	 			
                ++finalRewardIndex;
            }
            SoundManger.PlaySound(SoundManger.SoundEffectType.func_dailyReward_clear);
            if (signinData.afterReward.Count > 0)
                StartCoroutine(changeMessageWithAnimation(signinData.afterReward[0], (finalRewardIndex + 1) * 0.2f));
        }
        else if (stage == GetRewardStage.afterReward)
        {
            CheckTutorialFingerBeforeClose();
        }
    }

    public override void OnClose()
    {        
        // The popup does not close until the flow reaches afterReward, and each close attempt acts
        // as a claim press instead. When a day has a final reward and each step finishes in time,
        // it takes three attempts: the request, the final claim, then the close.
        if (stage == GetRewardStage.afterReward)
            base.OnClose();
        else
            OnClick_GetDaily();
    }

    void CheckTutorialFingerBeforeClose()
    {
        MainPageController mp = GetComponentInParent<MainPageController>();
        if(mp != null)
        {
            mp.CheckTutorialFinger();
        }

        MainSceneController.CheckTutorialFingerBottomBar();
    }

    protected IEnumerator playGetAnimation(float delay, Transform parent, Vector3 scale)
    {
        yield return new WaitForSeconds(delay);

        // The particle is parented to the cell at its centre and drawn 1000 sorting orders above
        // this popup's panel, so it shows over the grid.
        GameObject particle = GameObject.Instantiate(getRewardAnimationPrefab) as GameObject;
        particle.transform.parent = parent;
        particle.transform.localScale = scale;
        particle.transform.localPosition = Vector3.zero;
        Utility.ResetRenderOrder(particle, GetComponent<UIPanel>().sortingOrder + 1000, true);
        SkeletonAnimation skeletonAnimation = particle.GetComponentInChildren<SkeletonAnimation>();
        // The particle is destroyed after 4 s only when it carries a SkeletonAnimation. Its play
        // animation runs once, without looping.
        if (skeletonAnimation != null)
        {
            skeletonAnimation.state.SetAnimation(0, "play", false);
            Destroy(particle, 4.0f);
        }
    }

    protected IEnumerator changeMessageWithAnimation(string msg, float delay)
    {
        yield return new WaitForSeconds(delay);
    }

    /// <summary>
    /// count holds one character per past day, read as a digit and cast to CellMode. The day just
    /// after the end of the string is the candidate for today's claim.
    /// </summary>
    public void importSigninData(SignInEventData signinData, string count)
    {
        this.signinData = signinData;
        // The stage starts at afterReward and moves to beforeNormalReward only when a claimable
        // day is found, so an event with nothing to claim can be closed at once.
        stage = GetRewardStage.afterReward;
        int dayCount = 1;
        char[] characterArray = count.ToCharArray();

        //toget animation index
        int toGetIndex = 0;
        // isClear stays true only while every built normal cell is owned. It decides whether the
        // final row is shown as owned or plain.
        bool isClear = true;

        foreach (List<RewardData> rewardList in signinData.normalRewards)
        {
            int mode = (int)DailyRewardController.CellMode.normal;
            // Example with count "110" and five days: days 1 and 2 are owned and day 3 is missed.
            // Day 4 is toGet if the record allows signing now and normal otherwise, and day 5 is
            // normal.
            if (dayCount - 1 < characterArray.Length)
                mode = (int)char.GetNumericValue(characterArray[dayCount - 1]);
            else if (dayCount - 1 == characterArray.Length)
            {
                SignInRecord record = MainGameController.RunningGame.playerInfo.playerDailySignInRecord;
                if (record != null)
                {
                    if (record.canSign(GameTime.Instance.ServerTime))
                    {
                        currentRewardsDayIndex = dayCount - 1;
                        mode = (int)DailyRewardController.CellMode.toGet;
                        stage = GetRewardStage.beforeNormalReward;
                    }
                    else
                        mode = (int)DailyRewardController.CellMode.normal;
                    
                }
                else
                {
                    mode = (int)DailyRewardController.CellMode.normal;
                }
            }
            else
                mode = (int)DailyRewardController.CellMode.normal;

            
            List<DailyRewardController> dailyRewardGroup = new List<DailyRewardController>();
            foreach(RewardData reward in rewardList)
            {
                GameObject dailyRewardGO = GameObject.Instantiate(dailyRewardIconPrefab) as GameObject;
                dailyRewardGO.transform.parent = grid.transform;
                dailyRewardGO.transform.localScale = Vector3.one; 
                DailyRewardController dailyRewardCtrl = dailyRewardGO.GetComponent<DailyRewardController>();
                if (dailyRewardCtrl != null)
                {
                    DailyRewardController.CellMode dailySignInCellMode = (DailyRewardController.CellMode)mode;
                    if(dailySignInCellMode != DailyRewardController.CellMode.owned)
                        isClear = false;

                    // Only claimable cells get a start delay, 0.2 s for each earlier claimable
                    // cell, added to the cell's own 0.5 s wait in Start.
                    float delay = 0; 
                    if(dailySignInCellMode == DailyRewardController.CellMode.toGet)
                    {
                        delay = 0.2f * toGetIndex;
                        ++toGetIndex;
                    }
                    dailyRewardCtrl.importRewardData(reward, dayCount, signinData.finalRewardDescription, false, dailySignInCellMode, delay);
                    dailyRewardGroup.Add(dailyRewardCtrl);
					Utility.AddRenderOrder(dailyRewardGO, grid.GetComponent<UIWidget>().depth, true);
				}
                else
                {
                    // A prefab instance without a DailyRewardController is discarded, so a day's
                    // list can hold fewer cells than it has rewards.
                    Destroy(dailyRewardGO);
                }
            }
            normal_RewardControllerList.Add(dailyRewardGroup);
            ++dayCount;
        }

        foreach (RewardData reward in signinData.finalRewards)
        {
            GameObject dailyRewardGO = GameObject.Instantiate(dailyRewardIconPrefab) as GameObject;
            dailyRewardGO.transform.parent = grid.transform;
            dailyRewardGO.transform.localScale = Vector3.one;
            DailyRewardController dailyRewardCtrl = dailyRewardGO.GetComponent<DailyRewardController>();
            if (dailyRewardCtrl != null)
            {
                // Final cells use dayCount, which is now one past the last day. They start owned
                // only when every normal cell is owned.
                dailyRewardCtrl.importRewardData(reward, dayCount, signinData.finalRewardDescription, true, isClear ? DailyRewardController.CellMode.owned : DailyRewardController.CellMode.normal);
                final_RewardControllerList.Add(dailyRewardCtrl);
				Utility.AddRenderOrder(dailyRewardGO, grid.GetComponent<UIWidget>().depth, true);
            }
            else
            {
                Destroy(dailyRewardGO);
            }
        }
        
        
        grid.Reposition();

        // Both values are set together: the panel moves down 15 while its clip offset moves up 15.
        // This keeps the clipping area in place and shifts the content beneath it.
        scrollView.transform.localPosition = new Vector3(0, -15, 0);
        scrollView.panel.clipOffset = new Vector2(0, 15);   

        scrollView.enabled = false;             //關閉scrollView，避免獎勵取得後的自動置中功能
    }
}
