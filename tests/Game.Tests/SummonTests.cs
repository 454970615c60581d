/*
 * Reads summon results into SummonPetData and step summon events into GachaEventManager, then
 * checks which event IsOpen picks at a fixed server time.
 */
using System;
using System.Linq;
using SimpleJSON;
using Xunit;

namespace Game.Tests
{
	// Summons: a draw's results as the result pages read them, and the step summon event's
	// settings as the main page finds the open one.
	public class SummonTests
	{
		[Fact]
		public void A_summon_result_marks_gods_and_counts_fragments_but_not_whole_pets()
		{
			var results = JSON.Parse(@"[
				{""asset_type"": 4, ""pet_id"": ""1001"", ""value"": 1},
				{""asset_type"": 6, ""asset_id"": ""1002"", ""value"": 10},
				{""asset_type"": 10, ""pet_god_id"": ""2001"", ""value"": 1},
				{""asset_type"": 11, ""asset_id"": ""2002"", ""value"": 30}]").AsArray;
			var pets = results.Childs.Select(r => new SummonPetData(r)).ToArray();

			// The id comes from pet_id, asset_id or pet_god_id, whichever one the entry carries.
			Assert.Equal(new[] { "1001", "1002", "2001", "2002" }, pets.Select(p => p.PetID));
			Assert.Equal(new[] { false, false, true, true }, pets.Select(p => p.IsPetGod));
			// Only the fragment types 6 and 11 count their value as fragments; whole pets and gods
			// count 0.
			Assert.Equal(new[] { 0, 10, 0, 30 }, pets.Select(p => p.Fragments));
		}

		[Fact]
		public void The_open_step_summon_event_is_the_first_active_one_between_its_start_and_end()
		{
			const long now = 2000000000;
			GameTime.Instance.SetServerTime(now);
			string Event(int id, bool active, long start, long end)
			{
				// Each event's step cost value equals its id, so the cost read back shows which
				// event was picked.
				return "{\"event_id\": " + id + ", \"active\": " + (active ? "true" : "false") + ", \"start_time\": " + start
					+ ", \"end_time\": " + end + ", \"bonus_list\": {}, \"step_detail_setting\": {\"1\": {\"step_id\": 1, \"asset_type\": 5,"
					+ " \"asset_id\": \"4001010\", \"value\": " + id + ", \"draw_count\": 6}}}";
			}
			var manager = GachaEventManager.instance;
			manager.stepGachaDataList.Clear();
			// Event 1 has not started, event 2 is inactive and event 3 has ended, so event 4 is
			// the only open one.
			manager.SetupGachaSetting(JSON.Parse("[" + string.Join(",",
				Event(1, true, now + 100, now + 1000),
				Event(2, false, now - 100, now + 1000),
				Event(3, true, now - 1000, now - 100),
				Event(4, true, now - 100, now + 1000)) + "]"));

			StepGaChaEvent open = manager.IsOpen();
			// The shared list is cleared before the asserts, so no later test sees these events
			// even if an assert fails.
			manager.stepGachaDataList.Clear();

			Assert.Equal(4, open.eventid);
			// Asset type 5 is read as an item cost.
			Assert.Equal(RewardType.Item, open.StepSettingDataList[0].cost.RewardType);
			Assert.Equal(4, open.StepSettingDataList[0].cost.Value);
		}
	}
}
