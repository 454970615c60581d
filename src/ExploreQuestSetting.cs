/*
 * Static definition of an explore quest, read from server settings JSON: team sizes, difficulty,
 * matching criteria with their bonus and penalty rates, and two reward pools. As in
 * ExploreQuestData, each field is copied only if its key exists. The difficulty value sets the
 * stars shown by ExploreQuestCell and also picks the duration from the server's duration table.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using SimpleJSON;

public class ExploreQuestSetting
{

	public string id;
	public string title;
	public string description;
	public int levelRequirement;
	public int petSize;			// 探索小队需要的生物数量
	public int petGodSize;		// 探索小队需要的狙神数量
	public int difficulties;	// 星星显示（难度） 对应任务时间
	public string battle_id;	// 可能出现的bossBattle ID
	public CriteriaType criteriaType;
	public int requirement;		// 满足匹配条件的规则，详见CriteriaType
	public int ratePerCorrect;  // 每匹配一个条件得到的加成倍率
	public int ratePerMiss;		// 每Miss一个条件会扣除的倍率
	public string normalPoolID; // 普通成功奖池ID
	public string bigSuccessPoolID;	// Boss成功奖池ID

	public Dictionary<RewardData,int> normalPool;		// Key为奖励，value为该奖励对应的积分
	public Dictionary<RewardData,int> bigSuccessPool;	// Key为奖励，value为该奖励对应的积分

	// 匹配条件类型
	public enum CriteriaType
	{
		Clan,
		Property,
		Quality,
		MatchRarity,
		TotalRarity,
	}

	public ExploreQuestSetting(JSONNode node)
	{
		if(node != null)
		{
			if(node["id"] != null)
			{
				id = node["id"].Value;
			}

			if(node["title"] != null)
			{
				title = node["title"].Value;
			}

			if(node["description"] != null)
			{
				description = node["description"].Value;
			}

			if(node["levelRequirement"] != null)
			{
				levelRequirement = node["levelRequirement"].AsInt;
			}

			if(node["petSize"] != null)
			{
				petSize = node["petSize"].AsInt;
			}

			if(node["petGodSize"] != null)
			{
				petGodSize = node["petGodSize"].AsInt;
			}

			if(node["difficulties"] != null)
			{
				difficulties = node["difficulties"].AsInt;
			}

			if(node["battle_id"] != null)
			{
				battle_id = node["battle_id"].Value;
			}

			if(node["criteriaType"] != null)
			{
				// The integer is cast straight to CriteriaType, 0 = Clan through 4 = TotalRarity;
				// any other number yields an unnamed enum value without error.
				criteriaType = (CriteriaType)node["criteriaType"].AsInt;
			}

			if(node["requirement"] != null)
			{
				requirement = node["requirement"].AsInt;
			}

			if(node["ratePerCorrect"] != null)
			{
				ratePerCorrect = node["ratePerCorrect"].AsInt;
			}

			if(node["ratePerMiss"] != null)
			{
				ratePerMiss = node["ratePerMiss"].AsInt;
			}

			if(node["normalPoolID"] != null)
			{
				normalPoolID = node["normalPoolID"].Value;
			}

			if(node["bigSuccessPoolID"] != null)
			{
				bigSuccessPoolID = node["bigSuccessPoolID"].Value;
			}

			// A pool stays null when its key is absent. Each entry becomes a RewardData key built
			// from asset_type, asset_id and value, with its score read from "sccore".
			// Dictionary.Add throws if two entries form equal keys.
			if(node["normalPool"] != null)
			{
				normalPool = new Dictionary<RewardData,int>();
				foreach(var pool in node["normalPool"].AsArray)
				{
					normalPool.Add(new RewardData((RewardType)pool["asset_type"].AsInt,pool["asset_id"].Value,pool["value"].AsInt),
						pool["sccore"].AsInt);
				}
			}

			if(node["bigSuccessPool"] != null)
			{
				bigSuccessPool = new Dictionary<RewardData,int>(); 
				foreach(var pool in node["bigSuccessPool"].AsArray)
				{
					bigSuccessPool.Add(new RewardData((RewardType)pool["asset_type"].AsInt,pool["asset_id"].Value,pool["value"].AsInt),
						pool["sccore"].AsInt);
				}
			}
		}
	}


	public int duration
	{
		get
		{
			// Looks up the duration by difficulties as a string, so 3 reads the entry "3";
			// ExploreQuestCell treats the result as minutes.
			return ServerSettingManager.Instance.dict_ExploreQuestDuration[difficulties.ToString()];
		}
	}


}
