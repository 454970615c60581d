/*
 * Turns the JSON that tells where one asset can be obtained into lists grouped by game system. The
 * public constructor stores the asset type and id, then analyzeRedirectBody walks the node. Each
 * outer key is parsed as a GameSystem, and each inner key is a subsystem parameter. BATTLE and
 * ClockTower entries become RedirectBattleInfo objects, all listed under BATTLE. The other listed
 * systems become TimeSlotData lists in systemTimeSlot, whose availability windows RedirectTimeSlot
 * parses into DateTime and TimeSpan values. EmptyData and a null node both give an instance with
 * no entries and a null systemTimeSlot.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

public class RedirectData
{        
    /// <summary>
    /// Holds each system that produced entries, in the order first seen in the JSON and without
    /// duplicates. ClockTower is never added here, because its battles are recorded under BATTLE.
    /// </summary>
    public List<GameSystem> systemIDList = new List<GameSystem>();
    public RewardType assetTypeKey;
    public string assetID;
    /// <summary>
    /// Holds the battles from both the BATTLE and ClockTower sections, each tagged with the inner
    /// key it came from.
    /// </summary>
    public List<RedirectBattleInfo> redirectedBattleList = new List<RedirectBattleInfo>();
    /// <summary>
    /// Stays null until analyzeRedirectBody runs with a non-null node, so callers must only read it
    /// for systems listed in systemIDList.
    /// </summary>
    public Dictionary<GameSystem, Dictionary<string, List<TimeSlotData>>> systemTimeSlot;//k:sytem ID k:subsystem param
    public RedirectData(RewardType assetType, string id, JSONNode node)
    {
        this.assetTypeKey = assetType;
        this.assetID = id;

        // With a null node nothing is parsed, so both lists stay empty and systemTimeSlot stays
        // null.
        analyzeRedirectBody(node);
    }

    //for magic shop
    protected RedirectData(RewardType assetType, string assetID)
    {
        this.assetTypeKey = assetType;
        this.assetID = assetID;
    }

    /// <summary>
    /// Gives a RedirectData with no redirect entries for the given asset.
    /// </summary>
    public static RedirectData EmptyData(RewardType assetType, string assetID)
    {
        return new RedirectData(assetType, assetID);
    }

    protected void analyzeRedirectBody(JSONNode node)
    {
        if (node != null)
        {
            systemTimeSlot = new Dictionary<GameSystem, Dictionary<string, List<TimeSlotData>>>();
            foreach (var cell_system in node.JSONDict)
            {
                // A key that is not a GameSystem name or number makes Enum.Parse throw, and
                // nothing in this method catches it, so the exception leaves the constructor.
                GameSystem enumSystem = (GameSystem)Enum.Parse(typeof(GameSystem), cell_system.Key);
                foreach (var cell_param in cell_system.Value.JSONDict)
                {
                    // A "-1" parameter is skipped in every system, before any list or dictionary
                    // entry is created for it.
                    if (cell_param.Key == "-1")
                    {
                        continue;
                    }
                    // Systems named in neither case group fall through the switch and leave no
                    // trace in any collection.
                    switch (enumSystem)
                    {
                        case GameSystem.BATTLE:
                        case GameSystem.ClockTower:
                            foreach (JSONNode battleData in cell_param.Value.AsArray)
                            {
                                // Each array element becomes one battle entry that remembers the
                                // subsystem key, which the popup later checks for "1".
                                RedirectBattleInfo rb = new RedirectBattleInfo(battleData, cell_param.Key);
                                redirectedBattleList.Add(rb);	                               
                            }
                            // ClockTower battles are also recorded as BATTLE, so the popup handles
                            // both through one branch.
                            if (!systemIDList.Contains(GameSystem.BATTLE))
                            {
                                systemIDList.Add(GameSystem.BATTLE);
                            }
                            break;
                        case GameSystem.GUILD:
                        case GameSystem.PvP:
                        case GameSystem.Summon:
                        case GameSystem.Mall:
                        case GameSystem.Pet:
                        case GameSystem.God:
                        case GameSystem.Achievement:
                        case GameSystem.Explore:
                        case GameSystem.EXCHANGE:
                        case GameSystem.Carnival:
                        case GameSystem.DeathMatch:
                        case GameSystem.WheelOfFortune:
                        case GameSystem.EventShop:
                        case GameSystem.PetEvent:
                        case GameSystem.PVPTower:
                        case GameSystem.WhatSexEventShop:
                            
                            // A fresh list is built for every parameter key. For GUILD, lists that
                            // are not stored are simply dropped.
                            List<TimeSlotData> timeSlot = new List<TimeSlotData>(); 
                            if (!systemIDList.Contains(enumSystem))
                            {
                                systemIDList.Add(enumSystem);
                            }

                            // The inner dictionary is created on the first parameter of a system,
                            // and later parameters of that system add to it.
                            if (!systemTimeSlot.ContainsKey(enumSystem))
                            {
                                systemTimeSlot[enumSystem] = new Dictionary<string, List<TimeSlotData>>();
                            }

                            JSONArray timeSlotJson = cell_param.Value.AsArray;
                            if (timeSlotJson != null)
                            {
                                string idString, str_stage_name="";
                                foreach (JSONNode cell_timeslot in timeSlotJson)
                                {
                                    
                                    // A missing "id" or "stage_name" becomes an empty string
                                    // instead of null.
                                    idString = (cell_timeslot["id"] != null) ? cell_timeslot["id"].Value : string.Empty;
                                    str_stage_name = (cell_timeslot["stage_name"] != null) ? cell_timeslot["stage_name"].Value : string.Empty;

                                    List<RedirectTimeSlot> rslist = new List<RedirectTimeSlot>();
                                    if (cell_timeslot["timeslot_settings"] != null)
                                    {
                                        foreach (JSONNode timeSlotSettingNode in cell_timeslot["timeslot_settings"].AsArray)
                                        {
                                            // EventShop windows get 86400 seconds (one day) added
                                            // to their end date. Every other system passes 0,
                                            // which adds nothing.
                                            rslist.Add(new RedirectTimeSlot(timeSlotSettingNode, enumSystem == GameSystem.EventShop ? 86400 : 0));
                                        }
                                    }
                                    // One TimeSlotData is added per array element, even when it
                                    // has no timeslot_settings; in that case its window list is
                                    // empty.
                                    timeSlot.Add(new TimeSlotData(idString,rslist, str_stage_name));
                                }
                            }

                            // GUILD keys are merged. "7" is kept as its own entry, while "4", "12"
                            // and "13" all map to one "4" entry, and the first of them met wins.
                            // For example, keys "12" then "13" store only the list from "12" under
                            // "4". Any other guild key is dropped.
                            if (enumSystem == GameSystem.GUILD)
                            {
                                //裝飾:有裝飾就是 7
                                //非裝飾:有洗禮 12 或有活動 13 或兩個都有就為 4
                                if (cell_param.Key == "7")
                                {
                                    systemTimeSlot[enumSystem].Add("7", timeSlot);
                                }
                                else if (!systemTimeSlot[enumSystem].ContainsKey("4"))
                                {
                                    if (cell_param.Key == "4" || cell_param.Key == "12" || cell_param.Key == "13")
                                    {
                                        systemTimeSlot[enumSystem].Add("4", timeSlot);
                                    }
                                }
                            }
                            else
                            {
                                // Every other system keeps the raw parameter key as its inner key.
                                systemTimeSlot[enumSystem].Add(cell_param.Key, timeSlot);
                            }

                            break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Describes one place to obtain the asset: its id, its availability windows, and the stage
    /// name read from the JSON, kept in textValue.
    /// </summary>
    public class TimeSlotData
    {
        public string id;
        public List<RedirectTimeSlot> timeslot;
        public string textValue;

        public TimeSlotData(string id, List<RedirectTimeSlot> timeslot, string textValue)
        {
            this.id = id;
            this.timeslot = timeslot;
            this.textValue = textValue;
        }
    }
}

/// <summary>
/// Describes one battle where the asset drops. Every field is copied as a string from the node
/// except the two localized names.
/// </summary>
public class RedirectBattleInfo
{
    public string group_id;//變異任務index
    public string chapter_id;//分區ID
    public string chapter_name;//chapter_id_Name
    public string stage_id;//關卡ID
    public string battle_id;//戰役ID
    public string pre_battle_id;
    public string battle_name;//戰役名稱
    public string battle_number;//戰役順序
    public string battle_type;
    public string stage_type;
    public List<RedirectTimeSlot> timeSlotList;
    public string subSystem;
    public string stage_position;
    public string position;
    public RedirectBattleInfo(JSONNode node, string subSystem)
    {
        this.subSystem = subSystem;
        group_id = node["group_id"].Value;
        chapter_id = node["chapter_id"].Value;
        // The chapter and battle names are looked up through Localization once, here; later
        // language changes do not affect them.
        chapter_name = Localization.Get(node["chapter_name"].Value);
        stage_id = node["stage_id"].Value;
        battle_id = node["battle_id"].Value;
        pre_battle_id = node["pre_battle_id"].Value;
        battle_name = Localization.Get(node["battle_name"].Value);
        battle_number = node["battle_number"].Value;
        battle_type = node["battle_type"].Value;
        stage_type = node["stage_type"].Value;
        // stage_position and position stay null when their keys are absent.
        if(node["stage_position"] != null)
        {
            stage_position = node["stage_position"].Value;
        }
        if(node["position"] != null)
        {
            position = node["position"].Value;
        }
        timeSlotList = new List<RedirectTimeSlot>();
        if(node["timeslot_settings"] != null)
        {
            foreach(JSONNode timeslot in node["timeslot_settings"].AsArray)
            {
                // Battle windows are parsed with no end offset.
                timeSlotList.Add(new RedirectTimeSlot(timeslot));
            }
        }
    }

}

/// <summary>
/// Describes one availability window: start and end dates plus start and end times of day, along
/// with the raw type and regular_day numbers.
/// </summary>
public class RedirectTimeSlot
{
    public int type;
    public int regular_day;
    public DateTime startDateTime;
    public TimeSpan startTime;
    public DateTime endDateTime;
    public TimeSpan endTime;
    /// <summary>
    /// endTimeOffSet is a number of seconds added to the end date, and only when an end date was
    /// actually parsed.
    /// </summary>
    public RedirectTimeSlot(JSONNode node, double endTimeOffSet = 0)
    {
        if (node != null)
        {
            this.type = node["type"].AsInt;
            this.regular_day = node["regular_day"].AsInt;
            String dataTimeFormat = "yyyy-MM-dd HH:mm:ss";
            // The all-zero date string means "not set", and the field then keeps
            // default(DateTime), which is DateTime.MinValue. An unset end therefore makes a check
            // like now < endDateTime false.
            if ("0000-00-00 00:00:00" != node["start_datetime"].Value)
            {
                // ParseExact throws FormatException on any other layout. SpecifyKind only labels
                // the value as Local and does not shift it.
                startDateTime = DateTime.SpecifyKind(DateTime.ParseExact(node["start_datetime"].Value, dataTimeFormat, System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Local);
            }
            if ("0000-00-00 00:00:00" != node["end_datetime"].Value)
            {
                endDateTime = DateTime.SpecifyKind(DateTime.ParseExact(node["end_datetime"].Value, dataTimeFormat, System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Local);

                //因為有些event只會填開始與結束日期，開始時間與結束時間都是空的，所以需要讓結束時間有一個offset，程式才會認定event存在
                if (endTimeOffSet > 0)
                    endDateTime = endDateTime.AddSeconds(endTimeOffSet);
            }
            // A missing or unparsable time of day becomes TimeSpan.Zero.
            if (!TimeSpan.TryParse(node["start_time"], out startTime))
                startTime = TimeSpan.Zero;
            if (!TimeSpan.TryParse(node["end_time"], out endTime))
                endTime = TimeSpan.Zero;
        }
    }
}

/// <summary>
/// An empty component: its constructor, Start and Update do nothing.
/// </summary>
public class RedirectNode : MonoBehaviour
{
    public RedirectNode()
    {

    }
    void Start()
    {

    }

    void Update()
    {

    }
}
