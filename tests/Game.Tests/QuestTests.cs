/*
 * Builds two quest settings in the shared ServerSettingManager dictionary, both in group 7 with
 * totals 3 and 5. It then checks how QuestData moves between statuses as ModifyQuestData applies
 * server updates, and how EventQuestSetting reads its status from the player's event quest list.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using Xunit;

namespace Game.Tests
{
	// A player's quest progress (QuestData) over the quest settings, updated the way ManagerQuest
	// applies the server's quest lists, and an event quest's state (EventQuestSetting).
	public class QuestTests
	{
		static QuestData Quest(string progress)
		{
			var settings = ServerSettingManager.Instance.dict_AllQuestSettings;
			// The dictionary is a shared singleton, so it is cleared first to hold exactly
			// settings 101 and 102.
			settings.Clear();
			foreach (var node in new[] { "{\"id\": 101, \"group_id\": 7, \"total_count\": 3}", "{\"id\": 102, \"group_id\": 7, \"total_count\": 5}" })
			{
				var setting = new QuestSetting(JSON.Parse(node));
				settings[setting.ID] = setting;
			}
			return new QuestData(JSON.Parse(progress));
		}

		[Fact]
		public void A_quest_is_claimable_once_its_count_reaches_the_total_until_the_server_says_collected()
		{
			var quest = Quest("{\"id\": 1, \"reward_id\": 101, \"count\": 2, \"status\": 1}");
			Assert.Equal(QuestStatus.Active, quest.Status);

			// Count 3 reaches setting 101's total of 3, so the quest becomes Completed; with count
			// 2 it was Active.
			quest.ModifyQuestData(JSON.Parse("{\"group_id\": 7, \"count\": 3}"));
			Assert.Equal(QuestStatus.Completed, quest.Status);

			// An update of another group is not this quest's.
			quest.ModifyQuestData(JSON.Parse("{\"group_id\": 8, \"status\": 2}"));
			Assert.Equal(QuestStatus.Completed, quest.Status);

			quest.ModifyQuestData(JSON.Parse("{\"group_id\": 7, \"status\": 2}"));
			Assert.Equal(QuestStatus.Collected, quest.Status);
		}

		[Fact]
		public void A_new_reward_id_in_the_group_moves_the_quest_on_to_the_next_setting()
		{
			var quest = Quest("{\"id\": 1, \"reward_id\": 101, \"count\": 3, \"status\": 2}");

			// Reward id 102 switches the quest to setting 102, whose total is 5, so count 3 is
			// short of it and the quest is Active again.
			quest.ModifyQuestData(JSON.Parse("{\"group_id\": 7, \"count\": 3, \"status\": 0, \"reward_id\": 102}"));

			Assert.True(quest.IsNewQuest);
			Assert.Equal(5, quest.SettingData.TotalCount);
			Assert.Equal(QuestStatus.Active, quest.Status);
		}

		[Fact]
		public void An_event_quest_is_claimable_at_its_total_and_collected_once_its_status_is_1()
		{
			MainGameController.RunningGame.playerInfo.EventQuestList = new Dictionary<int, EventQuestData>
			{
				[1] = new EventQuestData(JSON.Parse("{\"count\": 2, \"status\": 0}")),
				[2] = new EventQuestData(JSON.Parse("{\"count\": 3, \"status\": 0}")),
				[3] = new EventQuestData(JSON.Parse("{\"count\": 0, \"status\": 1}")),
			};

			// With a total of 3, count 2 gives Active, count 3 gives Completed, status 1 gives
			// Collected whatever the count, and id 4, which is absent from the list, gives Active.
			var states = new[] { 1, 2, 3, 4 }.Select(id => new EventQuestSetting(JSON.Parse("{\"id\": " + id + ", \"total_count\": 3}")).Status).ToArray();

			Assert.Equal(new[] { QuestStatus.Active, QuestStatus.Completed, QuestStatus.Collected, QuestStatus.Active }, states);
		}
	}
}
