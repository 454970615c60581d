/*
 * Lazily created singleton that holds the server's settings as public fields, most of them tables
 * keyed by id, name or rarity that start empty and are filled from outside. Only a few members
 * read data here: the system-config properties look values up in Config.CurrentSetting on every
 * access, and SaveGuildSetting rebuilds the guild buildings from a guild setting node. Every table
 * is created by a field initializer, so a fresh instance made after the setter clears it has empty
 * but non-null tables, except dict_GachaSettings. Readers must therefore cope with empty lookups
 * until the setting answers are applied.
 */
using System.Collections.Generic;
using SimpleJSON;
using GameEngine_Pet;

/// <summary>
/// The server's settings held for the whole game. APIRequester and MainGameController fill it
/// from the setting answers (init, pet, item, god, gacha and reward settings); the pages read it.
/// SettingPage drops the instance on logout, so the next access starts a fresh one.
/// </summary>
public class ServerSettingManager
{
	/// <summary>
	/// Backing field; null means the next read of Instance builds a new, empty manager.
	/// </summary>
	private static ServerSettingManager _instance;

	public static ServerSettingManager Instance
	{
		get
		{
			// The manager is created on first read, so Instance never returns null, even right
			// after it was set to null.
			if (_instance == null)
			{
				_instance = new ServerSettingManager();
			}
			return _instance;
		}
		set
		{
			// Assigning null discards every table held here; assigning another manager replaces
			// them all at once.
			_instance = value;
		}
	}

	public bool Inited;

	// --- servers
	public Dictionary<int, ServerData> dict_AllAPIServer = new Dictionary<int, ServerData>();
	/// <summary>
	/// The socket and chat socket servers have their own int-keyed tables, apart from the API
	/// servers.
	/// </summary>
	public Dictionary<int, ServerData> dict_AllSocketServer = new Dictionary<int, ServerData>();
	public Dictionary<int, ServerData> dict_AllChatSocketServer = new Dictionary<int, ServerData>();

	// --- pets and gods
	public Dictionary<string, CharacterBaseInfo_v2> dict_AllPetBaseInfo = new Dictionary<string, CharacterBaseInfo_v2>();
	public Dictionary<string, GodBaseInfo> dict_AllGodBaseInfo = new Dictionary<string, GodBaseInfo>();
	/// <summary>
	/// Two-level table: rarity first, then an int key within that rarity.
	/// </summary>
	public Dictionary<Rarity, Dictionary<int, PetRaritySetting>> dict_AllPetRaritySettings = new Dictionary<Rarity, Dictionary<int, PetRaritySetting>>();
	public Dictionary<int, PetLevelExpData> dict_AllPetLevelExpinfo = new Dictionary<int, PetLevelExpData>();
	public Dictionary<int, PetStarData> PetStarDataDict = new Dictionary<int, PetStarData>();
	public Dictionary<Rarity, int> dict_SummonPetSpiritRecycle = new Dictionary<Rarity, int>();
	public Dictionary<Rarity, int> dict_EventPetSpiritRecycle = new Dictionary<Rarity, int>();
	public int pet_quality_limit;
	public int pet_star_limit;
	public int pet_level_limit;
	public int god_star_limit;
	public int Pet_Global_ATK__limit;
	public int Pet_Global_HP__limit;
	public int Pet_Global_RHP__limit;

	// --- items, shops and gacha
	public Dictionary<string, ItemData> dict_AllItemBaseInfo = new Dictionary<string, ItemData>();
	public Dictionary<string, UniversalSpiritData> dict_UniversalSpiritInfo = new Dictionary<string, UniversalSpiritData>();
	public Dictionary<int, MallItemSetting> dict_MallItemSetting = new Dictionary<int, MallItemSetting>();
	public Dictionary<int, MallPackageSetting> dict_MallPackageSetting = new Dictionary<int, MallPackageSetting>();
	public Dictionary<int, MallPeriodPackageSetting> dict_MallPeriodPackageSetting = new Dictionary<int, MallPeriodPackageSetting>();
	public Dictionary<int, MallSubscribeSetting> dict_MallSubscribeSetting = new Dictionary<int, MallSubscribeSetting>();
	public Dictionary<string, List<RewardData>> dict_SelectBoxSetting = new Dictionary<string, List<RewardData>>();
	public Dictionary<string, StoreSetting> dict_StoreSetting = new Dictionary<string, StoreSetting>();
	public Dictionary<string, StoreItemSetting> dict_StoreItemSetting = new Dictionary<string, StoreItemSetting>();
	/// <summary>
	/// Discounts are grouped under an outer string key, then keyed by a second string inside each
	/// group.
	/// </summary>
	public Dictionary<string, Dictionary<string, StoreItemDiscountSetting>> dict_StoreDiscountSetting = new Dictionary<string, Dictionary<string, StoreItemDiscountSetting>>();
	public Dictionary<string, ShopItemData> dict_PVPTowerShopSetting = new Dictionary<string, ShopItemData>();
	public Dictionary<string, ShopItemData> dict_DeathMatchShopSetting = new Dictionary<string, ShopItemData>();
	public Dictionary<string, GameCurrencySetting> dict_GameCurrencySetting = new Dictionary<string, GameCurrencySetting>();
	public Dictionary<string, List<EventShopItemSetting>> dict_EventShopContentSetting = new Dictionary<string, List<EventShopItemSetting>>();
	// Stays null until the first gacha setting arrives: APIRequester tests it for null.
	public Dictionary<int, DataDrawMachine> dict_GachaSettings;
	public List<string> firstPurchaseGemRecord = new List<string>();
	/// <summary>
	/// Arrays start empty rather than null, so their Length can be read before any setting arrives.
	/// </summary>
	public GoldPurchaseSetting[] purchaseGoldSetting = new GoldPurchaseSetting[0];
	public int itemUseLimit;
	public int apItemUseLimit;

	// --- quests, missions and rewards
	public Dictionary<int, QuestSetting> dict_AllQuestSettings = new Dictionary<int, QuestSetting>();
	public Dictionary<int, List<int>> dict_QuestGroupSettings = new Dictionary<int, List<int>>();
	/// <summary>
	/// Event quests are grouped by an int key, then held under a second int key.
	/// </summary>
	public Dictionary<int, Dictionary<int, EventQuestSetting>> dict_EventQuestSettings = new Dictionary<int, Dictionary<int, EventQuestSetting>>();
	public Dictionary<int, LevelMissionData> dict_AllLevelMissionData = new Dictionary<int, LevelMissionData>();
	public Dictionary<int, LevelRewardSetting> dict_AllLevelRewardSettings = new Dictionary<int, LevelRewardSetting>();
	public Dictionary<int, ExchangeItemSetting> dict_AllExchangeItemSettings = new Dictionary<int, ExchangeItemSetting>();
	public Dictionary<string, SignInEventData> dict_AllSignInEventInfo = new Dictionary<string, SignInEventData>();
	public Dictionary<string, Dictionary<int, ChapterRewardDataSetting>> dict_AllChapterRewardSetting = new Dictionary<string, Dictionary<int, ChapterRewardDataSetting>>();
	public List<DailyQuestActivitySetting> dailyQuestActivitySettingList = new List<DailyQuestActivitySetting>();
	public Dictionary<int, ProgressionSetting> dict_ProgressionSetting = new Dictionary<int, ProgressionSetting>();
	public Dictionary<int, ProgressionRankSetting> dict_ProgressionRankSetting = new Dictionary<int, ProgressionRankSetting>();

	// --- explore and expedition
	public Dictionary<string, ExploreQuestSetting> dict_AllExploreQuestSetting = new Dictionary<string, ExploreQuestSetting>();
	/// <summary>
	/// Durations live in their own string-keyed table beside the quest settings.
	/// </summary>
	public Dictionary<string, int> dict_ExploreQuestDuration = new Dictionary<string, int>();
	public int exploreBoostTimeFactor;
	public int exploreBoostCost;
	public int exploreUnlockRank;
	public int exploreRefreshCost;
	public int exploreDailyLimit;
	public int expeditionSpeedCostPerMin;
	public float expeditionTimePerAP;

	// --- guild and guild raid
	public Dictionary<string, GuildBuildingItem> dict_GuildBuildingsInfo = new Dictionary<string, GuildBuildingItem>();
	/// <summary>
	/// The whole guild setting node as last passed to SaveGuildSetting; null until then.
	/// </summary>
	public JSONNode guildSettingBackup;
	public int CreateGuildPrice;
	/// <summary>
	/// The guild raid node is kept as raw JSON; this class does not parse it.
	/// </summary>
	public JSONNode guildRaidNode;
	public Dictionary<string, GuildRaidSkillSetting> dict_AllGuildRaidSkillSetting = new Dictionary<string, GuildRaidSkillSetting>();
	public Dictionary<string, GuildBossRaidRewardSetting> dict_AllPersonalGuildBossRewardSetting = new Dictionary<string, GuildBossRaidRewardSetting>();
	public Dictionary<string, GuildMissionSetting> dict_AllGuildMissionSetting = new Dictionary<string, GuildMissionSetting>();
	/// <summary>
	/// Floor rewards are nested under two int keys before the reward list.
	/// </summary>
	public Dictionary<int, Dictionary<int, List<RewardData>>> dict_AllGuildRaidFloorRewards = new Dictionary<int, Dictionary<int, List<RewardData>>>();
	/// <summary>
	/// Kept as strings, empty until set; this class does no time parsing.
	/// </summary>
	public string guild_boss_start_hour = string.Empty;
	public string guild_boss_end_hour = string.Empty;

	// --- action points, battles and chapters
	public int APRegenTime;
	public int APRegenUnit;
	public int BPRegenTime;
	public int BPRegenUnit;
	public int[] battleReviveCost = new int[0];
	public int battleMission;
	public int maxRank;
	public int[] StageResetCost = new int[0];
	public int[] dailyBattleResetCost = new int[0];
	public int dailyBattleEnterLimit;
	public int[] stageBattleResetCost = new int[0];
	public int sweepLimit;
	public int sweepPurchaseValue;
	public int[] sweepPurchaseCost = new int[0];
	public Dictionary<int, string> dict_MoveNextChapterBattle = new Dictionary<int, string>();
	public int finalChapterId;
	public int finalGroupId;
	// Battle id to its localized name; PlayerData clears and refills the same table.
	public Dictionary<string, string> battleName = new Dictionary<string, string>();

	// --- PvP and PvP tower
	public int pvp_challenge_cooldown;
	public int pvp_refresh_cap;
	public int pvp_refresh_gem_cost;
	public int pvp_refresh_opponent_limit;
	public int pvp_round_limit;
	public int pvp_reset_cd_cost;
	public Dictionary<string, int> pvp_refill_cost_dict = new Dictionary<string, int>();
	public bool usePVPVerify;
	public Dictionary<string, PvPPersonalRewardSetting> dict_PVPRewardPersonalRewardSetting = new Dictionary<string, PvPPersonalRewardSetting>();
	public int[] pvpTowerResetCost = new int[0];
	public int pvpTowerNormalUnlockLevel;
	public int pvpTowerHardUnlockLevel;
	public int pvpTowerPetPoolMinCount;
	public int pvpTowerBattleTeamPetMinCount;

	// --- glyphs and companions
	public RewardData glyphDisarmCostItem;
	public RewardData glyphDisarmCostGem;
	public int maxGlyphSlot;
	public int maxGlyphDecompose;
	public int companionEnergyRestoreTime;
	public int companionEnergyRestoreUnit;
	public int[] companionEnergyResetCost = new int[0];
	public int companionEnergyResetUnit;

	// --- links and switches
	public string announcementLink = string.Empty;
	public string fbShareContentLink = string.Empty;
	public string csContentLink = string.Empty;
	public bool showAddonBanner;
	public bool showGiftCodeInput;

	/// <summary>The player's glyphs, kept in the shared table of UserGlyph.</summary>
	public InfoManagerOf<UserGlyph> userGlyphManager
	{
		// Returns the shared InfoManagerOf<UserGlyph>.instance, not a field of this manager, so
		// replacing Instance does not reset the player's glyphs.
		get { return InfoManagerOf<UserGlyph>.instance; }
	}

	// Values the server sends in the system settings under the field's own name.
	public string discordLink
	{
		// Each of these properties reads Config.CurrentSetting afresh on every access, so it
		// follows whatever config is current instead of a copy taken at load.
		get { return SysConfig("discordLink").Value; }
	}

	public bool hasAnnouncementUpdate
	{
		// Only the exact number 1 counts as an update; 0, 2 or a missing key read as false.
		get { return SysConfig("hasAnnouncementUpdate").AsInt == 1; }
	}

	public int friendLimit
	{
		get { return SysConfig("friendLimit").AsInt; }
	}

	public int portalUnlockBattleId
	{
		get { return SysConfig("portalUnlockBattleId").AsInt; }
	}

	public int pvpUnlockBattleId
	{
		get { return SysConfig("pvpUnlockBattleId").AsInt; }
	}

	public int pvpTowerPetActionCost
	{
		get { return SysConfig("pvpTowerPetActionCost").AsInt; }
	}

	private static JSONNode SysConfig(string key)
	{
		// Two lookups: first the kSysConfig section of the current setting, then the key inside
		// it.
		return Config.CurrentSetting[ConfigKey.kSysConfig][key];
	}

	/// <summary>
	/// Builds the guild buildings and the creation price from the guild setting, and keeps the
	/// node so a failed disband can restore the buildings as they were defined.
	/// </summary>
	public void SaveGuildSetting(JSONNode guildSetting)
	{
		// A null node leaves every guild field, the backup included, as it was.
		if (guildSetting == null)
		{
			return;
		}
		// The backup is stored before parsing, so it holds the node even if building an entry
		// fails.
		guildSettingBackup = guildSetting;
		CreateGuildPrice = guildSetting["CreateGuildPrice"].AsInt;

		// A new table replaces the old one instead of clearing it, so a reference taken earlier
		// keeps the previous buildings, and entries missing from the new node disappear.
		dict_GuildBuildingsInfo = new Dictionary<string, GuildBuildingItem>();
		JSONNode buildings = guildSetting["dict_GuildBuildingsInfo"];
		// In SimpleJSON a missing key compares equal to null, so without buildings the table stays
		// empty while the price is still read.
		if (buildings != null)
		{
			foreach (KeyValuePair<string, JSONNode> pair in buildings.JSONDict)
			{
				GuildBuildingItem item = new GuildBuildingItem(pair.Value);
				// Entries are keyed by each item's own ID, not by the JSON key, so two entries
				// with the same ID leave only the later one.
				dict_GuildBuildingsInfo[item.ID] = item;
			}
		}
	}
}
