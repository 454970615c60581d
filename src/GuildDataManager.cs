/*
 * A lazily created single instance that caches GuildData by guild ID and tracks which guilds have
 * a pending join request. ImportGuildData reuses a cached GuildData when one exists, so objects
 * held elsewhere see later updates, and creates and registers a new one otherwise.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

public class GuildDataManager
{
    protected static GuildDataManager DataManager;

    private Dictionary<string, GuildData> _dataGuildList;
    private List<string> _dataGuildPendingList;

    protected GuildDataManager()
    {
        _dataGuildList = new Dictionary<string,GuildData>();
        _dataGuildPendingList = new List<string>();
    }

    /// <summary>
    /// Created on first access.
    /// </summary>
    public static GuildDataManager Manager
    {
        get 
        {
            if (DataManager == null)
                DataManager = new GuildDataManager();
            return DataManager;
        }
    }

    public GuildData GetGuildData(string GuildID)
    {
        GuildData result = null;

        if (_dataGuildList.ContainsKey(GuildID))
            result = _dataGuildList[GuildID];

        return result;
    }

    /// <summary>
    /// The guild_id key is what links the node to the cached entry; a null node returns null.
    /// </summary>
    public GuildData ImportGuildData(JSONNode nodeData)
    {
        GuildData guildData = null;

        if (nodeData != null)
        {
            GuildData storedGuild = GetGuildData(nodeData["guild_id"].Value);

            if (storedGuild == null)
            {
                storedGuild = new GuildData();
                AddGuild(nodeData["guild_id"].Value, storedGuild);
            }
            storedGuild.ImportData(nodeData);
            guildData = storedGuild;
        }

        return guildData;
    }

    /// <summary>
    /// An ID already in the cache keeps its existing object, and the new one is ignored.
    /// </summary>
    public void AddGuild(string GuildID, GuildData guild)
    {
        if (!_dataGuildList.ContainsKey(GuildID))
        {
            _dataGuildList.Add(GuildID, guild);
        }
    }

    public TeamateData GetGuildMember(string GuildID, string MemberID)
    {
        TeamateData result = null;

        GuildData guild = GetGuildData(GuildID);
        if (guild != null)
        {
            result = guild.GetGuildMember(MemberID);
        }

        return result;
    }

    /// <summary>
    /// Pending join requests are kept; ClearPendingList clears them separately.
    /// </summary>
    public void ClearGuildData()
    {
        _dataGuildList.Clear();
    }

    /// <summary>
    /// Adding the same ID twice leaves a single entry.
    /// </summary>
    public void AddPendingGuild(string GuildID)
    {
        if (!IsPending(GuildID))
            _dataGuildPendingList.Add(GuildID);
    }

    public bool IsPending(string GuildID)
    {
        return _dataGuildPendingList.Contains(GuildID);
    }

    public void ClearPendingList()
    {
        _dataGuildPendingList.Clear();
    }
}
