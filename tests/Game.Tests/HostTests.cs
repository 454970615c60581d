using System;
using System.IO;
using System.Linq;
using Xunit;

public class HostTests
{
	// Waits in game time, half a second at a time, until the shown screen holds the text.
	static string WaitFor(string text, float seconds)
	{
		string screen = Host.Show();
		for (float waited = 0f; !screen.Contains(text) && waited < seconds; waited += 0.5f)
		{
			Host.Run("wait 0.5");
			screen = Host.Show();
		}
		Assert.Contains(text, screen);
		return screen;
	}

	[Fact]
	public void FromTheSplashToTheMainPage()
	{
		string folder = Path.Combine(Path.GetTempPath(), "host-test-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(folder, "persistent"));
		Environment.SetEnvironmentVariable("UNITY_TEMPORARY_CACHE_PATH", Path.Combine(folder, "cache"));
		Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_PATH", Path.Combine(folder, "playerprefs.json"));
		try
		{
			Host.Start();
			Assert.StartsWith("scene Splash", Host.Show());

			// The splash loads the login scene, which checks the server and shows the login buttons.
			WaitFor("scene Game_Login", 10f);
			WaitFor("button 1", 10f);

			// A new player signs in by picking a first pet; the game logs in and loads the main page.
			Assert.Equal("", Host.Run("click 1"));
			string main = WaitFor("scene MainGameScene", 30f);
			Assert.Contains("label playerName: Tester", main);
			Assert.Contains("label rank: Lv.12", main);
			Assert.Contains("label coins: 12,500", main);
			Assert.Contains("label gems: 340", main);

			string[] paths;
			lock (GameServerStandIn.Requests)
			{
				paths = GameServerStandIn.Requests.Select(r => r.Path).ToArray();
			}
			Assert.Contains("/api/system/system_property", paths);
			Assert.Contains("/api/user/user_register", paths);
			Assert.Contains("/api/user/init_game", paths);
		}
		finally
		{
			GameServerStandIn.Stop();
		}
	}
}
