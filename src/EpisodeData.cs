/*
 * Holds one episode's state read from a SimpleJSON node: each key present sets its property, and
 * missing keys keep their defaults. Setting SettingID also looks up the quest setting in the
 * server settings dictionary. Description, GroupID and RewardList come from that setting and
 * return empty, 0 or null when no setting was found. ModifyQuestData later updates only the count
 * and status, and only for a node whose group_id matches.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Episode data.
/// </summary>
public class EpisodeData
{
	private int m_ID;
	private int m_CurrentCount;
	private int m_SettingID;
	private EpisodeStatus m_Status;
	private string m_ExpiryTimeString;

    private QuestSetting m_Setting;
	private bool m_IsNewQuest;
    

	public EpisodeData() {
        
    }
	
	/// <summary>
	/// A null node leaves every field at its default; the SettingID lookup needs
	/// ServerSettingManager's quest settings already loaded.
	/// </summary>
	public EpisodeData(JSONNode node)
	{
		if (node != null)
		{
			if (node["id"] != null)         // Quest data id
				this.ID = node["id"].AsInt;

				
			if (node["reward_id"] != null)		// quest Reward setting 
				this.SettingID = node["reward_id"].AsInt;
				
			if (node["expiry_time"] != null)
				this.ExpiryTime = (string)node["expiry_time"];
			
			// current count, if 0 then it's not joining this quest yet
			if (node["count"] != null)
				this.CurrentCount = node["count"].AsInt;
			
			if (node["status"] != null)
				this.Status = (EpisodeStatus)node["status"].AsInt;
			
		}
	}
	

    /// <summary>
    /// Modifies the quest data.
    /// We only need count and status to modify, so we don't intergrate into
    /// Init function. JSON data is same. 
    /// </summary>
    /// <param name="node">Node.</param>
    public void ModifyQuestData(JSONNode node){
        
        // Matching uses GroupID, so an episode with no setting found (GroupID 0) only accepts
        // nodes whose group_id is 0.
        if(node != null && node["group_id"] != null && node["group_id"].AsInt == GroupID){
            if (node["count"] != null)
                this.CurrentCount = node["count"].AsInt;
                
            if (node["status"] != null)
                this.Status = (EpisodeStatus)node["status"].AsInt;
        }
    }


    #region Properties

    public int ID {
        get{
            return m_ID;
        }

        set{
            m_ID = value;
        }
    }

    public int SettingID {

        get{ 
            return m_SettingID;
        }

        // The dictionary lookup runs on every assignment, and an unknown ID clears the cached
        // setting to null.
        set{
            m_SettingID = value;

            if(ServerSettingManager.Instance.dict_AllQuestSettings.ContainsKey(m_SettingID)){
                m_Setting = ServerSettingManager.Instance.dict_AllQuestSettings[m_SettingID];
            }else{
                m_Setting = null;
            }
        }
    }


    public QuestSetting SettingData {
        get{ 
            return m_Setting;
        }
    }

    public int CurrentCount {
        get{
            return m_CurrentCount;
        }

        set{
            m_CurrentCount = value;
        }
    }


    public EpisodeStatus Status {
        get{
            return m_Status;
        }
        set{
            m_Status = value;
        }
    }

    public string ExpiryTime {
        get{
            return m_ExpiryTimeString;
        }
        set{
            m_ExpiryTimeString = value;
        }
    }

    public string Description {
        get{
            // Replaces each "$n" with TotalCount; for example, "Win $n games" with a TotalCount of
            // 3 becomes "Win 3 games".
            return SettingData == null ? string.Empty : SettingData.Description.Replace("$n", SettingData.TotalCount.ToString());
        }
    }

    public int GroupID {
        get{
            return SettingData == null ? 0 : SettingData.GroupID;
        }
    }

    public List<RewardData> RewardList {
        get{
            return SettingData == null ? null : SettingData.RewardList;
        }
    }


    #endregion
}
