using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// One gem purchase of action points: what it gives and what it costs.
/// </summary>
public class AP_Purchase_Data
{
	public List<RewardData> RewardDataList = new List<RewardData>();
	public List<RewardData> CostDataList = new List<RewardData>();

	public AP_Purchase_Data(JSONNode node)
	{
		foreach (JSONNode reward in node["reward_list"].AsArray)
		{
			RewardDataList.Add(new RewardData(reward));
		}
		foreach (JSONNode cost in node["cost_list"].AsArray)
		{
			CostDataList.Add(new RewardData(cost));
		}
	}
}
