/*
 * Holds one sign-in event parsed from a JSON node: its identity, texts, time window, per-day and
 * final rewards, and the speech lines used around a claim. The constructor copies each key only
 * when the key is present and its value is not the text "null". Missing keys leave the field
 * defaults, such as loop at -1 and empty lists. Without a node, every field keeps its default.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

public class SignInEventData
{
    public enum SignInType
    {
        liberty = 0,             //可缺席
        constraint = 1,          //不可缺席
    }

    public string ID;
    public string name;
    public string description;
    public string imageParh;
    public string finalRewardDescription;
    public SignInType signInType;
    public DateTime starTime;
    public DateTime endTime;
    public int loop = -1;                                                           //持續天數
    public List<RewardData> finalRewards = new List<RewardData>();                  //最後拿的獎勵
    public List<List<RewardData>> normalRewards = new List<List<RewardData>>();     //每日獎勵
    public string signInGroup;                                                      //每月設定不同的數值避免重複(例如:El0317)

    /// <summary>
    /// Speech lines come from speech_before, final_speech and speech_after. The sign-in popup
    /// passes the first entry of the last two lists to its message step.
    /// </summary>
    public List<string> beforeNormalReward = new List<string>();
    public List<string> beforeFinalReward = new List<string>();
    public List<string> afterReward = new List<string>();

    public SignInEventData(SimpleJSON.JSONNode dataNode = null)
    {
        if (dataNode != null)
        {
            SimpleJSON.JSONNode result;
            // Each check reads the key once into result. SimpleJSON's node for a missing key
            // compares equal to null, so absent keys are skipped.
            if ((result = dataNode["id"]) != null && !result.Value.Equals("null"))
            {
                ID = result.Value;
            }
            if ((result = dataNode["name"]) != null && !result.Value.Equals("null"))
            {
                name = result.Value;
            }
            if ((result = dataNode["description"]) != null && !result.Value.Equals("null"))
            {
                description = result.Value;
            }
            if ((result = dataNode["final_description"]) != null && !result.Value.Equals("null"))
            {
                finalRewardDescription = result.Value;
            }
            if ((result = dataNode["img_path"]) != null && !result.Value.Equals("null"))
            {
                imageParh = result.Value;
            }
            if ((result = dataNode["skippable"]) != null && !result.Value.Equals("null"))
            {
                // AsInt yields 0 for text that is not a number, which maps to liberty. Other
                // integers pass through the cast unchanged.
                signInType = (SignInType)result.AsInt;
            }
            if ((result = dataNode["group_id"]) != null && !result.Value.Equals("null"))
            {
                signInGroup = result.Value;
            }

            // Convert.ToDateTime parses with the current culture and throws FormatException on
            // text it cannot read.
            if ((result = dataNode["start_time"]) != null && !result.Value.Equals("null"))
            {
                starTime = Convert.ToDateTime(result.Value);
            }

            if ((result = dataNode["expiry_time"]) != null && !result.Value.Equals("null"))
            {
                endTime = Convert.ToDateTime(result.Value);
            }

            if ((result = dataNode["loop"]) != null && !result.Value.Equals("null"))
            {
                loop = result.AsInt;
            }

            // price_settings is an array of arrays, and each inner array is one day's rewards. For
            // example, [[a,b],[c]] gives two days, with two rewards and one reward.
            if ((result = dataNode["price_settings"]) != null && !result.Value.Equals("null"))
            {
                foreach (JSONNode pNODE in result.AsArray)
                {
                    List<RewardData> rewardList = new List<RewardData>();
                    foreach (JSONNode reward in pNODE.AsArray)
                    {
                        RewardData rewardData = new RewardData(reward);
                        rewardList.Add(rewardData);
                    }
                    normalRewards.Add(rewardList);
                }
            }
            // final_reward is a flat array, and all of its rewards go to the single final row.
            if ((result = dataNode["final_reward"]) != null && !result.Value.Equals("null"))
            {
                foreach (JSONNode reward in result.AsArray)
                {
                    RewardData rewardData = new RewardData(reward);
                    finalRewards.Add(rewardData);
                }
            }

            if ((result = dataNode["speech_before"]) != null && !result.Value.Equals("null"))
            {
                foreach (JSONNode speak in result.AsArray)
                {
                    beforeNormalReward.Add(speak.Value);
                }
            }
            if ((result = dataNode["final_speech"]) != null && !result.Value.Equals("null"))
            {
                foreach (JSONNode speak in result.AsArray)
                {
                    beforeFinalReward.Add(speak.Value);
                }
            }
            if ((result = dataNode["speech_after"]) != null && !result.Value.Equals("null"))
            {
                foreach (JSONNode speak in result.AsArray)
                {
                    afterReward.Add(speak.Value);
                }
            }
        }
    }
}
