using SimpleJSON;

/// <summary>
/// A consecutive (daily top-up) event: its time slot and banner. Its quests are the
/// ConsecutiveEventQuestSettings with its id as eventId.
/// </summary>
public struct ConsecutiveEventSetting : IStructWithKey
{
	public string id;
	public PlayerData.Timeslot timeSlot;
	public string bannerUrl;

	public ConsecutiveEventSetting(JSONNode node)
	{
		id = node["id"].Value;
		timeSlot = new PlayerData.Timeslot(node["timeslot_detail"]);
		bannerUrl = node["banner_path"].Value;
	}

	public string GenKey()
	{
		return id;
	}
}
