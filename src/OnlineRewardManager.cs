using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

/// <summary>
/// The player's online reward events: their settings come from the reward settings
/// (InfoManagerOf OnlineRewardEventSetting), the player's progress from the server.
/// </summary>
public class OnlineRewardManager
{
	private static OnlineRewardManager _instance;

	public static OnlineRewardManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new OnlineRewardManager();
			}
			return _instance;
		}
	}

	private Dictionary<string, OnlineEventStatus> statuses = new Dictionary<string, OnlineEventStatus>();

	/// <summary>The event of a program, or null when the settings hold none.</summary>
	public OnlineRewardEventSetting GetOnlineRewardByProgramId(int programId)
	{
		return InfoManagerOf<OnlineRewardEventSetting>.instance.InfoMap.Values.FirstOrDefault(x => x.program_id == programId);
	}

	/// <summary>The player's progress in the event; nothing claimed when the server sent none.</summary>
	public OnlineEventStatus GetOnlineRewardEventStatuByEventId(string eventId)
	{
		OnlineEventStatus status;
		if (!statuses.TryGetValue(eventId, out status))
		{
			status = new OnlineEventStatus(eventId);
			statuses[eventId] = status;
		}
		return status;
	}

	/// <summary>Reloads the player's progress, then calls onDone.</summary>
	public void UpdateOnlineData(Action onDone)
	{
		APIRequest.APICall(APIPath.GetOnlineRewardStatus, NetworkHandler.HTTP_METHOD_GET, new Hashtable(), node =>
		{
			SetStatuses(node);
			if (onDone != null)
				onDone();
		}, null, 10f, true);
	}

	/// <summary>Claims a step of the event; the answer carries the updated progress and the step's reward.</summary>
	public void ClaimOnlineReward(string eventId, int step)
	{
		Hashtable param = new Hashtable();
		param.Add("event_id", eventId);
		param.Add("step", step);
		APIRequest.APICall(APIPath.ClaimOnlineReward, NetworkHandler.HTTP_METHOD_POST, param, SetStatuses);
	}

	private void SetStatuses(JSONNode node)
	{
		JSONNode records = node["online_bonus_record"];
		if (records == null)
			return;
		// Updates the status objects in place: the main page's button holds its event's object.
		foreach (JSONNode record in records.AsArray)
		{
			GetOnlineRewardEventStatuByEventId(record["event_id"].Value).Set(record);
		}
	}
}
