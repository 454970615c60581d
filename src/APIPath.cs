/*
 * Holds the server address the client talks to and the relative path of every API call, as string
 * fields and constants with no behaviour beyond choosing the address. The address comes from the
 * GAME_SERVER_URL environment variable and is normalized once, when the type is first touched. The
 * static initializers then cut the protocol, the version host and the main and system bases from
 * that one string, running from top to bottom. The sub-server, chat and co-op fields start empty
 * and are plain writable statics, so code that fills them in later changes every read that
 * follows.
 */
using System;

/// <summary>
/// Where the game's servers are and the path of each API call. A call goes to
/// API_SUBSERVER_DOMAIN (or API_MAIN_DOMAIN while no server is chosen) + API_VERSION + its path,
/// e.g. "http://127.0.0.1:8080/" + "api/" + "user/init_game"; the system property call goes to
/// API_SYS_PROPERTY instead. The server list answer sets the sub-server, chat and co-op addresses.
/// </summary>
public static class APIPath
{
	// The one setting of the server address: the environment variable GAME_SERVER_URL
	// (e.g. "http://127.0.0.1:8080/"), read once, when APIPath is first used.
	public static readonly string SERVER_URL = ServerUrl();

	public static string API_PROTO = SERVER_URL.Substring(0, SERVER_URL.IndexOf("://") + 3);
	// Host and port that answers the version check ("{proto}{domain}/api/?version=...").
	public static string VERSION_DOMAIN = SERVER_URL.Substring(API_PROTO.Length).TrimEnd('/');
	/// <summary>
	/// Both bases start as the full server URL, trailing slash included, and are writable, so
	/// reassigning one moves every later call built on it without changing SERVER_URL or the fields
	/// cut from it.
	/// </summary>
	public static string API_MAIN_DOMAIN = SERVER_URL;
	public static string API_SYS_PROPERTY = SERVER_URL;
	/// <summary>
	/// These three start as string.Empty, not null, so comparing them or reading their Length works
	/// before the server list answer arrives; an empty value means that address has not been set
	/// yet.
	/// </summary>
	public static string API_SUBSERVER_DOMAIN = string.Empty;
	public static string CHAT_SERVER_DOMAIN = string.Empty;
	public static string COOP_SERVER_DOMAIN = string.Empty;
	public const string API_VERSION = "api/";

	private static string ServerUrl()
	{
		// GetEnvironmentVariable returns null when the variable is not set; the check below treats
		// that case and an empty value the same way.
		string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		if (string.IsNullOrEmpty(url))
		{
			url = "http://127.0.0.1:8080/";
		}
		if (url.IndexOf("://") < 0)
		{
			url = "http://" + url;
		}
		// The result always ends with "/", which the base fields and the URL joins above rely on.
		return url.EndsWith("/") ? url : url + "/";
	}

	// System and settings
	public const string SystemProperty = "system/system_property";
	public const string AssetsDownload = "system/assets_download";
	public const string ClientLog = "system/client_log";
	public const string GuideLog = "system/guide_log";
	public const string GetPetSettings = "system/get_pet_settings";
	public const string GetItemSettings = "system/get_item_settings";
	public const string GetPetGodSettings = "system/get_pet_god_settings";
	public const string GetGachaSettings = "system/get_gacha_settings";
	public const string GetGlyphSettings = "system/get_glyph_settings";
	public const string GetSkillSettings = "system/get_skill_settings";
	public const string GetCompanionSettings = "system/get_companion_settings";
	public const string GetRewardSetting = "system/get_reward_setting";
	public const string GetRederictData = "system/get_rederict_data";
	public const string GetBattleBanner = "system/get_battle_banner";
	public const string purchaseItemSetting = "system/purchase_item_setting";
	public const string GetPurchaseGoldSetting = "system/get_purchase_gold_setting";
	public const string GetPurchaseAPSetting = "system/get_purchase_ap_setting";

	// User
	public const string UserLogin = "user/user_login";
	/// <summary>
	/// The first segment of each value names the server module and the rest names the action. The
	/// URL carries this exact text, so a constant's value, not its name, is what has to agree with
	/// the server's route.
	/// </summary>
	public const string UserRegister = "user/user_register";
	public const string InitGame = "user/init_game";
	public const string QueryMeta = "user/query_meta";
	public const string UpdateUserMeta = "user/update_user_meta";
	public const string UpdateGameMeta = "user/update_game_meta";
	public const string GetUserBattleKeyMeta = "user/get_user_battle_key_meta";
	public const string ChangeNickname = "user/change_nickname";
	public const string SetLeader = "user/set_leader";
	public const string UpdateTeam = "user/update_team";
	public const string UpdateGodTeam = "user/update_god_team";
	public const string UpdatePushNotification = "user/update_push_notification";
	public const string UserDeleteAccount = "user/user_delete_account";
	public const string GetUserProgressionRecord = "user/get_user_progression_record";
	public const string CalimGift = "user/calim_gift";
	public const string SiginGetReward = "user/sigin_get_reward";
	public const string ClaimLevelReward = "user/claim_level_reward";
	public const string UseItem = "user/use_item";
	public const string QueryCollectableAP = "user/query_collectable_ap";
	public const string CollectOneAP = "user/collect_one_ap";
	public const string CollectAllAP = "user/collect_all_ap";
	public const string UpgradeBooster = "user/upgrade_booster";
	public const string GetPetSerialCg = "user/get_pet_serial_cg";

	// Pets, gods and glyphs
	public const string PetLevelUp = "pet/pet_level_up";
	/// <summary>
	/// Pet and god upgrades share the "pet/" module and differ only in the action text, e.g.
	/// "pet/pet_star_up" against "pet/god_star_up".
	/// </summary>
	public const string PetStarUp = "pet/pet_star_up";
	public const string PetQualityUp = "pet/pet_quality_up";
	public const string PetAddUniversalSpirit = "pet/pet_add_universal_spirit";
	public const string RecyclePetSpirit = "pet/recycle_pet_spirit";
	public const string GodLevelUp = "pet/god_level_up";
	public const string GodStarUp = "pet/god_star_up";
	public const string GodAddUniversalSpirit = "pet/god_add_universal_spirit";
	public const string RecycleGodSpirit = "pet/recycle_god_spirit";

	// Glyphs
	public const string EquipGlyph = "glyph/equip_glyph";
	public const string LevelUpGlyph = "glyph/level_up_glyph";
	public const string StarUpGlyph = "glyph/star_up_glyph";
	public const string DecomposeGlyph = "glyph/decompose_glyph";
	public const string LockUserGlyph = "glyph/lock_user_glyph";
	public const string RefreshUserGlyphList = "glyph/refresh_user_glyph_list";

	// Summons
	public const string SummonPet = "gacha/summon_pet";
	/// <summary>
	/// This section is about summons, but the module segment is "gacha/"; the segment is what ends
	/// up in the URL.
	/// </summary>
	public const string SummonPetNormal = "gacha/summon_pet_normal";
	public const string SummonGodNormal = "gacha/summon_god_normal";
	public const string StepDownGaChaSummonPet = "gacha/step_down_ga_cha_summon_pet";
	public const string StepDownRecord = "gacha/step_down_record";
	public const string GetGuaranteeRecord = "gacha/get_guarantee_record";
	public const string ClaimGuaranteeReward = "gacha/claim_guarantee_reward";

	// Story battles
	public const string Chapter = "battle/chapter/%CHAPTER_ID%";
	/// <summary>
	/// Text between percent signs is a token that a caller replaces with a value before sending the
	/// request. With group "3" and difficulty "1", the path becomes "battle/map_group/3/1". Sent
	/// unreplaced, the URL would carry the literal token.
	/// </summary>
	public const string MapGroup = "battle/map_group/%GROUP_ID%/%DIFFICULTY%";
	/// <summary>
	/// The stage id goes into the path in place of %STAGE_ID%, as with Chapter above.
	/// </summary>
	public const string Stage = "battle/stage/%STAGE_ID%";
	public const string GetBattleObj = "battle/get_battle_obj";
	public const string GetChapterRewardStatus = "battle/get_chapter_reward_status";
	public const string ClaimChapterReward = "battle/claim_chapter_reward";
	public const string UnlockStage = "battle/unlock_stage";
	public const string UnlockBattle = "battle/unlock_battle";
	/// <summary>
	/// BattleStart and BattleEnd use the same %BATTLE_ID% token, so one replacement routine can
	/// fill in either path.
	/// </summary>
	public const string BattleStart = "battle/battle_start/%BATTLE_ID%";
	public const string BattleEnd = "battle/battle_end/%BATTLE_ID%";
	public const string BattleReborn = "battle/battle_reborn";
	public const string BattleRaid = "battle/battle_raid";
	public const string ResetBattleCount = "battle/reset_battle_count";
	public const string ResetDailyBattleCount = "battle/reset_daily_battle_count";
	/// <summary>
	/// This token is written "%stageId%", in a different case from "%STAGE_ID%" in Stage. A
	/// case-sensitive replace has to use this exact spelling, or the token stays in the URL.
	/// </summary>
	public const string ResetEventBattleCount = "battle/reset_event_battle_count/%stageId%";
	public const string RefillEnergy = "battle/refill_energy";
	public const string RefillChallengeCount = "battle/refill_challenge_count";

	// Co-op battles
	public const string CoopBattleCreate = "coop_battle/coop_battle_create";
	/// <summary>
	/// Like every constant here, these are API paths joined to the call base described above.
	/// COOP_SERVER_DOMAIN is a separate field and is not part of these URLs.
	/// </summary>
	public const string CoopBattleJoin = "coop_battle/coop_battle_join";
	public const string CoopBattleEnd = "coop_battle/coop_battle_end";

	// PvP
	public const string PVP_Init = "pvp/pvp_init";
	public const string PVP_OpponentList = "pvp/pvp_opponent_list";
	public const string PVP_RefreshOpponent = "pvp/pvp_refresh_opponent";
	public const string PVP_OpponentDetail = "pvp/pvp_opponent_detail";
	public const string PVP_BattleStart = "pvp/pvp_battle_start";
	public const string PVP_BattleEnd = "pvp/pvp_battle_end";
	public const string PVP_Replay = "pvp/pvp_replay";
	public const string PVP_battle_record = "pvp/pvp_battle_record";
	public const string PVP_rankingList = "pvp/pvp_ranking_list";
	public const string PVP_SeasonReward = "pvp/pvp_season_reward";
	public const string PVP_LastSeasonRecoard = "pvp/pvp_last_season_recoard";
	public const string PVP_Refill = "pvp/pvp_refill";
	public const string PVP_CDReduce = "pvp/pvp_cd_reduce";
	/// <summary>
	/// The PvP shop list and purchase sit under "pvp/", not under the "store/" module that the
	/// general shop uses further down.
	/// </summary>
	public const string PVP_store_list = "pvp/pvp_store_list";
	public const string PVP_purchase_gift = "pvp/pvp_purchase_gift";

	// PvP tower
	public const string PVPTower_InitTower = "pvp_tower/pvp_tower_init_tower";
	public const string PVPTower_GetDetail = "pvp_tower/pvp_tower_get_detail";
	public const string PVPTower_BattleStart = "pvp_tower/pvp_tower_battle_start";
	public const string PVPTower_BattleEnd = "pvp_tower/pvp_tower_battle_end";
	public const string PVPTower_ResetBattle = "pvp_tower/pvp_tower_reset_battle";
	public const string PVPTower_CardDraw = "pvp_tower/pvp_tower_card_draw";
	/// <summary>
	/// The tower's shop calls also stay inside the "pvp_tower/" module rather than "store/".
	/// </summary>
	public const string GetPVPTowerShopData = "pvp_tower/get_pvp_tower_shop_data";
	public const string PVPTowerShopPurchaseItem = "pvp_tower/pvp_tower_shop_purchase_item";

	// Death match
	public const string GetDeathMatchSeasonInfo = "death_match/get_death_match_season_info";
	public const string GetDeathMatchOpponentList = "death_match/get_death_match_opponent_list";
	public const string RefreshDeathMatchOpponentList = "death_match/refresh_death_match_opponent_list";
	public const string GetDeathMatchOpponentDetail = "death_match/get_death_match_opponent_detail";
	public const string GetDeathMatchRecordList = "death_match/get_death_match_record_list";
	public const string GetDeathMatchRecordDetail = "death_match/get_death_match_record_detail";
	public const string DeathMatchTeamEdit = "death_match/death_match_team_edit";
	public const string DeathMatchReplayStart = "death_match/death_match_replay_start";
	public const string ClaimDeathMatchTrialWinReward = "death_match/claim_death_match_trial_win_reward";
	public const string DeathMatchFinal32BattleStart = "death_match/death_match_final32_battle_start";
	public const string DeathMatchFinal32ReplayList = "death_match/death_match_final32_replay_list";
	public const string DeathMatchFinal32ReplayStart = "death_match/death_match_final32_replay_start";
	public const string DeathMatchGetFinal32UserBattleData = "death_match/death_match_get_final32_user_battle_data";
	public const string DeathMatchGetFinal32UserDetail = "death_match/death_match_get_final32_user_detail";
	/// <summary>
	/// The death match shop uses its own module, in the same way as the PvP and tower shops.
	/// </summary>
	public const string GetDeathMatchShopData = "death_match/get_death_match_shop_data";
	public const string DeathMatchShopPurchaseItem = "death_match/death_match_shop_purchase_item";

	// Friends
	public const string FriendList = "friend/friend_list";
	public const string AddedFdList = "friend/added_fd_list";
	public const string SuggestFdList = "friend/suggest_fd_list";
	public const string SearchFriend = "friend/search_friend";
	public const string FdRequestList = "friend/fd_request_list";
	public const string AddFdRequest = "friend/add_fd_request";
	public const string CancelFdrequest = "friend/cancel_fdrequest";
	public const string AddFriendLimit = "friend/add_friend_limit";
	public const string GiveFriendAP = "friend/give_friend_ap";
	public const string GiveAllFriendAP = "friend/give_all_friend_ap";
	public const string SetFriendChatTop = "friend/set_friend_chat_top";

	// Guilds
	public const string FindGuilds = "guild/find_guilds";
	public const string PreCreateGuild = "guild/pre_create_guild";
	public const string CreateGuild = "guild/create_guild";
	public const string GetGuildDetail = "guild/get_guild_detail";
	public const string JoinGuildRequest = "guild/join_guild_request";
	public const string ApplyingList = "guild/applying_list";
	public const string AcceptGuildRequest = "guild/accept_guild_request";
	public const string DenyGuildRequest = "guild/deny_guild_request";
	public const string QuiteGuild = "guild/quite_guild";
	public const string GuildMemberKick = "guild/guild_member_kick";
	public const string GuildMemberPosition = "guild/guild_member_position";
	public const string GuildUpdateDesc = "guild/guild_update_desc";
	public const string GuildUpdateBulletin = "guild/guild_update_bulletin";
	public const string GuildDonate = "guild/guild_donate";
	public const string GuildDonateReward = "guild/guild_donate_reward";
	public const string GuildDonateRewardClaim = "guild/guild_donate_reward_claim";
	public const string GuildDonationPrize = "guild/guild_donation_prize";
	public const string GetGuildDonateRanking = "guild/get_guild_donate_ranking";
	public const string GuildBuildingDetail = "guild/guild_building_detail";
	public const string GuildBuildingLevelUp = "guild/guild_building_level_up";
	public const string GuildBuildingUpdate = "guild/guild_building_update";
	public const string GuildBuildingDonateTicket = "guild/guild_building_donate_ticket";
	public const string GuildShopData = "guild/guild_shop_data";
	public const string GuildShopReset = "guild/guild_shop_reset";
	public const string GuildPurchaseGift = "guild/guild_purchase_gift";
	public const string GetUserGuildMission = "guild/get_user_guild_mission";
	public const string AccpetGuildMasterPositionMission = "guild/accpet_guild_master_position_mission";
	/// <summary>
	/// Guild chat history, sending and counting are ordinary API paths on the call base, so
	/// changing CHAT_SERVER_DOMAIN does not move them.
	/// </summary>
	public const string GuildChatRoom_GetHistory = "guild/guild_chat_room_get_history";
	public const string GuildChatRoom_SendMessage = "guild/guild_chat_room_send_message";
	public const string GuildChatRoom_MessageCount = "guild/guild_chat_room_message_count";

	// Guild raid
	public const string GetGuildBossBattle = "guild_boss/get_guild_boss_battle";
	/// <summary>
	/// The raid skill and buff calls below use the same "guild_boss/" module as the boss battle
	/// calls.
	/// </summary>
	public const string GetGuildBossWaveDetail = "guild_boss/get_guild_boss_wave_detail";
	public const string GetGuildBossRanking = "guild_boss/get_guild_boss_ranking";
	public const string GetGuildMemberBossDamageRanking = "guild_boss/get_guild_member_boss_damage_ranking";
	public const string UpdateGuildBossMission = "guild_boss/update_guild_boss_mission";
	public const string GetGuildRaidSkillSetting = "guild_boss/get_guild_raid_skill_setting";
	public const string GetGuildRaidCurrentBuffs = "guild_boss/get_guild_raid_current_buffs";
	public const string GetGuildRaidCurrentUserBuff = "guild_boss/get_guild_raid_current_user_buff";
	public const string DrawGuildRaidCurrentUserBuff = "guild_boss/draw_guild_raid_current_user_buff";

	// Mail
	public const string GetNewMails = "mail/get_new_mails";
	public const string MarkMailAsRead = "mail/mark_mail_as_read";
	public const string MarkMailUnNew = "mail/mark_mail_un_new";
	public const string ClaimMailReward = "mail/claim_mail_reward";
	public const string ClaimAll = "mail/claim_all";
	public const string DeleteMail = "mail/delete_mail";

	// Quests and achievements
	public const string DailyQuestData = "quest/daily_quest_data";
	public const string ClaimQuestReward = "quest/claim_quest_reward";
	public const string GetDailyQuestActivityReward = "quest/get_daily_quest_activity_reward";
	public const string ClaimDailyQuestActivityReward = "quest/claim_daily_quest_activity_reward";
	public const string AchievementData = "quest/achievement_data";
	public const string CompleteSpecialAchievement = "quest/complete_special_achievement";
	public const string ClaimConsecutiveQuestReward = "quest/claim_consecutive_quest_reward";
	public const string EventQuestSetting = "quest/event_quest_setting";
	public const string EventQuestData = "quest/event_quest_data";
	public const string UserQuestEventList = "quest/user_quest_event_list";
	public const string ClaimEventQuest = "quest/claim_event_quest";

	// Expeditions
	public const string GetUserExploreQuests = "explore/get_user_explore_quests";
	/// <summary>
	/// This section is about expeditions, but every path uses the "explore/" module.
	/// </summary>
	public const string StartExploreQuest = "explore/start_explore_quest";
	public const string CancelExploreQuest = "explore/cancel_explore_quest";
	public const string ExploreQuestBoost = "explore/explore_quest_boost";
	public const string GetExploreQuestResult = "explore/get_explore_quest_result";
	public const string GetExpeditionRecord = "explore/get_expedition_record";
	public const string ClaimExpedition = "explore/claim_expedition";
	public const string SpeedExpedition = "explore/speed_expedition";

	// Companions
	public const string GetUserCompanionList = "companion/get_user_companion_list";
	public const string UnlockCompanion = "companion/unlock_companion";
	public const string TrainCompanion = "companion/train_companion";
	public const string CompanionLevelUpSkill = "companion/companion_level_up_skill";
	public const string SendCompanionGift = "companion/send_companion_gift";
	public const string PurchaseTrainEnergy = "companion/purchase_train_energy";
	public const string UnlockEpisodeAnimation = "companion/unlock_episode_animation";

	// Events
	public const string GetEventSetting = "event/get_event_setting";
	/// <summary>
	/// Every event kind here (spending, top-up, online, wheel, carnival and the rest) shares the
	/// single "event/" segment and is told apart only by the action text.
	/// </summary>
	public const string GetUserEventData = "event/get_user_event_data";
	public const string AddEventExp = "event/add_event_exp";
	public const string EventClaimLevelReward = "event/event_claim_level_reward";
	public const string PurchaseEventEnergy = "event/purchase_event_energy";
	public const string GetEventShopSetting = "event/get_event_shop_setting";
	public const string GetUserEventShopData = "event/get_user_event_shop_data";
	public const string DualMora = "event/dual_mora";
	public const string GetSpendingEventSettings = "event/get_spending_event_settings";
	public const string GetSpendingEventRewardSettings = "event/get_spending_event_reward_settings";
	public const string GetSpendingEventRecord = "event/get_spending_event_record";
	public const string ClaimSpendingEventReward = "event/claim_spending_event_reward";
	public const string GetTopupEventSettings = "event/get_topup_event_settings";
	public const string ClaimTopupEventReward = "event/claim_topup_event_reward";
	public const string GetSingleConsumerEventSetting = "event/get_single_consumer_event_setting";
	public const string GetSingleConsumerRewardSetting = "event/get_single_consumer_reward_setting";
	public const string GetSingleConsumerEventRecord = "event/get_single_consumer_event_record";
	public const string ClaimSingleConsumerEventReward = "event/claim_single_consumer_event_reward";
	public const string GetGlobalRewardCount = "event/get_global_reward_count";
	public const string ClaimGlobalReward = "event/claim_global_reward";
	public const string GetOnlineRewardStatus = "event/get_online_reward_status";
	public const string ClaimOnlineReward = "event/claim_online_reward";
	public const string GetWhatSexSetting = "event/get_what_sex_setting";
	public const string WhatSexRecords = "event/what_sex_records";
	public const string WhatSexRecordMessage = "event/what_sex_record_message";
	public const string WhatSexSelectMessage = "event/what_sex_select_message";
	public const string WhatSexPurchaseEnergy = "event/what_sex_purchase_energy";
	public const string QueryUserWheelRecord = "event/query_user_wheel_record";
	public const string SpinWheel = "event/spin_wheel";
	public const string PurchaseWheelToken = "event/purchase_wheel_token";
	public const string WheelShopPurchase = "event/wheel_shop_purchase";
	public const string WheelPurchaseRecrod = "event/wheel_purchase_recrod";
	public const string GetCarnivalStoreRecord = "event/get_carnival_store_record";
	public const string CarnivalStorePurchase = "event/carnival_store_purchase";

	// Subspace
	public const string SubspaceSetting = "subspace/subspace_setting";
	public const string SubspaceUserBossRecord = "subspace/subspace_user_boss_record";
	public const string SubspaceBossBattleStart = "subspace/subspace_boss_battle_start";
	public const string SubspaceBossBattleEnd = "subspace/subspace_boss_battle_end";
	public const string SubspaceGachaSetting = "subspace/subspace_gacha_setting";
	public const string SubspaceDrawGachapon = "subspace/subspace_draw_gachapon";
	public const string SubspaceNextGachaponStep = "subspace/subspace_next_gachapon_step";
	public const string SubspaceClaimGachaponStepReward = "subspace/subspace_claim_gachapon_step_reward";

	// Shops and purchases
	public const string GetStoreData = "store/get_store_data";
	/// <summary>
	/// These are the general store calls; the spirit and god spirit shops sit here too, unlike the
	/// mode shops above.
	/// </summary>
	public const string StorePurchaseItem = "store/store_purchase_item";
	public const string StoreRefreshItem = "store/store_refresh_item";
	public const string GetSpiritShopData = "store/get_spirit_shop_data";
	public const string SpiritShopPurchaseGift = "store/spirit_shop_purchase_gift";
	public const string GetGodSpiritShopData = "store/get_god_spirit_shop_data";
	public const string GodSpiritShopPurchaseGift = "store/god_spirit_shop_purchase_gift";
	public const string PurchaseItem = "store/purchase_item";
	public const string PurchaseGem = "store/purchase_gem";
	public const string PurchaseGold = "store/purchase_gold";
	public const string PurchaseAP = "store/purchase_ap";
	public const string PurchaseEnergy = "store/purchase_energy";
	public const string PurchaseSweepTicket = "store/purchase_sweep_ticket";
	public const string BuyPurchaseItem = "store/buy_purchase_item";
	public const string PurchasePackage = "store/purchase_package";
	public const string PurchasePeriodPackage = "store/purchase_period_package";
	public const string PurchaseSubscribe = "store/purchase_subscribe";
	public const string GetUserPackageRecord = "store/get_user_package_record";
	public const string GetUserPeriodPackageRecord = "store/get_user_period_package_record";
	public const string GetSubscriptionRecord = "store/get_subscription_record";
	public const string CollectSubscriptionReward = "store/collect_subscription_reward";

	// In-app purchases
	public const string GetUncollectedRecord = "iap/get_uncollected_record";
	public const string CollectTransaction = "iap/collect_transaction";
	public const string CancelTransaction = "iap/cancel_transaction";

	// Leaderboards
	public const string GetLeaderBoradRankList = "leaderboard/get_leader_borad_rank_list";
}
