/*
 * Holds the lazily created singleton that stores per-event settings parsed from server JSON along
 * with the player's event progress. From these it derives the active event, its level and intimacy
 * tiers, shop packages and notification flags. Most static helpers first resolve the active event
 * through CurrentEventId, which scans EventSettings for the event whose time window contains the
 * server time. They then index that event's level or intimacy lists with the levels held in
 * UserEventData. Settings must be loaded with UpdateEventSetting and an event must be running
 * before those helpers are called, or the dictionary lookup throws.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using SimpleJSON;

public class EventManager {
    /// <summary>
    /// Backing field for Instance; Reset replaces it with a fresh object, dropping all loaded
    /// settings and user data.
    /// </summary>
    private static EventManager _instance;

    /// <summary>
    /// Keyed by the id parsed from each JSON object key, not from the setting's own id field.
    /// </summary>
    public Dictionary<int, EventSetting> EventSettings = new Dictionary<int, EventSetting>();
    public UserEventData UserEventData = new UserEventData();

    public static EventManager Instance {
        get {
            if (_instance == null) {
                _instance = new EventManager();
            }
            return _instance;
        }
    }

    public static void Reset() {
        _instance = new EventManager();
    }

    /// <summary>
    /// Merges rather than replaces: entries absent from the node are kept, and a repeated key
    /// overwrites the earlier setting. Only entries with type 0 are stored. Keys must be integer
    /// strings, or int.Parse throws.
    /// </summary>
    public void UpdateEventSetting(JSONNode eventSettingNode)
    {
        if (eventSettingNode != null)
        {
            foreach (KeyValuePair<string,JSONNode> p in eventSettingNode.JSONDict)
            {
                if (p.Value["type"].AsInt == 0)
                {
                    EventSetting setting = new EventSetting(p.Value);
                    if (this.EventSettings.ContainsKey(int.Parse(p.Key)))
                    {
                        this.EventSettings[int.Parse(p.Key)] = setting;
                    }
                    else
                    {
                        this.EventSettings.Add(int.Parse(p.Key), setting);
                    }
                }
            }
        }
    }

    public void UpdateUserEventData(JSONNode data) {
        this.UserEventData.UpdateUserEventData(data);
    }

    /// <summary>
    /// Throws KeyNotFoundException when no event is active, because CurrentEventId then returns -1.
    /// </summary>
    public static EventSetting CurrentEventSetting() {
        return EventManager.Instance.EventSettings[CurrentEventId()];
    }
    /// <summary>
    /// When the event level has reached or passed the number of level tiers, the last intimacy tier
    /// is returned. Otherwise tier boosterLevel - 1 is used, so intimacy levels are 1-based:
    /// boosterLevel 1 gives index 0.
    /// </summary>
    public static IntimacyLevelSetting CurrentIntimacySetting() {
        if (CurrentEventLevel() >= CurrentEventSetting().levelSetting.Count)
        {
            EventSetting currentSetting = EventManager.Instance.EventSettings[CurrentEventId()];
            return currentSetting.intimacyLevelSetting.Last();
        }
        return EventManager.Instance.EventSettings[CurrentEventId()].intimacyLevelSetting[CurrentIntimacyLevel() - 1];
    }
    public static EventLevelSetting CurrentEventLevelSetting() {
        return EventManager.Instance.EventSettings[CurrentEventId()].levelSetting[CurrentEventLevel()];
    }
    /// <summary>
    /// The Prev and Next helpers assume a neighbour exists. Intimacy level 1 makes the previous
    /// index -1, and the last event level makes the next index out of range; both throw.
    /// </summary>
    public static IntimacyLevelSetting PrevIntimacyLevelSetting() {
        return EventManager.Instance.EventSettings[CurrentEventId()].intimacyLevelSetting[CurrentIntimacyLevel() - 2];
    }
    public static EventLevelSetting PrevEventLevelSetting() {
        return EventManager.Instance.EventSettings[CurrentEventId()].levelSetting[CurrentEventLevel() - 1];
    }
    public static IntimacyLevelSetting NextIntimacyLevelSetting() {
        return EventManager.Instance.EventSettings[CurrentEventId()].intimacyLevelSetting[CurrentIntimacyLevel()];
    }
    public static EventLevelSetting NextEventLevelSetting() {
        return EventManager.Instance.EventSettings[CurrentEventId()].levelSetting[CurrentEventLevel() + 1];
    }

    /// <summary>
    /// Returns the first setting in dictionary order whose window strictly contains the server
    /// time, so the bounds count as outside. Example: startTime 100, endTime 200 and server time
    /// 100 gives -1 unless another event matches.
    /// </summary>
    public static int CurrentEventId() {
        foreach (KeyValuePair<int, EventSetting> p in EventManager.Instance.EventSettings) {
            EventSetting setting = p.Value;
            if (GameTime.Instance.ServerUnixForCountDown > setting.startTime && GameTime.Instance.ServerUnixForCountDown < setting.endTime)
                return setting.id;
        }
        return -1;
    }
    public static int CurrentIntimacyLevel() {
        return EventManager.Instance.UserEventData.boosterLevel;
    }
    public static int CurrentEventLevel() {
        return EventManager.Instance.UserEventData.level;
    }

    /// <summary>
    /// The event level indexes levelSetting from 0, so with 5 tiers the maximum is reached at level
    /// 4.
    /// </summary>
    public static bool IsEventLevelMax() {
        return CurrentEventLevel() >= CurrentEventSetting().levelSetting.Count - 1;
    }

    public static string GetPetIconPath(int poseLevel) {
        return string.Format("/pet_event/Event_{0}/Pet{1}_Event_CharFace_{2}.png", CurrentEventId(), CurrentEventSetting().petId, poseLevel);
    }

    /// <summary>
    /// Gives the gem count when eventExpItemType is 1, and the item quantity from itemDict when it
    /// is 5 and the item is owned; in every other case it gives 0.
    /// </summary>
    public int PlayerGiftQty() {

        int giftQty = 0;
        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;

        if (CurrentEventSetting().eventExpItemType == 1) {
            giftQty = playerInfo.GemsAmount;
        }

        if (CurrentEventSetting().eventExpItemType == 5 && playerInfo.itemDict.ContainsKey(CurrentEventSetting().eventExpItemId.ToString())) {
            giftQty = playerInfo.itemDict[CurrentEventSetting().eventExpItemId.ToString()].ItemQTY;
        }

        return giftQty;
    }

    /// <summary>
    /// Keeps mall packages tied to the active event that are not first-purchase offers and cost
    /// gems, with eventId compared as a string. They are sorted by id and returned as objects
    /// holding MallPackageSetting.
    /// </summary>
    public static List<object> GetGemPackage() {
        List<object> list = new List<object>();
        
        foreach (MallPackageSetting value in ServerSettingManager.Instance.dict_MallPackageSetting.Values) {
            if (value.packageType != MallPackageSetting.PackageType.FristPurchase && value.eventId == CurrentEventId().ToString() && value.costType == RewardType.Gem)
                list.Add(value);
        }

        return list.OrderBy<object, int>(x => ((MallPackageSetting)x).id).ToList();
    }

    /// <summary>
    /// Uses the same filter as GetGemPackage, but keeps packages paid with real money.
    /// </summary>
    public static List<object> GetNutakuGoldPackage() {
        List<object> list = new List<object>();

        foreach (MallPackageSetting value in ServerSettingManager.Instance.dict_MallPackageSetting.Values) {
            if (value.packageType != MallPackageSetting.PackageType.FristPurchase && value.eventId == CurrentEventId().ToString() && value.costType == RewardType.RealMoney)
                list.Add(value);
        }

        return list.OrderBy<object, int>(x => ((MallPackageSetting)x).id).ToList();
    }

    public static bool HaveNotification() {
        return IsEnergyFull() || HaveIntimacyNotification() || HaveRewardNotification();
    }

    public static bool IsEnergyFull() {
        // Energy stops counting toward notifications once the event is at its last level.
        if (IsEventLevelMax()) {
            return false;
        }
        return EventManager.Instance.UserEventData.energy.Value >= CurrentEventLevelSetting().maxEnergy;
    }

    public static bool HaveIntimacyNotification() {
        if (IsEventLevelMax()) {
            return false;
        }

        // True only while the intimacy level can still rise and the player owns enough gems or
        // event items to pay the current tier's upgrade cost.
        if (CurrentIntimacyLevel() < CurrentEventSetting().intimacyLevelSetting.Count - 1) {
            int ownedAmount = 0;
            PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
            IntimacyLevelSetting intimacyLevel = CurrentIntimacySetting();

            if (intimacyLevel.upgradeCost.RewardType == RewardType.Gem) {
                ownedAmount = playerInfo.GemsAmount;
            } else if (intimacyLevel.upgradeCost.RewardType == RewardType.Item) {
                ownedAmount = Instance.PlayerGiftQty();
            }

            return ownedAmount >= intimacyLevel.upgradeCost.Value;
        }

        return false;
    }

    public static bool HaveRewardNotification() {
        // With no reward list, any level above 0 counts as unclaimed. Otherwise levels are scanned
        // from the current one down to 1, and the result is true if any is missing; level 0 is
        // never checked. Example: level 3 with rewardLevel {1,3} gives true because 2 is missing.
        if (EventManager.Instance.UserEventData.rewardLevel == null) {
            return CurrentEventLevel() > 0 ? true : false;
        } else {
            bool retVal = false;
            for (int i = CurrentEventLevel(); i > 0; i--) {
                retVal |= !EventManager.Instance.UserEventData.rewardLevel.Contains(i);
            }
            return retVal;
        }
    }
}
