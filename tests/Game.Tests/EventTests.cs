using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// The pet events, from the main page's event button as a player reaches it.
[Collection("Host")]
public class EventTests : System.IDisposable
{
	readonly HostFixture host;

	public EventTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	static GameServerStandIn.Request[] Sent(int mark, string path)
	{
		lock (GameServerStandIn.Requests)
		{
			return GameServerStandIn.Requests.Skip(mark).Where(r => r.Path == path).ToArray();
		}
	}

	[Fact]
	public void Tap_event_taps_the_pet_sends_the_taps_and_refuses_a_tap_without_energy()
	{
		host.MainPage();
		int mark;
		lock (GameServerStandIn.Requests) mark = GameServerStandIn.Requests.Count;
		// Event 41's button (from its bundle) shows the time left to the event's end.
		Assert.Contains("label timeLeftLabel: 6:", HostFixture.WaitFor("label timeLeftLabel:", 20f));
		Host.Run("click eventbutton(Clone)");
		string page = HostFixture.WaitFor("label pleasureExpLabel:", 10f);
		Assert.Contains(Sent(mark, "/api/event/get_user_event_data"), r => r.Parameters["eventId"] == "41");
		// Tier 2 with 140 exp: 40 of the 150 between tiers 2 and 3; 5 energy of tier 2's 25, +5 a tap.
		Assert.Contains("label pleasureExpLabel: 40/150", page);
		Assert.Contains("label energyAmountLabel: 5 / 25", page);
		Assert.Contains("label tapPowerLabel: +5", page);
		if (page.Contains("label TitleLabel: EventDescriptionTitle")) Host.Run("call EventGuidePopup OnClose");  // the first visit's guide

		// A tap costs 4 energy and counts its exp at once; the taps go in the next batch.
		Host.Run("call EventMainPage(Clone) OnClickPetSpine");
		string tapped = Host.Show();
		Assert.Contains("label pleasureExpLabel: 45/150", tapped);
		Assert.Contains("label energyAmountLabel: 1 / 25", tapped);
		for (int i = 0; i < 20 && Sent(mark, "/api/event/add_event_exp").Length == 0; i++) Host.Run("wait 0.5");
		var sent = Assert.Single(Sent(mark, "/api/event/add_event_exp"));
		Assert.Equal("41", sent.Parameters["eventId"]);
		Assert.Equal("1", sent.Parameters["click"]);
		// The answer's energy (2, a point refilled) shows.
		Assert.Contains("label energyAmountLabel: 2 / 25", HostFixture.WaitFor("label energyAmountLabel: 2 / 25", 5f));

		// 2 energy is short of a tap: the game's notice, whose confirm offers the energy's purchase.
		Host.Run("wait 1");
		Host.Run("call EventMainPage(Clone) OnClickPetSpine");
		Assert.Contains("label messageLabel: EventEnergyNotEngMsg", HostFixture.WaitFor("EventEnergyNotEngMsg", 3f));
		Host.Run("click UIAlert-Button-Confirm");
		string purchase = HostFixture.WaitFor("label titleLabel: PurchaseEnergy", 3f);
		Assert.Contains("label costLabel: [4E3D33]20[-]", purchase);
		Host.Run("click UIAlert-Button-Cancel");
		Host.Run("wait 6");
		Assert.Single(Sent(mark, "/api/event/add_event_exp"));
	}
	// A language change logs out to the login scene, which asks for the language (English again), and
	// the stored account logs in again: the sign-in reads the events' settings anew.
	void Relogin()
	{
		host.MainPage();
		Host.Run("wait 2");
		Host.Run("call MainSceneController ShowSettingPage");
		HostFixture.WaitFor("label versionLabel:", 4f);
		Host.Run("call SettingPage(Clone) OnClick_ChangeLanguage");
		HostFixture.WaitFor("label messageLabel: Language_Change_Message", 2f);
		Host.Run("click UIAlert-Button-Confirm");
		HostFixture.WaitFor("button 1_en", 15f);
		Host.Run("click 1_en");
		HostFixture.WaitFor("button ResetObj", 15f);
		Host.Run("call LoginManager PrepareLoginFlow");
		HostFixture.WaitFor("scene MainGameScene", 30f);
	}

	[Fact]
	public void Mora_event_takes_the_event_button_plays_its_story_and_a_round_and_refuses_ten_rounds_below_their_tier()
	{
		// The server keeps Mora event 42 running from yesterday (the state file of a player in it),
		// read by the next sign-in: its button takes over the tap event's.
		JObject state = JObject.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "GameServer", "data", "state", "mora_event.json")));
		JObject settings = (JObject)state["kept"]["api/event/get_event_setting"];
		lock (GameServerStandIn.Meta) GameServerStandIn.Kept["api/event/get_event_setting"] = settings.DeepClone();
		try
		{
			Relogin();
			host.MainPage();
			int mark;
			lock (GameServerStandIn.Requests) mark = GameServerStandIn.Requests.Count;
			// Its button shows the time left to its end, six days after today's midnight.
			Assert.Contains("label timeLeftLabel: 5:", HostFixture.WaitFor("label timeLeftLabel: 5:", 20f));
			Host.Run("click eventbutton(Clone)");
			string page = HostFixture.WaitFor("label drunkExpLabel:", 10f);
			Assert.Contains(Sent(mark, "/api/event/get_user_event_data"), r => r.Parameters["eventId"] == "42");
			// Tier 1 (level 0) with 15 of its 120 exp; 240 willpower of 300, one back each minute;
			// the house wine (the first by its sort) is poured without end, +15 a win.
			Assert.Contains("label drunkLevelLabel: 0\nlabel drunkExpLabel: 15/120\nlabel willPowerLabel: 240/300\n", page);
			Assert.Contains("label wineCountLabel: EventMora_Wine_Infinity\nlabel winePowerValueLabel: +15", page);
			// A first entry plays the event's story, then its guide.
			Assert.Contains("label messageLabel: A stranger at my table? Then we play for the wine.", page);
			Host.Run("wait 1");  // a tap in a line's first half second is dropped
			Host.Run("call StoryPlayer StoryNext");
			Assert.Contains("label messageLabel: Rock, paper or scissors. Lose and you drink.", HostFixture.WaitFor("Lose and you drink", 3f));
			Host.Run("wait 1");
			Host.Run("call StoryPlayer StoryNext");
			HostFixture.WaitFor("label TitleLabel: EventDescriptionTitle", 3f);
			Host.Run("call EventGuidePopup OnClose");
			Host.Run("wait 1");

			// A round thrown with paper and the house wine; the answer's win: the pet's line for a
			// win and the answer's exp.
			Host.Run("call EventMoraMainPage(Clone) OnClickMora Paper");
			for (int i = 0; i < 20 && Sent(mark, "/api/event/dual_mora").Length == 0; i++) Host.Run("wait 0.5");
			var round = Assert.Single(Sent(mark, "/api/event/dual_mora"));
			Assert.Equal("42", round.Parameters["eventId"]);
			Assert.Equal("1", round.Parameters["choise"]);
			Assert.Equal("0", round.Parameters["drawType"]);
			Assert.Equal("821", round.Parameters["itemId"]);
			string won = HostFixture.WaitFor("label drunkExpLabel: 30/120", 8f);
			Assert.Contains("label storyLabel: Fine, this cup is mine...", won);

			// Ten rounds open at tier 2: the game's notice, nothing sent.
			Host.Run("wait 1");
			Host.Run("call EventMoraMainPage(Clone) OnClickAutoDual");
			Assert.Contains("MoraEvent_AutoDual_NoEnoughLevel", HostFixture.WaitFor("MoraEvent_AutoDual_NoEnoughLevel", 3f));
			Host.Run("wait 1");
			Assert.Single(Sent(mark, "/api/event/dual_mora"));
		}
		finally
		{
			// The event ends on the server and a sign-in reads it: the tap event's button again.
			lock (GameServerStandIn.Meta) GameServerStandIn.Kept["api/event/get_event_setting"]["pet_event_settings"]["42"]["ended_at"] = "{DAY-3600}";
			Relogin();
			lock (GameServerStandIn.Meta) GameServerStandIn.Kept.Remove("api/event/get_event_setting");
		}
	}
}
