/*
 * Holds one guild's state read from server JSON: profile fields, member roster, co-leader count, a
 * name-to-id lookup and the completed raid waves. ImportData only overwrites the fields whose keys
 * are present, so partial payloads merge into the existing object. AddMember and RemoveMember
 * change the roster locally and keep MemberCount in step with it.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class GuildData
{
    public string GuildId;
    public string GuildName;
    public string GuildBulletin;
    public string GuildDesc;
    public string GuildIconId;
    public int GuildRank;
    public int GuildRating;
    public int MemberLimit;
    public int MemberCount;
    public int ManPower;
    public string PresidentName = string.Empty;
    public Dictionary<string, TeamateData> MemberList = new Dictionary<string, TeamateData>();
    public int NewApplyCount;
    public Dictionary<string, TeamateData> ApplyList = new Dictionary<string, TeamateData>();
	public bool dnatecanGet;

	public int GuildExp;
	public int NumberOfCoLeader;
	public int EligibleDifficulty;
	/// <summary>
	/// Maps player name to user ID and is rebuilt from MemberList on every import that carries a
	/// member list; with duplicate names, the last member wins.
	/// </summary>
	public Dictionary<string,string> NameOfMember = new Dictionary<string,string>();

	public List<int> RaidCompletedWave = new List<int>();
	
	public GuildData()
    {

    }

    public GuildData(JSONNode dataNode)
    {
        ImportData(dataNode);
    }

    /// <summary>
    /// A null node does nothing, and a missing key leaves that field as it was.
    /// </summary>
    public void ImportData(JSONNode dataNode)
    {
        if (dataNode != null)
        {
            if (dataNode["guild_id"] != null)
                GuildId = dataNode["guild_id"].Value;

            if (dataNode["guild_name"] != null)
                GuildName = dataNode["guild_name"].Value;

            if (dataNode["guild_rank"] != null)
                GuildRank = dataNode["guild_rank"].AsInt;

            if (dataNode["guild_bulletin"] != null)
                GuildBulletin = dataNode["guild_bulletin"].Value;

            if (dataNode["guild_description"] != null)
                GuildDesc = dataNode["guild_description"].Value;

            if (dataNode["icon_id"] != null)
                GuildIconId = dataNode["icon_id"].Value;

            if (dataNode["guild_appraisal"] != null)
                GuildRating = dataNode["guild_appraisal"].AsInt;

            if (dataNode["member_limit"] != null)
                MemberLimit = dataNode["member_limit"].AsInt;

            if (dataNode["member_amount"] != null)
                MemberCount = dataNode["member_amount"].AsInt;

            if (dataNode["manpower"] != null)
            {
                    ManPower = dataNode["manpower"].AsInt;                
            }

            if (dataNode["guild_president_name"] != null)
                PresidentName = dataNode["guild_president_name"].Value;
			
			if (dataNode["guild_exp"] != null)
				GuildExp = dataNode["guild_exp"].AsInt;

            if (dataNode["guild_member_list"] != null)
            {
                // The roster is replaced, not merged, whenever guild_member_list is present, and
                // the co-leader count is recounted from scratch.
                MemberList.Clear();
				NumberOfCoLeader = 0;
                foreach (JSONNode guildMemberData in dataNode["guild_member_list"].AsArray)
                {
                    // Members are registered with the shared player manager, and the returned
                    // object gets a back-reference to this guild.
                    TeamateData teammateData = PlayerDataManager.Manager.AddPlayer(guildMemberData);
                    teammateData.guildData = this;

					if (teammateData.DataGuildMember.Position == GuildMemberData.GuildPos.CoLeader)
					{
						NumberOfCoLeader++;
					}

                    MemberList[teammateData.UserID] = teammateData;
                }

				NameOfMember.Clear();
				foreach(KeyValuePair<string,TeamateData> m in MemberList)
				{
					NameOfMember[m.Value.PlayerName] = m.Key;
				}
            }

			if (dataNode["eligible_difficulty"] != null)
			{
				// Negative values from the server are clamped to 0.
				EligibleDifficulty = Mathf.Max(0, dataNode["eligible_difficulty"].AsInt);
			}

			if (dataNode["completed_wave"] != null)
			{
				RaidCompletedWave = new List<int>();
				foreach (JSONNode entry in dataNode["completed_wave"].AsArray)
				{
					RaidCompletedWave.Add(entry.AsInt);
				}
			}
        }
    }

    public TeamateData GetGuildMember(string UserID)
    {
        TeamateData result = null;

        if (MemberList.ContainsKey(UserID))
            result = MemberList[UserID];

        return result;
    }

    /// <summary>
    /// Adding an existing ID returns false and changes nothing. A new member is set to the plain
    /// Member position and counted; NameOfMember and NumberOfCoLeader are not updated here.
    /// </summary>
    public bool AddMember(string UserID, TeamateData tData)
    {
        if (!MemberList.ContainsKey(UserID))
        {
            MemberList.Add(UserID, tData);
            tData.DataGuildMember.Position = GuildMemberData.GuildPos.Member;
            tData.guildData = this;
            MemberCount++;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only MemberList and MemberCount change; an unknown ID returns false.
    /// </summary>
    public bool RemoveMember(string UserID)
    {
        if (MemberList.ContainsKey(UserID))
        {
            MemberList.Remove(UserID);
            MemberCount--;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Clears the profile fields and gives MemberList a new dictionary. ApplyList, NameOfMember,
    /// NumberOfCoLeader, EligibleDifficulty, RaidCompletedWave and dnatecanGet keep their values.
    /// </summary>
    public void ResetGuild()
    {
        GuildId = string.Empty;
        GuildName = string.Empty;
        GuildBulletin = string.Empty;
        GuildDesc = string.Empty;
        GuildIconId = string.Empty;
        GuildRank = 0;
        GuildRating = 0;
        MemberLimit = 0;
        MemberCount = 0;
        ManPower = 0;
        PresidentName = string.Empty;
        MemberList = new Dictionary<string, TeamateData>();
        NewApplyCount = 0;
		GuildExp = 0;
    }
}
