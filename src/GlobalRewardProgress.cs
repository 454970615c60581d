using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The player's claims in one global reward event, from the user data's "global_reward_data".
/// </summary>
public class GlobalRewardProgress
{
	public int eventId;
	public List<int> claimedSettingIds = new List<int>();

	public GlobalRewardProgress(JSONNode node)
	{
		eventId = node["event_id"].AsInt;
		foreach (JSONNode settingId in node["claimed_list"].AsArray)
		{
			claimedSettingIds.Add(settingId.AsInt);
		}
	}
}
