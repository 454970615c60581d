/*
 * Holds the client-side state of a timed rock-paper-scissors event: server event settings keyed by
 * id, plus the player's progress in the running event. UpdateEventSetting and UpdateUserEventData
 * fill the shared singleton from server JSON, and the static queries then read it. Most queries go
 * through CurrentEventSetting, which picks the event whose time window contains the current server
 * time. Level lookups index levelSetting by the zero-based level taken from the server tier. So an
 * event must be active and user data loaded before the notification, energy and gift queries run.
 */
using System.Collections.Generic;
using UnityEngine;

using SimpleJSON;

/// <summary>
/// Event mora manager.
/// </summary>
public class EventMoraManager {

    /// <summary>
    /// Created lazily by Instance; every static method below reads this one object.
    /// </summary>
    private static EventMoraManager _instance;
    public PlayerEventMoraData userData;
    public Dictionary<int, EventMoraSetting> EventSettings = new Dictionary<int, EventMoraSetting>();

    public static EventMoraManager Instance {
        get {
            if (_instance == null) {
                _instance = new EventMoraManager ();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Only entries whose "type" is 1 are kept, keyed by the JSON key parsed as an int. An existing
    /// id is overwritten and a new one is added. Ids missing from a later update stay in the
    /// dictionary, and int.Parse throws on a non-numeric key.
    /// </summary>
    public void UpdateEventSetting(JSONNode eventSettingNode){
        if (eventSettingNode != null) {
            foreach (KeyValuePair<string, JSONNode> item in eventSettingNode.JSONDict) {

                if (item.Value ["type"].AsInt == 1) {
                    EventMoraSetting setting = new EventMoraSetting (item.Value);
                    if (EventSettings.ContainsKey(int.Parse(item.Key))) {
                        EventSettings[int.Parse(item.Key)] = setting;
                    }else {
                        EventSettings.Add (int.Parse(item.Key), setting);
                    }

                }
            }
        }
    }

    public void UpdateUserEventData(JSONNode node){
        // Assigns through Instance, so the singleton's data is replaced whichever object this is
        // called on.
        Instance.userData = new PlayerEventMoraData (node);
    }

    /// <summary>
    /// Both bounds are strict, so at exactly startTime or endTime no event counts as current. If
    /// windows overlap, the first match in dictionary order wins. -1 means no running event.
    /// </summary>
    public static int CurrentEventId(){
        foreach(KeyValuePair<int, EventMoraSetting> item in Instance.EventSettings){
            EventMoraSetting setting = item.Value;
            if (GameTime.Instance.ServerUnixForCountDown > setting.startTime && GameTime.Instance.ServerUnixForCountDown < setting.endTime) {
                return setting.eventId;
            }
        }
        return -1;
    }

    /// <summary>
    /// Uses the same window test as CurrentEventId but returns the setting, or null when no event
    /// is running.
    /// </summary>
    public static EventMoraSetting CurrentEventSetting(){
        foreach(KeyValuePair<int, EventMoraSetting> item in Instance.EventSettings){
            EventMoraSetting setting = item.Value;
            if (GameTime.Instance.ServerUnixForCountDown > setting.startTime && GameTime.Instance.ServerUnixForCountDown < setting.endTime) {
                return setting;
            }
        }
        return null;
    }

    // 體力滿或有獎勵未領取提示
    public static bool HaveNotification() {
        return IsEnergyFull () || HaveRewardNotification ();
    }

    /// <summary>
    /// Level is zero-based, so both loops cover levels 1 up to the current level and skip level 0.
    /// </summary>
    public static bool HaveRewardNotification() {
        if (Instance.userData.rewardLevel == null) {
            return Instance.userData.level > 0;
        } else {
            bool result = false;
            // True if any reached level is missing from the claimed list; for example, level 3
            // with claimed {1, 3} finds level 2 unclaimed.
            for (int i = Instance.userData.level; i > 0; i--) {
                result = result || !Instance.userData.rewardLevel.Contains (i);
            }
            // A level with an unlock picture counts as pending until a PlayerPrefs key built from
            // the pet id and unlockCG minus one exists; pet 7 with unlockCG 2 checks
            // "PetEventCG7_1".
            for (int i = Instance.userData.level; i > 0; i--) {
                EventLevelSetting item = CurrentEventSetting().levelSetting[i];
                if (item.unlockCG != -1) {
                    result = result || !PlayerPrefs.HasKey ("PetEventCG" + CurrentEventSetting().petId+"_" + (CurrentEventSetting().levelSetting [i].unlockCG -1));
                }
            }

            return result;
        }
        

    }

    public static bool IsEnergyFull() {
        // At level 15 energy is never reported full; any other level compares current energy with
        // that level's maxEnergy.
        if (Instance.userData.level == 15) {
            return false;
        } else {
            return Instance.userData.CurrentWillPower >= CurrentEventSetting().levelSetting [Instance.userData.level].maxEnergy;
        }

    }

    #region

    /// <summary>
    /// Keeps mall packages that are not first-purchase packages, whose eventId string equals the
    /// current event id and that cost gems. With no running event the comparison is against "-1".
    /// </summary>
    public static List<object> GetGemPackage(){
        List<object> result = new List<object> ();
        foreach (MallPackageSetting item in ServerSettingManager.Instance.dict_MallPackageSetting.Values) {

            if (item.packageType != MallPackageSetting.PackageType.FristPurchase) {
                if (item.eventId == CurrentEventId().ToString() &&  item.costType == RewardType.Gem ) {
                    result.Add (item);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Applies the same filter as GetGemPackage but keeps packages paid with real money.
    /// </summary>
    public static List<object> GetNutakuGoldPackage(){
        List<object> result = new List<object> ();
        foreach (MallPackageSetting item in ServerSettingManager.Instance.dict_MallPackageSetting.Values) {
            if (item.packageType != MallPackageSetting.PackageType.FristPurchase) {
                if (item.eventId == CurrentEventId().ToString() &&  item.costType == RewardType.RealMoney) {
                    result.Add (item);
                }
            }
        }
        return result;
    }

    #endregion

    /// <summary>
    /// Returns the gem balance when the event item is gems, the held item count when it is an item
    /// the player owns, and 0 otherwise.
    /// </summary>
    public int PlayerGiftQty() {
        int result = 0;
        PlayerData playerData = MainGameController.RunningGame.playerInfo;
        if ( CurrentEventSetting().eventItem.RewardType == RewardType.Gem) {
            result = playerData.GemsAmount;
        }else if (CurrentEventSetting().eventItem.RewardType == RewardType.Item && playerData.itemDict.ContainsKey(CurrentEventSetting().eventItem.AssetId.ToString())) {
            result = playerData.itemDict [CurrentEventSetting().eventItem.AssetId.ToString()].ItemQTY;
        }
        return result;
    }
}



/// <summary>
/// Event mora setting.
/// </summary>
public class EventMoraSetting {

    public int eventId;
    public int petId;
    public int status;
    public long startTime;
    public long endTime;

    public int energyRefillAmount; // 威力補充的恢復量
    public List<int> energyRefillCost = new List<int>();
    public int enRefillTickPeriod; // 體力換紅酒補充的時間
    public int enRefillTickAmount; // 體力換紅酒補充每次回復的分鐘
    public RewardData eventItem; // 活動道具
    public List<EventLevelSetting> levelSetting = new List<EventLevelSetting>();
    public List<WineSetting> wineDataList = new List<WineSetting>();

    public int unlockTenDrawLevel; // 解鎖十連抽需求
    public int unlockTenDrawVip; // 解鎖十連抽所需vip
    public List<EventMoraIntimaciesSetting> eventMoraIntimaciesSettings = new List<EventMoraIntimaciesSetting>();
    public JSONNode story;

    /// <summary>
    /// Reads one server event entry. Several fields arrive as JSON text inside a string and are
    /// parsed a second time.
    /// </summary>
    public EventMoraSetting(JSONNode node) {

        this.eventId = node ["id"].AsInt;
        this.status = node ["status"].AsInt;
        this.startTime = node ["started_at"].AsLong;
        this.endTime = node ["ended_at"].AsLong;
        this.petId = node ["pet_id"].AsInt;

        this.energyRefillAmount = node ["purchase_energy"].AsInt ; // 威力補充的恢復量
        this.energyRefillCost = new List<int> ();
        // purchase_cost is a JSON array stored as a string. When the key is absent, the refill
        // costs default to 10, 20, 30.
        if (node ["purchase_cost"] != null) {
            foreach (JSONNode item in JSONNode.Parse(node ["purchase_cost"].Value).AsArray) {
                this.energyRefillCost.Add (int.Parse(item.Value));
            }
        }else {
            this.energyRefillCost = new List<int> () {
                10,
                20,
                30
            };
        }

        this.enRefillTickPeriod = node ["refill_period"].AsInt;
        this.enRefillTickAmount = node ["refill_unit"].AsInt;


        // Tiers are added in server order, so index n is the settings for zero-based level n.
        if (node ["tiers"] != null) {
            foreach (JSONNode item in node["tiers"].AsArray) {
                this.levelSetting.Add (new EventLevelSetting (item));
            }
        }

        // Only the first reward in item_cost becomes eventItem. An empty array leaves eventItem
        // null.
        if (node ["item_cost"] != null) {
            List<RewardData> list = new List<RewardData> ();
            foreach (JSONNode item in JSON.Parse(node ["item_cost"].Value).AsArray.Childs) {
                list.Add (new RewardData (item));
            }
            if (list.Count > 0) {
                this.eventItem = list [0];
            }

        }
      
        if (node ["intimacies"] != null) {
            foreach (JSONNode item in node["intimacies"].AsArray) {
                this.eventMoraIntimaciesSettings.Add (new EventMoraIntimaciesSetting (item));
            }
        }
        if (node ["items"] != null) {
            foreach (JSONNode item in node["items"].AsArray) {
                this.wineDataList.Add (new WineSetting (item));
            }

            // Sorts wines in ascending wineSort order.
            this.wineDataList.Sort (delegate(WineSetting x, WineSetting y) {
                return SortMethod (x, y);
            });
        }

        if (node ["story"] != null) {
            this.story = node ["story"];
        }

        // 十連抽
        if (node ["ten_draw_requirement"] != null) {
            this.unlockTenDrawLevel = node ["ten_draw_requirement"].AsInt;
        }
        if (node ["ten_draw_vip_requirement"] != null) {
            this.unlockTenDrawVip = node ["ten_draw_vip_requirement"].AsInt;
        }
    }

    /// <summary>
    /// Returns 1 when x has the larger wineSort, otherwise -1.
    /// </summary>
    int SortMethod (WineSetting x, WineSetting y) {
        int xId = x.wineSort;
        int yId = y.wineSort;

        if (xId > yId )
            return 1;

        return -1 ;
    }

}

public class EventMoraEventItems {
    public ItemData itemData;
    public bool isFree;
    public EventMoraEventItems (JSONNode node){
        this.isFree = node ["isfree"].AsBool;
        this.itemData = new ItemData (node);
    }
}

public class PlayerEventMoraData  {
    public int level; // 用户進度 起始0
    public long lastEnergeyUpdateTime;
    public List<int> rewardLevel; // 已領獎勵
    public int CurrentUserExp; // 当前进度值 没经验累加到下一个转盘里

    public int CurrentWillPower;
    public int intimacyTier;
    public PlayerEventMoraData(JSONNode node) {
        // The server tier starts at 1, so tier 1 becomes level 0. Claimed tiers below get the same
        // minus one, so both use the zero-based numbering.
        this.level = node ["tier"].AsInt -1;
        this.CurrentUserExp = node ["exp"].AsInt;
        this.intimacyTier = node ["intimacy_tier"].AsInt;
        this.rewardLevel = new List<int> ();
        // rewardLevel is always a list after construction; it stays empty when claimed_tiers is
        // absent.
        if (node ["claimed_tiers"] != null && node ["claimed_tiers"].Value != null) {
            foreach (JSONNode item in node["claimed_tiers"].AsArray.Childs) {
                this.rewardLevel.Add (item.AsInt -1);
            }
        }
            
        this.lastEnergeyUpdateTime = node ["energy_refilled_at"].AsLong;
        this.CurrentWillPower = node ["energy"].AsInt;
    }
}

public struct WineSetting {
    public string itemId;
    public int expGain;
    public int wineSort;


    public WineSetting (JSONNode node){
        // item_id is read as a string through the JSON node's implicit conversion.
        this.itemId = node ["item_id"];
        this.expGain = node ["exp"].AsInt;
        this.wineSort = node ["sort"].AsInt;
    }
}

public struct EventMoraIntimaciesSetting {

    /// <summary>
    /// Builds the dialogue lines for one intimacy tier, each parsed from a JSON array stored as a
    /// string. Key 2 holds action_conversation and key 1 holds extra_conversation. Keys 0 and 3
    /// each get their own separately parsed list from idle_conversation. A missing source leaves
    /// that key with an empty list.
    /// </summary>
    public EventMoraIntimaciesSetting (JSONNode node){
        this.postId = node ["pose"].AsInt;
        this.loseLessWP = node ["energy"].AsInt;

        List<string> idleList = new List<string> ();
        if (node ["action_conversation"] != null && node ["action_conversation"].Value != null) {
            foreach (JSONNode item in JSONNode.Parse(node ["action_conversation"].Value).AsArray) {
                idleList.Add (item.Value);
            }
        }

        List<string> emptyList = new List<string> ();
        if (node ["idle_conversation"] != null && node ["idle_conversation"].Value != null) {
            foreach (JSONNode item in JSONNode.Parse(node ["idle_conversation"].Value).AsArray) {
                emptyList.Add (item.Value);
            }
        }

        List<string> endList = new List<string> ();
        if (node ["extra_conversation"] != null && node ["extra_conversation"].Value != null) {
            foreach (JSONNode item in JSONNode.Parse(node ["extra_conversation"].Value).AsArray) {
                endList.Add (item.Value);
            }
        }

        List<string> empty2List = new List<string> ();
        if (node ["idle_conversation"] != null && node ["idle_conversation"].Value != null) {
            foreach (JSONNode item in JSONNode.Parse(node ["idle_conversation"].Value).AsArray) {
                empty2List.Add (item.Value);
            }
        }

        conversation = new Dictionary<int, List<string>>();
        conversation.Add(3, empty2List);
        conversation.Add(2, idleList);
        conversation.Add(1, endList);
        conversation.Add(0, emptyList);

    }
    public int postId;
    public int loseLessWP;

    public Dictionary<int, List<string>> conversation;
}
