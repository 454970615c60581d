using System.Linq;
using Xunit;

// The pet events, from the main page's event button as a player reaches it.
[Collection("Host")]
public class EventTests
{
	readonly HostFixture host;

	public EventTests(HostFixture host)
	{
		this.host = host;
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
}
