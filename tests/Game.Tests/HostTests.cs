using System.Linq;
using Xunit;

[Collection("Host")]
public class HostTests
{
	readonly HostFixture host;

	public HostTests(HostFixture host)
	{
		this.host = host;
	}

	[Fact]
	public void FromTheSplashToTheMainPage()
	{
		Assert.StartsWith("scene Splash", host.Splash);

		// The splash loads the login scene, which checks the server and shows the login buttons.
		Assert.Contains("scene Game_Login", host.Login);
		Assert.Contains("button 1", host.LoginButtons);

		// A new player signs in by picking a first pet; the game logs in and loads the main page.
		Assert.Equal("", host.Click);
		string main = host.Main;
		Assert.Contains("scene MainGameScene", main);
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
}
