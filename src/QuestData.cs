/*
 * Holds one player quest record parsed from JSON and links it to its QuestSetting through
 * SettingID, whose setter looks the setting up in server settings. Status, GroupID, Description
 * and RewardList read through that setting and fall back to defaults when it is missing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SimpleJSON;

public class QuestData
{
	public QuestData ()
	{
	}

	/// <summary>
	/// Each field is set only when its key is present, and reward_id triggers the setting lookup.
	/// </summary>
	public QuestData (JSONNode node)
	{
		if (node != null) {
			if (node ["id"] != null) {
				ID = node ["id"].AsInt;
			}
			if (node ["reward_id"] != null) {
				SettingID = node ["reward_id"].AsInt;
			}
			if (node ["expiry_time"] != null) {
				ExpiryTime = (string)node ["expiry_time"];
			}
			if (node ["count"] != null) {
				CurrentCount = node ["count"].AsInt;
			}
			if (node ["status"] != null) {
				Status = (QuestStatus)node ["status"].AsInt;
			}
		}
	}

	/// <summary>
	/// Updates apply only when group_id equals the current GroupID, which is 0 when there is no
	/// setting. A changed reward_id marks the quest as new and swaps its setting: reward_id 12
	/// replacing 11 sets IsNewQuest true, while an unchanged reward_id sets it false.
	/// </summary>
	public void ModifyQuestData (JSONNode node)
	{
		if (node != null && node ["group_id"] != null && (node ["group_id"].AsInt == GroupID)) {
			if (node ["count"] != null) {
				CurrentCount = node ["count"].AsInt;
			}
			if (node ["status"] != null) {
				Status = (QuestStatus)node ["status"].AsInt;
			}
			if (node ["reward_id"] != null) {
				IsNewQuest = !(SettingID == node ["reward_id"].AsInt);
				if (IsNewQuest) {
					SettingID = node ["reward_id"].AsInt;
				}
			}
		}
	}

	/// <summary>
	/// 玩家在該任務的進度資訊ID (user_quests裡的)
	/// </summary>
	int m_ID;

	/// <summary>
	/// 玩家在該任務的進度資訊ID (user_quests裡的)
	/// </summary>
	public int ID {
		set { m_ID = value; }
		get { return m_ID; }
	}

	/// <summary>
	/// 玩家在該任務的目前累積的進度數量 (user_quests裡的)
	/// </summary>
	int m_CurrentCount;

	int m_SettingID;

	/// <summary>
	/// 此玩家在該任務的設定檔ID (user_quests裡的)
	/// </summary>
	public int SettingID {
		get { return m_SettingID; }
		// The setting is resolved at assignment time, so it reflects dict_AllQuestSettings as it
		// was when SettingID was last set.
		set { 
			m_SettingID = value;
			if (ServerSettingManager.Instance.dict_AllQuestSettings.ContainsKey (m_SettingID)) {
				m_Setting = ServerSettingManager.Instance.dict_AllQuestSettings [m_SettingID];
			} else {
				m_Setting = null;
			}
		}
	}

	/// <summary>
	/// 此玩家在該任務的設定檔資訊
	/// </summary>
	/// <value>The setting data.</value>
	public QuestSetting SettingData {
		get { return this.m_Setting; }
	}

	/// <summary>
	/// 玩家在該任務的目前累積的進度數量 (user_quests裡的)
	/// </summary>
	public int CurrentCount {
		set { m_CurrentCount = value; }
		get { return m_CurrentCount; }
	}

	QuestStatus m_Status;

	/// <summary>
	/// 任務狀態  (user_quests裡的)
	/// </summary>
	public QuestStatus Status {
		set { m_Status = value; }
		// When a setting is known and the stored status is not Collected, the stored status is
		// ignored and derived from progress. A count of 3 with TotalCount 5 gives Active, and 5 of
		// 5 gives Completed.
		get {
			if (m_Setting != null) {
				if (m_Status != QuestStatus.Collected)
					return (m_CurrentCount < m_Setting.TotalCount) ? QuestStatus.Active : QuestStatus.Completed;
			}
			return m_Status;
		}
	}

	string m_ExpiryTimeString;

	/// <summary>
	/// 玩家週常超時的倒數計時UTC時間 (user_quests裡的)
	/// </summary>
	public string ExpiryTime {
		set { m_ExpiryTimeString = value; }
		get { return m_ExpiryTimeString; }
	}

	QuestSetting m_Setting;

	bool m_IsNewQuest;

	public bool IsNewQuest {
		set { m_IsNewQuest = value; }
		get { return m_IsNewQuest; }
	}

	public string Description {
		get {
			// Replaces the $n placeholder with TotalCount, so TotalCount 3 turns "Win $n" into
			// "Win 3".
			return (SettingData == null) ? string.Empty : SettingData.Description.Replace ("$n", SettingData.TotalCount.ToString ());
		}
	}

	public int GroupID {
		get { return (SettingData == null) ? 0 : SettingData.GroupID; }
	}

	public List<RewardData> RewardList {
		get { return (SettingData == null) ? null : SettingData.RewardList; }
	}
}
