/*
 * Keeps progress and red-dot state for daily quests, achievements and event quests in step with
 * the server. Refresh and claim methods send API calls whose callbacks write into the running
 * game's player data, recompute flags in m_NotificationList, and then fire UpdateNotification so
 * the interface can redraw. UpdateActivity fires whenever the daily red dot is recomputed. Both
 * lists are indexed by the quest type's integer value, and the event flag sits at index 1.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System.Linq;
using System.Collections.Generic;
using System;

public class ManagerQuest
{
	/// <summary>
	/// Receives the activity points a claim added: the quest's Activity for normal quests and 0 for
	/// event quests.
	/// </summary>
	public ClaimRewardSuccessDelegate OnClaimRewardSuccss;
	/// <summary>
	/// Fired after a notification flag is recomputed, whether or not its value changed.
	/// </summary>
	public UpdateNotifiationDelegate UpdateNotification;
    /// <summary>
    /// Fired first in DailyQuestNotificationUpdate, before the daily flag is recomputed.
    /// </summary>
    public System.Action UpdateActivity;

	public delegate void ClaimRewardSuccessDelegate(int addPoint);
	public delegate void UpdateNotifiationDelegate ();

	/// <summary>
	/// One red-dot flag per quest category, read by (int)type; three entries are created up front
	/// so every index is valid.
	/// </summary>
	private List<bool> m_NotificationList;
    private List<string> m_ServerDataKeyList;
	private readonly string SERVER_DATA_KEY_DAILY = "daily_mission";
	private readonly string SERVER_DATA_KEY_ACHIEVEMENT = "achievement";
	private readonly string SERVER_DATA_KEY_EVENT = "event_achievement";

	public ManagerQuest ()
	{
		// Order matters: GetServerDataKey reads this list by (int)type, and index 1 holds the
		// event key, matching the flag RefreshEventQuestDataCallback writes.
		m_ServerDataKeyList = new List<string>(){
			SERVER_DATA_KEY_DAILY,
			SERVER_DATA_KEY_EVENT,
			SERVER_DATA_KEY_ACHIEVEMENT
		};

		m_NotificationList = new List<bool> ();
		for (int i = 0; i < 3; i++) {
			m_NotificationList.Add (false);
		}
	}

	/// <summary>
	/// 抓其類別任務資料
	/// </summary>
	/// <param name="type">任務類別</param>
	/// <returns></returns>
	private Dictionary<int, QuestData> GetQuestList (QuestSetting.QuestType type)
	{
		// Stays null when there is no player data or the type has no case, and callers then skip
		// that type.
		Dictionary<int, QuestData> questList = null;
		PlayerData player = MainGameController.RunningGame.playerInfo;
		if (player != null) {
			switch (type) {
			case QuestSetting.QuestType.Daily:
				questList = player.DailyQuestList;
				break;
			case QuestSetting.QuestType.Achievement:
				questList = player.AchievementList;
				break;
			}
		}
		return questList;
	}

	/// <summary>
	/// 抓 Server 回應資料對映 key
	/// </summary>
	/// <param name="type"></param>
	/// <returns></returns>
	private string GetServerDataKey (QuestSetting.QuestType type)
	{
		return m_ServerDataKeyList[(int)type];
	}

	/// <summary>
	/// 任務資料實例
	/// </summary>
	/// <value>The instance.</value>
	public static ManagerQuest Instance { 
		get { 
			// Not a separate singleton: each read resolves through the running game, so it follows
			// whichever game is running.
			return MainGameController.RunningGame.QuestManager; 
		}
	}

	/// <summary>
	/// 其任務是否有通知(正在顯示紅點)
	/// </summary>
	/// <param name="type">Type.</param>
	public bool HasTypeNotification (QuestSetting.QuestType type)
	{
		return m_NotificationList [(int)type];
	}

	/// <summary>
	/// 其任務是否有通知(正在顯示紅點)
	/// </summary>
	public bool HasNotification ()
	{
        //如果半裡程碑未解鎖直接返回false
        var blocker = MainGameController.RunningGame.dict_blockSysGuide;
        // A missing blocker table counts as locked, so the red dot stays hidden until the table
        // exists and no longer lists the reward system.
        if (blocker == null || blocker.ContainsKey(GameSystemBlocker.BlockedSystemType.RewardSystem))
            return false;

		foreach (bool have in m_NotificationList) {
			if (have) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// 任務清單
	/// </summary>
	/// <returns>The quest data.</returns>
	/// <param name="questType">Quest type.</param>
	public List<QuestData> GetQuestData (QuestSetting.QuestType questType)
	{
		// Builds a new list from the stored values, so adding to or removing from it leaves the
		// player's dictionaries unchanged.
		List<QuestData> questDataSet = new List<QuestData> ();
		switch (questType) {
		case QuestSetting.QuestType.Daily:
			foreach (var pair in MainGameController.RunningGame.playerInfo.DailyQuestList) {
				questDataSet.Add (pair.Value);	
			}
			break;

		case QuestSetting.QuestType.Achievement:
			foreach (var pair in MainGameController.RunningGame.playerInfo.AchievementList) {
				questDataSet.Add (pair.Value);	
			}
			break;
		}
		return questDataSet;
	}





	/// <summary>
	/// 刷新所有類別任務進度
	/// </summary>
	public void RefreshQuestData ()
	{
		string getURL = APIPath.AchievementData;
		// Both requests go out at once without waiting; they share one callback, which updates
		// only the categories whose keys the response carries.
		APIRequest.APICall (getURL, NetworkHandler.HTTP_METHOD_GET, null, RefreshQuestDataCallback, Utility.hideHalfLoadingIndicator, 10.0f, true);

		getURL = APIPath.DailyQuestData;
		APIRequest.APICall (getURL, NetworkHandler.HTTP_METHOD_GET, null, RefreshQuestDataCallback, Utility.hideHalfLoadingIndicator, 10.0f, true);

		UpdateEventQuestData ();

        UpdateDailyQuestActivity();

	}

	/// <summary>
	/// 刷新所有任務資料
	/// </summary>
	/// <returns>The quest data process.</returns>
	public IEnumerator RefreshQuestDataProcess ()
	{
        // Same sequence as RefreshQuestData, but each call waits for the previous one to finish,
        // and the indicator is shown again before every step.
        Utility.showLoadingIndicator(false, 0.5f);
		string getURL = APIPath.AchievementData;
		APIRequest.APICall (getURL, NetworkHandler.HTTP_METHOD_GET, null, RefreshQuestDataCallback, () => 
            {
                Utility.hideHalfLoadingIndicator();
            }, 10.0f, false);
		yield return APIRequester.WaitAPIFinish ();

        Utility.showLoadingIndicator(false, 0.5f);
		getURL = APIPath.DailyQuestData;
		APIRequest.APICall (getURL, NetworkHandler.HTTP_METHOD_GET, null, RefreshQuestDataCallback, () =>
            {
                Utility.hideHalfLoadingIndicator();
            }, 10.0f, false);
		yield return APIRequester.WaitAPIFinish ();

        Utility.showLoadingIndicator(false, 0.5f);
		UpdateEventQuestData ();
		yield return APIRequester.WaitAPIFinish ();

        Utility.showLoadingIndicator(false, 0.5f);
        UpdateDailyQuestActivity();
		yield return APIRequester.WaitAPIFinish ();

		Utility.hideHalfLoadingIndicator ();
	}

	/// <summary>
	/// Claims the quest.
	/// </summary>
	/// <param name="quest">Quest.</param>
	public void ClaimQuest (QuestData quest, Action successCallback)
	{
		Utility.showLoadingIndicator (false, 0.5f);

		//Request data
		Hashtable data = new Hashtable ();
		data.Add ("reward_id", quest.SettingID);
		// On success, event currency is added locally for immediate feedback; a reward asset with
		// no existing entry in eventPoints is skipped, not created.
		APIRequest.APICall (APIPath.ClaimQuestReward, NetworkHandler.HTTP_METHOD_POST, data, (response) => 
			{
				// 增加事件幣，用於畫面立即反饋
				UserEventShopData userEventShopData = MainGameController.RunningGame.userEventShopData;
				if (userEventShopData != null)
				{
					foreach (RewardData reward in quest.RewardList)
					{
						if (reward.RewardType == RewardType.EventCurrecny)
						{
							if (userEventShopData.eventPoints.ContainsKey(reward.AssetId))
							{
								userEventShopData.eventPoints[reward.AssetId] += reward.Value;
							}
						}
					}
				}

                // Runs before ClaimQuestCallback, so the caller learns of the claim before quest
                // data and red dots are rebuilt.
                successCallback();

                //Player data refresh over
                ClaimQuestCallback(quest, response);
			},
			()=>
			{
				// Only the failure path clears the page's claim-in-progress flag here.
				MissionMainPage.isClaimProcess = false;
				Utility.hideHalfLoadingIndicator ();
			},
			10.0f, false
        );
	}

    /// <summary>
    /// 刷新每日任務活動
    /// </summary>
    public void UpdateDailyQuestActivity(System.Action callBack = null)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        string getURL = APIPath.GetDailyQuestActivityReward;
        APIRequest.APICall(getURL, NetworkHandler.HTTP_METHOD_GET, null, (node) => 
            {
                // Replaces the stored activity data and recomputes the daily red dot before the
                // optional callback runs.
                RefreshDailyQuestActivityDataCallback(node);

                if (callBack != null)
                {
                    callBack();
                }
            }, 
            Utility.hideHalfLoadingIndicator,
            10.0f, true
        );
    }

	/// <summary>
	/// Update event quest data.
	/// </summary>
	public void UpdateEventQuestData (System.Action callBack = null)
	{
		Utility.showLoadingIndicator (false, 0.5f);
		string getURL = APIPath.EventQuestData;
		APIRequest.APICall (getURL, NetworkHandler.HTTP_METHOD_GET, null, (node) => 
			{
				// The optional callback runs only after the event list and its red dot are
				// rebuilt; ClaimEventQuest relies on this order.
				RefreshEventQuestDataCallback (node);

				if (callBack != null)
				{
					callBack ();
				}
			}, Utility.hideHalfLoadingIndicator, 10.0f, true, true);
	}

	/// <summary>
	/// Refreshs the quest data callback.
	/// </summary>
	/// <param name="responseNode">Response node.</param>
	private void RefreshEventQuestDataCallback (SimpleJSON.JSONNode responseNode)
	{
		bool ifcompletedReward = false;

		// The event list is rebuilt from scratch, so events missing from the response disappear;
		// each key must be a numeric string or int.Parse throws.
		MainGameController.RunningGame.playerInfo.EventQuestList = new Dictionary<int, EventQuestData> ();
		foreach (KeyValuePair<string,JSONNode> pair in responseNode["quest_list"].JSONDict)
		{
			int questId = int.Parse(pair.Key);
			MainGameController.RunningGame.playerInfo.EventQuestList[questId] = new EventQuestData (pair.Value);
			// The red dot is read from the event settings rather than from the parsed entries, and
			// only entries with eventId 0 count; an empty quest_list leaves the flag false.
			foreach (Dictionary<int,EventQuestSetting> list in ServerSettingManager.Instance.dict_EventQuestSettings.Values.ToList())
			{
				// 不是主線任務的任務都不顯示通知
				foreach(EventQuestSetting quest in list.Values.ToList().Where(x=>x.eventId == 0))
				{
					if(quest.Status == QuestStatus.Completed )
					{
						ifcompletedReward = true;
						break;
					}
				}
				if(ifcompletedReward)
				{
					break;
				}
			}
		}

		// Index 1 is the event slot, matching the event key's position in m_ServerDataKeyList.
		m_NotificationList [1] = ifcompletedReward;
		if (UpdateNotification != null) {
			UpdateNotification ();
		}
	}

	/// <summary>
	/// Claims the event quest.
	/// </summary>
	/// <param name="quest">Quest.</param>
	public void ClaimEventQuest(EventQuestSetting quest, Action successCallback)
	{
		Utility.showLoadingIndicator (false, 0.5f);

		//Request data
		Hashtable data = new Hashtable ();
		data.Add ("quest_id", quest.id);
		APIRequest.APICall (APIPath.ClaimEventQuest, NetworkHandler.HTTP_METHOD_POST, data, (response) => {

			// 增加事件幣，用於畫面立即反饋
			UserEventShopData userEventShopData = MainGameController.RunningGame.userEventShopData;
			if (userEventShopData != null)
			{
				foreach (RewardData reward in quest.rewardList)
				{
					if (reward.RewardType == RewardType.EventCurrecny)
					{
						if (userEventShopData.eventPoints.ContainsKey(reward.AssetId))
						{
							userEventShopData.eventPoints[reward.AssetId] += reward.Value;
						}
					}
				}
			}

            // As in ClaimQuest, success is reported before the data refresh; the popup and
            // OnClaimRewardSuccss wait until UpdateEventQuestData has reloaded the list.
            successCallback();

			//Player data refresh over
			UpdateEventQuestData (() => 
				{
					ClaimEventQuestCallback (quest, response);
				});
		},
			() => 
			{
				MissionMainPage.isClaimProcess = false;
				// The event list is reloaded even on failure, so the page shows the server's
				// current state.
				UpdateEventQuestData ();
				Utility.hideHalfLoadingIndicator ();
			},
			10.0f, false
            );
	}

	/// <summary>
	/// Claims the event quest callback.
	/// </summary>
	/// <param name="quest">Quest.</param>
	/// <param name="responseNode">Response node.</param>
	private void ClaimEventQuestCallback (EventQuestSetting quest, JSONNode responseNode)
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.func_achievement_reach);

		PopupAlert.ShowAlertMessage (Localization.Get("popup_collect_success"), 1.5f, "FFFFFFFF", PopupAlertType.GET_ITEM, false);

		UserActivityStream.Instance.GetMissionReward (quest);
		
		if (OnClaimRewardSuccss != null) {
			// Event quests add no activity points, so 0 is passed.
			OnClaimRewardSuccss(0);
		}
		Utility.hideHalfLoadingIndicator ();
	}

	/// <summary>
	/// 刷新所有任務 callback
	/// </summary>
	private void RefreshQuestDataCallback (SimpleJSON.JSONNode responseNode)
	{
		if (MainSceneController.Instance == null) {
			//已經離開 mainscene
			return;
		}

		// A category is updated only when its list exists and the response has its key, so a
		// daily-only response leaves the achievement flag as it was; known quests are modified in
		// place, new ones are added, and absent ones are kept.
		for (QuestSetting.QuestType type = QuestSetting.QuestType.Daily; type < QuestSetting.QuestType.MAX; type ++) {
			string responseKey = GetServerDataKey (type);
			Dictionary<int, QuestData> questList = GetQuestList (type);
			bool ifcompletedReward = false;
			if (questList != null && responseNode [responseKey] != null) {
				foreach (SimpleJSON.JSONNode quest in responseNode [responseKey].AsArray) {
					int questId = quest ["group_id"].AsInt;
					if (questList.ContainsKey (questId)) {
						questList [questId].ModifyQuestData (quest);
					} else {
						questList [questId] = new QuestData (quest);
					}
					if (questList [questId].Status == QuestStatus.Completed) {
						ifcompletedReward = true;
					}
				}

                // 每日任務上方的活動獎勵通知只顯示在每日任務的 tag，參考 DailyQuestNotificationUpdate
				var dailyActivity = MainGameController.RunningGame.dailyQuestActivityData;
                if (type == QuestSetting.QuestType.Daily && dailyActivity != null)
                {
					foreach (DailyQuestActivitySetting activitySetting in ServerSettingManager.Instance.dailyQuestActivitySettingList)
                    {
						// claimedStage holds one bit per stage at position (id - 1): with
						// claimedStage 5 (binary 101), stage 2 gives 5 >> 1 = 2 and 2 & 1 = 0, so
						// it is unclaimed and lights the dot once currentScore reaches
						// targetScore.
						if (dailyActivity.currentScore >= activitySetting.targetScore && (dailyActivity.claimedStage >> (activitySetting.id - 1) & 0x01) != 0x01)
                        {
							ifcompletedReward = true;
							break;
                        }
                    }
                }
				


				m_NotificationList [(int)type] = ifcompletedReward;
			}
		}
		if (UpdateNotification != null) {
			UpdateNotification ();
		}
	}

	/// <summary>
	/// Claims the quest callback.
	/// </summary>
	/// <param name="quest">Quest.</param>
	/// <param name="responseNode">Response node.</param>
	private  void ClaimQuestCallback (QuestData quest, SimpleJSON.JSONNode responseNode)
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.func_achievement_reach);
		PopupAlert.ShowAlertMessage (Localization.Get("popup_collect_success"), 1.5f, "FFFFFFFF", PopupAlertType.GET_ITEM, false);

		//重新抓取玩家資料
		RefreshQuestDataCallback (responseNode);

		// By this point the claim response has gone through RefreshQuestDataCallback as if it were
		// a refresh, so the quest entries it carries replace stored progress.
		UserActivityStream.Instance.GetMissionReward (quest.SettingData);

        // Adds the quest's activity points to the local daily score at once, without a server
        // reload, and then rebuilds the daily red dot.
        RefreshDailyQuestActivityDataCallback(quest.SettingData.Activity);

		if (OnClaimRewardSuccss != null) {
			OnClaimRewardSuccss(quest.SettingData.Activity);
		}

		Utility.hideHalfLoadingIndicator ();
	}

    // 任務完成時即時更新每日活動的分數
    private void RefreshDailyQuestActivityDataCallback(int addPoint)
    {
        // Needs dailyQuestActivityData to be loaded already; a null value throws here.
        MainGameController.RunningGame.dailyQuestActivityData.currentScore += addPoint;

        DailyQuestNotificationUpdate();
    }

    /// <summary>
    /// 刷新每日任務活動
    /// </summary>
    private void RefreshDailyQuestActivityDataCallback(SimpleJSON.JSONNode responseNode)
    {
		// Replaces the whole activity object with one built from the user_daily_activity node.
		MainGameController.RunningGame.dailyQuestActivityData = new DailyQuestActivityData(responseNode ["user_daily_activity"]);

        DailyQuestNotificationUpdate();
    }

    private void DailyQuestNotificationUpdate()
    {
        if (UpdateActivity != null)
        {
            UpdateActivity();
        }

		bool ifcompletedReward = false;
		string responseKey = GetServerDataKey (QuestSetting.QuestType.Daily);
		Dictionary<int, QuestData> questList = GetQuestList (QuestSetting.QuestType.Daily);
		
		if (questList != null)
		{
            // Recomputes from stored data only, with no server call; any completed quest or
            // claimable activity stage sets the daily flag.
            foreach(QuestData quest in questList.Values)
            {
                if (quest.Status == QuestStatus.Completed)
                {
                    ifcompletedReward = true;
                }
            }

            var dailyActivity = MainGameController.RunningGame.dailyQuestActivityData;
            if (dailyActivity != null)
            {
				foreach (DailyQuestActivitySetting activitySetting in ServerSettingManager.Instance.dailyQuestActivitySettingList)
                {
                    // 分數達標，並且配件尚未領取
					if (dailyActivity.currentScore >= activitySetting.targetScore && (dailyActivity.claimedStage >> (activitySetting.id - 1) & 0x01) != 0x01)
                    {
                        ifcompletedReward = true;
                        break;
                    }
                }
            }


			// Written only when the daily list exists; otherwise the old flag stays.
			m_NotificationList [(int)QuestSetting.QuestType.Daily] = ifcompletedReward;
		}
		if (UpdateNotification != null) {
			UpdateNotification ();
		}

		// Every path through this method ends with the half loading indicator hidden.
		Utility.hideHalfLoadingIndicator ();
    }
}
