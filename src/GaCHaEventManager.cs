using SimpleJSON;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class GachaEventManager
{
    private static GachaEventManager _instance;
    /// <summary>
    /// Lazily creates the one shared manager on first read, so every caller works on the same
    /// stepGachaDataList.
    /// </summary>
    public static GachaEventManager instance
    {
        get
        {
            if (null == _instance)
            {
                _instance = new GachaEventManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Filled only by SetupGachaSetting, which appends and never clears, so a second setup call
    /// keeps the earlier events beside the new ones.
    /// </summary>
    public List<StepGaChaEvent> stepGachaDataList = new List<StepGaChaEvent>();

    public GachaEventManager()
    {
    }

    /// <summary>
    /// Returns the first event in list order that is active and has started but not ended on the
    /// server clock, or null when none does; for example, with start 100, end 200 and server time
    /// 150, the remaining time is 50 and the event is returned.
    /// </summary>
    public StepGaChaEvent IsOpen()
    {
        for (int i = 0; i < stepGachaDataList.Count; i++)
        {
            if (stepGachaDataList[i].active)
            {
                long remaintime = 0;
                // When server time is at or before startTime, remaintime stays 0 and the event is
                // skipped, so an event that has not started counts as closed.
                if (stepGachaDataList[i].startTime < GameTime.Instance.ServerUnixForCountDown)
                {
                    remaintime = stepGachaDataList[i].endTime - GameTime.Instance.ServerUnixForCountDown;
                }
                if (remaintime > 0)
                {
                    return stepGachaDataList[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Expects a JSON array with one object per event; each optional field is set only when its key
    /// is present, otherwise the field keeps its default.
    /// </summary>
    public void SetupGachaSetting(SimpleJSON.JSONNode node)
    {
        StepGaChaEvent stepGaCha;
        foreach (SimpleJSON.JSONNode item in node.AsArray)
        {
            stepGaCha = new StepGaChaEvent();

            if (item["active"] != null)
            {
                stepGaCha.active = item["active"].AsBool;
            }

            if (item["banner_path"] != null)
            {
                stepGaCha.backgroundImage = (string)item["banner_path"];
            }

            if (item["event_id"] != null)
            {
                stepGaCha.eventid = item["event_id"].AsInt;
            }

            if (item["start_time"] != null)
            {
                stepGaCha.startTime = item["start_time"].AsLong;
            }

            if (item["end_time"] != null)
            {
                stepGaCha.endTime = item["end_time"].AsLong;
            }

            if (item["round_limit"] != null)
            {
                stepGaCha.roundLimit = item["round_limit"].AsInt;
            }

            if (item["total_step"] != null)
            {
                stepGaCha.totalStep = item["total_step"].AsInt;
            }

            // Each key of bonus_list becomes a roundRewards key; Dictionary.Add throws if the same
            // key appears twice.
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> roundReward in item["bonus_list"].JSONDict)
            {
                string key = roundReward.Key;
                // Turns every child of the array under that key into its own RewardData.
                List<RewardData> valueList = new List<RewardData>(roundReward.Value.AsArray.Childs.Select(o => new RewardData(o)));
                stepGaCha.roundRewards.Add(key, valueList);
            }

            // The keys of step_detail_setting are dropped; steps are kept in the order the
            // dictionary yields them.
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> item02 in item["step_detail_setting"].JSONDict)
            {
                stepGaCha.StepSettingDataList.Add(new StepSetting(item02.Value));

            }

            stepGachaDataList.Add(stepGaCha);
        }
    }
}

public class StepGaChaEvent
{
    public bool active = false;  //開關活動
    public int eventid;
    public long startTime; //開始時間
    public long endTime; //結束時間
    public int roundLimit; //回合步數
    public string backgroundImage;
    public int totalStep;  //單回合總步數

    /// <summary>
    /// Keyed by the raw string keys read from bonus_list.
    /// </summary>
    public Dictionary<string, List<RewardData>> roundRewards = new Dictionary<string, List<RewardData>>();

    public List<StepSetting> StepSettingDataList = new List<StepSetting>();

}

public class StepSetting
{
    public bool active = false;  //開關活動
    public int stepid; //階段id
    public int step; //步數
    public RewardData cost = new RewardData();  //骰子消耗
    public List<RewardData> bonusRewardList = new List<RewardData>(); //扭蛋獎勵
    public string banner_path;
    public int drawCount;  //骰子出幾格
    public int gachaponPool;  //卡池ID
    /// <summary>
    /// A null node leaves every field at its default, with cost as an empty RewardData.
    /// </summary>
    public StepSetting(JSONNode nodeData)
    {
        if (nodeData != null)
        {
            active = nodeData["active"].AsBool;
            stepid = nodeData["step_id"].AsInt;
            step = nodeData["step"].AsInt;
            banner_path = nodeData["banner_path"];
            drawCount = nodeData["draw_count"].AsInt;
            // The integer asset_type is cast straight to the RewardType enum, so the server's
            // numbering must match the enum's values.
            cost.RewardType = (RewardType)nodeData["asset_type"].AsInt;
            cost.Value = nodeData["value"].AsInt;
            // cost is filled from three flat fields of the step node rather than from a nested
            // reward object.
            cost.AssetId = nodeData["asset_id"];
            gachaponPool = nodeData["gachapon_pool_id"].AsInt;
        }
    }
}

public class StepDownGaChaUserRecord
{
    public string userId;
    public int event_id = 0;
    public int round = 0;
    public int current_step = 0;
}

public class GaChaPonSetting
{
    public string id;
    public string type_id;

    /// <summary>
    /// Maps a string key to the list of entries that can be drawn under it.
    /// </summary>
    public Dictionary<string, List<GaChapool>> pool = new Dictionary<string, List<GaChapool>>();
}

public class GaChapool
{
    public int rate;
    public int value;
    public string group;

    public bool is_spirit;
    public string pet_id;
}
