/*
 * Holds one quest's configuration as parsed from a JSON node. This covers identity, type, group,
 * follow-up quest, icon, target count, expiry text, localized description and rewards. It also
 * holds activity points and the game system, subsystem and parameters a quest row uses for
 * progress display and redirects. All parsing happens in the constructor; afterwards values are
 * exposed through properties, with Activity, SystemId and SubSystemId read-only.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using System;

public class QuestSetting
{
    /// <summary>
    /// reward_type values map by position: 0 Daily, 1 Event, 2 Achievement, 3 MAX, 4 Newbie.
    /// </summary>
    public enum QuestType
    {                //任务系统的分类
        Daily = 0,
        Event,
        Achievement,
        MAX,
        Newbie
    }
    private List<RewardData> m_RewardList;                //任务的奖励（三日签到会用到）
    private int m_ID;                            //任务ID
    private QuestSetting.QuestType m_QuestType;  //任务分类 
    private int m_GroupID;                       //任务分组
    private string m_Description;
    private string m_ExpiryTimeString;            //截止时间 
    private int m_NextQuestID;                   //如果是连续任务的话 后续任务ID
    private int m_IconID;                        //图标ID
    private int m_TotalCount;

	private int activity;
	private GameSystem gameSystem;
	private int subSystem;
	private int m_questParam;
	/// <summary>
	/// questParam1 is public and serves as the redirect parameter.
	/// </summary>
	public int questParam1;
	public int questParam2;

    public QuestSetting(JSONNode node)
    {
        // A null node leaves every field at its default. Each field is assigned only when its key
        // lookup is non-null, so absent keys keep 0, null or Daily.
        if (node != null)
        {
            if (node["id"] != null)
            {
                ID = node["id"].AsInt;
            }
            if (node["reward_type"] != null)
            {
                // The reward_type key, not a separate type key, supplies the quest category.
                this.Type = (QuestSetting.QuestType)node["reward_type"].AsInt;
            }
            if (node["next_quest_id"] != null)
            {
                this.NextQuestID = node["next_quest_id"].AsInt;
            }
            if (node["group_id"] != null)
            {
                this.GroupID = node["group_id"].AsInt;

            }
            if (node["icon_id"] != null)
            {
                this.IconID = node["icon_id"].AsInt;
            }
            if (node["total_count"] != null)
            {
                this.TotalCount = node["total_count"].AsInt;
            }
            if (node["expiry_time"] != null)
            {
                this.m_ExpiryTimeString = (string)node["expiry_time"];
            }
            if (node["description"] != null)
            {
                // Descriptions are stored already localized, so the node holds a localization key.
                this.m_Description = Localization.Get((string)node["description"]);
            }
			if (node ["rewards"] != null)
			{
				// RewardList stays null when rewards is absent or not an array, and is an empty
				// list for an empty array, so callers must handle both.
				JSONArray rewardArray = node ["rewards"].AsArray;
				if (rewardArray != null) {
					this.m_RewardList = new List<RewardData> ();
					foreach (JSONNode reward in rewardArray)
						this.m_RewardList.Add (new RewardData (reward));
				}
			}

			if(node["value"] != null){
				// The value key becomes Activity, shown on a quest row as "+N" when positive.
				activity = node["value"].AsInt;
			}
			//新增字段
			if (node ["game_system"] != null) {
				// game_system and sub_system drive progress formatting and redirect targets; for
				// example, Mall with subsystem 9 shows counts divided by 100.
				gameSystem = (GameSystem)node ["game_system"].AsInt;
			}
			if (node ["sub_system"] != null) {
				subSystem = node ["sub_system"].AsInt;
			}
			if (node ["param_1"] != null) {
				questParam1 = node ["param_1"].AsInt;
			}
			if (node ["param_2"] != null) {
				questParam2 = node ["param_2"].AsInt;
			}
        }

    }



    public int ID
    {
        get { return m_ID; }
        set { m_ID = value; }
    }
    public QuestSetting.QuestType Type
    {
        get { return m_QuestType; }
        set { m_QuestType = value; }
    }
    public int NextQuestID
    {
        get { return m_NextQuestID; }
        set { m_NextQuestID = value; }
    }
    public int GroupID
    {
        get { return m_GroupID; }
        set { m_GroupID = value; }
    }
    public string ExpiryTimeString
    {
        get { return m_ExpiryTimeString; }
        set { m_ExpiryTimeString = value; }
    }
    public int IconID
    {
        get { return m_IconID; }
        set { m_IconID = value; }
    }
    public int TotalCount
    {
        get { return m_TotalCount; }
        set { m_TotalCount = value; }
    }
    public string Description
    {
        get { return m_Description; }
        set { m_Description = value; }
    }

    /// <summary>
    /// Only a getter is exposed, but it returns the list built in the constructor, so changes made
    /// by callers affect this setting.
    /// </summary>
    public List<RewardData> RewardList {
		get { return m_RewardList; }
	}

	public int Activity { get { return activity; } }
	public GameSystem SystemId { get {return gameSystem;} }
	public int SubSystemId { get {return subSystem;} }
}
