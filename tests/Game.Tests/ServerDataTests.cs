/*
 * Feeds server JSON into the event manager, the reward converter and the player profile, and
 * checks the values each one keeps.
 */
using System;
using SimpleJSON;
using Xunit;

namespace Game.Tests
{
	// The server's JSON read into the game's settings and player data.
	public class ServerDataTests
	{
		[Fact]
		public void Pet_event_settings_keep_type_0_and_read_refill_costs_and_tiers()
		{
			// Reset empties the singleton's settings, so the keys checked below come only from
			// this JSON.
			EventManager.Reset();
			EventManager.Instance.UpdateEventSetting(JSON.Parse(@"{
				""7"": {""id"": 7, ""type"": 0, ""purchase_cost"": ""[15,25]"", ""tiers"": [{""tier"": 1, ""exp"": 100}]},
				""8"": {""id"": 8, ""type"": 1},
				""9"": {""id"": 9, ""type"": 0}}"));
			var settings = EventManager.Instance.EventSettings;

			// Only type 0 events are kept, so id 8 is dropped.
			Assert.Equal(new[] { 7, 9 }, settings.Keys);
			Assert.Equal(new[] { 15, 25 }, settings[7].energyRefillCost);
			// Without purchase_cost, the refill costs fall back to 10, 20 and 30.
			Assert.Equal(new[] { 10, 20, 30 }, settings[9].energyRefillCost);
			// Tier 1 is read as level 0, and a tier with no unlock entry gets -1.
			Assert.Equal(0, settings[7].levelSetting[0].level);
			Assert.Equal(-1, settings[7].levelSetting[0].unlockCG);
		}

		[Fact]
		public void Rewards_are_added_up_by_asset_type_and_id()
		{
			var rewards = Utility.ConvertJsonToRewardData(JSON.Parse(@"[
				{""asset_type"": 1, ""asset_id"": ""0"", ""value"": 100},
				{""asset_type"": 1, ""asset_id"": ""0"", ""value"": 100},
				{""asset_type"": 4, ""asset_id"": ""501"", ""value"": 2}]"));

			// The two coin entries share type 1 and id 0, so their values add up to 200.
			Assert.Equal(200, rewards[1]["0"].Value);
			Assert.Equal(2, rewards[4]["501"].Value);
		}

		[Fact]
		public void The_players_profile_takes_the_currencies_and_the_login_time_in_utc()
		{
			// The timezone is set before parsing and put back to 0 before the asserts, so a
			// failing assert leaves no offset for other tests.
			GameTime.Instance.SetTimezone(8);
			var player = MainGameController.RunningGame.playerInfo;
			player.SetUserProfile(JSON.Parse(@"{""user_id"": ""10001"", ""lv"": 12, ""game_currency"": {""pvp_coin"": 5},
				""last_login_time"": ""2030-01-04 20:00:00""}"));
			GameTime.Instance.SetTimezone(0);

			Assert.Equal(12, player.Level);
			Assert.Equal(5, player.gameCurrency["pvp_coin"]);
			// The login time is on the server's clock (UTC+8): 20:00 there is 12:00 UTC.
			Assert.Equal(new DateTime(2030, 1, 4, 12, 0, 0), player.LastLoginTime);
		}
	}
}
