using System;

/// <summary>
/// Finds the quest event of a kind that runs now or starts next.
/// </summary>
public static class EventQuestManager
{
	/// <summary>
	/// The running event of the type, else the one that starts soonest; an id of 0 when there is
	/// none that has not ended.
	/// </summary>
	public static QuestEventSetting Next(QuestEventType type)
	{
		QuestEventSetting result = default(QuestEventSetting);
		DateTime now = GameTime.Instance.ServerTime;
		foreach (QuestEventSetting setting in InfoManagerOf<QuestEventSetting>.instance.InfoMap.Values)
		{
			if (setting.eventType != type || setting.timeSlot == null || setting.timeSlot.to.CompareTo(now) <= 0)
			{
				continue;
			}
			if (setting.timeSlot.inTime())
			{
				return setting;
			}
			if (result.id == 0 || setting.timeSlot.from.CompareTo(result.timeSlot.from) < 0)
			{
				result = setting;
			}
		}
		return result;
	}
}
