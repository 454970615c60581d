using SimpleJSON;

/// <summary>
/// One promoted event banner of the main page, from the server's "special_event_promote" list:
/// its picture, when the event runs (unix seconds) and the system a tap leads to.
/// </summary>
public class BattleBannerSetting
{
	public int id;
	public int eventTypeId;
	public string imgPath = string.Empty;
	public long event_start_time;
	public long event_end_time;
	public GameSystem system;
	public int subSystemId;

	public BattleBannerSetting(JSONNode node)
	{
		id = node["id"].AsInt;
		eventTypeId = node["event_type_id"].AsInt;
		imgPath = node["img_path"].Value;
		event_start_time = node["event_start_time"].AsLong;
		event_end_time = node["event_end_time"].AsLong;
		system = (GameSystem)node["system"].AsInt;
		subSystemId = node["sub_system_id"].AsInt;
	}
}
