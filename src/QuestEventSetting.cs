using SimpleJSON;

/// <summary>
/// A quest event (seven-day, newbie, carnival or limited-time quests): its time slot and banner.
/// Its quests are the EventQuestSettings with its id as eventId. An id of 0 means no event.
/// </summary>
public struct QuestEventSetting : IStructWithKey
{
	public int id;
	public QuestEventType eventType;
	public PlayerData.Timeslot timeSlot;
	public string bannerUrl;
	public string backgroundUrl;
	/// <summary>
	/// The game currency the event's shop sells for (carnival).
	/// </summary>
	public string currencyId;

	public QuestEventSetting(JSONNode node)
	{
		id = node["id"].AsInt;
		eventType = (QuestEventType)node["event_type"].AsInt;
		timeSlot = new PlayerData.Timeslot(node["timeslot_detail"]);
		bannerUrl = node["banner_path"].Value;
		backgroundUrl = node["background_path"].Value;
		currencyId = node["currency_id"].Value;
	}

	public string GenKey()
	{
		return id.ToString();
	}
}
