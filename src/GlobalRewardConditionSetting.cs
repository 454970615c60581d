using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// One step of a global reward event: the rewards claimable once targetCount is reached.
/// </summary>
public class GlobalRewardConditionSetting
{
	public int eventId;
	public int settingId;
	public int targetCount;
	public List<RewardData> rewardList = new List<RewardData>();

	public GlobalRewardConditionSetting(int eventId, JSONNode node)
	{
		this.eventId = eventId;
		settingId = node["setting_id"].AsInt;
		targetCount = node["target_count"].AsInt;
		foreach (JSONNode reward in node["reward_list"].AsArray)
		{
			rewardList.Add(new RewardData(reward));
		}
	}
}
