/*
 * Holds, as a lazily created singleton, where-to-get data for rewards, grouped by reward type and
 * id. The first read of Instance creates the object and sends a GET request. The response's
 * "item_source" is parsed in the callback, so every dictionary stays empty until the reply
 * arrives. Analysis maps the top-level keys "3", "8", "5" and "18" to PetFragment, GodFragment,
 * Item and glyph, and builds a RedirectData for each id. For fragments it also indexes battles by
 * battle id for GetBattleReward. clearRedirectData drops the instance, so the next read fetches
 * the data again.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class RedirectSetting
{
    public enum RedirectType
    {
        Battle,
        Summon
    }
    public JSONNode _tempData = null;
    private static RedirectSetting _instance;
    protected Dictionary<RewardType, Dictionary<string, RedirectData>> RedirectDataDict;

    public Dictionary<string, RedirectData> PetFragment = new Dictionary<string, RedirectData>();
    public Dictionary<string, RedirectData> GodFragment = new Dictionary<string, RedirectData>();
    public Dictionary<string, RedirectData> Item = new Dictionary<string, RedirectData>();
    public Dictionary<string, RedirectData> glyph = new Dictionary<string, RedirectData>();
    /// <summary>
    /// Maps a battle id to its fragment reward, for BATTLE entries whose subsystem is not "1".
    /// BattleMission holds ClockTower entries. In both, a later entry with the same battle id
    /// replaces the earlier one.
    /// </summary>
    public Dictionary<string, BattleReward> Battle = new Dictionary<string, BattleReward>();
    public Dictionary<string, BattleReward> BattleMission = new Dictionary<string, BattleReward>();

    public RedirectSetting() { }

    public static RedirectSetting Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new RedirectSetting();
                // The request is sent once per instance, and the getter returns before the reply
                // arrives.
                _instance.getRedirectedData();
            }

            return _instance;
        }
    }
    //for restricted data
    protected void getRedirectedData( )
    {
        Hashtable postData = new Hashtable();
        postData.Add("sver", 0);

        APIRequest request = new APIRequest(APIPath.GetRederictData, NetworkHandler.HTTP_METHOD_GET, postData);
        APIRequester.Instance.SendAPIRequestWithResponse(request, (JSONNode responseJSONNode) =>
        {
            // Only the "item_source" part of the reply is parsed.
            Analysis(responseJSONNode["item_source"]);
        },
            (WWW www, APIError apiError) =>
            {
                // On failure the dictionaries stay empty. The instance is kept, so no new request
                // is made until clearRedirectData is called.
                Utility.Trace("Update chat room fail!!!!!");
                Utility.hideHalfLoadingIndicator();
            });
    }

    public static void clearRedirectData()
    {
        // The next read of Instance builds a new object and requests the data again.
        _instance = null;
    }

    /// <summary>
    /// Never returns null. An unknown type or id gets a new empty RedirectData, which has no
    /// entries and a null systemTimeSlot.
    /// </summary>
    public RedirectData getRedirectDataBy(RewardType type, string key)
    {
        RedirectData data = null;
        switch (type)
        {
            case RewardType.PetFragment:
                if (PetFragment.ContainsKey(key))
                {
                    data = PetFragment[key];
                }
                break;
            case RewardType.GodFragment:
                if (GodFragment.ContainsKey(key))
                {
                    data = GodFragment[key];
                }
                break;
            case RewardType.Item:
                if (Item.ContainsKey(key))
                {
                    data = Item[key];
                }
                break;
            case RewardType.Glyph:
                if (glyph.ContainsKey(key))
                {
                    data = glyph[key];
                }
                break;
            default:
                break;
        }
        
        if (data == null)
        {
            data = new RedirectData(type, key, null);
        }

        return data;
    }

    //------------------------Analysis------------------------------------------
    public void Analysis(JSONNode node)
    {
        
        Utility.Trace(node);
        // Keys are reward type numbers written as strings; any other key is ignored.
        foreach (string key in node.Keys)
        {
            if (key != null)
            {
                switch (key)
                {
                    case "3":
                        Analysis(RewardType.PetFragment, PetFragment, node[key]);
                        break;
                    case "8":
                        Analysis(RewardType.GodFragment, GodFragment, node[key]);
                        break;
                    case "5":
                        Analysis(RewardType.Item, Item, node[key]);
                        break;
                    case "18":
                        Analysis(RewardType.Glyph, glyph, node[key]);
                        break;
                    default:
                        break;
                }
            }
        }
    }

    public void Analysis(RewardType type, Dictionary<string, RedirectData> dict, JSONNode node)
    {
        foreach (string key in node.Keys)
        {
            //check blank string
            if (!string.IsNullOrEmpty(key) && node != null)
            {
                JSONNode data = node[key];
                // Indexing by key replaces any earlier entry with the same id. An exception from
                // the RedirectData constructor is not caught here.
                dict[key] = new RedirectData(type, key, data);

                if (type == RewardType.PetFragment || type == RewardType.GodFragment)
                {
                    // Fragments are also indexed by battle so that battle results can be linked
                    // back to them.
                    FindBattleReward(type, key, data);                    
                }
            }
        }
    }
   
    public void FindBattleReward(RewardType type,string id,JSONNode node)
    {                
        foreach (string key in node.Keys)
        {
            // Any exception, such as an unknown system name, is swallowed, and only that system
            // key is skipped.
            try
            {
                GameSystem enumSystem = (GameSystem)System.Enum.Parse(typeof(GameSystem), key);
                if (enumSystem == GameSystem.BATTLE || enumSystem == GameSystem.ClockTower)
                {
                    foreach (var cell_param in node[key].JSONDict)
                    {
                        if (cell_param.Key != "-1")
                        {
                            foreach (JSONNode battleData in cell_param.Value.AsArray)
                            {
                                string chapter = battleData["chapter_id"].Value;
                                string stage = battleData["stage_id"].Value;
                                string battle = battleData["battle_id"].Value;
                                BattleReward BR = new BattleReward() { type = type, key = id, chapter = chapter, stage = stage, battle = battle };
                                // BATTLE entries with subsystem "1" are left out of both indexes,
                                // while every ClockTower entry goes to BattleMission.
                                if (enumSystem == GameSystem.BATTLE && cell_param.Key != "1")
                                {
                                    Battle[battle] = BR;
                                }
                                else if (enumSystem == GameSystem.ClockTower)
                                {
                                    BattleMission[battle] = BR;
                                }
                            }
                        }
                    }
                }
            }
            catch
            { 
                
            }
        }
    }

    /// <summary>
    /// The results are produced lazily in argument order. An id found in both dictionaries yields
    /// two rewards, and an unknown id yields none.
    /// </summary>
    public IEnumerable<BattleReward> GetBattleReward(params string[] battles)
    {
        foreach(var battle_id in battles)
        {
            if (Battle.ContainsKey(battle_id))
            {
                yield return Battle[battle_id];
            }
            if (BattleMission.ContainsKey(battle_id))
            {
                yield return BattleMission[battle_id];
            }
        }
    }
}

/// <summary>
/// Links one battle to a reward; type defaults to PetFragment unless it is set explicitly.
/// </summary>
[System.Serializable]
public class BattleReward
{
    public RewardType type = RewardType.PetFragment;
    public string key;
    public string chapter;
    public string stage;
    public string battle;
}
