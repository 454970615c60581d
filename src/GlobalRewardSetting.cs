using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A server-wide reward event: while it runs, every player can claim each condition's rewards once
/// the number of buyers of the target mall packages reaches its target. An eventId of 0 means none.
/// </summary>
public struct GlobalRewardSetting : IStructWithKey
{
	public int eventId;
	public PlayerData.Timeslot timeSlot;
	public List<int> targetMallId;
	public List<GlobalRewardConditionSetting> conditions;

	public GlobalRewardSetting(JSONNode node)
	{
		eventId = node["event_id"].AsInt;
		timeSlot = new PlayerData.Timeslot(node["timeslot_detail"]);
		targetMallId = new List<int>();
		foreach (JSONNode mallId in node["target_mall_id"].AsArray)
		{
			targetMallId.Add(mallId.AsInt);
		}
		conditions = new List<GlobalRewardConditionSetting>();
		foreach (JSONNode condition in node["conditions"].AsArray)
		{
			conditions.Add(new GlobalRewardConditionSetting(eventId, condition));
		}
	}

	public string GenKey()
	{
		return eventId.ToString();
	}
}
