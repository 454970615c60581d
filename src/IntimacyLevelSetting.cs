/*
 * Parses one intimacy tier from JSON and keeps the tier number as it is, unlike the event structs,
 * which shift it to 0-based. Only the first entry of upgrades becomes the upgrade cost, and an
 * empty RewardData is used when that key is absent.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public struct IntimacyLevelSetting
{
	public int level;
	public int clickExp;
	public int energyCost;
	public RewardData upgradeCost;
	public int poseLevel;
	public List<string> idleConversation;
	public List<string> actionConversation;
	public List<string> finishConversation;

	public IntimacyLevelSetting(JSONNode node)
	{
		level = node["tier"].AsInt;
		clickExp = node["exp"].AsInt;
		energyCost = node["energy"].AsInt;

		if (node["upgrades"] != null) {
			JSONNode upgrade = node["upgrades"][0];
			upgradeCost = new RewardData((RewardType)upgrade["asset_type"].AsInt, (string)upgrade["asset_id"], upgrade["asset_value"].AsInt);
		} else {
			upgradeCost = new RewardData();
		}

		poseLevel = node["pose"].AsInt;

		idleConversation = new List<string>();
		// Each conversation field holds a JSON array encoded as a string, so its text is parsed a
		// second time before the lines are read. A missing field leaves the list empty.
		if (node["idle_conversation"] != null && node["idle_conversation"].Value != null) {
			foreach (JSONNode line in JSONNode.Parse(node["idle_conversation"].Value).AsArray) {
				idleConversation.Add(line.Value);
			}
		}

		actionConversation = new List<string>();
		if (node["action_conversation"] != null && node["action_conversation"].Value != null) {
			foreach (JSONNode line in JSONNode.Parse(node["action_conversation"].Value).AsArray) {
				actionConversation.Add(line.Value);
			}
		}

		finishConversation = new List<string>();
		// The extra_conversation key fills finishConversation.
		if (node["extra_conversation"] != null && node["extra_conversation"].Value != null) {
			foreach (JSONNode line in JSONNode.Parse(node["extra_conversation"].Value).AsArray) {
				finishConversation.Add(line.Value);
			}
		}
	}
}
