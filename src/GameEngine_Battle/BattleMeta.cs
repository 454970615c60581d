/*
 * Turns a battle's meta JSON into settings: entry costs and limits, unlock and sweep rules, waves
 * with a merged reward pool, missions, coin range, win and coin modes, enemy element flags and a
 * sorted schedule of enemy attack increases. The JSON constructor reads keys in a fixed order, and
 * the keys it checks for null leave the field defaults in place when absent. The schedule built
 * there is read by the percent methods, which add up each interval's steps to the current round.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SimpleJSON;
using UnityEngine;
using GameEngine_Pet;

namespace GameEngine_Battle
{
	
	public class BattleMeta
	{
		public int ApCost;
		
		public bool AllowRespawn;
		
		public int roundLimit;
		
		public int roundLimitBoss;
		
		public bool IsReplay;
		
		public PlayerBattleTeam Replay_MyTeam;
		
		public PlayerBattleTeam MyPVPTeam;
		
		public bool DryPlay;
		
		public Action DryPlayFinish;
		
		public Action DryPlayStart;
		
		public int[] PlayerExtraPassives;
		
		public int[] EnermyExtraPassives;
		
		public JSONNode Replay_PVPActionScript;
		
		public PlayerData OpponentData;
		
		public PlayerData OpponentReplay;
		
		public Dictionary<string, Dictionary<string, int>> OpponentCompanionSkills;
		
		public Dictionary<string, Dictionary<string, int>> PlayerCompanionSkills;
		
		public CoinReward coinReward;
		
		public ExpReward ExpReard;

		public JSONObject battleEndResult;
		
		public List<BattleWave> Waves = new List<BattleWave>();
		
		public bool NeedUnlock;
		
		public int UnlockAmount;
		
		public ClockTowerKeyType KeyType;
		
		public string KeyID;
		
		public int KeyAmount;
		
		public int UnlockLevel;
		
		public int CompleteLimit;
		
		public int DailyEntering;
		
		public bool CanSweep;
		
		public JSONNode pvpKizunaPlayer;
		
		public JSONNode pvpKizunaEnemy;
		
		public JSONNode pvpMyBuilding;
		
		public JSONNode pvpEnemyBuilding;
		
		public string pvpSeed;
		
		public int maxCoinReward;

		public bool allowAuto;
		
		public int version;
		
		public WinMode winMode;
		
		public CoinRewardType coinType;
		
		public Dictionary<string, RewardData> RewardsPool = new Dictionary<string, RewardData>();
		
		public List<BattleMission> Missions = new List<BattleMission>();
		
		public List<PetRestriction> PetRestrictions = new List<PetRestriction>();
		
		public string eventType;
		
		public BattleMeta()
		{
		}
		
		public BattleMeta(JSONNode node)
		{
			if (node["time_limit"] != null)
			{
				TimeLimit = node["time_limit"].AsInt;
			}
			if (node["ap_require"] != null)
			{
				ApCost = node["ap_require"].AsInt;
			}
			AllowRespawn = node["can_reborn"].AsBool;
			BattleBgId = node["bg"].Value;
			ExpReard = new ExpReward(node["reward_exp"].AsInt);
			Difficulty = node["difficulty"].AsInt;
			iconPath = node["icon_file_path"].Value;
			// Each wave's rewards with a non-empty AssetId are pooled by AssetId: the first
			// RewardData is stored as it is and later ones add their Value to it. For example,
			// asset A worth 5 in wave 1 and 3 in wave 2 gives one pool entry worth 8, and because
			// that entry is wave 1's own object, wave 1's reward also reads 8.
			foreach (JSONNode waveNode in node["waves"].AsArray)
			{
				BattleWave battleWave = new BattleWave(waveNode, false);
				Waves.Add(battleWave);
				foreach (RewardData rewardData in battleWave.Rewards)
				{
					if (!string.IsNullOrEmpty(rewardData.AssetId))
					{
						if (RewardsPool.ContainsKey(rewardData.AssetId))
						{
							RewardsPool[rewardData.AssetId].Value += rewardData.Value;
						}
						else
						{
							RewardsPool[rewardData.AssetId] = rewardData;
						}
					}
				}
			}
			if (node["battle_mission"] != null)
			{
				foreach (JSONNode missionNode in node["battle_mission"].AsArray)
				{
					Missions.Add(new BattleMission(missionNode));
				}
			}
			if (node["battle_log_id"] != null)
			{
				BattleLogId = node["battle_log_id"].Value;
			}
			coinReward = new CoinReward();
			// Both bounds are read only when reward_coin has at least two entries, and
			// max_coin_reward can only raise max, so [10, 50] with 30 keeps max at 50.
			if (node["reward_coin"] != null && node["reward_coin"].Count >= 2)
			{
				coinReward.min = node["reward_coin"][0].AsInt;
				coinReward.max = node["reward_coin"][1].AsInt;
			}
			if (node["max_coin_reward"] != null)
			{
				coinReward.max = Mathf.Max(node["max_coin_reward"].AsInt, coinReward.max);
			}
			if (node["round_limit"] != null)
			{
				roundLimit = node["round_limit"].AsInt;
			}
			else
			{
				roundLimit = 0;
			}
			if (node["mode_type"] != null)
			{
				winMode = (WinMode)node["mode_type"].AsInt;
			}
			if (node["coin_type"] != null)
			{
				coinType = (CoinRewardType)node["coin_type"].AsInt;
			}
			if (node["event_type"] != null)
			{
				eventType = node["event_type"].Value;
			}
			if (node["guild_boss_round_limit"] != null)
			{
				roundLimitBoss = node["guild_boss_round_limit"].AsInt;
			}
			else
			{
				roundLimitBoss = 0;
			}
			// Item rewards overwrite any wave-pooled entry with the same AssetId instead of adding
			// to it, and an entry whose RewardData construction throws is skipped.
			if (node["item_stage_reward"] != null && node["item_stage_reward"].Count > 0)
			{
				foreach (JSONNode rewardNode in node["item_stage_reward"].AsArray)
				{
					try
					{
						RewardData itemReward = new RewardData(rewardNode);
						RewardsPool[itemReward.AssetId] = itemReward;
					}
					catch
					{
					}
				}
			}
			if (node["enemy_attack_increase_interval"] != null)
			{
				enemyExtraAttackDataList = new List<ExtraAttackData>();
				// Each key is the interval's start round and is parsed with int.Parse, so a
				// non-numeric key throws and stops construction.
				foreach (KeyValuePair<string, JSONNode> intervalEntry in node["enemy_attack_increase_interval"].JSONDict)
				{
					enemyExtraAttackDataList.Add(new ExtraAttackData
					{
						attackPercent = intervalEntry.Value["percent"].AsInt,
						startRound = int.Parse(intervalEntry.Key),
						roundPerAdd = intervalEntry.Value["interval"].AsInt
					});
				}
				// After sorting by start, each interval ends where the next begins and the last
				// keeps the ExtraAttackData default. For example, keys 3 (interval 2, percent 10)
				// and 10 (interval 1, percent 5) give spans 3 to 10 and 10 onward.
				enemyExtraAttackDataList.Sort((ExtraAttackData x, ExtraAttackData y) => x.startRound.CompareTo(y.startRound));
				for (int i = 0; i < enemyExtraAttackDataList.Count; i++)
				{
					if (i + 1 < enemyExtraAttackDataList.Count)
					{
						enemyExtraAttackDataList[i].endRound = enemyExtraAttackDataList[i + 1].startRound;
					}
				}
			}
			if (node["pet_limitation"] != null)
			{
				PetRestrictions = PetRestrictionHelper.toPetRestrictions(node["pet_limitation"]);
			}
			NeedUnlock = (node["need_unlock"].AsInt != 0);
			UnlockAmount = node["unlock_amount"].AsInt;
			CompleteLimit = node["battle_completion_limit"].AsInt;
			KeyAmount = node["key_amount"].AsInt;
			KeyID = node["key_type"].Value;
			KeyType = Converter.ClockTowerKeyIDToKeyType(KeyID);
			CanSweep = (node["allow_sweep"].AsInt != 0);
			version = node["battle_completion_limit_reset_version"].AsInt;
			if (node["rank_unlock"] != null)
			{
				UnlockLevel = node["rank_unlock"].AsInt;
			}
			DailyEntering = node["daily_entering"].AsInt;
			// Auto play is allowed when the key is absent; when it is present, only the exact
			// value "1" allows it.
			if (node["allow_auto"] != null)
			{
				allowAuto = node["allow_auto"].Value.Equals("1");
			}
			else
			{
				allowAuto = true;
			}
			// Element flags are read only when there are exactly four entries, with nonzero
			// meaning true; otherwise the list stays empty.
			if (node["elements"] != null && node["elements"].Count == 4)
			{
				for (int j = 0; j < node["elements"].Count; j++)
				{
					if (node["elements"][j].AsInt == 0)
					{
						enemyElementList.Add(false);
					}
					else
					{
						enemyElementList.Add(true);
					}
				}
			}
			if (node["pre_battle_id"] != null)
			{
				preBattleId = node["pre_battle_id"].Value;
			}
		}
		
		public int TimeLimit = -1;
		
		public int Difficulty = 1;
		
		public string BattleLogId = string.Empty;
		
		public string BattleBgId = string.Empty;
		
		public string BattleCoopId = string.Empty;
		
		public string iconPath = string.Empty;
		
		public string userId = string.Empty;
		
		public string preBattleId = string.Empty;
		
		public List<ExtraAttackData> enemyExtraAttackDataList = new List<ExtraAttackData>();
		
		public List<bool> enemyElementList = new List<bool>();
		
		/// <summary>
		/// Lists the public properties that TypeDescriptor reports as name=value pairs, between
		/// braces after the base text.
		/// </summary>
		public override string ToString()
		{
			string text = base.ToString();
			text += "{";
			foreach (object obj in TypeDescriptor.GetProperties(this))
			{
				PropertyDescriptor propertyDescriptor = (PropertyDescriptor)obj;
				string name = propertyDescriptor.Name;
				object value = propertyDescriptor.GetValue(this);
				text = string.Concat(new string[]
				{
					text,
					name,
					"=",
					value.ToString(),
					"; "
				});
			}
			return text + "}";
		}
		
		public int GetEnemyExtrAattackPercentDisplay(CoreGameSystem core)
		{
			int totalPercent = 0;
			int currentRound = (int)core.Mode.round;
			foreach (ExtraAttackData extraAttackData in enemyExtraAttackDataList)
			{
				if (extraAttackData.startRound <= currentRound)
				{
					// Each started interval adds its whole steps times its percent, using integer
					// division. With the spans above at round 12, (10 - 3) / 2 gives 3 steps times
					// 10, which is 30, and (12 - 10) / 1 gives 2 steps times 5, which is 10, so
					// the total is 40.
					totalPercent += (Math.Min(currentRound, extraAttackData.endRound) - extraAttackData.startRound) / extraAttackData.roundPerAdd * extraAttackData.attackPercent;
				}
			}
			return totalPercent;
		}
		
		public float GetEnemyExtrAattackPercent(CoreGameSystem core)
		{
			// Turns the display percent into a fraction, so 40 becomes 0.4.
			return this.GetEnemyExtrAattackPercentDisplay(core) / 100f;
		}
	}
	
}
