using SimpleJSON;

/// <summary>
/// The player's progress in one online reward event: how many steps are claimed and the timing of
/// the claim windows (unix seconds). Step n's window opens at startTime + (n + 1) *
/// (intervalTime + openTime) and stays open for openTime.
/// </summary>
public class OnlineEventStatus
{
	public string event_id = string.Empty;
	public int completedStep;
	public long startTime;
	public long intervalTime;
	public long openTime;
	public long nextStart;

	public OnlineEventStatus(string eventId)
	{
		event_id = eventId;
	}

	public OnlineEventStatus(JSONNode node)
	{
		Set(node);
	}

	/// <summary>Takes the progress of a record the server sent.</summary>
	public void Set(JSONNode node)
	{
		event_id = node["event_id"].Value;
		completedStep = node["completed_step"].AsInt;
		startTime = node["start_time"].AsLong;
		intervalTime = node["interval_time"].AsLong;
		openTime = node["open_time"].AsLong;
		nextStart = node["next_start"].AsLong;
	}

	/// <summary>Unix time the window of the next step (completedStep) opens.</summary>
	public long NextOpenTime
	{
		get { return startTime + (completedStep + 1) * (intervalTime + openTime); }
	}

	public OnlineRewardEventStatus eventStatus
	{
		get
		{
			long now = GameTime.Instance.ServerUnixForCountDown;
			long open = NextOpenTime;
			return now >= open && now < open + openTime ? OnlineRewardEventStatus.OPEN : OnlineRewardEventStatus.CLOSE;
		}
	}
}
