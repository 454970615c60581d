/*
 * Holds a player's current guild raid skill as read from a server JSON node, and keeps the raw
 * node in skillNode. Each field is copied only when its key exists; otherwise it keeps its
 * default.
 */
using UnityEngine;
using SimpleJSON;

public class GuildRaidSkillData
{
    public string userID;
    public string guildID;
    public string buffID;
    public long buffEndTime;
    public int restCount;
    public int lastResetTime;
    public int difficulty;

    public JSONNode skillNode;

    public GuildRaidSkillData(JSONNode node)
    {
        skillNode = node;
        if (node["user_id"] != null)
        {
            userID = node["user_id"].Value;
        }
        if (node["guild_id"] != null)
        {
            guildID = node["guild_id"].Value;
        }
        if (node["buff_id"] != null)
        {
            buffID = node["buff_id"].Value;
        }
        if (node["buff_end_time"] != null)
        {
            buffEndTime = node["buff_end_time"].AsLong;
        }
        if (node["reset_count"] != null)
        {
            // The "reset_count" value sets the gem price of the next skill refresh in the update
            // popup.
            restCount = node["reset_count"].AsInt;
        }
        if (node["last_reset_time"] != null)
        {
            lastResetTime = node["last_reset_time"].AsInt;
        }
        if (node["difficulty"] != null)
        {
            difficulty = node["difficulty"].AsInt;
        }
    }

    /// <summary>
    /// The setting is looked up by buffID on every access and is not cached.
    /// </summary>
    public GuildRaidSkillSetting setting { get { return ServerSettingManager.Instance.dict_AllGuildRaidSkillSetting[buffID]; } }
}
