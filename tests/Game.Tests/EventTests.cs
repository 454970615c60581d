using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// The pet events, from the main page's event button as a player reaches it, and its event marquee.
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

	[Fact]
	public void Tap_event_taps_the_pet_sends_the_taps_and_refuses_a_tap_without_energy()
	{
		host.MainPage();
		int mark = HostFixture.Mark();
		// Event 41's button (from its bundle) shows the time left to the event's end.
		Assert.Contains("label timeLeftLabel: 6:", HostFixture.WaitFor("label timeLeftLabel:", 20f));
		Host.Run("click eventbutton(Clone)");
		string page = HostFixture.WaitFor("label pleasureExpLabel:", 10f);
		Assert.Contains(HostFixture.Sent(mark, "/api/event/get_user_event_data"), r => r.Parameters["eventId"] == "41");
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
		for (int i = 0; i < 20 && HostFixture.Sent(mark, "/api/event/add_event_exp").Length == 0; i++) Host.Run("wait 0.5");
		var sent = Assert.Single(HostFixture.Sent(mark, "/api/event/add_event_exp"));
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
		Assert.Single(HostFixture.Sent(mark, "/api/event/add_event_exp"));
	}
	[Fact]
	public void Mora_event_plays_a_round_ten_rounds_its_wines_shop_item_and_rewards()
	{
		// The server keeps Mora event 42 running from yesterday and its goods (the state file of a
		// player in it), read by the next sign-in: its button takes over the tap event's.
		JObject state = JObject.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "GameServer", "data", "state", "mora_event.json")));
		lock (GameServerStandIn.Meta)
			foreach (var kept in (JObject)state["kept"]) GameServerStandIn.Kept[kept.Key] = kept.Value.DeepClone();
		try
		{
			host.Relogin("1_en");
			host.MainPage();
			int mark = HostFixture.Mark();
			// Its button shows the time left to its end, six days after today's midnight.
			Assert.Contains("label timeLeftLabel: 5:", HostFixture.WaitFor("label timeLeftLabel: 5:", 20f));
			Host.Run("click eventbutton(Clone)");
			string page = HostFixture.WaitFor("label drunkExpLabel:", 10f);
			Assert.Contains(HostFixture.Sent(mark, "/api/event/get_user_event_data"), r => r.Parameters["eventId"] == "42");
			// Tier 1 (level 0) with 110 of its 120 exp; 240 willpower of 300, one back each minute;
			// the house wine (the first by its sort) is poured without end, +15 a win.
			Assert.Contains("label drunkLevelLabel: 0\nlabel drunkExpLabel: 110/120\nlabel willPowerLabel: 240/300\n", page);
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

			// Ten rounds open at tier 2: the game's notice, nothing sent.
			Host.Run("call EventMoraMainPage(Clone) OnClickAutoDual");
			Assert.Contains("MoraEvent_AutoDual_NoEnoughLevel", HostFixture.WaitFor("MoraEvent_AutoDual_NoEnoughLevel", 3f));
			Host.Run("wait 2");
			Assert.Empty(HostFixture.Sent(mark, "/api/event/dual_mora"));

			// A round thrown with paper and the house wine; the answer's win: the pet's line for a
			// win, and tier 2 (level 1) with 5 of its 300 exp.
			Host.Run("call EventMoraMainPage(Clone) OnClickMora Paper");
			string won = HostFixture.WaitFor("label drunkExpLabel: 5/300", 10f);
			Assert.Contains("label storyLabel: Fine, this cup is mine...\nlabel drunkLevelLabel: 1\n", won);
			var round = Assert.Single(HostFixture.Sent(mark, "/api/event/dual_mora"));
			Assert.Equal(("42", "1", "0", "821"), (round.Parameters["eventId"], round.Parameters["choise"], round.Parameters["drawType"], round.Parameters["itemId"]));

			// The rewards: the tiers' bars, those reached to claim (10 and 20 gems), the third at 1/2;
			// a claim of tier 1 shows its reward and moves it last, claimed.
			Host.Run("call EventMoraMainPage(Clone) OnClickRewardButton");
			Assert.Contains("label CommonAmountLabel: 10\nbutton claimButton\nlabel CommonAmountLabel: 20\nbutton claimButton\nlabel CommonAmountLabel: 50\nlabel levelLabel: 2\nlabel progressLabel: 1/2\n", HostFixture.WaitFor("progressLabel", 3f));
			Host.Run("call EventRewardBar(Clone)#1 OnClickClaimButton");
			Assert.Contains("label CommonAmountLabel: 10\nlabel m_LabClose: close", HostFixture.WaitFor("m_LabClose", 3f));
			var claim = HostFixture.Sent(mark, "/api/event/event_claim_level_reward").Single().Parameters;
			Assert.Equal(("42", "1"), (claim["eventId"], claim["rewardLevel"]));
			Host.Run("call GachaBoxPopup OnClose");
			Assert.Contains("label CommonAmountLabel: 20\nbutton claimButton\nlabel CommonAmountLabel: 50\nlabel levelLabel: 2\nlabel progressLabel: 1/2\nlabel CommonAmountLabel: 10\n", HostFixture.WaitFor("1/2\nlabel CommonAmountLabel: 10", 3f));
			Host.Run("call EventRewardPopup OnClose");
			Host.Run("wait 1");

			// Mistake: the item use without the event's item, which a good of its shop holds: the
			// game's notice, then its shop: the gems, the event items held, its goods.
			Host.Run("call EventMoraMainPage(Clone) OnClickUseItemButton");
			Assert.Contains("MoraEvent_AutoDual_NoEnoughEventItem", HostFixture.WaitFor("MoraEvent_AutoDual_NoEnoughEventItem", 2f));
			string shop = HostFixture.WaitFor("label TitleLabel: shop", 3f);
			Assert.Contains("label gemQtyLabel: 400\nlabel giftQtyLabel: 0\n", shop);
			Assert.Contains("label packageNameLabel: Tavern set\nlabel priceLabel: 60\nlabel limitLabel: Limit: 0/3\nlabel CommonAmountLabel: 5\nlabel packageNameLabel: Wine cask\nlabel priceLabel: 500\n", shop);
			// A purchase of the first: its rewards, the gems from the answer, one of its three bought.
			Host.Run("call EventShopCell(Clone)#1 OnCellClick");
			HostFixture.WaitFor("m_LabelItemName: Red wine", 2f);
			Host.Run("call MultiPurchasePopup OnBtnConfirmClicked");
			Assert.Contains("label CommonAmountLabel: 5\nlabel CommonAmountLabel: 2\n", HostFixture.WaitFor("CommonAmountLabel: 2\n", 5f));
			var purchase = HostFixture.Sent(mark, "/api/store/purchase_package").Single().Parameters;
			Assert.Equal(("421", "1"), (purchase["id"], purchase["amount"]));
			Host.Run("call MailClaimAllPopup OnClose");
			Assert.Contains("label gemQtyLabel: 340", HostFixture.WaitFor("Limit: 1/3", 2f));
			// Mistake: the cask costs more gems than are left: the game's dialog, its price red, nothing sent.
			Host.Run("call EventShopCell(Clone)#2 OnCellClick");
			Assert.Contains("label m_LabelPrice: [EB1310]500[-]", HostFixture.WaitFor("label titleLabel: GemNoEnoughTitle", 2f));
			Host.Run("click UIAlert-Button-Cancel");
			Host.Run("call MultiPurchasePopup OnBtnCancelClicked");
			Assert.Single(HostFixture.Sent(mark, "/api/store/purchase_package"));
			Host.Run("call EventMoraShopPopup OnClose");
			Host.Run("wait 1");

			// The wines: the house wine chosen; the red wine bought is picked for the page.
			Host.Run("call EventMoraMainPage(Clone) OnClickWineButton");
			Assert.Contains("label WinePowerValue: +15\nlabel WineCount: EventMora_ChooseWine_WineCount_Format\nlabel WinePowerValue: +40\nbutton chooseBtn\n", HostFixture.WaitFor("WinePowerValue: +40", 2f));
			Host.Run("call EventMoraWineCell(Clone)#2 OnClickChoose");
			Assert.Contains("label wineCountLabel: 5\nlabel winePowerValueLabel: +40\n", HostFixture.WaitFor("winePowerValueLabel: +40", 2f));
			Host.Run("call EventMoraChooseWinePopup OnClose");
			Host.Run("wait 1");

			// Ten rounds with it: the answer's results (six wins, the last on the house wine once the
			// five red are drunk, two losses), then the page's exp and willpower from the answer.
			Host.Run("call EventMoraMainPage(Clone) OnClickAutoDual");
			string results = HostFixture.WaitFor("button CloseBtn", 8f);
			var ten = HostFixture.Sent(mark, "/api/event/dual_mora").Last();
			Assert.Equal(("3", "1", "822"), (ten.Parameters["choise"], ten.Parameters["drawType"], ten.Parameters["itemId"]));
			Assert.Contains("label resultLable: +40\nlabel roundLable: Round 1\nlabel resultLable: -60\nlabel roundLable: Round 2\n", results);
			Assert.Contains("label resultLable: +15\nlabel roundLable: Round 10\nbutton CloseBtn\nlabel expLable: +215\nlabel wpLable: -120\n", results);
			Host.Run("call EventMoraResultPopup OnClose");
			Assert.Contains("label drunkExpLabel: 220/300\nlabel willPowerLabel: 120/400\n", HostFixture.WaitFor("willPowerLabel: 120/400", 3f));

			// The item use: the two held, 100 willpower each; both used.
			Host.Run("call EventMoraMainPage(Clone) OnClickUseItemButton");
			Assert.Contains("label itemUseCount: 1\nlabel itemCount: 2\nlabel itemWPAddAmount: 100\nlabel itemWPAddCount: 200\n", HostFixture.WaitFor("itemWPAddCount", 2f));
			Host.Run("call EventMoraUseItemPopup MaxQuantity");
			Host.Run("call EventMoraUseItemPopup OnSliderValueChange");  // the slider's change
			Host.Run("call EventMoraUseItemPopup OnConfirmClick");
			Assert.Contains("label willPowerLabel: 320/400", HostFixture.WaitFor("willPowerLabel: 320/400", 4f));
			var refill = HostFixture.Sent(mark, "/api/battle/refill_energy").Single();
			Assert.Equal(("42", "2", "[{\"asset_id\":\"820\",\"asset_type\":5,\"value\":2}]"), (refill.Parameters["eventId"], refill.Parameters["count"], refill.Parameters["cost"]));
		}
		finally
		{
			// The event and its goods end on the server and a sign-in reads it: the tap event's button again.
			lock (GameServerStandIn.Meta)
			{
				GameServerStandIn.Kept.Remove("api/system/get_item_settings");
				GameServerStandIn.Kept["api/event/get_event_setting"]["pet_event_settings"]["42"]["ended_at"] = "{DAY-3600}";
			}
			host.Relogin("1_en");
			lock (GameServerStandIn.Meta) GameServerStandIn.Kept.Remove("api/event/get_event_setting");
		}
	}

	[Fact]
	public void Marquee_turns_round_its_banners_each_loopSec_its_timer_and_dot_following()
	{
		host.MainPage();
		MainPageEventMarquee marquee = UnityEngine.Object.FindObjectOfType<MainPageEventMarquee>();
		// The summon's banner, then every 5 s the one before it (Show(false)), round the three: the
		// gem shop's (to its start), the clock tower's, the summon's again.
		string[] timers = { @"battleBeforeEndTime\[FF3C3C\]6:23:", @"battleBeforeStartTime\[04FE00\]23:", @"battleBeforeEndTime\[FF3C3C\]1:23:", @"battleBeforeEndTime\[FF3C3C\]6:23:" };
		int[] shown = { 0, 2, 1, 0 };
		for (int i = 0; i < timers.Length; i++)
		{
			string screen = HostFixture.WaitForMatch(@"label timer: " + timers[i], i == 0 ? 16f : 6f);
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, "label timer: "));
			Assert.Matches(@"label timer: " + timers[i], screen);
			Assert.Equal(Enumerable.Range(0, 3).Select(d => d == shown[i] ? "Dot_On" : "Dot_Off"), marquee.points.Select(p => p.spriteName));
		}
	}
}
