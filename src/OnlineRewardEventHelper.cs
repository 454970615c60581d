using System;

public static class OnlineRewardEventHelper
{
	/// <summary>
	/// UTC time the player's next step of the event can be claimed (its window opens).
	/// </summary>
	public static DateTime GetNextRewardTime(OnlineRewardEventSetting setting)
	{
		OnlineEventStatus status = OnlineRewardManager.instance.GetOnlineRewardEventStatuByEventId(setting.event_id);
		return Utility.date1970.AddSeconds(status.NextOpenTime);
	}
}
