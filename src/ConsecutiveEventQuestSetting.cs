/*
 * Builds one quest from a JSON node: it casts the integer fields to enums and turns each reward
 * entry into RewardData. GenKey supplies the IStructWithKey lookup key.
 */
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// One quest of a consecutive event, keyed by its event and quest ids.
/// </summary>
public struct ConsecutiveEventQuestSetting : IStructWithKey
{
	public string eventId;
	public string questId;
	public ConsecutiveEventQuestType questType;
	public int targetScore;
	public string description;
	public GameSystem gameSystem;
	public List<RewardData> rewardList;

	public ConsecutiveEventQuestSetting(JSONNode node)
	{
		eventId = node["event_id"].Value;
		questId = node["quest_id"].Value;
		// An enum cast does no range check, so an unknown number becomes an unnamed enum value.
		questType = (ConsecutiveEventQuestType)node["quest_type"].AsInt;
		targetScore = node["target_score"].AsInt;
		// The node holds a localization key, and the text is stored already translated.
		description = Localization.Get(node["description"].Value);
		gameSystem = (GameSystem)node["game_system"].AsInt;
		rewardList = new List<RewardData>();
		foreach (JSONNode reward in node["rewards"].AsArray)
		{
			rewardList.Add(new RewardData(reward));
		}
	}

	public static string makeKey(string eventId, string questId)
	{
		// Example: event "e1" and quest "q2" give the key "e1_q2".
		return eventId + "_" + questId;
	}

	public string GenKey()
	{
		return makeKey(eventId, questId);
	}
}
