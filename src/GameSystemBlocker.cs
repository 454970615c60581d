using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Works out which game systems are still locked for the player. Each entry of the system
/// config's "system_block_settings" names a system, the rank and the battle that unlock it, and
/// the tip shown when the locked system is tapped. The first result of a session is kept as
/// MainGameController.dict_oriBlockSysGuide, so systems unlocked since can be told apart.
/// </summary>
public static class GameSystemBlocker
{
	/// <summary>
	/// The number is the system_type of the settings.
	/// </summary>
	public enum BlockedSystemType
	{
		None = 0,
		Summon,
		TeamPetEdit,
		TeamGodEdit,
		Friend,
		Shop,
		Mail,
		Guild,
		PVP,
		ClockTower,
		CoopBattle,
		Explore,
		Kizuna,
		PetLevelUp,
		PetQualityUp,
		PetStarUp,
		DailySignin,
		Announcement,
		LevelReward,
		RewardSystem,
	}

	public static Dictionary<BlockedSystemType, BlockSysGuide> checkSystemIsBlock(PlayerData player)
	{
		Dictionary<BlockedSystemType, BlockSysGuide> result = new Dictionary<BlockedSystemType, BlockSysGuide>();
		JSONNode settings = Config.CurrentSetting[ConfigKey.kSysConfig]["system_block_settings"];
		if (settings != null && player != null)
		{
			foreach (JSONNode setting in settings.Childs)
			{
				int unlockRank = setting["unlock_rank"].AsInt;
				string unlockBattleId = setting["unlock_battle_id"].Value;
				bool blocked = player.Level < unlockRank || (!string.IsNullOrEmpty(unlockBattleId) && !player.IsCompleteBattle(unlockBattleId));
				if (blocked)
				{
					result[(BlockedSystemType)setting["system_type"].AsInt] = new BlockSysGuide
					{
						Tips = Localization.Get(setting["tips"].Value),
					};
				}
			}
		}
		MainGameController game = MainGameController.RunningGame;
		if (game != null && game.dict_oriBlockSysGuide == null)
		{
			game.dict_oriBlockSysGuide = result;
		}
		return result;
	}
}
