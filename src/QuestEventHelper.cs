/*
 * Extension that lists the quest settings belonging to a given event.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;



public static class QuestEventHelper {
	public static List<EventQuestSetting> GetQuestList (this QuestEventSetting eventInfo)
	{
		// Flattens all inner dictionaries, keeping values whose eventId equals the event's id.
		return ServerSettingManager.Instance.dict_EventQuestSettings.SelectMany(x => x.Value.Where(v => v.Value.eventId == eventInfo.id).Select(q => q.Value)).ToList();
	}
}
