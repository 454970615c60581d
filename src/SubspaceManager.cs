/*
 * Holds Subspace event data from the server in a lazily created singleton: event settings keyed by
 * event id and the player's boss records keyed by difficulty. SubspaceSetting's constructor parses
 * one event's JSON, including per-pet boosts and boss and normal stage battle lists whose
 * difficulty is their array position. CurrentSubspaceId picks the running event by comparing the
 * server clock with each setting's start and end. Most other helpers read through
 * CurrentSubspaceSetting, so they need a running event. They compute pet bonuses by star tier,
 * count boss tickets, check entry prerequisites and list purchasable packages.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using GameEngine_Battle;
using UniRx;

public class SubspaceManager
{
    /// <summary>
    /// Backing field for Instance; Reset replaces it.
    /// </summary>
    static SubspaceManager _instance;

    public Dictionary<int, SubspaceSetting> SubspaceSettings = new Dictionary<int, SubspaceSetting>();
    public SubspaceGachaSetting gachaSetting;
    public UserSubspaceGachaRecord userGachaRecord;
    public Dictionary<SubspaceDifficulty, UserSubspaceBossRecord> UserSubspaceBossRecords = new Dictionary<SubspaceDifficulty, UserSubspaceBossRecord>();

    public static SubspaceManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SubspaceManager();
            }
            return _instance;
        }
    }
    /// <summary>
    /// Discards all settings and records by swapping in an empty instance; later Instance calls see
    /// the new object.
    /// </summary>
    public static void Reset()
    {
        _instance = new SubspaceManager();
    }

    /// <summary>
    /// Merges an array of event settings. An event id already present is overwritten by the newer
    /// setting, new ids are added, and ids absent from the array are kept. A null node changes
    /// nothing.
    /// </summary>
    public void UpdateSubspaceSetting(SimpleJSON.JSONNode node)
    {
        if (node != null)
        {
            foreach (SimpleJSON.JSONNode subNode in node.AsArray)
            {
                var subspaceSetting = new SubspaceSetting(subNode);
                if (SubspaceSettings.ContainsKey(subspaceSetting.eventId))
                {
                    SubspaceSettings[subspaceSetting.eventId] = subspaceSetting;
                }
                else
                {
                    SubspaceSettings.Add(subspaceSetting.eventId, subspaceSetting);
                }
            }
        }
    }

    /// <summary>
    /// Replaces all boss records with the array's contents. A non-null node always clears first, so
    /// an empty array leaves no records, and two entries with the same difficulty make Add throw
    /// ArgumentException.
    /// </summary>
    public void SetUserBossRecord(SimpleJSON.JSONNode node)
    {
        if (node != null)
        {
            UserSubspaceBossRecords.Clear();
            foreach (SimpleJSON.JSONNode subNode in node.AsArray)
            {
                var userBossSetting = new UserSubspaceBossRecord(subNode);
                UserSubspaceBossRecords.Add(userBossSetting.difficulty, userBossSetting);
            }
        }
    }

    /// <summary>
    /// Inserts or overwrites a single boss record keyed by its difficulty, leaving the other
    /// difficulties untouched.
    /// </summary>
    public void UpdateUserBossRecord(SimpleJSON.JSONNode node)
    {
        if (node != null)
        {
            var userBossRecord = new UserSubspaceBossRecord(node);
            if (UserSubspaceBossRecords.ContainsKey(userBossRecord.difficulty))
            {
                UserSubspaceBossRecords[userBossRecord.difficulty] = userBossRecord;
            }
            else
            {
                UserSubspaceBossRecords.Add(userBossRecord.difficulty, userBossRecord);
            }
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException when no event is running, because CurrentSubspaceId then returns
    /// -1 and no setting has that key. SubspaceMainPage's handlers check for -1 before reaching it.
    /// </summary>
    public static SubspaceSetting CurrentSubspaceSetting()
    {
        return Instance.SubspaceSettings[CurrentSubspaceId()];
    }

    public static int CurrentSubspaceId()
    {
        // Returns the first setting whose window strictly contains the server countdown time; both
        // bounds are exclusive. Example: start 100, end 200, now 200 → -1 unless another setting
        // matches. If windows overlap, the winner depends on Dictionary enumeration order, and the
        // active flag is not consulted.
        foreach (var obj in Instance.SubspaceSettings)
        {
            var setting = obj.Value;
            if (GameTime.Instance.ServerUnixForCountDown > setting.startTime && GameTime.Instance.ServerUnixForCountDown < setting.endTime)
            {
                return setting.eventId;
            }
        }
        return -1;
    }

    /// <summary>
    /// Maps a star level onto three tiers: 1–2 use the star1 value, 3–4 star3, and 5 star5. bonusId
    /// 0 reads attack boosts and 1 reads token boosts. Any other bonusId, a star outside 1–5, or a
    /// pet not in the current event returns 0. Example: star3AtkUp 20, bonusId 0, star 4 → 20.
    /// </summary>
    public static int GetPetBonusValue(string petId, int bonusId, int star)
    {
        var currentSetting = CurrentSubspaceSetting();
        if (currentSetting.bonusPetSettings.ContainsKey(petId))
        {
            var petSetting = CurrentSubspaceSetting().bonusPetSettings[petId];
            if (bonusId == 0)
            {
                if (star == 1 || star == 2)
                {
                    return petSetting.star1AtkUp;
                }
                if (star == 3 || star == 4)
                {
                    return petSetting.star3AtkUp;
                }
                if (star == 5)
                {
                    return petSetting.star5AtkUp;
                }
            }
            else if (bonusId == 1)
            {
                if (star == 1 || star == 2)
                {
                    return petSetting.star1TokenUp;
                }
                if (star == 3 || star == 4)
                {
                    return petSetting.star3TokenUp;
                }
                if (star == 5)
                {
                    return petSetting.star5TokenUp;
                }
            }
        }
        return 0;
    }

    public static string GetPetBonusText(string petId, int bonusId, int star)
    {
        var value = GetPetBonusValue(petId, bonusId, star);
        // A non-zero value gets a plus sign and percent, e.g. 15 → "+15%"; zero becomes "---".
        return value != 0 ? "+" + value + "%" : "---";
    }

    public static bool IsPetHaveBonus(string petId, int bonusId)
    {
        // Samples stars 1, 3 and 5, one per tier, and reports true when their sum is positive,
        // e.g. 0 + 0 + 10 → true.
        var allBonus = GetPetBonusValue(petId, bonusId, 1) + GetPetBonusValue(petId, bonusId, 3) + GetPetBonusValue(petId, bonusId, 5);
        return allBonus > 0;
    }

    public static int UserBossTicketQty()
    {
        var itemQty = 0;
        // The quantity stays 0 when the ticket item is absent from the player's item dictionary.
        if (MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(CurrentSubspaceSetting().bossTicketId))
        {
            itemQty = MainGameController.RunningGame.playerInfo.itemDict[CurrentSubspaceSetting().bossTicketId].ItemQTY;
        }
        return itemQty;
    }

    public static GameEngine_Pet.PetSerializedData_v2 GetBossData(SubspaceDifficulty difficulty)
    {
        // Takes the first boss battle's last wave and returns its first enemy flagged IsBoss, or
        // null if none is flagged. First and Last throw InvalidOperationException on an empty
        // battle or wave list.
        foreach (var pet in GetBossBattleList(difficulty).First().Meta.Waves.Last().Enemies)
        {
            if (pet.IsBoss)
            {
                return pet;
            }
        }
        return null;
    }

    public static StageObject GetBossStage(SubspaceDifficulty difficulty)
    {
        // These stage and battle lookups index by difficulty, so a difficulty absent from the
        // parsed stage arrays throws KeyNotFoundException.
        return CurrentSubspaceSetting().bossStage[difficulty];
    }

    public static StageObject GetNormalStage(SubspaceDifficulty difficulty)
    {
        return CurrentSubspaceSetting().normalStage[difficulty];
    }

    public static List<BattleObject> GetBossBattleList(SubspaceDifficulty difficulty)
    {
        return CurrentSubspaceSetting().bossStageBattle[difficulty];
    }

    public static List<BattleObject> GetNormalBattleList(SubspaceDifficulty difficulty)
    {
        return CurrentSubspaceSetting().normalStageBattle[difficulty];
    }

    /// <summary>
    /// Every difficulty requires the preBattleId of its first boss battle to be complete. Hard also
    /// requires the first Normal boss battle to be completed, and Inferno the first Hard boss
    /// battle; Normal has no extra check.
    /// </summary>
    public static bool CanBossEnter(SubspaceDifficulty difficulty)
    {
        var playInfo = MainGameController.RunningGame.playerInfo;
        var prebattleId = GetBossBattleList(difficulty).First().Meta.preBattleId;
        var dict = MainGameController.RunningGame.playerInfo.DataEventBattleList;
        var checkPass = playInfo.IsCompleteBattle(prebattleId);
        if (difficulty == SubspaceDifficulty.Hard)
        {
            var mustPassNormalId = GetBossBattleList(SubspaceDifficulty.Normal).First().BattleId;
            checkPass = checkPass && playInfo.IsCompleteBattle(mustPassNormalId);
        }
        else if (difficulty == SubspaceDifficulty.Inferno)
        {
            var mustPassHardId = GetBossBattleList(SubspaceDifficulty.Hard).First().BattleId;
            checkPass = checkPass && playInfo.IsCompleteBattle(mustPassHardId);
        }
        return checkPass;
    }

    /// <summary>
    /// Normal-stage entry checks only that the first normal battle's preBattleId is complete.
    /// </summary>
    public static bool CanNormalStageEnter(SubspaceDifficulty difficulty)
    {
        var prebattleId = GetNormalBattleList(difficulty).First().Meta.preBattleId;
        return MainGameController.RunningGame.playerInfo.IsCompleteBattle(prebattleId);
    }

    /// <summary>
    /// Collects Subspace packages priced in gems, sorted by ascending id, as List&lt;object&gt; for
    /// the shop popup's gemPackages.
    /// </summary>
    public static List<object> GetGemPackage()
    {
        List<object> packageList = new List<object>();
        foreach (var item in ServerSettingManager.Instance.dict_MallPackageSetting.Values)
        {
            if (item.packageType == MallPackageSetting.PackageType.Subspace && item.costType == RewardType.Gem)
            {
                packageList.Add(item);
            }
        }
        return packageList.OrderBy(x => ((MallPackageSetting)x).id).ToList();
    }

    /// <summary>
    /// Applies the same filter to Subspace packages with RealMoney cost, also sorted by id; the
    /// result fills the shop popup's goldPackages.
    /// </summary>
    public static List<object> GetNutakuGoldPackage()
    {
        List<object> packageList = new List<object>();
        foreach (var item in ServerSettingManager.Instance.dict_MallPackageSetting.Values)
        {
            if (item.packageType == MallPackageSetting.PackageType.Subspace && item.costType == RewardType.RealMoney)
            {
                packageList.Add(item);
            }
        }
        return packageList.OrderBy(x => ((MallPackageSetting)x).id).ToList();
    }
}

/// <summary>
/// One event's configuration. Because it is a struct holding dictionaries, a copy shares the same
/// dictionary objects with the original.
/// </summary>
public struct SubspaceSetting
{
    public bool active;
    public int eventId;
    public string gachaCostId;
    public string bossTicketId;
    public long startTime;
    public long endTime;
    public string bannerPath;
    public Dictionary<string, SubspaceBoostedPetSetting> bonusPetSettings;
    public Dictionary<SubspaceDifficulty, StageObject> bossStage;
    public Dictionary<SubspaceDifficulty, List<BattleObject>> bossStageBattle;
    public Dictionary<SubspaceDifficulty, StageObject> normalStage;
    public Dictionary<SubspaceDifficulty, List<BattleObject>> normalStageBattle;

    public SubspaceSetting(SimpleJSON.JSONNode node)
    {
        eventId = node["event_id"].AsInt;
        gachaCostId = node["gacha_item_id"].Value;
        bossTicketId = node["unlock_boss_item_id"].Value;
        startTime = node["start_time"].AsLong;
        endTime = node["end_time"].AsLong;
        bannerPath = node["banner_path"].Value;
        // active is true only when the field's string is exactly "1".
        active = node["active"].Value == "1";
        bonusPetSettings = new Dictionary<string, SubspaceBoostedPetSetting>();
        bossStage = new Dictionary<SubspaceDifficulty, StageObject>();
        bossStageBattle = new Dictionary<SubspaceDifficulty, List<BattleObject>>();
        normalStage = new Dictionary<SubspaceDifficulty, StageObject>();
        normalStageBattle = new Dictionary<SubspaceDifficulty, List<BattleObject>>();

        // For each pet in bonusList, the second '_'-separated segment of each entry key is parsed
        // as a type id (e.g. "t_1" → 1). Id 0 fills attack boosts, 1 fills token boosts, and other
        // ids are ignored. Array positions 0, 2 and 4 supply the 1-, 3- and 5-star values. A key
        // without an underscore makes the index throw, and a non-numeric segment makes int.Parse
        // throw FormatException.
        if (node["bonusList"] != null)
        {
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair in node["bonusList"].JSONDict)
            {
                var petId = pair.Key;
                var bonusNode = pair.Value;
                if (!bonusPetSettings.ContainsKey(petId))
                {
                    // SubspaceBoostedPetSetting is a class, so the assignments below change the
                    // stored object directly through the indexer.
                    bonusPetSettings.Add(petId, new SubspaceBoostedPetSetting(eventId, petId));
                }
                foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair2 in bonusNode.JSONDict)
                {
                    int typeId = int.Parse(pair2.Key.Split('_')[1]);
                    if (typeId == 0)
                    {
                        bonusPetSettings[petId].star1AtkUp = pair2.Value[0].AsInt;
                        bonusPetSettings[petId].star3AtkUp = pair2.Value[2].AsInt;
                        bonusPetSettings[petId].star5AtkUp = pair2.Value[4].AsInt;
                    }
                    else if (typeId == 1)
                    {
                        bonusPetSettings[petId].star1TokenUp = pair2.Value[0].AsInt;
                        bonusPetSettings[petId].star3TokenUp = pair2.Value[2].AsInt;
                        bonusPetSettings[petId].star5TokenUp = pair2.Value[4].AsInt;
                    }
                }
            }
        }

        // Each boss_stage element's first child is a stage. Its array index, cast to
        // SubspaceDifficulty, becomes its key, so array order decides difficulty: the first
        // element gets enum value 0, the second 1.
        if (node["boss_stage"] != null)
        {
            var id = 0;
            foreach (SimpleJSON.JSONNode subNode in node["boss_stage"].AsArray)
            {
                var stageNode = subNode[0];
                var bossBattleList = new List<BattleObject>();
                foreach (SimpleJSON.JSONNode node2 in stageNode["battle"].AsArray)
                {
                    var battleObject = new BattleObject(node2);
                    // Flags every battle in this list as a Subspace boss battle.
                    battleObject.IsSubspaceBoss = true;
                    bossBattleList.Add(battleObject);
                }
                bossStageBattle.Add((SubspaceDifficulty)id, bossBattleList);
                bossStage.Add((SubspaceDifficulty)id, new StageObject(stageNode));
                id++;
            }
        }

        if (node["normal_stage"] != null)
        {
            var id = 0;
            foreach (SimpleJSON.JSONNode subNode in node["normal_stage"].AsArray)
            {
                var stageNode = subNode[0];
                var normalBattleList = new List<BattleObject>();
                foreach (SimpleJSON.JSONNode node2 in stageNode["battle"].AsArray)
                {
                    var battleObject = new BattleObject(node2);
                    battleObject.IsSubspaceStage = true;
                    // Unlike boss battles, each normal battle also stores its own difficulty,
                    // taken from its stage's array position.
                    battleObject.subspaceDifficulty = (SubspaceDifficulty)id;
                    normalBattleList.Add(battleObject);
                }
                normalStageBattle.Add((SubspaceDifficulty)id, normalBattleList);
                normalStage.Add((SubspaceDifficulty)id, new StageObject(stageNode));
                id++;
            }
        }
    }
}

/// <summary>
/// The player's progress on one boss difficulty, read from difficult, current_hp and is_finish;
/// isFinish is true only for the integer 1.
/// </summary>
public struct UserSubspaceBossRecord
{
    public SubspaceDifficulty difficulty;
    public float bossRemainHp;
    public bool isFinish;

    public UserSubspaceBossRecord(SimpleJSON.JSONNode node)
    {
        difficulty = (SubspaceDifficulty)node["difficult"].AsInt;
        bossRemainHp = node["current_hp"].AsFloat;
        isFinish = node["is_finish"].AsInt == 1;
    }
}

/// <summary>
/// Per-pet boost values for one event, one field per star tier and bonus kind; fields stay 0 when
/// the bonusList entry lacks that type id.
/// </summary>
public class SubspaceBoostedPetSetting
{
    public int eventId = -1;
    public string petId = string.Empty;
    public int star1AtkUp;
    public int star3AtkUp;
    public int star5AtkUp;
    public int star1TokenUp;
    public int star3TokenUp;
    public int star5TokenUp;
    public SubspaceBoostedPetSetting(int eventId, string petId)
    {
        this.eventId = eventId;
        this.petId = petId;
    }
}
