/*
 * Plain data row built once from a JSON node. The constructor copies every field straight across
 * with AsInt, each member taking the snake_case key of its own name. It does no checking, clamping
 * or defaulting of its own, so the server's numbers, limits and rates included, reach readers
 * unchanged.
 */
using SimpleJSON;

/// <summary>
/// What one progression (VIP) level grants: purchase and reset limits, explore and companion
/// bonuses. Kept by level in ServerSettingManager.dict_ProgressionSetting.
/// </summary>
public class ProgressionSetting
{
	public int id;
	public int exploreTeam;
	public int exploreTime;
	public int exploreLimit;
	public int stageCoinKey;
	public int stageItemKey;
	public int sweepTicket;
	public int sweepPurchaseLimit;
	public int totalExpeditions;
	public int extraCoin;
	public int APPurchaseLimit;
	public int goldPurchaseLimit;
	public int secretShopRefreshLimit;
	public int resetHardBattleLimit;
	public int resetDailyChapterCountLimit;
	public int pvpResetLimit;
	public int pvpTowerResetLimit;
	public int pvpTowerExtraPointRate;
	public int companionFreeTrain;
	public int companionTrainEnLimit;
	public int companionTrainingEnergyPurchaseLimit;
	public int companionTrainingExtraLoyalty;
	public int companionUnlockId;
	public int gachaponGuaranteeRewardEnabled;

	public ProgressionSetting(JSONNode node)
	{
		// With SimpleJSON, a key the node lacks reads as 0 through AsInt, so a row missing a field
		// gets a zero value rather than an error.
		id = node["id"].AsInt;
		exploreTeam = node["explore_team"].AsInt;
		exploreTime = node["explore_time"].AsInt;
		exploreLimit = node["explore_limit"].AsInt;
		stageCoinKey = node["stage_coin_key"].AsInt;
		stageItemKey = node["stage_item_key"].AsInt;
		sweepTicket = node["sweep_ticket"].AsInt;
		sweepPurchaseLimit = node["sweep_purchase_limit"].AsInt;
		totalExpeditions = node["total_expeditions"].AsInt;
		extraCoin = node["extra_coin"].AsInt;
		// The JSON key is the lowercase ap_purchase_limit, although the member name starts with
		// APP, so searching the data by member name will not find it.
		APPurchaseLimit = node["ap_purchase_limit"].AsInt;
		goldPurchaseLimit = node["gold_purchase_limit"].AsInt;
		secretShopRefreshLimit = node["secret_shop_refresh_limit"].AsInt;
		resetHardBattleLimit = node["reset_hard_battle_limit"].AsInt;
		resetDailyChapterCountLimit = node["reset_daily_chapter_count_limit"].AsInt;
		pvpResetLimit = node["pvp_reset_limit"].AsInt;
		pvpTowerResetLimit = node["pvp_tower_reset_limit"].AsInt;
		pvpTowerExtraPointRate = node["pvp_tower_extra_point_rate"].AsInt;
		companionFreeTrain = node["companion_free_train"].AsInt;
		companionTrainEnLimit = node["companion_train_en_limit"].AsInt;
		companionTrainingEnergyPurchaseLimit = node["companion_training_energy_purchase_limit"].AsInt;
		companionTrainingExtraLoyalty = node["companion_training_extra_loyalty"].AsInt;
		companionUnlockId = node["companion_unlock_id"].AsInt;
		// Kept as the raw int from the data; this constructor does not turn it into a bool.
		gachaponGuaranteeRewardEnabled = node["gachapon_guarantee_reward_enabled"].AsInt;
	}
}
