/*
 * A level-reach mission: the target level comes from the JSON "level" field, while the current
 * count is always read live from the player's level. Reward settings are looked up by ID from the
 * server settings when first needed. UpdateByLevelReward derives the status from a claim bit in
 * the player's bitfields and from the level reached.
 */
using System.Collections.Generic;
using System;
using SimpleJSON;
using GameEngine_Pet;

public class LevelMissionData
{
    public enum MissionStatus
    {
        Completed,
        Active,
        Collected,
    }

    int m_ID;
    int m_TotalCount;
    LevelRewardSetting m_Setting;

    bool m_IsNewReward = false;
    MissionStatus m_Status = MissionStatus.Active;

    public LevelMissionData()
    {
    }

    public LevelMissionData(int m_ID, int m_CurrentCount, MissionStatus m_Status, bool m_IsNewQuest)
    {
        this.ID = m_ID;
        this.Status = m_Status;
    }

    public LevelMissionData(JSONNode node)
    {
        if (node != null)
        {
            if (node["id"] != null)
                this.ID = node["id"].AsInt;

            if (node["level"] != null)
                this.m_TotalCount = node["level"].AsInt;
        }
    }

    public int ID
    {
        get
        {
            return m_ID;
        }

        set
        {
            m_ID = value;
        }
    }

    public LevelRewardSetting SettingData
    {
        get
        {
            // A found setting is cached. A missing ID leaves it null, so the lookup is retried on
            // each access.
            if (m_Setting == null)
            {
                if (ServerSettingManager.Instance.dict_AllLevelRewardSettings.ContainsKey(ID))
                    m_Setting = ServerSettingManager.Instance.dict_AllLevelRewardSettings[ID];
                else
                    m_Setting = null;
            }

            return m_Setting;
        }

        set
        {
            m_Setting = value;
        }
    }

    public int CurrentCount
    {
        get
        {
            PlayerData _tmpPlayerInfo = MainGameController.RunningGame.playerInfo as PlayerData;
            return _tmpPlayerInfo.Level;
        }
        
    }

    public int TotalCount
    {
        get
        {
            return m_TotalCount;
        }

        set
        {
            m_TotalCount = value;
        }
    }

    public MissionStatus Status
    {
        get
        {
            return m_Status;
        }

        set
        {
            m_Status = value;
        }
    }

    public string Description
    {
        get
        {
            return Localization.Format("welfare_level_reach", TotalCount);
        }
    }

    public List<RewardData> RewardList
    {
        get
        {
            // Null whenever no reward setting exists for this ID.
            return SettingData == null ? null : SettingData.RewardList;
        }
    }

    public void UpdateByLevelReward()
    {
        PlayerData _tmpPlayerInfo = MainGameController.RunningGame.playerInfo as PlayerData;

        // IDs 1 to 32 use the first word and higher IDs the second; ID 3 reads bit 2. C# masks a
        // 32-bit shift count to its low five bits, so ID 33 reads bit 0 of the second word and ID
        // 40 reads bit 7.
        UInt32 sC = _tmpPlayerInfo.allLevelMissionStatus1;
        if (ID > 32)
            sC = _tmpPlayerInfo.allLevelMissionStatus2;

        if ((((uint)sC >> (ID-1))& 1) == 1)
        {
            Status = MissionStatus.Collected;
        }

        // Only an Active mission can become Completed, so a collected mission is never moved back.
        if (Status == MissionStatus.Active)
        {
            if (CurrentCount >= TotalCount)
            {
                Status = MissionStatus.Completed;
            }
        }
    }
}
