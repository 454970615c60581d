/*
 * Parses one event tier from JSON. The server's tier number becomes a 0-based level, so tier 1 is
 * level 0, and rewards become RewardData entries. A missing cg_id leaves unlockCG at -1, meaning
 * no CG unlock.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public struct EventLevelSetting
{
	public int level;
	public int requiredExp;
	public int maxEnergy;
	public List<RewardData> rewardList;
	public int unlockCG;

	public EventLevelSetting(JSONNode node)
	{
		level = node["tier"].AsInt - 1;
		requiredExp = node["exp"].AsInt;
		maxEnergy = node["max_energy"].AsInt;

		rewardList = new List<RewardData>();
		if (node["rewards"] != null) {
			foreach (JSONNode reward in node["rewards"].AsArray) {
				rewardList.Add(new RewardData((RewardType)reward["asset_type"].AsInt, (string)reward["asset_id"], reward["asset_value"].AsInt));
			}
		}

		if (node["cg_id"] != null) {
			unlockCG = node["cg_id"].AsInt;
		} else {
			unlockCG = -1;
		}
	}
}
