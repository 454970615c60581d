/*
 * Fetches and claims consecutive-event quest progress from the server, and answers read-only
 * questions about it from the shared InfoManagerOf stores. Each of the two coroutines issues one
 * API call, then yields every frame on a local wait flag that both the success and failure
 * callbacks clear. Responses nest records by event and then by quest; each record is flattened
 * into a UserConsecutiveEventRecord keyed like its ConsecutiveEventQuestSetting, which is how the
 * extension methods match a quest setting to its user record. Quest settings need to be loaded
 * before records are parsed, because the record constructor looks up its quest's target score.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SimpleJSON;
using UnityEngine;

public static class ConsecutiveEventManager
{
    /// <summary>
    /// Waits one frame before sending the request. onClaimFinish receives true only when the
    /// success callback ran, since a failure leaves claimSuccess false. On success the granted
    /// rewards are shown in a popup, and the returned records are merged into the store without
    /// clearing it, so records missing from the response keep their old values.
    /// </summary>
    public static IEnumerator ClaimQuestReward(string eventId, string questId, Action<bool> onClaimFinish)
    {
        bool wait = false;
        bool claimSuccess = false;

        yield return null;

        wait = true;
        claimSuccess = false;

        Hashtable headers = new Hashtable();
        headers["event_id"] = eventId;
        headers["quest_id"] = questId;

        APIRequest.APICall(APIPath.ClaimConsecutiveQuestReward, NetworkHandler.HTTP_METHOD_POST, headers, delegate(JSONNode response)
        {
            Utility.ShowRewardListPopup(response["rewards"].AsArray.Childs.Select(x =>
            {
                return new RewardData(x);
            }).ToArray());

            InfoManagerOf<UserConsecutiveEventRecord>.instance.AddOrUpdate(response["event_quest_record"].JSONDict.SelectMany(kvp =>
                kvp.Value.JSONDict.Select(kvp2 =>
                {
                    return new UserConsecutiveEventRecord(kvp2.Value);
                })
            ));

            wait = false;
            claimSuccess = true;
        },
        delegate()
        {
            wait = false;
        });

        // Both callbacks clear wait, so the coroutine resumes within a frame after either one
        // runs; while neither has run, it keeps yielding.
        while (wait)
        {
            yield return null;
        }

        Utility.showLoadingIndicator(false, 0.5f);
        onClaimFinish(claimSuccess);
        Utility.hideHalfLoadingIndicator();
    }

    /// <summary>
    /// Replaces the whole record store with the server's copy. The store is cleared before the key
    /// check, so a response without event_quest_record leaves it empty, while a failed request
    /// leaves it untouched.
    /// </summary>
    public static IEnumerator QueryUserProgress()
    {
        bool wait = true;

        APIRequest.APICall("consecutive-event/user-record", NetworkHandler.HTTP_METHOD_GET, null, delegate(JSONNode response)
        {
            InfoManagerOf<UserConsecutiveEventRecord>.instance.Clear();

            if (response["event_quest_record"] != null)
            {
                InfoManagerOf<UserConsecutiveEventRecord>.instance.AddOrUpdate(response["event_quest_record"].JSONDict.SelectMany(kvp =>
                    kvp.Value.JSONDict.Select(kvp2 =>
                    {
                        return new UserConsecutiveEventRecord(kvp2.Value);
                    })
                ));
            }
            wait = false;
        },
        delegate ()
        {
            wait = false;
        });

        while (wait)
        {
            yield return null;
        }

        Utility.hideHalfLoadingIndicator();
    }

    #region Read Information Question
    /// <summary>
    /// Returns the first event setting whose time slot contains the current time, in the map's
    /// enumeration order, or the type's default when none does.
    /// </summary>
    public static ConsecutiveEventSetting getCurrentEvent()
    {
        return InfoManagerOf<ConsecutiveEventSetting>.instance.InfoMap.Values.FirstOrDefault(x => x.timeSlot.inTime());
    }

    /// <summary>
    /// An empty or null id gives an empty list instead of a match on that id.
    /// </summary>
    public static List<ConsecutiveEventQuestSetting> getQuestList(this ConsecutiveEventSetting eventInfo)
    {
        if (!string.IsNullOrEmpty(eventInfo.id))
        {
            return InfoManagerOf<ConsecutiveEventQuestSetting>.instance.InfoMap.Values.Where(x => x.eventId == eventInfo.id).ToList();
        }

        return new List<ConsecutiveEventQuestSetting>();
    }

    /// <summary>
    /// A quest with no user record counts as Normal.
    /// </summary>
    public static EventQuestStatus getQuestStatus(this ConsecutiveEventQuestSetting info)
    {
        UserConsecutiveEventRecord questRec;
        if (InfoManagerOf<UserConsecutiveEventRecord>.instance.InfoMap.TryGetValue(info.GenKey(), out questRec))
        {
            return questRec.questStatus;
        }

        return EventQuestStatus.Normal;
    }

    /// <summary>
    /// Counts daily top-up quests that are already Completed or Collected; for example, three such
    /// quests with statuses Completed, Collected and Normal give 2.
    /// </summary>
    public static int getDailyTopupQuestProgress(this ConsecutiveEventSetting info)
    {
        return info.getQuestList().Where(x => x.questType == ConsecutiveEventQuestType.DailyTopup)
            .Count(x => x.getQuestStatus() == EventQuestStatus.Collected || x.getQuestStatus() == EventQuestStatus.Completed);
    }

    /// <summary>
    /// Takes the latest update date among started daily top-up quests and checks it against today's
    /// server date. Unstarted quests give yesterday's server date, which never passes on its own.
    /// With no daily top-up quests, Max throws on the empty sequence.
    /// </summary>
    public static bool isFinishPurchaseToday(this ConsecutiveEventSetting info)
    {
        return info.getQuestList().Where(x => x.questType == ConsecutiveEventQuestType.DailyTopup)
            .Select(x =>
            {
                UserConsecutiveEventRecord r = InfoManagerOf<UserConsecutiveEventRecord>.instance.Get(x.GenKey());
                if (r.questStatus > EventQuestStatus.Normal)
                {
                    return r.lastCountUpdateTime.Date;
                }

                return GameTime.Instance.ServerTime.Date.AddDays(-1.0);
            }).Max() >= GameTime.Instance.ServerTime.Date;
    }

    /// <summary>
    /// A quest with no user record has 0 progress.
    /// </summary>
    public static int getProgressCount(this ConsecutiveEventQuestSetting info)
    {
        UserConsecutiveEventRecord questRec;
        if (InfoManagerOf<UserConsecutiveEventRecord>.instance.InfoMap.TryGetValue(info.GenKey(), out questRec))
        {
            return questRec.count;
        }

        return 0;
    }

    public static ConsecutiveEventQuestSetting getQuest(string eventId, string questId)
    {
        return InfoManagerOf<ConsecutiveEventQuestSetting>.instance.Get(ConsecutiveEventQuestSetting.makeKey(eventId, questId));
    }
    #endregion
}

/// <summary>
/// One user's progress on one quest of one event, built from a server JSON node.
/// </summary>
public struct UserConsecutiveEventRecord : IStructWithKey
{
    public string eventId;
    public string questId;
    public int count;
    public EventQuestStatus questStatus;
    /// <summary>
    /// Only its date part is used, when isFinishPurchaseToday compares it with the server date.
    /// </summary>
    public DateTime lastCountUpdateTime;

    public UserConsecutiveEventRecord(JSONNode node)
    {
        this.eventId = (string)node["event_id"];
        this.questId = (string)node["quest_id"];
        this.count = node["count"].AsInt;

        // The quest setting supplies the target score used below to derive the status.
        var questInfo = ConsecutiveEventManager.getQuest(this.eventId, this.questId);
        this.questStatus = (EventQuestStatus)node["status"].AsInt;

        // DateTime.Parse throws if the string is null or not a recognized date, so one bad record
        // aborts building the whole batch.
        this.lastCountUpdateTime = DateTime.Parse((string)node["last_count_update_time"]);

        // The server status is kept unless it is Normal; a Normal record that has reached its
        // target becomes Completed locally. For example, count 5 against targetScore 5 becomes
        // Completed, while count 4 stays Normal.
        if (this.questStatus == EventQuestStatus.Normal)
        {
            if (this.count >= questInfo.targetScore)
            {
                this.questStatus = EventQuestStatus.Completed;
            }
        }
    }

    /// <summary>
    /// Uses the same key scheme as quest settings, so getQuestStatus and getProgressCount find this
    /// record through the setting's GenKey.
    /// </summary>
    public string GenKey()
    {
        return ConsecutiveEventQuestSetting.makeKey(this.eventId, this.questId);
    }
}
