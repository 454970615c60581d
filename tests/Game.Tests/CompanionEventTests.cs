using System.Linq;
using Xunit;

// The companion play room and the events' screens behind it: the subspace's boosted pets, exchange
// and guide.
[Collection("Host")]
public class CompanionEventTests : System.IDisposable
{
	readonly HostFixture host;

	public CompanionEventTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	static int Mark()
	{
		lock (GameServerStandIn.Requests) return GameServerStandIn.Requests.Count;
	}

	static GameServerStandIn.Request[] Sent(int mark, string path)
	{
		lock (GameServerStandIn.Requests) return GameServerStandIn.Requests.Skip(mark).Where(r => r.Path == path).ToArray();
	}

	[Fact]
	public void Subspace_guide_pages_boosted_pets_and_an_exchange_roll_from_the_gacha_setting()
	{
		host.MainPage();
		lock (GameServerStandIn.Requests)  // the sign-in asks the event's gacha setting after its settings
			Assert.Contains(GameServerStandIn.Requests, r => r.Path == "/api/subspace/subspace_gacha_setting" && r.Parameters["event_id"] == "7");
		Host.Run("wait 2");  // the main page settles
		Host.Run("call pageMain OnClick_Subspace");
		string page = HostFixture.WaitFor("label title: SubspaceTitle\n", 10f);
		if (page.Contains("label TitleLabel: SubspaceInfoTitle")) Host.Run("call SubspaceGuidePopup OnClose");  // the first visit's guide
		Host.Run("wait 1");

		// The guide's two pages (the downloaded art): a dot each, paged by its buttons.
		Host.Run("call SubspaceMainPage(Clone) OnClickInfoBtn");
		Assert.Contains("button btnPrev (disabled)\nlabel labelNext: battle_guide_next\nbutton btnNext\n", HostFixture.WaitFor("label TitleLabel: SubspaceInfoTitle", 3f));
		Host.Run("call SubspaceGuidePopup OnClick_Next");
		Assert.Contains("button btnPrev\nlabel labelNext: battle_guide_next\nbutton btnNext (disabled)\n", Host.Show());
		Host.Run("call SubspaceGuidePopup OnClose");
		Host.Run("wait 1");

		// A boosted pet's icon: a bar a pet, its attack and token bonus at 1, 3 and 5 stars.
		Host.Run("call PetIconPrefab(Clone) iconClicked");
		string boosted = HostFixture.WaitFor("label TitleLabel: SubspaceBoostedPetTitle", 3f);
		Assert.Contains("label attackUpLabel0: +5%\nlabel tokenUpLabel0: ---\nlabel attackUpLabel1: +10%\nlabel tokenUpLabel1: ---\nlabel attackUpLabel2: +20%\n", boosted);
		Assert.Contains("label attackUpLabel2: ---\nlabel tokenUpLabel2: +30%\n", boosted);
		Host.Run("call SubspaceBoostedPetPopup OnClose");
		Host.Run("wait 1");

		// The exchange: 12 tokens, the pool's stock left (a coin drawn of 5), a draw for one token.
		int mark = Mark();
		Host.Run("call SubspaceMainPage(Clone) OnClickExchangeBtn");
		string exchange = HostFixture.WaitFor("label title: SubspaceExchageTitle", 5f);
		Assert.Contains("label tokenQtyLabel: 12\n", exchange);
		Assert.Contains("label remainQtyLabel: 1[FDD152FF]/1[-]\nlabel remainQtyLabel: 4[FDD152FF]/5[-]\nlabel CommonAmountLabel: 1\nlabel remainQtyLabel: 6[FDD152FF]/6[-]\n", exchange);
		Host.Run("call SubspaceExchangePage(Clone) OnClickRollOneBtn");
		Assert.Contains("label costLabel: [4E3D33]1[-]", HostFixture.WaitFor("label titleLabel: popup_summon_confirm", 3f));
		Host.Run("click UIAlert-Button-Confirm");
		HostFixture.WaitFor("label TitleLabel: claimAllPopupTitle", 5f);
		var roll = Sent(mark, "/api/subspace/subspace_draw_gachapon").Single();
		Assert.Equal(new[] { "once", "7", "1", "{\"asset_id\":\"804\",\"asset_type\":5,\"value\":1}" }, new[] { "type", "id", "step_id", "cost" }.Select(p => roll.Parameters[p]));
		Host.Run("call GachaBoxPopup OnClose");
		Host.Run("wait 1");
		// The answer's record and tokens: a key drawn of 6.
		string after = Host.Show();
		Assert.Contains("label tokenQtyLabel: 11\n", after);
		Assert.Contains("label remainQtyLabel: 5[FDD152FF]/6[-]\n", after);
		// Its shop, for the token.
		Host.Run("call SubspaceExchangePage(Clone) OnClickShopBtn");
		Assert.Contains("label packageTitle: EventPackageShop", HostFixture.WaitFor("label TitleLabel: shop", 3f));
		Host.Run("call SubspaceShopPopup OnClose");
		Host.Run("wait 1");
	}
}
