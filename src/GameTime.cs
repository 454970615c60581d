using System;

/// <summary>
/// The server's clock as the client follows it: each API answer sets the server's unix time, which
/// then runs on with the device clock; the server's timezone and daily reset time come from the
/// answers too.
/// </summary>
public class GameTime
{
	private static GameTime _instance;
	public static GameTime Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameTime();
			}
			return _instance;
		}
	}

	// Hours the server's wall clock is ahead of UTC.
	public int serverTimezone;

	// Seconds the server's clock is ahead of the device's UTC clock.
	private long serverOffset;

	// Time of day (server wall clock) of the daily reset; 05:00 until the server says otherwise.
	private TimeSpan dailyResetTime = TimeSpan.FromSeconds(18000);

	public void SetServerTime(long unix)
	{
		serverOffset = unix - DeviceUnix();
	}

	public void SetTimezone(int timezone)
	{
		serverTimezone = timezone;
	}

	public void SetDailyResetTime(TimeSpan time)
	{
		dailyResetTime = time;
	}

	private static long DeviceUnix()
	{
		return (long)(DateTime.UtcNow - Utility.date1970).TotalSeconds;
	}

	/// <summary>
	/// The server's unix time now, in seconds.
	/// </summary>
	public long ServerUnixForCountDown
	{
		get { return DeviceUnix() + serverOffset; }
	}

	public DateTime ServerTimeUTC
	{
		get { return Utility.date1970.AddSeconds(ServerUnixForCountDown); }
	}

	/// <summary>
	/// The server's wall-clock time now.
	/// </summary>
	public DateTime ServerTime
	{
		get { return DateTime.SpecifyKind(ServerTimeUTC.AddHours(serverTimezone), DateTimeKind.Local); }
	}

	public DateTime ServerMidnight
	{
		get { return ServerTime.Date; }
	}

	/// <summary>
	/// Whether the server's (US Eastern) clock is on summer time: from the second Sunday of March
	/// to the first Sunday of November, at 02:00 local time.
	/// </summary>
	public bool IsDaylightSavingTime()
	{
		DateTime utc = ServerTimeUTC;
		DateTime start = NthSunday(utc.Year, 3, 2).AddHours(2 + 5);
		DateTime end = NthSunday(utc.Year, 11, 1).AddHours(2 + 4);
		return utc >= start && utc < end;
	}

	private static DateTime NthSunday(int year, int month, int n)
	{
		DateTime first = new DateTime(year, month, 1, 0, 0, 0, DateTimeKind.Utc);
		int toSunday = ((int)DayOfWeek.Sunday - (int)first.DayOfWeek + 7) % 7;
		return first.AddDays(toSunday + 7 * (n - 1));
	}

	/// <summary>
	/// The game day a UTC time belongs to when days turn over resetSeconds after midnight: the time
	/// moved back by resetSeconds (on the server's wall clock when inServerTime), so a time before
	/// the reset counts as the day before.
	/// </summary>
	public DateTime DailyResetTimeOf(DateTime time, float resetSeconds, bool inServerTime)
	{
		if (inServerTime)
		{
			time = time.AddHours(serverTimezone);
		}
		return time.AddSeconds(-resetSeconds).Date;
	}

	/// <summary>
	/// Whether the server's day has turned over (at the daily reset time) since the player logged
	/// in, so the game must log in again.
	/// </summary>
	public bool needDailyReset()
	{
		DateTime login = MainGameController.RunningGame.playerInfo.LastLoginTime;
		if (login == default(DateTime))
		{
			return false;
		}
		float reset = (float)dailyResetTime.TotalSeconds;
		return DailyResetTimeOf(ServerTimeUTC, reset, true) > DailyResetTimeOf(login, reset, true);
	}

	private long NextResetUnix(DateTime resetDate, float resetSeconds, bool inServerTime)
	{
		DateTime next = resetDate.AddSeconds(resetSeconds);
		if (inServerTime)
		{
			next = next.AddHours(-serverTimezone);
		}
		return (long)(DateTime.SpecifyKind(next, DateTimeKind.Utc) - Utility.date1970).TotalSeconds;
	}

	/// <summary>
	/// Time left until the next daily reset, resetSeconds after midnight.
	/// </summary>
	public string GetDailyResetCountdownString(float resetSeconds, bool inServerTime)
	{
		DateTime day = DailyResetTimeOf(ServerTimeUTC, resetSeconds, inServerTime);
		return Utility.TimeString(NextResetUnix(day.AddDays(1), resetSeconds, inServerTime), ServerUnixForCountDown, true);
	}

	/// <summary>
	/// Time left until the next daily reset at the server's reset time.
	/// </summary>
	public string GetDailyResetCountdownString()
	{
		return GetDailyResetCountdownString((float)dailyResetTime.TotalSeconds, true);
	}

	/// <summary>
	/// Time left until the next weekly reset: the day of week resetDay (0 Sunday to 6 Saturday),
	/// resetSeconds after midnight, on the server's clock.
	/// </summary>
	public string GetWeeklyResetCountdownString(int resetDay, float resetSeconds)
	{
		DateTime day = DailyResetTimeOf(ServerTimeUTC, resetSeconds, true);
		int days = ((resetDay - (int)day.DayOfWeek) % 7 + 7) % 7;
		return Utility.TimeString(NextResetUnix(day.AddDays(days == 0 ? 7 : days), resetSeconds, true), ServerUnixForCountDown, true);
	}

	/// <summary>
	/// Time left until the next monthly reset: day resetDay of the month, resetSeconds after
	/// midnight, on the server's clock.
	/// </summary>
	public string GetMonthlyResetCountdownString(int resetDay, float resetSeconds)
	{
		DateTime day = DailyResetTimeOf(ServerTimeUTC, resetSeconds, true);
		DateTime month = new DateTime(day.Year, day.Month, 1);
		DateTime next = month.AddDays(Math.Min(resetDay, DateTime.DaysInMonth(month.Year, month.Month)) - 1);
		if (next <= day)
		{
			month = month.AddMonths(1);
			next = month.AddDays(Math.Min(resetDay, DateTime.DaysInMonth(month.Year, month.Month)) - 1);
		}
		return Utility.TimeString(NextResetUnix(next, resetSeconds, true), ServerUnixForCountDown, true);
	}
}
