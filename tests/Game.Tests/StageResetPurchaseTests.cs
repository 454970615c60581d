using System.Linq;
using Xunit;

// Gem purchases (AP, coins, sweep tickets) and a stage's tries reset, each from its route as a
// player reaches it.
[Collection("Host")]
public class StageResetPurchaseTests : System.IDisposable
{
	readonly HostFixture host;

	public StageResetPurchaseTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	[Fact]
	public void Ap_coins_and_sweep_tickets_are_bought_with_gems()
	{
		var player = MainGameController.RunningGame.playerInfo;
		host.MainPage();
		Host.Run("wait 2");
		// Mistake: the gems spent while the AP offer is open: the code's own alert, nothing sent.
		int mark = HostFixture.Mark();
		Host.Run("call navTopBar OnClick_RefillAP");
		HostFixture.WaitFor("label costLabel: [4E3D33]50[-]", 3f);
		player.GemsAmount = 10;
		Host.Run("click UIAlert-Button-Confirm");
		Assert.Contains("label messageLabel: GemNoEnoughMessage", HostFixture.WaitFor("GemNoEnoughMessage", 3f));
		Assert.Empty(HostFixture.Sent(mark, "/api/store/purchase_ap"));
		Host.Run("click UIAlert-Button-Confirm");
		player.GemsAmount = 340;
		Host.Run("call navTopBar OnClick_RefillAP");
		HostFixture.WaitFor("label costLabel: [4E3D33]50[-]", 3f);
		Host.Run("click UIAlert-Button-Confirm");
		string screen = HostFixture.WaitFor("label ap: [00ff00]120[-]/60", 3f);
		Assert.Contains("label gems: 290\nlabel ap: [00ff00]120[-]/60", screen);
		Assert.Equal("50", HostFixture.LastSent("/api/store/purchase_ap").Parameters["gem_cost"]);
		Assert.Equal(1, player.dailyAPPurchaseTimes);
		// Coins: the first tier of get_purchase_gold_setting, 5000 coins for 20 gems.
		Host.Run("call navTopBar OnClick_BuyCoins");
		Assert.Contains("label costLabel: [4E3D33]20[-]", HostFixture.WaitFor("label titleLabel: PurchaseGold", 3f));
		Host.Run("click UIAlert-Button-Confirm");
		Assert.Contains("label coins: 17,500\nlabel gems: 320", HostFixture.WaitFor("label coins: 17,500", 3f));
		Assert.Contains("\"value\":20", HostFixture.LastSent("/api/store/purchase_gold").Parameters["cost"]);
		// Sweep tickets: 5 sweeps of the Hourglass gate with 3 tickets offer 5 more for 30 gems.
		host.MainPage();
		Host.Run("wait 2");
		Host.Run("call pageMain ClockTower_OnClick");
		HostFixture.WaitFor("label StageNameLabel: Hourglass", 5f);
		Host.Run("call 2.Hourglass OnSelected");
		HostFixture.WaitFor("label NameLabel: Hourglass gate", 5f);
		Host.Run("call battle0 OnCellSelected");
		HostFixture.WaitFor("label needAPLabel: 8", 3f);
		Host.Run("call StageDetailPopup SweepButtonClick");
		HostFixture.WaitFor("label itemValueLabel:  / 03", 3f);
		Host.Run("call ExpeditionPopupPage MaxFreq");
		Host.Run("call ExpeditionPopupPage SliderChange");
		Host.Run("call ExpeditionPopupPage StartSweep");
		Assert.Contains("label messageLabel: SweepPurchase", HostFixture.WaitFor("label costLabel: [4E3D33]30[-]", 3f));
		Host.Run("click UIAlert-Button-Confirm");
		screen = HostFixture.WaitFor("label itemValueLabel:  / 08", 3f);
		Assert.Contains("label gems: 310", screen);
		Assert.Contains("label costValueLabel: 05\nlabel itemValueLabel:  / 08", screen);
		Assert.Equal("30", HostFixture.LastSent("/api/store/purchase_sweep_ticket").Parameters["gem_cost"]);
		Host.Run("call ExpeditionPopupPage OnClose");
	}
}
