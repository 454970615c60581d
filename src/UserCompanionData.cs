/*
 * Turns SimpleJSON nodes into companion data: item settings that reward loyalty and skill points,
 * a per-companion record, and story chat/audio pairs. The record constructor wraps every value in
 * a UniRx ReactiveProperty, and Update later writes new values into those same properties so
 * observers can react. Skill levels and animation status come from JSON objects, with animation
 * status nested as stage, then name, then value.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UniRx;
using UnityEngine;

public struct CompanionItemSetting: IStructWithKey
    {
    public string id;
    public int loyaltyReward;
    public int skillPoinReward;

    /// <summary>
    /// Reads item_id, loyalty_reward and skill_point_reward from one item entry.
    /// </summary>
    public CompanionItemSetting(JSONNode data)
        {
        id = data["item_id"];
        loyaltyReward = data["loyalty_reward"].AsInt;
        skillPoinReward = data["skill_point_reward"].AsInt;
        }

    /// <summary>
    /// Returns the item id, so the item id is this setting's key.
    /// </summary>
    public string GenKey()
        {
        return id;
        }
    }

public class UserCompanionRecord
    {
    public string id;
    public ReactiveProperty<int> level;
    public ReactiveProperty<int> loyalty;
    public ReactiveProperty<int> skillPoint;
    public ReactiveProperty<Dictionary<string, int>> skillLevels;
    public ReactiveProperty<Dictionary<int, Dictionary<string, int>>> animationStatus; // Stage - value

    /// <summary>
    /// When the JSON has no animation_status, animationStatus stays null until an Update that
    /// carries it.
    /// </summary>
    public UserCompanionRecord(JSONNode json)
        {
        id = json["c_id"];
        level = new ReactiveProperty<int>(json["level"].AsInt);
        loyalty = new ReactiveProperty<int>(json["loyalty"].AsInt);
        skillPoint = new ReactiveProperty<int>(json["skill_point"].AsInt);
        Dictionary<string, int> skillLevel = json["skill_level"].JSONDict.ToDictionary(kvp => kvp.Key,
            kvp => kvp.Value.AsInt);
        skillLevels = new ReactiveProperty<Dictionary<string, int>>(skillLevel);
        // A key that is absent from the node compares equal to null here, so this whole block is
        // skipped.
        if (json["animation_status"] != null)
            {
            Dictionary<int, Dictionary<string, int>> aniStatus = new Dictionary<int, Dictionary<string, int>>();
            var enumerator = json["animation_status"].JSONDict.GetEnumerator();
            while (enumerator.MoveNext())
                {
                Dictionary<string, int> ani = enumerator.Current.Value.JSONDict.ToDictionary(
                    kvp => kvp.Key,
                    kvp => kvp.Value.AsInt
                );
                int stage;
                // Keys that do not parse as integers are dropped; two keys that parse to the same
                // stage, such as "1" and "01", make Add throw.
                if (int.TryParse(enumerator.Current.Key, out stage))
                    {
                    aniStatus.Add(stage, ani);
                    }
                }

            animationStatus = new ReactiveProperty<Dictionary<int, Dictionary<string, int>>>(aniStatus);
            }
        }

    /// <summary>
    /// Existing properties are kept and only their values are set, so subscriptions on level,
    /// loyalty and the others survive each update.
    /// </summary>
    public void Update(JSONNode json)
        {
        level.Value = json["level"].AsInt;
        loyalty.Value = json["loyalty"].AsInt;
        skillPoint.Value = json["skill_point"].AsInt;
        Dictionary<string, int> skillLevel = json["skill_level"].JSONDict.ToDictionary(kvp => kvp.Key,
            kvp => kvp.Value.AsInt);
        // A new dictionary is assigned each time rather than editing the old one in place.
        skillLevels.Value = skillLevel;
        // Without animation_status in this update, the previous animation status is left as it
        // was.
        if (json["animation_status"] != null)
            {
            Dictionary<int, Dictionary<string, int>> aniStatus = new Dictionary<int, Dictionary<string, int>>();
            var enumerator = json["animation_status"].JSONDict.GetEnumerator();
            while (enumerator.MoveNext())
                {
                Dictionary<string, int> ani = enumerator.Current.Value.JSONDict.ToDictionary(
                    kvp => kvp.Key,
                    kvp => kvp.Value.AsInt
                );
                int stage;
                if (int.TryParse(enumerator.Current.Key, out stage))
                    {
                    aniStatus.Add(stage, ani);
                    }
                }

            // This is reached when the constructor saw no animation_status, so nothing can have
            // subscribed to it yet.
            if (animationStatus == null)
                {
                animationStatus = new ReactiveProperty<Dictionary<int, Dictionary<string, int>>>(aniStatus);
                }
            else
                {
                animationStatus.Value = aniStatus;
                }
            }
        }
    }

public struct CompanionStorySetting
    {
    public string chat;
    public string audio;

    /// <summary>
    /// Reads the chat and audio strings of one story entry.
    /// </summary>
    public CompanionStorySetting(JSONNode data)
        {
        chat = data["chat"];
        audio = data["audio"];
        }
    }
