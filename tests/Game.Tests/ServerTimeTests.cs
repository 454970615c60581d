/*
 * Checks countdown text, unix time conversion and timeslot checks against the server clock set
 * through GameTime.
 */
using System;
using SimpleJSON;
using Xunit;

namespace Game.Tests
{
	// Times the server sends, shown and compared on the server's clock.
	public class ServerTimeTests
	{
		[Fact]
		public void A_countdown_shows_days_only_when_a_full_day_is_left_and_nothing_once_past()
		{
			// 90061 seconds are 1 day, 1 hour, 1 minute and 1 second; 3725 seconds are 1 hour, 2
			// minutes and 5 seconds, shown without a day field.
			Assert.Equal("1:01:01:01", Utility.TimeString(100000 + 90061, 100000));
			Assert.Equal("01:02:05", Utility.TimeString(100000 + 3725, 100000));
			Assert.Equal("", Utility.TimeString(100000, 100000));
		}

		[Fact]
		public void A_unix_time_is_shown_on_the_servers_wall_clock()
		{
			GameTime.Instance.SetTimezone(8);
			Assert.Equal(new DateTime(1970, 1, 1, 8, 0, 0), Utility.UnixtimeToDateTime(0));
			Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 0), Utility.UnixTimeToDateTimeUTC(0));
			// Puts the timezone back for the tests that follow.
			GameTime.Instance.SetTimezone(0);
		}

		[Fact]
		public void A_timeslot_is_open_while_one_of_its_periods_holds_the_server_time()
		{
			GameTime.Instance.SetTimezone(0);
			GameTime.Instance.SetServerTime(new DateTimeOffset(2030, 1, 4, 12, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds());
			const string morning = "{\"type\":1,\"start_time\":\"09:00:00\",\"end_time\":\"11:59:30\"}";
			var daily = new PlayerData.Timeslot(JSON.Parse("[" + morning + "]"));
			var withEvent = new PlayerData.Timeslot(JSON.Parse("[" + morning
				+ ",{\"type\":3,\"start_datetime\":\"2030-01-01 00:00:00\",\"end_datetime\":\"2030-01-05 00:00:00\"}]"));

			// The morning period ends 30 seconds before the noon server time, so the plain check
			// fails, while inTime(60) accepts it.
			Assert.False(daily.inTime());
			Assert.True(daily.inTime(60));
			Assert.True(withEvent.inTime());
			// from takes the start of the event period, the one that holds the server time.
			Assert.Equal(new DateTime(2030, 1, 1), withEvent.from);
			Assert.Equal(PlayerData.Timeslot.PeriodType.EVENT_PERIOD, withEvent.GetNext().type);
		}
	}
}
