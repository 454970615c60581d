using System.Linq;
using Xunit;

[Collection("Host")]
public class HostTests : System.IDisposable
{
	readonly HostFixture host;

	public HostTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	[Fact]
	public void FromTheSplashToTheMainPage()
	{
		Assert.StartsWith("scene Splash", host.Splash);

		// The splash loads the login scene, which checks the server and asks a new player for the
		// language among the server list's; picked, it shows the login buttons.
		Assert.Contains("scene Game_Login", host.Login);
		Assert.Contains("button 1_en\nlabel Label: English\nlabel Label (1): EN\nbutton 0_zh\nlabel Label: 中文\n", host.Languages);
		Assert.Contains("button 1\n", host.LoginButtons);
		Assert.DoesNotContain("button 0_zh", host.LoginButtons);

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
			paths = GameServerStandIn.Requests.Select(r => r.Path + (r.Parameters.ContainsKey("lang") ? " lang=" + r.Parameters["lang"] : "")).ToArray();
		}
		Assert.Contains("/api/system/system_property lang=", paths);
		Assert.Contains("/api/system/assets_download lang=en", paths);
		Assert.Contains("/api/user/user_register", paths);
		Assert.Contains("/api/user/init_game", paths);

		// On the way nothing throws but the read of the device's network address, which Config
		// catches and falls back from.
		Assert.Empty(host.StartExceptions.Where(e => !e.Contains("/sys/class/net/wlan0/address")));
	}

	[Fact]
	public void TheBottomBarOpensItsPages()
	{
		host.MainPage();
		// The main page settles (its opening pages) before the player goes on.
		Host.Run("wait 4");
		string Open(string method, string shown)
		{
			Host.Run("call MainSceneController " + method);
			return HostFixture.WaitFor(shown, 5f);
		}

		string team = Open("OnClick_PageTeam", "label _lb_title: character");
		Assert.Contains("label _lb_title: character", team);
		Assert.Contains("button _summonedPet", team);
		Assert.Contains("button _godButton", team);

		// The summon page shows the machines of the gacha settings, the ten-draw's price among them.
		string summon = Open("OnClick_PageSummon", "label title: summon");
		Assert.Contains("label title: summon", summon);
		Assert.Contains("label m_CostLabel: x270", summon);

		Assert.Contains("label title: gemShop", Open("OnClick_PageShop", "label title: gemShop"));
		Assert.Contains("label title: resourceBackPack", Open("OnClick_PageBag", "label title: resourceBackPack"));

		string friends = Open("OnClick_PageFriend", "label title: friend");
		Assert.Contains("label title: friend", friends);
		Assert.Contains("button SearchFdBtnObj", friends);
		Assert.Contains("button FdRequestBtnObj", friends);

		// Back on the main page (its bottom bar button), its own bag button opens the bag too.
		Host.Run("call MainSceneController OnClick_PageMain");
		Host.Run("wait 1");
		Assert.Equal("", Host.Run("call pageMain OnClick_ItemBackpack"));
		Assert.Contains("label title: resourceBackPack", HostFixture.WaitFor("label title: resourceBackPack", 5f));
	}

	[Fact]
	public void AnAlertShowsItsButtonsAndAClickClosesIt()
	{
		host.MainPage();
		Host.Run("wait 4");
		Host.Run("call MainSceneController OnClick_PageSummon");
		HostFixture.WaitFor("label title: summon", 5f);
		int requests = HostFixture.Mark();

		// Ten draws ask first, at the machine's price.
		Host.Run("call pageSummon OnBtnMultiDrawClicked");
		string alert = HostFixture.WaitFor("button UIAlert-Button-Cancel", 2f);
		Assert.Contains("label titleLabel: popup_summon_confirm", alert);
		Assert.Contains("label messageLabel: summon", alert);
		Assert.Contains("label costLabel: [4E3D33]270[-]", alert);
		Assert.Contains("button UIAlert-Button-Cancel", alert);
		Assert.Contains("button UIAlert-Button-Confirm", alert);

		// Cancel closes it and summons nothing.
		Host.Run("click UIAlert-Button-Cancel");
		Host.Run("wait 1");
		string after = Host.Show();
		Assert.DoesNotContain("popup_summon_confirm", after);
		Assert.DoesNotContain("UIAlert-Button-Confirm", after);
		lock (GameServerStandIn.Requests)
			Assert.DoesNotContain(GameServerStandIn.Requests.Skip(requests), r => r.Path.Contains(APIPath.SummonPet));
	}
}
