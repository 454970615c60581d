/*
 * Holds one event quest's settings parsed from a JSON node and joins them with the player's
 * progress record that has the same id. Status is worked out from that record and totalCount.
 * GetNext and GetRemainTime pick the nearest upcoming period across the quest's timeslots, and the
 * mission page sorts event quests by that time.
 */
using System.Collections.Generic;
using static PlayerData;
using SimpleJSON;

public class EventQuestSetting
{
	/// <summary>
	/// Looks up the player's record by id on every read, and is null when the player has no entry
	/// for this quest.
	/// </summary>
	public EventQuestData Data {
		get {
			EventQuestData data = null;
			if (MainGameController.RunningGame.playerInfo.EventQuestList.ContainsKey (id)) {
				data = MainGameController.RunningGame.playerInfo.EventQuestList [id];
			}
			return data;
		}
	}

	/// <summary>
	/// A record with status 1 takes precedence over counts. Otherwise a count that reaches
	/// totalCount means Completed: with totalCount 5, a count of 5 gives Completed and a count of 4
	/// gives Active. A quest with no record is also Active.
	/// </summary>
	public QuestStatus Status {
		get {
			PlayerData info = MainGameController.RunningGame.playerInfo;
			EventQuestData data = Data;
			if (data != null) {
				if (data.status == 1) {
					return QuestStatus.Collected;
				} else if (data.count >= totalCount) {
					return QuestStatus.Completed;
				}
			}

			return QuestStatus.Active;
		}
	}

	/// <summary>
	/// Keeps the period with the smallest remaining time, so periods with 2h and 30m left return
	/// the 30m one. It returns null when no timeslot yields a period.
	/// </summary>
	public Timeslot.Period GetNext ()
	{
		Timeslot.Period result = null;
		System.TimeSpan min = System.TimeSpan.MaxValue;
		foreach (Timeslot ts in timeslot) {
			Timeslot.Period period = ts.GetNext ();
			if (period != null) {
				var curTs = period.GetRemain (false);
				if (curTs.CompareTo(min) < 0) {
					min = curTs;
					result = period;
				}
			}
		}
		return result;
	}

	public int id;
	public string name;
	public string description;
	public GameSystem gameSystem;
	public int totalCount;
	public int timeslotType;
	public int catID;
	public int begin;
	public int nextQuestId;
	public int eventId;
	public int eventCat;
	public List<Timeslot> timeslot;
	public List<RewardData> rewardList;
	public int subSystem;
	public int questParam1;
	public int questParam2;

	/// <summary>
	/// MaxValue means there is no upcoming period, so such quests compare as having the longest
	/// time left.
	/// </summary>
	public System.TimeSpan GetRemainTime ()
	{
		Timeslot.Period next = GetNext ();
		if (next == null) {
			return System.TimeSpan.MaxValue;
		} else {
			return next.GetRemain (false);
		}
	}

	public EventQuestSetting (JSONNode node)
	{
		timeslot = new List<Timeslot> ();
		rewardList = new List<RewardData> ();
		if (node != null) {
			id = node ["id"].AsInt;
			name = node ["name"].Value;
			catID = node ["cat_id"].AsInt;
			begin = node ["begin"].AsInt;
			nextQuestId = node ["next_quest_id"].AsInt;
			description = Localization.Get (node ["description"].Value);
			gameSystem = (GameSystem)node ["game_system"].AsInt;
			totalCount = node ["total_count"].AsInt;
			timeslotType = node ["timeslot_type"].AsInt;
			if (node ["event_id"] != null) {
				eventId = node ["event_id"].AsInt;
			}
			if (node ["event_cat"] != null) {
				eventCat = node ["event_cat"].AsInt;
			}
			// The whole timeslot_detail node becomes one Timeslot keyed by the quest id string,
			// but only when the array is non-empty. Otherwise the list stays empty and GetNext
			// returns null.
			if (node ["timeslot_detail"] != null) {
				JSONArray ary = node ["timeslot_detail"].AsArray;
				if (ary != null && ary.Count > 0) {
					timeslot.Add (new Timeslot (id.ToString (), node ["timeslot_detail"]));
				}
			}
			if (node ["rewards"] != null) {
				if (node ["rewards"].AsArray != null) {
					rewardList = new List<RewardData> ();
					foreach (JSONNode data in node ["rewards"].AsArray) {
						rewardList.Add (new RewardData (data));
					}
				}
			}

			if (node ["sub_system"] != null) {
				subSystem = node ["sub_system"].AsInt;
			}

			if (node ["param_1"] != null) {
				questParam1 = node ["param_1"].AsInt;
			}

			if (node ["param_2"] != null) {
				questParam2 = node ["param_2"].AsInt;
			}
		}
	}
}
