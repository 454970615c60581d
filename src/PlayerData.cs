/*
 * Holds one player's profile, balances, teams, pets, progress flags and schedule windows, filled
 * from server JSON. The constructor calls SetUserProfile, which bumps setupCount and then runs
 * SetPlayerInfo; pet lists, event tables and meta progress come in through their own setters
 * (SetPetList, SetGodPetList, SetEventStageData, SetEventBattleData, UpdateMeta). The nested
 * Timeslot type turns schedule settings into absolute windows based on the server date and answers
 * "is it open now" queries. The asset methods check, read or deduct balances by RewardType. Much
 * of the code reads global state (MainGameController.RunningGame, ServerSettingManager, GameTime),
 * so results depend on those being loaded first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameEngine_Pet;
using Newtonsoft.Json.Linq;
using SimpleJSON;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// userID, PlayerName and UserID are not declared in this class, so they come from PlayerBasicInfo;
/// SetPlayerInfo overwrites userID and PlayerName on every refresh.
/// </summary>
public class PlayerData : PlayerBasicInfo
{
    /// <summary>
    /// Listeners are invoked at the end of SetPlayerInfo unless delayUpdate is set, and again when
    /// delayUpdate is switched back to false.
    /// </summary>
    public delegate void OnUpdateInfoDelegate();

    /// <summary>
    /// Defaults to NotFriend on each instance; SetUserProfile sets Owner whenever it receives a
    /// non-empty node.
    /// </summary>
    public enum PlayerDataType
    {
        Owner,
        Friend,
        NotFriend
    }

    public enum PlayerBattleMode
    {
        Story,
        FreeMisson,
        SevenDayMisson,
        PVP_ATK,
        PVP_DEF,
        PVP_TOWER
    }

    private static int APNotifyId = 1;
    private static int BPNotifyId = 2;

    /// <summary>
    /// A named set of Period windows with overall bounds. For package and period checks the id is
    /// parsed as an int and used to look up mall settings, and as a string for the daily and normal
    /// package tables.
    /// </summary>
    public class Timeslot
    {
        public enum PeriodType
        {
            ALWAYS_OPEN = 0,
            EVERYDAY = 1,
            REGULAR_DAY = 2,
            EVENT_PERIOD = 3,
            TRIGGER = 4,
        }

        /// <summary>
        /// These defaults describe an unbounded slot; ReadFrom calls Refresh, which replaces from,
        /// to and duration with values computed from the parsed periods.
        /// </summary>
        public string id = string.Empty;
        public List<Period> list = new List<Period>();
        public DateTime from = DateTime.MinValue;
        public DateTime to = DateTime.MaxValue;
        public TimeSpan duration = TimeSpan.MaxValue;

        /// <summary>
        /// Builds a slot with an empty id; only id-free queries such as HasEnd, GetNext and
        /// GetRemainTime make sense for it.
        /// </summary>
        public Timeslot(SimpleJSON.JSONNode node) : this(string.Empty, node)
        {

        }

        public Timeslot(string key, SimpleJSON.JSONNode node)
        {
            id = key;
            ReadFrom(node);
        }

        /// <summary>
        /// Parses each child by index, in node order, and then recomputes the bounds. Periods are
        /// anchored to the server date at the moment of parsing, so a slot built today keeps
        /// today's windows until it is parsed again.
        /// </summary>
        private void ReadFrom(SimpleJSON.JSONNode node)
        {
            for (int i = 0; i < node.Count; i++)
            {
                Period period = Period.From(node[i]);
                list.Add(period);
            }

            Refresh();
        }

        /// <summary>
        /// Finds the earliest start and latest end, sorts the periods by start, then derives
        /// duration. Example: periods 10:00–12:00 and 09:00–11:00 give from 09:00, to 12:00,
        /// duration 3 h, with the 09:00 period first. ALWAYS_OPEN periods keep default DateTime
        /// fields, so they pull from and to down to MinValue.
        /// </summary>
        public void Refresh()
        {
            // Starting from the opposite extremes lets the first period always replace both
            // bounds; with an empty list they stay inverted and the check below sets duration to
            // zero.
            from = DateTime.MaxValue;
            to = DateTime.MinValue;

            foreach (Period p in list)
            {
                if (p.from.CompareTo(from) < 0)
                {
                    from = p.from;
                }
                if (p.to.CompareTo(to) > 0)
                {
                    to = p.to;
                }
            }

            // The ascending order matters to GetNext, which returns the first currently open
            // period in list order.
            list.Sort(delegate (Period x, Period y) 
            { 
                return x.from.CompareTo(y.from);
            });

            // Covers the empty list and zero-length windows, so duration never goes negative.
            if (to.CompareTo(from) <= 0)
                duration = TimeSpan.Zero;
            else
                duration = to.Subtract(from);
        }

        /// <summary>
        /// True when at least one period is not ALWAYS_OPEN; an empty list returns false. The |=
        /// keeps scanning but gives the same result as stopping at the first match.
        /// </summary>
        public bool HasEnd()
        {
            if (list.Count <= 0)
                return false;
            bool result = false;
            foreach (Period period in list)
            {
                result |= period.type != PeriodType.ALWAYS_OPEN;
            }
            return result;
        }
        /// <summary>
        /// A package with a mall setting that does not need a trigger can always be bought.
        /// Otherwise the string id is looked up in the running game's daily and then normal package
        /// tables, and the package can be bought only while its expiryTime is later than the server
        /// countdown clock. An id found in neither table returns false.
        /// </summary>
        public bool CouldBuy()
        {
            if (ServerSettingManager.Instance.dict_MallPackageSetting.ContainsKey(int.Parse(id)) && !ServerSettingManager.Instance.dict_MallPackageSetting[int.Parse(id)].needTrigger)
            {
                return true;
            }
            
            if (!string.IsNullOrEmpty(id))
            {
                if (MainGameController.RunningGame.packageDaily.ContainsKey(id))
                {
                    return MainGameController.RunningGame.packageDaily[id].expiryTime > GameTime.Instance.ServerUnixForCountDown;
                }
                else if (MainGameController.RunningGame.packageNormal.ContainsKey(id))
                {
                    return MainGameController.RunningGame.packageNormal[id].expiryTime > GameTime.Instance.ServerUnixForCountDown;
                }
            }
            return false;
        }

        /// <summary>
        /// An empty period list means always open. Package slots must also pass CouldBuy, and
        /// period slots whose mall period setting needs a trigger are closed. offsetTime extends
        /// each period's end by that many seconds: a period that ended 30 s ago still counts as
        /// open with offsetTime 60, because -30 + 60 &gt; 0.
        /// </summary>
        public bool inTime(int offsetTime = 0, bool isPackage = false, bool isPeriod = false)
        {
            if (list.Count <= 0)
                return true;
            if (isPackage)
            {
                if (!CouldBuy())
                    return false;
            }
            if (isPeriod && ServerSettingManager.Instance.dict_MallPeriodPackageSetting.ContainsKey(int.Parse(id)) && ServerSettingManager.Instance.dict_MallPeriodPackageSetting[int.Parse(id)].needTrigger)
            {
                return false;
            }
            foreach (Period p in list)
            {
                if (p.inTime(offsetTime))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first period in start order that is open now. If none is open it returns the
        /// last one in the list, and null if the list is empty.
        /// </summary>
        public Period GetNext()
        {
            Period result = null;
            foreach (Period p in list)
            {
                result = p;
                if (p.inTime(0))
                    break;
            }
            return result;
        }

        /// <summary>
        /// Counts down to the slot's overall end. Returns zero once that end is reached; with an
        /// empty list `to` is MinValue, so the result is zero.
        /// </summary>
        public TimeSpan GetRemainTime()
        {
            DateTime now = GameTime.Instance.ServerTime;
            if (now.CompareTo(to) < 0)
            {
                return to.Subtract(now);
            }
            return TimeSpan.Zero;
        }

        /// <summary>
        /// One window with absolute from/to times; type decides how From builds them, and duration
        /// is filled only in the fallback described in From.
        /// </summary>
        public class Period
        {
            public DateTime from;
            public DateTime to;
            public long duration;
            public PeriodType type;
            public DayOfWeek day;

            public Period() { }
            /// <summary>
            /// type and regular_day are read as ints and cast to the enums. start_time and end_time
            /// are parsed as TimeSpans, and anything that fails to parse becomes zero.
            /// </summary>
            public static Period From(SimpleJSON.JSONNode node)
            {
                Period result = new Period();
                result.type = (PeriodType)node["type"].AsInt;
                result.day = (DayOfWeek)node["regular_day"].AsInt;

                TimeSpan start_time = TimeSpan.Zero;
                TimeSpan end_time = TimeSpan.Zero;

                if (!TimeSpan.TryParse((string)node["start_time"], out start_time))
                {
                    start_time = TimeSpan.Zero;
                }
                if (!TimeSpan.TryParse((string)node["end_time"], out end_time))
                {
                    end_time = TimeSpan.Zero;
                }

                // When both times are zero, end_time comes from duration seconds, or from a full
                // 24 h if there is no duration. Example: duration 7200 gives end_time 2 h, so an
                // EVERYDAY period runs 00:00–02:00.
                if (start_time.Equals(TimeSpan.Zero) && end_time.Equals(TimeSpan.Zero))
                {
                    if (node["duration"] != null)
                    {
                        result.duration = node["duration"].AsLong;
                        end_time = TimeSpan.FromSeconds(result.duration);
                    }
                    else
                        end_time = TimeSpan.FromHours(24);
                }


                // Only the date part of the server clock is used, so the time-based types below
                // become windows on today's calendar date.
                DateTime today = GameTime.Instance.ServerTime.Date;

                switch (result.type)
                {
                    case PeriodType.ALWAYS_OPEN:
                        break;
                    case PeriodType.EVERYDAY:
                        result.from = today.Add(start_time);
                        result.to = today.Add(end_time);
                        break;
                    case PeriodType.REGULAR_DAY:
                        // Days until the next matching weekday, including today. Example: today
                        // Wednesday (3), target Monday (1): (1 − 3 + 7) % 7 = 5, so the window is
                        // five days ahead. A target equal to today gives 0, which is today even if
                        // today's window has already passed.
                        DateTime dayTime = today.AddDays(((int)result.day - (int)today.DayOfWeek + 7) % 7);
                        result.from = dayTime.Add(start_time);
                        result.to = dayTime.Add(end_time);
                        break;
                    case PeriodType.EVENT_PERIOD:
                        // Absolute start and end come straight from the node. A missing start
                        // becomes MinValue, and a missing end copies the start, which gives a
                        // zero-length window. SpecifyKind only labels both values as UTC; the
                        // clock values themselves do not change.
                        if (!DateTime.TryParse((string)node["start_datetime"], out result.from))
                        {
                            result.from = DateTime.MinValue;
                        }
                        if (!DateTime.TryParse((string)node["end_datetime"], out result.to))
                        {
                            result.to = result.from;
                        }
                        result.from = DateTime.SpecifyKind(result.from, DateTimeKind.Utc);
                        result.to = DateTime.SpecifyKind(result.to, DateTimeKind.Utc);
                        break;
                    // Here end_time is a length added to the start, not a time of day. Example:
                    // start 10:00 and end 02:00 give 10:00–12:00 today, whereas EVERYDAY would
                    // give 10:00 to 02:00 on the same date.
                    case PeriodType.TRIGGER:
                        result.from = today.Add(start_time);
                        result.to = result.from.Add(end_time);
                        break;
                    // Any type value outside the enum opens the whole current server day.
                    default:
                        result.from = today;
                        result.to = result.from.AddDays(1);
                        break;
                }

                return result;
            }
            /// <summary>
            /// Open when the start is at or before now, and the end, extended by offsetTime
            /// seconds, is still after now. Both differences are rounded to whole seconds by
            /// Convert.ToInt64. ALWAYS_OPEN skips the check.
            /// </summary>
            public bool inTime(int offsetTime = 0)
            {
                if (type == PeriodType.ALWAYS_OPEN)
                    return true;
                TimeSpan span = from.Subtract(GameTime.Instance.ServerTime);
                return (Convert.ToInt64(span.TotalSeconds) <= 0) && (Convert.ToInt64(to.Subtract(GameTime.Instance.ServerTime).TotalSeconds) + offsetTime > 0);
            }
            /// <summary>
            /// ALWAYS_OPEN and TRIGGER periods never report a timeout; the other types time out
            /// once server time reaches `to`.
            /// </summary>
            public bool isTimeout()
            {
                if (type == PeriodType.ALWAYS_OPEN)
                    return false;
                if (type == PeriodType.TRIGGER)
                {
                    return false;
                }
                return GameTime.Instance.ServerTime.CompareTo(to) >= 0;
            }

            /// <summary>
            /// ALWAYS_OPEN and TRIGGER return TimeSpan.MaxValue, which means "no countdown".
            /// forDisplayIcon bypasses that and always returns to − now, which is negative after
            /// the end.
            /// </summary>
            public TimeSpan GetRemain(bool forDisplayIcon = false)
            {
                if (forDisplayIcon)
                {
                    return to.Subtract(GameTime.Instance.ServerTime);
                }
                switch (type)
                {
                    case PeriodType.ALWAYS_OPEN:
                    case PeriodType.TRIGGER:
                        return TimeSpan.MaxValue;
                    default:
                        return to.Subtract(GameTime.Instance.ServerTime);
                }
                
            }
        }
    }

    #region Player Data

    public PlayerDataType playerType = PlayerDataType.NotFriend;
    /// <summary>
    /// Loaded by SetUserProfile from userID. PVPAttackTeam, PVPDefTeam and UpdatePVPTeamDefKizuma
    /// read team indices from it, so it must be set before they run.
    /// </summary>
    public LocalSetting localSetting;

    public OnUpdateInfoDelegate OnUpdateInfo;
    public PlayerBattleMode currentBattleMode;

    /// <summary>
    /// chip and coin in this record are the balances that HasEnoughAsset checks for the wheel
    /// reward types.
    /// </summary>
    public UserWheelData WheelRecord = new UserWheelData(0);

    // companion
    public ReactiveProperty<int> companionFreeTrainCount = new ReactiveProperty<int>(0);
    public ReactiveProperty<int> companionTrainEnergy = new ReactiveProperty<int>();   // current training energy
    public ReactiveProperty<int> companionEnergyPurchaseCount = new ReactiveProperty<int>();
    /// <summary>
    /// Stored from a UTC conversion of a unix time; GetTrainEnergy measures the time passed since
    /// this moment to work out energy regained.
    /// </summary>
    public ReactiveProperty<DateTime> companionEnergyLastUseTime = new ReactiveProperty<DateTime>();

    // purchase of gold
    public ReactiveProperty<int> Gold = new ReactiveProperty<int>();
    public ReactiveProperty<int> purchaseGoldCount = new ReactiveProperty<int>();
    public ReactiveProperty<DateTime> purchaseGoldTime = new ReactiveProperty<DateTime>();

    #endregion

    #region Public Properties

    public Subject<bool> PlayerItemModified = new Subject<bool>();

    public string AccountId;
    /// <summary>
    /// SetPlayerInfo compares the stored value with the incoming coins before overwriting it, to
    /// decide whether character prompts need refreshing.
    /// </summary>
    public int CoinsAmount;
    /// <summary>
    /// A drop in this value between refreshes, after the first setup, triggers a reload of the
    /// spending event record in SetPlayerInfo.
    /// </summary>
    public int GemsAmount;

    public int GemsPurchased;
    public int SuccinctStoneAmount;
    public Int64 ExpAmount;
    public int HonorCrystalAmout;
    public int Level;
    public int APAmount;
    public int APMaxLimit;
    public Int64 APLastTime;
    public int PetTeamCostLimit;
    public int FriendLimit;
    public int CurrentFriendCount;

    public int FamilyLimit;
    // >0 显示按钮, 进入建立家族

    public int GuildCoin;
    /// <summary>
    /// Updated only when the key is present, so subscribers see no change from a node that leaves
    /// it out.
    /// </summary>
    public ReactiveProperty<int> dailyBattleCount = new ReactiveProperty<int>();
    public ReactiveProperty<int> dailyBattleResetCount = new ReactiveProperty<int>();

    public int SpiritPoint;
    public int GodSpiritPoint;
    public int PVPTowerPoint;
    public int DeathMatchPoint;

    public bool IsExpedition;
    // 记录sweep券购买次数
    public int SweepPurchaseCount;
    /// <summary>
    /// Reset to 0 when the key is missing. NextFreeDraw adds 86400 to it, so the value is handled
    /// in seconds on the same scale as the server countdown clock.
    /// </summary>
    public Int64 LastFreeDrawTime;   // 上一次商店抽奖时间

    public int Explore_refresh_count;
    /// <summary>
    /// SetUserProfile increments this before calling SetPlayerInfo, so it is at least 1 inside
    /// SetPlayerInfo; the gem-spend check there requires it to be above 1.
    /// </summary>
    public int setupCount = 0;  // 记录SetPlayerInfo调用次数，因为首次登录时，setupCount==1
    public int dailyAPPurchaseTimes;
    public int progressionLevel;
    public int exploreLeft;
    #endregion

    #region Protected Properties

    public int CurrentLevelBaseExp;
    public int NextLevelBaseExp;

    public int totalMP;
    /// <summary>
    /// Json.NET accepts the unquoted keys. completed_chapter starts at -1, so IsCompleteNormal(0)
    /// is false (-1 &lt; 0) until real meta arrives; ResetMeta restores exactly this content.
    /// </summary>
    public JObject MetaNode = JObject.Parse("{completed_chapter: -1, battle_mission:{}, event_battle_mission:{},  completed_battle_id:{}}");

    #endregion

    #region PvP Related

    /// <summary>
    /// Created on first read of PvPInfo, so PvP fields can be written before any PvP data arrives.
    /// </summary>
    private PvPData m_PvPInfo;
    /// <summary>
    /// Set only by SetPvPInfo when pvp_refill_count is present.
    /// </summary>
    public int m_PvPRefillCount;

    #endregion

    #region GuildData

    /// <summary>
    /// Created on the first AssignGuildMemberData call and updated in place on later calls.
    /// </summary>
    public GuildMemberData DataGuildMember;
    public int GuildContribution;

    #endregion

    #region Character upgrade and items

    public int Defense;
    public string Character;
    public string LevelupAttributeName;
    public EnhanceCharacterItem.CharacterAttribute levelupAttributeType;
    public int Cns;
    public int normalSkillEffect;
    public int earthQuakeAmount;
    public int earthQuakeEffect;
    public int fireAmount;
    public int fireEffect;
    public int iceAmount;
    public int iceEffect;
    public int poisonAmount;
    public int poisonEffect;
    public int vulcanAmount;
    public int vulcanEffect;
    public int skillAmount;
    public int skillEffect;

    #endregion

    /// <summary>
    /// Built with a selector that reads pet_id. SetPetList checks Contains before Add and skips
    /// nodes it reports as present; the shown code never removes entries.
    /// </summary>
    private JSONNodeHash petJsonHash = new JSONNodeHash(petDataNode => (string)petDataNode["pet_id"]);

    /// <summary>
    /// The base constructor receives the node first; the profile is applied only for a non-null
    /// node.
    /// </summary>
    public PlayerData(JSONNode dataNode = null)
        : base(dataNode)
    {
        if (dataNode != null)
        {
            SetUserProfile(dataNode);
        }
    }

    public void ResetMeta()
    {
        MetaNode = JObject.Parse("{completed_chapter: -1, battle_mission:{}, event_battle_mission:{},  completed_battle_id:{}}");
    }

    #region PlayerBattle 玩家队伍信息

    /// <summary>
    /// Reads ManPower from guildData, which SetPlayerInfo assigns from GuildDataManager.
    /// </summary>
    public int GuildManpower { get { return guildData.ManPower; } }

    public int SelectedTeamIndex = 0;
    public int SelectedGodTeamIndex = 0;

    /// <summary>
    /// -1 means there is no god pet in the team; any other value is its index in the team.
    /// </summary>
    public int SelectedGodPetIndexInTeam = -1;  // 没有公会圣物时为-1, 有的话就是index in team的位置
    /// <summary>
    /// Cleared and rebuilt by SetPlayerInfo whenever pet_teams is present; team indices from
    /// localSetting index into this list.
    /// </summary>
    public List<PlayerBattleTeam> battleTeams = new List<PlayerBattleTeam>();

    // 本地玩家玩家某个精灵的生物信息(Dict key: pet serial id, value: pet info). 次数是指个人多一个精灵的信息.
    // 换句话说, 即便我里有3个团队共10个精灵, 这个变量内可能有多个相同的精灵, 精灵数可能不只10个
    public Dictionary<string, PetSerializedData_v2> PetList = new Dictionary<string, PetSerializedData_v2>();


    // 本地玩家玩家所有的多余圣物信息(Dict key: pet serial id, value: pet info,).
    public Dictionary<string, GodSerializedData> GodPetList = new Dictionary<string, GodSerializedData>();
    public Dictionary<string, BossSerializedData> BossPetList = new Dictionary<string, BossSerializedData>();
    /// <summary>
    /// Maps all of the deserialized pet data, key is "pet_id", value is the serial id of the pet
    /// </summary>
    public Dictionary<string, string> PetIdMap = new Dictionary<string, string>();

    /// <summary>
    /// The leader pet data (deserialized)
    /// </summary>
    public TeamateData selectedTeamateData;
    public List<TeamateData> challengeProfileDataList = new List<TeamateData>();

    /// <summary>
    /// The leader pet's serial id (for querying from the pet list)
    /// </summary>
    public string leaderPetSerial = string.Empty;

    /// <summary>
    /// Assigned from a leader_pet object in SetPlayerInfo, or from the matching PetList entry in
    /// SetPetList, whichever runs last.
    /// </summary>
    protected PetSerializedData_v2 leaderPetData;

    public PetSerializedData_v2 LeaderPetData
    {
        get { return leaderPetData; }
        set { leaderPetData = value; }
    }

    #endregion

    #region Item List
    /// <summary>
    /// Keyed by asset id string. The asset methods read and deduct ItemQTY here; a missing key
    /// counts as not enough, or as 0.
    /// </summary>
    public Dictionary<String, ItemData> itemDict = new Dictionary<string, ItemData>();
    #endregion

    #region Mail List
    public Dictionary<int, MailData> MailList = new Dictionary<int, MailData>();
    public Dictionary<int, List<RewardData>> MailAttachments = new Dictionary<int, List<RewardData>>();
    #endregion

    #region 成就任務列表
    public Dictionary<int, QuestData> AchievementList = new Dictionary<int, QuestData>();
    #endregion

    #region EventQuest
    public Dictionary<int, EventQuestData> EventQuestList = new Dictionary<int, EventQuestData>();
    public Dictionary<int, QuestData> DailyQuestList = new Dictionary<int, QuestData>();
    public uint allLevelMissionStatus1 = 0;
    public uint allLevelMissionStatus2 = 0;
    public Dictionary<int, GlobalRewardProgress> globalRewardProgress = new Dictionary<int, GlobalRewardProgress>();
    #endregion

    #region Event DataTable
    /// <summary>
    /// Filled by SetEventStageData and SetEventBattleData, keyed by each parsed object's ID;
    /// entries whose constructor throws are skipped.
    /// </summary>
    public Dictionary<string, DataEventStage> DataEventStageList = new Dictionary<string, DataEventStage>();
    public Dictionary<string, DataEventBattle> DataEventBattleList = new Dictionary<string, DataEventBattle>();
    #endregion

    #region Friend List
    public List<String> FriendIDList = new List<string>();
    #endregion

    #region Expedition
    public ExpeditionData ExpeditionRecord;
    #endregion

    #region Exchange
    /// <summary>The player's collect-and-exchange records, from exchange/getUserRecord.</summary>
    public List<ExchangeItemData> exchangeItemRecord = new List<ExchangeItemData>();
    #endregion

    #region 重启关卡
    //reset stage
    public QuestEventSetting newbieQuestEvent;
    #endregion

    #region Currency
    // AccountInfo, +Game Currency
    public Dictionary<string, int> gameCurrency = new Dictionary<string, int>();
    #endregion

    #region Timeslot
    /// <summary>
    /// Stage slots are reloaded from the config system settings, while battle slots are parsed from
    /// the init_setting node; see the two setters.
    /// </summary>
    public Dictionary<string, Timeslot> stageTimeslots = new Dictionary<string, Timeslot>();
    public Dictionary<string, Timeslot> battleTimeslots = new Dictionary<string, Timeslot>();

    #endregion

    /// <summary>
    /// Starts at a fixed sentinel value; NotReady stays true until SetPlayerInfo parses a
    /// last_login_time, because it compares against that same value.
    /// </summary>
    private DateTime _lastLoginTime = new DateTime(2016, 01, 01, 12, 0, 0);
    public long joinGuildDate;
    public DateTime LastLoginTime { get { return _lastLoginTime; } }
    public bool NotReady { get { return _lastLoginTime == new DateTime(2016, 01, 01, 12, 0, 0); } }
    /// <summary>
    /// Built on demand from MetaNode's completed_battle_id map and cached. It is rebuilt only while
    /// the cache is empty, so entries merged into MetaNode later do not appear once the cache has
    /// content. Example: {"1001":"0","1002":"1"} gives 1001 → false (played, not completed) and
    /// 1002 → true.
    /// </summary>
    public Dictionary<string, bool> completeBattleID
    {
        get
        {
            // With no meta the last cached dictionary is returned as it is.
            if (MetaNode == null)
                return this._completeBattleID;

            if (this._completeBattleID == null || this._completeBattleID.Count == 0)
                if (MetaNode["completed_battle_id"] != null)
                {
                    this._completeBattleID = new Dictionary<string, bool>();
                    if (MetaNode["completed_battle_id"] != null && !MetaNode["completed_battle_id"].Values().Equals("null"))
                        try
                        {
                            foreach (KeyValuePair<string, JToken> kvp in (JObject)MetaNode["completed_battle_id"])
                            {
                                if (kvp.Value.ToObject<string>() == "0")
                                {
                                    this._completeBattleID.Add(kvp.Key, false);
                                }
                                else
                                {
                                    this._completeBattleID.Add(kvp.Key, true);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            return _completeBattleID;
                        }
                }
            return this._completeBattleID;
        }
        set
        {
            this._completeBattleID = value;
        }
    }

    /// <summary>
    /// completed_chapter is the highest finished chapter. With 3, maps 0–3 count as complete and
    /// map 4 does not.
    /// </summary>
    public bool IsCompleteNormal(int map)
    {
        return MetaNode["completed_chapter"] != null && MetaNode["completed_chapter"].ToObject<int>() >= map;
    }
    /// <summary>
    /// Hard mode needs the normal map completed and the hard progress at most one behind. Example:
    /// normal 3 and hard 1 unlock hard maps 0–2 but not 3. Without any hard progress key, only map
    /// 0 is unlocked.
    /// </summary>
    public bool IsUnlockedHard(int map)
    {
        if (MetaNode["completed_chapter_hard"] != null)
            return IsCompleteNormal(map) && MetaNode["completed_chapter_hard"].ToObject<int>() + 1 >= map;

        if (map == 0)
            return true;

        return false;
    }
    /// <summary>
    /// Same one-ahead rule as hard mode but without the normal-completion check; with no expert key
    /// only map 0 is open.
    /// </summary>
    public bool IsUnlockedExpert(int map)
    {
        if (MetaNode["completed_chapter_expert"] != null)
            return MetaNode["completed_chapter_expert"].ToObject<int>() + 1 >= map;

        if (map == 0)
            return true;

        return false;
    }

    /// <summary>
    /// Any key counts as played; only a true value counts as completed.
    /// </summary>
    public bool IsCompleteBattle(string battleId)
    {
        return completeBattleID.ContainsKey(battleId) && completeBattleID[battleId];
    }
    public bool IsPlayedBattle(string battleId)
    {
        if(completeBattleID.ContainsKey(battleId))
        {
            return true;
        }
        return false;
    }

    private Dictionary<string, bool> _completeBattleID = new Dictionary<string, bool>();

    // 联机指标，用于切换场景时将玩家资料发送给Server
    public bool CoopRoomWaitingReady = false;

    protected string userToken = string.Empty;
    protected string serverPrefix;

    /// <summary>
    /// Set-once: a value is accepted only while the token is null or empty. Later assignments are
    /// traced and ignored until clearUserData resets the field.
    /// </summary>
    public string UserToken
    {
        get
        {
            return this.userToken;
        }
        set
        {
            if (this.userToken == null || this.userToken.Equals(string.Empty))
            {
                this.userToken = value;
            }
            else
            {
                Utility.Trace("[Warning]");
            }
        }
    }
    /// <summary>
    /// Same set-once rule as UserToken; clearUserData also clears it.
    /// </summary>
    public string ServerPrefix
    {
        get
        {
            return this.serverPrefix;
        }
        set
        {
            if (this.serverPrefix == null || this.serverPrefix.Equals(string.Empty))
            {
                this.serverPrefix = value;
            }
            else
            {
                Utility.Trace("[Warning]");
            }
        }
    }


    // guild ====================================

    public GuildData guildData;
    /// <summary>
    /// After SetPlayerInfo this is true only on the refresh where the player goes from having no
    /// guild to having one.
    /// </summary>
    public bool guildFlag = false;

    // guild ====================================

    // 每日签到
    public DateTime? lastSignIn;
    public Dictionary<string, SignInRecord> signInRecord = new Dictionary<string, SignInRecord>();
    public SignInRecord playerDailySignInRecord;


    /// <summary>
    /// Returns an empty string when there is no guild data; SetPlayerInfo relies on that when
    /// deciding whether a guild existed before.
    /// </summary>
    public string GuildId
    {
        get
        {
            return guildData == null ? String.Empty : guildData.GuildId;
        }
    }

    /// <summary>
    /// Shows the localized "noGuild" text when there is no guild or the name is empty. The setter
    /// writes straight into guildData, so it needs guildData to be assigned.
    /// </summary>
    public string GuildName
    {
        get
        {
            return (guildData == null || String.IsNullOrEmpty(guildData.GuildName)) ? Localization.Get("noGuild") : guildData.GuildName;
        }

        set
        {
            guildData.GuildName = value;
        }
    }

    #region PvP Methods

    public PvPData PvPInfo
    {
        get
        {
            if (m_PvPInfo == null)
            {
                m_PvPInfo = new PvPData();
            }

            return m_PvPInfo;
        }
    }

    /// <summary>
    /// True when the count is at or above the limit, so a limit of 0 always reports reached.
    /// </summary>
    public bool FrdLimitReached
    {
        get
        {
            return CurrentFriendCount >= FriendLimit;
        }
    }

    #endregion

    /// <summary>
    /// A null lastSignIn returns true. Otherwise the result is true only when the last sign-in is
    /// on a day before today's server date.
    /// </summary>
    public bool HasSignInToday()
    {
        if (this.lastSignIn == null)
        {
            return true;
        }

        // Today's midnight minus lastSignIn must be a full day or more. With lastSignIn stored as
        // a date, yesterday gives exactly one day (true) and today gives zero (false); any
        // time-of-day part in lastSignIn shortens the span.
        return (GameTime.Instance.ServerTime.Date - (DateTime)this.lastSignIn).CompareTo(TimeSpan.FromDays(1)) >= 0;
    }


    /// <summary>
    /// True once current_chapter_id or change_name_count in the meta is above zero; either one is
    /// enough.
    /// </summary>
    public bool IsUserGuideFinished()
    {
        return (MetaNode != null && MetaNode["current_chapter_id"] != null && MetaNode["current_chapter_id"].ToObject<int>() > 0) || (MetaNode != null && MetaNode["change_name_count"] != null && MetaNode["change_name_count"].ToObject<int>() > 0);
    }

    private bool _delayUpdate = false;
    /// <summary>
    /// While true, SetPlayerInfo skips OnUpdateInfo. Assigning false fires OnUpdateInfo once, even
    /// if the flag was already false, so a batch of refreshes produces a single notification.
    /// </summary>
    public bool delayUpdate
    {
        get { return _delayUpdate; }
        set
        {
            _delayUpdate = value;

            if (!_delayUpdate)
            {
                // Once turned off, we refresh data
                if (OnUpdateInfo != null)
                {
                    OnUpdateInfo();
                }
            }
        }
    }

    /// <summary>
    /// Copies one server profile node into this object's fields and then notifies listeners. The
    /// order matters: coin and gem comparisons read the old values before they are overwritten, and
    /// guild member data is assigned before the guild flag and NavBar logic.
    /// </summary>
    public virtual void SetPlayerInfo(JSONNode dataNode)
    {
        Explore_refresh_count = dataNode["explore_refresh_count"].AsInt;

        // True when no account id was loaded before this call. The gem-gain event below fires only
        // when this is false, so the first load does not report the starting balance as newly
        // gained gems.
        bool initialized = string.IsNullOrEmpty(AccountId);
        // Snapshot of the old gem balance, used later to measure how many gems were gained.
        Int32 initializeGem = GemsAmount;
        bool changePrompt = false;
        AccountId = dataNode["acc_id"].Value;
        // A coin drop while exactly one prompt child exists, or a coin rise while there is not
        // exactly one, marks the prompts for a recheck. The recheck runs only after CoinsAmount is
        // updated, so it sees the new balance.
        if (CoinsAmount > dataNode["coins"].AsInt)
        {
            if (MainSceneController.Instance != null)
            {
                if (MainSceneController.Instance.charPromptRoot.transform.childCount == 1)
                {
                    changePrompt = true;
                }
            }

        }
        else if (CoinsAmount < dataNode["coins"].AsInt)
        {
            if (MainSceneController.Instance != null)
            {
                if (MainSceneController.Instance.charPromptRoot.transform.childCount != 1)
                {
                    changePrompt = true;
                }

            }
        }


        userID = dataNode["user_id"].Value;
        PlayerName = dataNode["display_name"].Value;

        Level = dataNode["lv"].AsInt;
        ExpAmount = dataNode["exp"].AsLong;
        CoinsAmount = dataNode["coins"].AsInt;
        if(changePrompt)
        {
            MainSceneController.Instance.CheckCharactorPrompts();
        }

        int GemCount = dataNode["gems"].AsInt;
        // A gem drop after the first setup refreshes the current spending event's record.
        // eventData is captured before the asynchronous call, and recordVersion is bumped so that
        // observers reload; the call uses a timeout of 10, and failures are ignored.
        if (GemsAmount > GemCount && setupCount > 1)
        {
            MainGameController.UpdateSpendingEventID();
            if (!string.IsNullOrEmpty(MainGameController.RunningGame.spendingEventId))
            {
                WelfareEventData eventData = MainGameController.RunningGame.currentSpendingEvent;
                Hashtable parameters = new Hashtable();
                parameters["event_id"] = MainGameController.RunningGame.spendingEventId;
                APIRequest.APICall(APIPath.GetSpendingEventRecord, NetworkHandler.HTTP_METHOD_GET, parameters,
                    (response2) =>
                    {
                        eventData.record = response2;
                        eventData.recordVersion.Value += 1;
                    }, () => { }, 10);
            }
        }
        
        // Assigned only after the spend comparison above, which needs the old value.
        GemsAmount = GemCount;
        SuccinctStoneAmount = dataNode["succinct_stone"].AsInt;
        APAmount = dataNode["ap"].AsInt;
        APMaxLimit = dataNode["ap_limit"].AsInt;
        APLastTime = dataNode["ap_last_used_time"].AsLong;

        CurrentLevelBaseExp = dataNode["current_lv_base_exp"].AsInt;
        NextLevelBaseExp = dataNode["next_lv_base_exp"].AsInt;
        PetTeamCostLimit = dataNode["pet_team_cost"].AsInt;
        FriendLimit = dataNode["fd_limit"].AsInt;
        CurrentFriendCount = dataNode["fd_count"].AsInt;

        FamilyLimit = dataNode["family_limit"].AsInt;

        // Each of these optional keys keeps its previous value when it is absent from the node.
        if (dataNode["daily_battle_enter_count"] != null)
            dailyBattleCount.Value = dataNode["daily_battle_enter_count"].AsInt;

        if (dataNode["daily_battle_reset_count"] != null)
            dailyBattleResetCount.Value = dataNode["daily_battle_reset_count"].AsInt;

        if (dataNode["gem_purchased"] != null)
            GemsPurchased = dataNode["gem_purchased"].AsInt;

        if (dataNode["explore_left"] != null)
            exploreLeft = dataNode["explore_left"].AsInt;

        if (dataNode["guild_point"] != null)
            GuildCoin = dataNode["guild_point"].AsInt;

        if (dataNode["exploits"] != null)
            HonorCrystalAmout = dataNode["exploits"].AsInt;

        if (dataNode["pet_spirit_point"] != null)
            SpiritPoint = dataNode["pet_spirit_point"].AsInt;

        if (dataNode["pet_god_spirit_point"] != null)
            GodSpiritPoint = dataNode["pet_god_spirit_point"].AsInt;


        if (dataNode["pvp_tower_point"] != null)
            PVPTowerPoint = dataNode["pvp_tower_point"].AsInt;

        if (dataNode["death_match_point"] != null)
            DeathMatchPoint = dataNode["death_match_point"].AsInt;

        if (dataNode["free_draw_time"] != null)
            LastFreeDrawTime = dataNode["free_draw_time"].AsLong;
        else
            LastFreeDrawTime = 0;

        // The server sends an int; any nonzero value means true.
        if (dataNode["is_on_expedition"] != null)
            IsExpedition = Convert.ToBoolean(dataNode["is_on_expedition"].AsInt);

        if (dataNode["sweep_ticket_purchase_count"] != null)
            SweepPurchaseCount = dataNode["sweep_ticket_purchase_count"].AsInt;

        if (dataNode["ready"] != null)
            CoopRoomWaitingReady = dataNode["ready"].AsBool;


        //AccountInfo
        if (dataNode["game_currency"] != null)
        {
            gameCurrency = new Dictionary<string, int>();
            foreach (var kp in dataNode["game_currency"].JSONDict)
            {
                gameCurrency[kp.Key] = kp.Value.AsInt;
            }
        }
        if (!initialized)
        {
            // Reports only gains: new minus old, for example 120 − 100 = 20 gems.
            if (GemsAmount > initializeGem)
            {
                UserActivityStream.Instance.OnObtainGems.OnNext(GemsAmount - initializeGem);
            }
        }
        dailyAPPurchaseTimes = dataNode["purchase_ap_count"].AsInt;
        progressionLevel = dataNode["progression_lv"].AsInt;
        leaderPetSerial = dataNode["leader_pet_serial"].Value;
        // Top-level pvp and pvp_limit are applied first; pvp_info can then override the same
        // fields through SetPvPInfo.
        if (dataNode["pvp"] != null)
        {
            PvPInfo.ChallengeRemain = dataNode["pvp"].AsInt;
        }

        if (dataNode["pvp_limit"] != null)
        {
            PvPInfo.ChallengeLimit = dataNode["pvp_limit"].AsInt;
        }

        if (dataNode["pvp_info"] != null)
        {
            this.SetPvPInfo(dataNode["pvp_info"]);
        }

        // The member's own guild data first: the nav bar's sign below reads its position.
        AssignGuildMemberData(dataNode["guild_info"]);

        // guildFlag first records whether a guild existed before the import; GuildId is empty
        // whenever guildData is null. If there was none and the import yields one, the flag
        // becomes true, and for the running game's own player the NavBar request sign and message
        // loop are started. In every other case it ends false.
        this.guildFlag = false;
        if ((this.guildData == null) && (this.GuildId == string.Empty))
        {
            this.guildFlag = false;
        }
        else
        {
            this.guildFlag = true;
        }
        this.guildData = GuildDataManager.Manager.ImportGuildData(dataNode["guild_info"]);
        if (!this.guildFlag)
        {
            if ((this.guildData != null) || (this.GuildId != string.Empty))
            {
                this.guildFlag = true;
                if (NavBar.Instance != null && MainGameController.RunningGame.playerInfo != null && MainGameController.RunningGame.playerInfo.userID == this.userID)
                {
                    NavBar.Instance.CheckGuildRequestSign();
                    NavBar.Instance.StartCoroutine(NavBar.Instance.getNewMessageLoop());
                }
            }
        }
        else
        {
            this.guildFlag = false;
        }

        // These keys overwrite what the import produced and write through guildData, which the
        // import has just assigned.
        if (dataNode["guild_id"] != null)
            this.guildData.GuildId = (string)dataNode["guild_id"];

        if (dataNode["guild_name"] != null)
            this.guildData.GuildName = dataNode["guild_name"].Value;

        if (dataNode["manpower"] != null)
            this.guildData.ManPower = dataNode["manpower"].AsInt;

        if (dataNode["contribution"] != null)
            this.GuildContribution = dataNode["contribution"].AsInt;

        // Only an object node replaces leaderPetData; SetPetList can replace it again when it
        // finds the leader's serial.
        if (dataNode["leader_pet"] != null)
        {
            if (dataNode["leader_pet"].AsObject != null)
            {
                this.leaderPetData = new PetSerializedData_v2(dataNode["leader_pet"]);
            }
        }


        // Teams are paired with god teams by index. Example: three pet teams and two god teams
        // give a null god side for the third team. Each team is built with the current PetList and
        // GodPetList.
        if (dataNode["pet_teams"] != null)
        {
            battleTeams.Clear();
            PlayerBattleTeam m;
            var player = dataNode["pet_teams"].AsArray.Childs.Select(x => x).ToArray();
            var god = dataNode["pet_god_teams"].AsArray.Childs.Select(x => x).ToArray();
            for (int i = 0; i < player.Length; i++)
            {
                if(god.Length > i)
                {
                    m = new PlayerBattleTeam(player[i], god[i], PetList, GodPetList);
                }
                else
                {
                    m = new PlayerBattleTeam(player[i], null, PetList, GodPetList);
                }

                battleTeams.Add(m);
            }

        }


        // Only the stored last-visited map is changed here; MetaNode itself is updated by
        // UpdateMeta. Example: stored chapter 2 and incoming 4 save "5", the chapter after the
        // newest completed one.
        if (dataNode["meta"] != null)
        {
            if (MetaNode != null)
            {
                if (dataNode["meta"]["completed_chapter"] != null && MetaNode["completed_chapter"] != null && MetaNode["completed_chapter"].ToObject<int>() < dataNode["meta"]["completed_chapter"].AsInt)
                {
                    string latestMayStory = (dataNode["meta"]["completed_chapter"].AsInt + 1).ToString();

                    PlayerPrefs.SetString("last_visited_map", latestMayStory);
                    PlayerPrefs.Save();
                }
            }
        }


        // companion
        if (dataNode["companion_free_training_count"] != null)
        {
            companionFreeTrainCount.Value = dataNode["companion_free_training_count"].AsInt;
        }
        if (dataNode["companion_training_energy_last_used_time"] != null)
        {
            companionEnergyLastUseTime.Value = Utility.UnixTimeToDateTimeUTC(dataNode["companion_training_energy_last_used_time"].AsLong);
        }
        if (dataNode["companion_training_energy"] != null)
        {
            // Forces a notification even when the value is unchanged, so subscribers recompute
            // with the new last-use time.
            companionTrainEnergy.SetValueAndForceNotify(dataNode["companion_training_energy"].AsInt);
        }
        if (dataNode["companion_training_energy_purchase_count"] != null)
        {
            companionEnergyPurchaseCount.Value = dataNode["companion_training_energy_purchase_count"].AsInt;
        }

        // purchase of gold
        if(dataNode["gold"] != null)
        {
            Gold.Value = dataNode["gold"].AsInt;
        }
        if(dataNode["purchase_gold_count"] != null)
        {
            purchaseGoldCount.Value = dataNode["purchase_gold_count"].AsInt;
        }
        if(dataNode["purchase_gold_time"] != null)
        {
            purchaseGoldTime.Value = Utility.UnixtimeToDateTime(dataNode["purchase_gold_time"].AsLong, true);
        }
        if ( dataNode["last_login_time"] != null)
        {
            // The server sends local time in a fixed format. Subtracting serverTimezone hours
            // converts it to UTC, for example 12:00 with timezone 8 becomes 04:00, and the result
            // is then labelled Utc.
            _lastLoginTime = DateTime.ParseExact(
                dataNode["last_login_time"].Value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture).AddHours(-GameTime.Instance.serverTimezone);

            _lastLoginTime = DateTime.SpecifyKind(_lastLoginTime, DateTimeKind.Utc);
        }

        if (dataNode["guild_info"]["join_date"] != null)
        {
            joinGuildDate = dataNode["guild_info"]["join_date"].AsLong;
        }

        NM.ScheduleAP();

        // Skipped while delayUpdate is true; switching delayUpdate off fires the notification
        // instead.
        if (!delayUpdate && OnUpdateInfo != null)
            OnUpdateInfo();
    }

    /// <summary>
    /// Empty nodes are ignored. setupCount is incremented before SetPlayerInfo runs, and
    /// localSetting is loaded with the userID held before SetPlayerInfo overwrites it.
    /// </summary>
    public virtual void SetUserProfile(JSONNode dataNode)
    {
        if (dataNode.Count > 0)
        {
            setupCount++;
            playerType = PlayerDataType.Owner;
            localSetting = LocalSetting.MyLocalSetting(userID);

            totalMP = 1000;

            SetPlayerInfo(dataNode);
        }
    }

    /// <summary>
    /// A null node does nothing, and each key is optional. Note that "lv" here is the PvP group,
    /// not the account level.
    /// </summary>
    public void SetPvPInfo(JSONNode dataNode)
    {
        if (dataNode != null)
        {
            if (dataNode["elo_score"] != null)
            {
                PvPInfo.ELOScore = dataNode["elo_score"].AsDouble;
            }

            if (dataNode["ranking"] != null)
            {
                PvPInfo.PVPRanking = dataNode["ranking"].AsInt;
            }
            if (dataNode["lv"] != null)
            {
                PvPInfo.pvpGroup = dataNode["lv"].AsInt;
            }
            if (dataNode["pvp"] != null)
            {
                PvPInfo.ChallengeRemain = dataNode["pvp"].AsInt;
            }

            if (dataNode["pvp_limit"] != null)
            {
                PvPInfo.ChallengeLimit = dataNode["pvp_limit"].AsInt;
            }

            if (dataNode["pvp_refill_count"] != null)
            {
                this.m_PvPRefillCount = dataNode["pvp_refill_count"].AsInt;
            }
        }
    }

    /// <summary>
    /// A progressionLevel missing from the settings dictionary throws KeyNotFoundException.
    /// </summary>
    public ProgressionSetting GetCurrentProgressionSetting()
    {
        return ServerSettingManager.Instance.dict_ProgressionSetting[progressionLevel];
    }

    /// <summary>
    /// Adds regenerated energy on top of the stored value, capped by the progression limit, but
    /// never below the stored value. Example: restore time 600 s, unit 1, limit 50, stored 10,
    /// elapsed 3700 s: 6 steps → min(16, 50) = 16. Stored 60 stays 60. The progression and last-use
    /// time are read from the running game's player, and the stored energy from this instance.
    /// </summary>
    public int GetTrainEnergy()
    {
        ProgressionSetting progressionSetting = MainGameController.RunningGame.playerInfo.GetCurrentProgressionSetting();
        double seconds = (GameTime.Instance.ServerTimeUTC - TimeZoneInfo.ConvertTimeToUtc(MainGameController.RunningGame.playerInfo.companionEnergyLastUseTime.Value)).TotalSeconds;
        int steps = (int)(seconds / ServerSettingManager.Instance.companionEnergyRestoreTime);
        int replenish = steps * ServerSettingManager.Instance.companionEnergyRestoreUnit;

        int baseEnergy = companionTrainEnergy.Value;
        return Mathf.Max(baseEnergy, Mathf.Min(baseEnergy + replenish, progressionSetting.companionTrainEnLimit));
    }


    /// <summary>
    /// Skips nodes without pet_id and nodes petJsonHash already holds. Keeps only pets with star
    /// data that exist in the base info table. The PetIdMap rebuild and the prompt check run even
    /// if nothing new was added.
    /// </summary>
    public void SetPetList(JSONNode responseJSONNodeList)
    {
        if (responseJSONNodeList != null && !responseJSONNodeList.Value.Equals("null"))
        {
            if (MainSceneController.Instance != null && MainSceneController.Instance.petDetail != null)
            {
                PetDetailPage_v2 detail = MainSceneController.Instance.petDetail.GetComponent<PetDetailPage_v2>();
                // Clears the pet detail page's selection before the list changes.
                detail.petID = string.Empty;
            }


            int ppos = 0;
            int gpos = 0;
            int god = 0;

            foreach (JSONNode nodeData in responseJSONNodeList.AsArray)
            {
                JSONNode petDataNode = nodeData;

                if (petDataNode != null && (petDataNode["pet_id"] != null) && !petJsonHash.Contains(petDataNode))
                {
                    petJsonHash.Add(petDataNode);

                    PetSerializedData_v2 petData = new PetSerializedData_v2(petDataNode);

                    // Deserialize only the pets that are in the base info data
                    if (petData.starData != null && ServerSettingManager.Instance.dict_AllPetBaseInfo.ContainsKey(petData.pet_id))
                    {
                        // A star ID other than -1 marks an owned pet: quality materials are
                        // generated, the pet is added to or updated in PetList, and it becomes
                        // leaderPetData if its serial matches. For the running player's own pets
                        // the base info entry is replaced by the PetList object.
                        if (petData.starData.ID != -1)
                        {
                            petData.QualityData.MaterialList = PetQualityMaterialGenerator.GeneratePetQualityMaterials(petData);
                            god++;
                            if (this.PetList.ContainsKey(petData.SerialId))
                            {
                                PetList[petData.SerialId].setupData(petDataNode);
                            }
                            else
                            {
                                PetList[petData.SerialId] = petData;
                            }

                            if (petData.SerialId == this.leaderPetSerial)
                            {
                                this.leaderPetData = petData;
                            }

                            ppos++;

                            // Only update your own pet
                            if (MainGameController.RunningGame.playerInfo.UserID == petData.UserID)
                            {
                                ServerSettingManager.Instance.dict_AllPetBaseInfo[petData.pet_id] = PetList[petData.SerialId];
                            }
                        }
                        else
                        {
                            // An unowned pet is stored only once its star soul reaches the spirit
                            // needed at star -1 for its rarity. Its star soul and update time are
                            // always copied to base info, and petInfoChange is fired.
                            if (petData.starSoul >= ServerSettingManager.Instance.dict_AllPetRaritySettings[petData.rarity][-1].PetSpiritNeeded)
                            {
                                if (this.PetList.ContainsKey(petData.SerialId))
                                {
                                    PetList[petData.SerialId].setupData(petDataNode);
                                }
                                else
                                {
                                    PetList[petData.SerialId] = petData;
                                }
                                gpos++;
                            }

                            ServerSettingManager.Instance.dict_AllPetBaseInfo[petData.pet_id].last_update_time = petData.last_update_time;
                            ServerSettingManager.Instance.dict_AllPetBaseInfo[petData.pet_id].starSoul = petData.starSoul;
                            CharacterBaseInfo_v2.petInfoChange.OnNext(true);
                        }

                    }

                }
            }

            // Update  Pet Id Map so we can update the pet info during L&L
            int pn = ServerSettingManager.Instance.dict_AllPetBaseInfo.Keys.Count;
            // Each pet_id maps to one serial; if two serials share a pet_id, the one enumerated
            // last wins.
            this.PetIdMap.Clear();

            foreach (var kvp in this.PetList)
            {
                this.PetIdMap[kvp.Value.pet_id] = kvp.Key;
            }

            MainGameController.RunningGame.petInspector.checkPrompts();
        }
    }

    /// <summary>
    /// Updates GodPetList by pet_id from a god pet array. An empty array returns before the prompt
    /// check; nodes whose pet_id is not in the god base table are ignored.
    /// </summary>
    public void SetGodPetList(JSONNode responseJSONNodeList)
    {
        if (responseJSONNodeList != null && responseJSONNodeList.Value != "null")
        {
            if (responseJSONNodeList.AsArray.Count == 0) return;
            PlayerData me = MainGameController.RunningGame.playerInfo;
            Dictionary<string, GodBaseInfo> godInfos = ServerSettingManager.Instance.dict_AllGodBaseInfo;
            int n = 0;
            foreach (JSONNode nodeData in responseJSONNodeList.AsArray)
            {
                JSONNode petDataNode = nodeData;

                GodSerializedData petData = new GodSerializedData(petDataNode);

                if (godInfos.ContainsKey(petData.pet_id))
                {
                    GodBaseInfo godBase = godInfos[petData.pet_id];
                    // skillConsum and collectType come from the base settings, not from the node.
                    petData.skillConsum = godBase.skillConsum;

                    petData.collectType = godBase.collectType;

                    // Only the running player's own god pets write their star soul back into the
                    // shared base info.
                    if (me.UserID == petData.UserID)
                    {
                        godBase.starSoul = petData.starSoul;
                    }


                    bool isSave = false;

                    // Unlocked god pets (star id not -1 and level above 0) are always kept. Others
                    // are kept only when their star soul reaches the god spirit needed for their
                    // rarity and star id.
                    if (petData.starData.Id != -1 && petData.currentLv > 0)
                    {
                        n++;
                        isSave = true;
                    }
                    else
                    {
                        Utility.Trace(string.Format("pet_god_list: [{0}. {1}] star soul:{2} need:{3}",
                                                    petData.pet_id, petData.Name,
                                                    petData.starSoul, petData.starData.StarSoul_needed));
                        if (petData.starSoul >= ServerSettingManager.Instance.dict_AllPetRaritySettings[petData.rarity][petData.starData.Id].PetGodSpiritNeeded)
                        {
                            isSave = true;
                        }
                    }
                    if (isSave)
                    {
                        if (this.GodPetList.ContainsKey(petData.pet_id))
                        {
                            GodPetList[petData.pet_id].setupData(petDataNode);
                        }
                        else
                        {
                            GodPetList[petData.pet_id] = petData;
                        }
                    }
                }
            }

            MainGameController.RunningGame.godInspector.checkPrompts();
        }
    }

    /// <summary>
    /// Clearing these fields lets the set-once UserToken and ServerPrefix setters accept new
    /// values.
    /// </summary>
    public void clearUserData()
    {
        userID = string.Empty;
        userToken = string.Empty;
        serverPrefix = string.Empty;
    }

    /// <summary>
    /// Any gem summon counts here, while HasGodPetSummonRecord needs more than one.
    /// </summary>
    public bool hasSummonRecord()
    {
        return MetaNode["gachapon_gem_count"] != null && MetaNode["gachapon_gem_count"].ToObject<int>() > 0;
    }

    public bool HasGodPetSummonRecord()
    {
        return MetaNode["gachapon_gem_count"] != null && MetaNode["gachapon_gem_count"].ToObject<int>() > 1;
    }

    /// <summary>
    /// Reports the largest nonzero unit only. Example: 1 day 5 h shows the days text with 1; 0 days
    /// 0 h 45 min shows 45 minutes; under a minute shows the "just now" text.
    /// </summary>
    public string LastLoginLocalizedString()
    {
        TimeSpan ts = Utility.GetTimePassed(_lastLoginTime);
        if (ts.Days > 0)
        {
            return string.Format(Localization.Get("time_last_days"), ts.Days);
        }

        if (ts.Hours > 0)
        {
            return string.Format(Localization.Get("time_last_hrs"), ts.Hours);
        }

        if (ts.Minutes > 0)
        {
            return string.Format(Localization.Get("time_last_mins"), ts.Minutes);
        }

        return Localization.Get("time_last_just");
    }
    public int LastLoginTimeDays()
    {
        TimeSpan ts = Utility.GetTimePassed(_lastLoginTime);
        return ts.Days;
    }

    public bool HasEnoughAsset(RewardData cost)
    {
        return HasEnoughAsset(cost.RewardType, cost.AssetId, cost.Value);
    }

    /// <summary>
    /// 检测是否够消耗, 并有提示否则
    /// </summary>
    public bool HasEnoughAsset(RewardType type, string assetID, int amount)
    {
        bool result = false;
        switch (type)
        {
            case RewardType.Honor:
                result = HonorCrystalAmout >= amount;
                break;
            case RewardType.AccExp:
                break;
            case RewardType.OblationPoint:
                break;
            case RewardType.GuildExp:
                break;
            case RewardType.GuildCoin:
                result = GuildCoin >= amount;
                break;
            case RewardType.RealMoney:
                break;
            case RewardType.EventCurrecny:
                break;
            case RewardType.SpiritPoint:
                result = SpiritPoint >= amount;
                break;
            case RewardType.Glyph:

                break;

            case RewardType.GodSpiritPoint:
                result = GodSpiritPoint >= amount;
                break;

            case RewardType.PVPTowerPoint:
                result = PVPTowerPoint >= amount;
                break;

            case RewardType.GameCurrency:

                break;

            case RewardType.DeathMatchPoint:
                result = DeathMatchPoint >= amount;
                break;

            case RewardType.Wheel_Chip:
                result = WheelRecord.chip.Value >= amount;
                break;
            case RewardType.Wheel_Coin:
                result = WheelRecord.coin.Value >= amount;
                break;
            case RewardType.Gold:
                result = Gold.Value >= amount;
                break;
        }




        switch (type)
        {
            case RewardType.Coin:
                result = CoinsAmount >= amount;
                break;
            case RewardType.Gem:
                result = GemsAmount >= amount;
                if (!result && MainGameController.CurrentScene != GameSceneLevel.Game_LinkMatch)
                    Utility.ShowGemNotEnoughDialog();
                break;
            case RewardType.Item:
                if (itemDict.ContainsKey(assetID.ToString()))
                    result = itemDict[assetID.ToString()].ItemQTY >= amount;
                break;
        }

        return result;
    }

    /// <summary>
    /// 直接获取但不提示资源是否足够
    /// </summary>
    public int GetAssetCount(RewardType type, string assetID)
    {
        switch (type)
        {
            case RewardType.Honor:
                return HonorCrystalAmout;
            case RewardType.AccExp:
                break;
            case RewardType.OblationPoint:
                return 0;
            case RewardType.GuildExp:
                break;
            case RewardType.GuildCoin:
                return GuildCoin;
            case RewardType.RealMoney:
                break;
            case RewardType.EventCurrecny:
                break;
            case RewardType.SpiritPoint:
                return SpiritPoint;
            case RewardType.Glyph:
                break;
            case RewardType.GodSpiritPoint:
                return GodSpiritPoint;
            case RewardType.PVPTowerPoint:
                return PVPTowerPoint;
            case RewardType.GameCurrency:

                break;
            case RewardType.DeathMatchPoint:
                return DeathMatchPoint;

            case RewardType.Gold:
                return Gold.Value;
        }

        switch (type)
        {
            case RewardType.Coin:
                return CoinsAmount;
            case RewardType.Gem:
                return GemsAmount;
            case RewardType.Item:
                if (itemDict.ContainsKey(assetID.ToString()))
                {
                    return itemDict[assetID.ToString()].ItemQTY;
                }
                break;
        }


        return 0;
    }

    /// <summary>
    /// 扣除消耗, 如果返回false, 证明资源不足而失败
    /// </summary>
    public bool ReduceAsset(RewardType type, string assetID, int amount)
    {
        bool result = false;
        switch (type)
        {
            case RewardType.Honor:
                if (HonorCrystalAmout >= amount)
                {
                    HonorCrystalAmout -= amount;
                    result = true;
                }
                break;
            case RewardType.AccExp:
                break;
            case RewardType.OblationPoint:
                break;
            case RewardType.GuildExp:
                break;
            case RewardType.GuildCoin:
                if (GuildCoin >= amount)
                {
                    GuildCoin -= amount;
                    result = true;
                }
                break;
            case RewardType.Item:
                if (itemDict.ContainsKey(assetID.ToString()) && itemDict[assetID.ToString()].ItemQTY >= amount)
                {
                    itemDict[assetID.ToString()].ItemQTY -= amount;
                    result = true;
                }
                break;
        }

        return result;
    }




    /// <summary>
    /// Entries whose constructor throws are skipped without notice. When init_setting carries stage
    /// timeslot settings the slots are cleared, but they are then refilled from the config's system
    /// settings, not from this node, and only when the dictionary is empty.
    /// </summary>
    public void SetEventStageData(JSONNode nodeData)
    {
        if (nodeData["stage_key_meta"] != null)
        {
            if (DataEventStageList == null) DataEventStageList = new Dictionary<string, DataEventStage>();
            foreach (var kp in nodeData["stage_key_meta"].JSONDict)
            {
                try
                {
                    DataEventStage eventStage = new DataEventStage(kp.Key, kp.Value);
                    DataEventStageList[eventStage.ID] = eventStage;
                }
                catch { }
            }
        }
        if ((nodeData["init_setting"] != null) && nodeData["init_setting"]["stage_timeslot_settings"] != null)
        {
            stageTimeslots.Clear();
        }
        if (stageTimeslots == null || stageTimeslots.Count == 0) // load from config in cas of first news not reload
        {
            if (Config.CurrentSetting[ConfigKey.kSysConfig] != null && Config.CurrentSetting[ConfigKey.kSysConfig]["stage_timeslot_settings"] != null)
            {
                SimpleJSON.JSONNode node = Config.CurrentSetting[ConfigKey.kSysConfig]["stage_timeslot_settings"];
                foreach (string key in node.Keys)
                {
                    stageTimeslots[key] = new Timeslot(key, node[key]);
                }
            }
        }
    }

    /// <summary>
    /// Battle slots and battle names come from this node's init_setting. Names are localized and
    /// replace the shared dictionary in ServerSettingManager wholesale.
    /// </summary>
    public void SetEventBattleData(JSONNode nodeData)
    {
        if (nodeData["battle_key_meta"] != null)
        {
            if (DataEventBattleList == null) DataEventBattleList = new Dictionary<string, DataEventBattle>();
            foreach (var kp in nodeData["battle_key_meta"].JSONDict)
            {
                try
                {
                    DataEventBattle eventStage = new DataEventBattle(kp.Key, kp.Value);
                    DataEventBattleList[eventStage.ID] = eventStage;
                }
                catch { }
            }
        }

        if ((nodeData["init_setting"] != null) && nodeData["init_setting"]["battle_timeslot_settings"] != null)
        {
            battleTimeslots.Clear();

            JSONNode node = nodeData["init_setting"]["battle_timeslot_settings"];
            foreach (string key in node.Keys)
            {
                battleTimeslots[key] = new Timeslot(key, node[key]);
            }
        }

        if ((nodeData["init_setting"] != null) && nodeData["init_setting"]["battle_name_settings"] != null)
        {
            Dictionary<string, string> battleName = ServerSettingManager.Instance.battleName;
            battleName.Clear();

            JSONNode node_BattleName = nodeData["init_setting"]["battle_name_settings"];
            foreach (string key in node_BattleName.Keys)
            {
                battleName[key] = Localization.Get(node_BattleName[key].Value);
            }
        }


    }
    /// <summary>
    /// The same JSON node can be passed on every refresh; the existing object imports it instead of
    /// being replaced.
    /// </summary>
    public void AssignGuildMemberData(JSONNode dataNode)
    {
        if (DataGuildMember == null)
        {
            DataGuildMember = new GuildMemberData(dataNode);
        }
        else
        {
            DataGuildMember.ImportData(dataNode);
        }
    }

    public bool CanFreeDraw
    {
        get
        {
            // Becomes true once the server countdown clock reaches NextFreeDraw.
            return GameTime.Instance.ServerUnixForCountDown >= NextFreeDraw;
        }
    }

    public long NextFreeDraw
    {
        get
        {
            // Example: LastFreeDrawTime 1,000,000 gives 1,086,400.
            int span = 60 * 60 * 24; // 加上一天的秒数
            return LastFreeDrawTime + span;
        }
    }

    /// <summary>
    /// Sends the skill-complement data of the PvP defense team and of every death-match team, with
    /// team_id equal to the loop index, in one POST. On success it runs onSuccess and then reports
    /// the current arena teams, ELO score, honor and ranking; errors are ignored, and the timeout
    /// is 10 s.
    /// </summary>
    public static void UpdatePVPTeamDefKizuma(System.Action onSuccess = null)
    {

        PlayerData player = MainGameController.RunningGame.playerInfo;

        PlayerBattleTeam currentTeam = player.battleTeams[player.localSetting.PVP_DEF_TeamID];
        Hashtable parameters = new Hashtable();
        JSONNode data_pvp = JSON.Parse("{}");
        data_pvp.Add("skill_complement_meta",KizunaManager.TeamToJson(currentTeam));
        parameters["pvp"] = data_pvp;

        int i = 0;
        JSONArray team_datas = new JSONArray();
        foreach(PlayerBattleTeam pt in DeathMatchManager.instance.ownPlayer.teams)
        {
            Hashtable param_dm = new Hashtable();
            param_dm["team_id"] = i;
            JSONNode json_dm = JSON.Parse("{}");
            json_dm.Add("skill_complement_meta", KizunaManager.TeamToJson(pt));
            json_dm.Add("team_id", new JSONData(i));
            team_datas.Add(json_dm);
            ++i;
        }
        parameters["death_match"] = team_datas;
        APIRequest request = new APIRequest(string.Format("pvp/user/{0}/update-skill-complement", player.userID), NetworkHandler.HTTP_METHOD_POST, parameters);
        request.dontShowError = true;
        APIRequester.Instance.SendAPIRequestWithResponse(request, response => {
            if(onSuccess != null) { onSuccess(); }
            PlayerData p = MainGameController.RunningGame.playerInfo;
            UserActivityStream.Instance.AreanaUpdate(p.PVPAttackTeam().PetList.Select(x => x.pet_id).ToList(),
                p.PVPDefTeam().PetList.Select(x => x.pet_id).ToList(),
                (int)p.PvPInfo.ELOScore, p.HonorCrystalAmout, p.PvPInfo.PVPRanking);

        },
        (www,error) => { }, null, 10.0f, false);
    }

    public static void UploadPvpDefKizuna()
    {
        UpdatePVPTeamDefKizuma();
    }

    /// <summary>
    /// An index beyond the team list returns a fresh empty team that is not stored in battleTeams.
    /// </summary>
    public PlayerBattleTeam PVPAttackTeam()
    {
        if (battleTeams.Count > localSetting.PVP_ATK_TeamID) return battleTeams[localSetting.PVP_ATK_TeamID];
        else return new PlayerBattleTeam();
    }
    public PlayerBattleTeam PVPDefTeam()
    {
        if (battleTeams.Count > localSetting.PVP_DEF_TeamID) return battleTeams[localSetting.PVP_DEF_TeamID];
        else return new PlayerBattleTeam();
    }

    /// <summary>
    /// Merges the incoming meta into MetaNode, with arrays merged element by element by index. When
    /// MetaNode is null it is replaced by the parsed node. The completeBattleID cache is not
    /// rebuilt here while it already holds entries.
    /// </summary>
    internal void UpdateMeta(JSONNode jSONNode)
    {
        if (this.MetaNode != null)
        {
            this.MetaNode.Merge(JObject.Parse(jSONNode.ToString()), new JsonMergeSettings
            {
                MergeArrayHandling = MergeArrayHandling.Merge
            });
        }
        else
        {
            this.MetaNode = JObject.Parse(jSONNode.ToString());
        }
    }
}
