/*
 * Holds one guild building's static configuration, parsed from a JSON node. It also holds the
 * building's live level, experience and donated tickets, which UpdateMeta refreshes from server
 * meta. The building's bonus is derived from its level and exposed both as Addition and as
 * formatted text from Description.
 */
using SimpleJSON;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public class GuildBuildingItem
{
    public string ID = string.Empty;
    
    public string Name = string.Empty;
    
    public int Level = 0;
    public int MaxLevel = 0;

    public long EXP = 0;
    public long MaxEXP = 0;
    public int ticket;
    public int maxTicket;
    
    /// <summary>
    /// Bonus for the current level, (Level - 1) * _additionPerLv, set by UpdateMeta and written out
    /// by ToJson.
    /// </summary>
    public SecretFloat Addition = 0;
    
    public List<ItemData> MaterialList = new List<ItemData>();

    private long _totalEXP;

    private string _mainDescription = string.Empty;

    public float _additionPerLv;

    public static readonly string GUILD_BUILDING_LOBBY_ID = "1";
    
    public GuildBuildingItem(JSONNode dataNode)
    {
        ID = dataNode["id"].Value;
        Name = dataNode["name"].Value;
        
        MaxEXP = dataNode["total_exp"].AsLong;
        MaxLevel = dataNode["building_lv_limit"].AsInt;
        maxTicket = dataNode["total_tickets"].AsInt;
        
        _mainDescription = dataNode["description"].Value;
        _additionPerLv = dataNode["addition_per_lv"].AsFloat;
        
        foreach (JSONNode node in dataNode["item_meta"].AsArray)
        {
            // Each entry is a clone of the shared item definition looked up by its ID.
            MaterialList.Add(ServerSettingManager.Instance.dict_AllItemBaseInfo[node.Value].Clone());
        }
    }

    /// <summary>
    /// Copies configuration only; Level, EXP, ticket and Addition stay at their defaults until
    /// UpdateMeta is called.
    /// </summary>
    public GuildBuildingItem(GuildBuildingItem other) {
        ID = other.ID;
        Name = other.Name;
        
        MaxEXP = other.MaxEXP;
        MaxLevel = other.MaxLevel;
        maxTicket = other.maxTicket;
        
        _mainDescription = other._mainDescription;
        _additionPerLv = other._additionPerLv;
        
        MaterialList.AddRange(other.MaterialList);
    }
    
    public void UpdateMeta(JSONNode metaNode)
    {
        Level = metaNode["lv"].AsInt;
        EXP = metaNode["exp"].AsLong;
        // A level of 0 leaves Addition unchanged. Example: level 3 with 0.5 per level gives 1.0.
        if (Level > 0)
        {
            Addition = (Level-1) * _additionPerLv;
        }
        // ticket keeps its old value when the meta node has no ticket entry.
        if (metaNode["ticket"] != null)
            ticket = metaNode["ticket"].AsInt;
    }
    
    /// <summary>
    /// A negative level means the stored one; a higher level switches the bonus colour tag to the
    /// preview highlight.
    /// </summary>
    public string Description(int level = -1)
    {
        if (level < 0)
            level = Level;
        
        string extraDesription = "[FFFCDCFF]";
        if (level > Level)
        {
            extraDesription = "[AEFF00FF]";
        }
        
        // The lobby bonus stops growing after 10 steps, so level 15 at 2 per level shows + 20.
        // Other buildings show a two-decimal percentage, so level 4 at 1.5 shows + 4.50%.
        if (ID == "1")
            return string.Format("[FFCC00FF]{0}[-]{1} + {2}[-]", _mainDescription, extraDesription, (_additionPerLv *Mathf.Min(10, level-1)));
        else 
            return string.Format("[FFCC00FF]{0}[-]{1} + {2:#0.00}%[-]", _mainDescription, extraDesription, (_additionPerLv *(level-1)));
    }
    
    public JSONNode ToJson()
    {
        JSONNode result = JSONNode.Parse("{}");
        result["id"] = new JSONData(ID);
        result["v"] = new JSONData(Addition.Value);
        
        return result;
    }

}
