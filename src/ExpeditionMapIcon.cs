/*
 * Shows the time left on the player's current expedition as a map icon and handles a tap on it.
 * Start saves the player's level, AP and friend limit, fetches the expedition's battle for its
 * stage number and name, and starts a once-per-second countdown against the server clock. A tap
 * while time remains reloads the expedition record and opens a status popup. A tap after the end
 * time claims the expedition and opens a result page. On that page the rewards are split into
 * experience, coins and item rewards, and confirming the page clears the record and destroys both
 * the page and this icon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class ExpeditionMapIcon : MonoBehaviour
{
	public delegate void ExpeditionIconDelegate();

    /// <summary>
    /// Called when the status popup closes; it is invoked with no null check, so it must be
    /// assigned before a popup can open.
    /// </summary>
    public ExpeditionIconDelegate ExpeditonIconControl;
    public UILabel TimeLabel;
    public GameObject ExpeditionResultPrefab;

    /// <summary>
    /// It stays null until the battle request succeeds, and consumers then skip the stage labels or
    /// receive null.
    /// </summary>
    private GameEngine_Battle.BattleObject battleObj;

    private long FinishTime;



    /// <summary>
    /// These values are saved before any claim, so the result page can compare the old stats with
    /// the values after the reward.
    /// </summary>
    public int oldLevel;
    public int oldAP;
    public int oldCurrentAP;
    public int oldFD;


    // Use this for initialization
    void Start()
    {
        FinishTime = MainGameController.RunningGame.playerInfo.ExpeditionRecord.endTime;
        OldLvData();
        FindBattle();

        StartCountDown();
    }

    // Update is called once per frame
    void Update()
    {

    }
    public void OldLvData()
    {
        oldLevel = MainGameController.RunningGame.playerInfo.Level;
        oldAP = MainGameController.RunningGame.playerInfo.APMaxLimit;
        oldCurrentAP = MainGameController.RunningGame.playerInfo.APAmount;
        oldFD = MainGameController.RunningGame.playerInfo.FriendLimit;
    }

    /// <summary>
    /// It sends a request only while no battle is cached; an error response is ignored, so the next
    /// call tries again.
    /// </summary>
    public void FindBattle()
    {
        if (battleObj == null)
        {
            Hashtable args = new Hashtable();
            args.Add("battle_id", MainGameController.RunningGame.playerInfo.ExpeditionRecord.battleID);

            APIRequest requestFindBattle = new APIRequest(APIPath.GetBattleObj, NetworkHandler.HTTP_METHOD_GET, args);
            APIRequester.Instance.SendAPIRequestWithResponse(requestFindBattle, (SimpleJSON.JSONNode battleResponseJSONNode) =>
            {
                if (battleResponseJSONNode["battle"] != null)
                {

                    battleObj = new GameEngine_Battle.BattleObject(battleResponseJSONNode["battle"]);
                }


            }, (WWW www, APIError apiError) => {}, null, 10.0f, false);
        }
    }

	public void PopUpExpedition()
	{
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        // The battle fetch is asynchronous, so the popup opened below may still receive a null
        // battle.
        FindBattle();
        if (FinishTime > GameTime.Instance.ServerUnixForCountDown)
        {
            // The decision rests on the local FinishTime, but the server record has the final say
            // just below.
            APIRequest _request = new APIRequest(APIPath.GetExpeditionRecord, NetworkHandler.HTTP_METHOD_GET);;
            Utility.showLoadingIndicator(false, 0.5f);
            APIRequester.Instance.SendAPIRequestWithResponse(_request, (SimpleJSON.JSONNode responseJSONNode) =>
            {
                Utility.hideHalfLoadingIndicator();
                if (responseJSONNode["expedition_record"] != null)
                {
                    JSONNode expeditionData = responseJSONNode["expedition_record"];
                    ExpeditionData data = new ExpeditionData(expeditionData);

                    // If the server already counts the expedition as finished, the tap does
                    // nothing and no popup opens.
                    if (data.status == ExpeditionStatus.FINISHED)
                    {
                        return;
                    }

					GameObject statusContainer = ((GameObject)Resources.Load("Prefabs/Pages UI/Expedition/ExpeditionStatusPopupPage")).ShowPopUpPage();
					if (statusContainer.GetComponent<ExpeditionStatusPopupPage>() != null)
					{
						ExpeditionStatusPopupPage controller = statusContainer.GetComponent<ExpeditionStatusPopupPage>();
                        controller.SetBattle(battleObj);
                        controller.SetupExpedition(data);
						controller.onCloseDelegate = () =>
						{
							ExpeditonIconControl();
						};
					}
                }
            }, (WWW www, APIError apiError) => { Utility.hideHalfLoadingIndicator(); }, null, 10.0f, false);

        }
        else
        {
            NavBar.Instance.navTopBar.expeditonLevelUp = true;
            APIRequest _requestClaim = new APIRequest(APIPath.ClaimExpedition, NetworkHandler.HTTP_METHOD_GET);
            Utility.showLoadingIndicator(false, 0.5f);
            // The claim response goes straight to ShowExpeditonResult, which reads reward_list and
            // user_add_exp from it.
            APIRequester.Instance.SendAPIRequestWithResponse(_requestClaim, (SimpleJSON.JSONNode responseJSONNode) =>
            {
                // Result
                NM.ScheduleExpeditonCancel();
                Utility.hideHalfLoadingIndicator();
                ShowExpeditonResult(responseJSONNode);
                
            }, (WWW www, APIError apiError) => { Utility.hideHalfLoadingIndicator(); }, null, 10.0f, false);
        }
	}

    
    #region Countdown related
    private IEnumerator ICountdown;
    private WaitForSeconds CountDownDelay;
    private void StartCountDown()
    {
        if (ICountdown == null)
        {
            ICountdown = StartCountDownCR();
        }
        StartCoroutine(ICountdown);
    }

    private IEnumerator StartCountDownCR()
    {
        // Like the cell countdown, the loop continues while FinishTime is positive and normally
        // ends through StopCountDown.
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

    public void UpdateCountDownText()
    {

        System.TimeSpan timespan = System.TimeSpan.FromSeconds(FinishTime - GameTime.Instance.ServerUnixForCountDown);

        // Hours, minutes and seconds are always shown; 3725 seconds gives 01:02:05.
        TimeLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timespan.Hours, timespan.Minutes, timespan.Seconds);

        if (timespan.TotalSeconds <= 0)
        {   
            // Once the end time is reached, the digits are replaced by the localized finish text
            // and ticking stops.
            TimeLabel.text = Localization.Get("finish") + "!";
            StopCountDown();
        }
    }

    /// <summary>
    /// This takes the end time from the player record again and redraws the label at once; it does
    /// not restart a stopped countdown.
    /// </summary>
    public void UpdateFinishTime()
    {
        FinishTime = MainGameController.RunningGame.playerInfo.ExpeditionRecord.endTime;
        UpdateCountDownText();
    }
    #endregion

    /// <summary>
    /// The nested map returned by ConvertJsonToRewardData is flattened into one list in enumeration
    /// order, and a missing key yields an empty list.
    /// </summary>
    public List<RewardData> SetAllReward(SimpleJSON.JSONNode responseNode, string key = "reward_list")
    {
        List<RewardData> result = new List<RewardData>();

        if (responseNode[key] != null)
        {
            Dictionary<int, Dictionary<string, RewardData>> tmpResult = Utility.ConvertJsonToRewardData(responseNode[key]);

            foreach (KeyValuePair<int, Dictionary<string, RewardData>> dic in tmpResult)
            {
                foreach (KeyValuePair<string, RewardData> rewards in dic.Value)
                {
                    result.Add(rewards.Value);
                }
            }
        }

        return result;
    }

    public void ShowExpeditonResult(SimpleJSON.JSONNode responseObject)
    {
        // The back button stays blocked until OnConfirmed runs, so the page can only be left
        // through its confirm action.
        MainSceneController.Instance.blockBackButton = true;

        GameObject resultPage = GameObject.Instantiate(ExpeditionResultPrefab);
        resultPage.transform.parent = MainSceneController.Instance._controllerContainer.transform.parent;
        resultPage.transform.localScale = Vector3.one;
        // A z of -60 places the page in front of the main controller container that shares its
        // parent.
        resultPage.transform.localPosition = new Vector3(0, 0, -60);

        List<RewardData> tmpRewards = new List<RewardData>();
        tmpRewards = SetAllReward(responseObject, "reward_list");

        int AddingExpValue = 0;
        int AddingCoinValue = 0;

        List<RewardData> rewards = new List<RewardData>();
        // Experience and coin rewards are summed rather than listed; for example, experience
        // rewards of 50 and 30 become an AddExpValue of 80, while every other type is kept as an
        // item reward.
        foreach (RewardData reward in tmpRewards)
        {
            if (reward.RewardType == RewardType.AccExp)
            {
                AddingExpValue += reward.Value;
            }
            else if (reward.RewardType == RewardType.Coins)
            {
                AddingCoinValue += reward.Value;
            }
            else
            {
                rewards.Add(reward);
            }
        }

        ExpeditonResultPage controller = resultPage.GetComponent<ExpeditonResultPage>();
        if (battleObj != null)
        {
            controller.StageNumberLabel.text = battleObj.BattleNumber;
            controller.StageNameLabel.text = battleObj.BattleName;
        }
        controller.rewards = rewards;
        controller.oldAP = oldAP;
        controller.oldCurrentAP = oldCurrentAP;
        controller.oldFD = oldFD;
        controller.oldLevel = oldLevel;
        controller.AddExpValue = AddingExpValue;
        controller.AddCoinValue = AddingCoinValue;
        // The raw user_add_exp node is handed to the page unparsed.
        controller.UserRankUpNode = responseObject["user_add_exp"];

        // Clearing the expedition record marks the expedition as claimed, and destroying
        // gameObject also removes this icon from the map.
        controller.OnConfirmed = () =>
        {
            MainSceneController.Instance.blockBackButton = false;
            MainGameController.RunningGame.playerInfo.ExpeditionRecord = null;

            Destroy(resultPage);
            Destroy(gameObject);
        };
    }
}
