/*
 * Describes one guild raid skill as configured on the server. The constructor reads the JSON
 * fields and localizes the name and description. GetDescription then fills the description's
 * placeholders from the numeric fields, and RaidBuff.Create turns buffType, value and param into a
 * live buff.
 */
using UnityEngine;
using SimpleJSON;

public class GuildRaidSkillSetting 
{
    public string buff_ID;
    public string name;
    public int buffType;
    public bool isGroupBuff;
    public int duration;
    public float value;
    public int param;
    public string description;

    public GuildRaidSkillSetting(JSONNode node)
    {
        if (node["buff_id"] != null)
        {
            buff_ID = node["buff_id"].Value;
        }

        if (node["name"] != null)
        {
            name = Localization.Get(node["name"].Value);
        }

        if (node["buffType"] != null)
        {
            buffType = node["buffType"].AsInt;
        }

        if (node["isGroupBuff"] != null)
        {
            isGroupBuff = node["isGroupBuff"].AsBool;
        }

        if (node["duration"] != null)
        {
            duration = node["duration"].AsInt;
        }

        if (node["value"] != null)
        {
            // The value is stored as a fraction, so a server value of 25 becomes 0.25.
            value = node["value"].AsFloat/100f;
        }
        
        if (node["param"] != null)
        {
            param = node["param"].AsInt;
        }

        if (node["description"] != null)
        {
            description = Localization.Get(node["description"].Value);
        }
    }

    public static string GetIconFile(string id)
    {
        return id + ".png";
    }

    public string GetDescription()
    {
        var desc = description;
        // Placeholders are replaced only when their source is positive. "#d" gets minutes (1800 s
        // gives 30), "#v" gets the percent (0.25 gives 25) and "#x" gets the fraction truncated to
        // an integer (0.25 gives 0). Param supplies both the block name for "#p" and the clan name
        // for "$c".
        if (duration > 0)
            desc = desc.Replace("#d", (duration / 60).ToString());
        if (value.CompareTo(0f) > 0)
            desc = desc.Replace("#v", (value * 100f).ToString("F0")).Replace("#x", ((int)value).ToString());
        if (param > 0)
        {
            var p = param;
            desc = desc.Replace("#p", Block.GetBlockName((BlockType)p));
            desc = desc.Replace("$c", Pet.GetClanName(p));
        }
        return desc;
    }
}
