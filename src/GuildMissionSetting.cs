/*
 * Builds a guild mission entry from a JSON node. Each field is copied only when its key is
 * present, so absent keys keep the defaults (null strings, zero score, false). The description is
 * stored already localized.
 */
using UnityEngine;
using SimpleJSON;

public class GuildMissionSetting
{
    public string id;
    public string description;
    public int targetScore;
    public bool active;

    public GuildMissionSetting(JSONNode node)
    {
        if(node["id"] != null)
        {
            id = node["id"].Value;
        }

        if (node["description"] != null)
        {
            description = Localization.Get(node["description"].Value);
        }

        if(node["target_score"] != null)
        {
            targetScore = node["target_score"].AsInt;
        }

        if (node["active"] != null)
        {
            active = node["active"].AsBool;
        }
    }
}
