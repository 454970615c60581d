/*
 * Drives the game's store and stage popups through Host.Run and checks the screen labels and the
 * requests sent. The purchase test spends gems on AP, coins and sweep tickets from the main page.
 * The reset test merges a saved player state into GameServerStandIn, then resets used tries on a
 * story stage, an event stage and a daily stage through the Reset helper. Both tests change values
 * directly on playerInfo to reach the alerts, and the reset test's finally removes the keys its
 * state file added.
 */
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
		// Set after the offer shows its cost of 50, so the confirm finds 10 gems too few.
		player.GemsAmount = 10;
		Host.Run("click UIAlert-Button-Confirm");
		Assert.Contains("label messageLabel: GemNoEnoughMessage", HostFixture.WaitFor("GemNoEnoughMessage", 3f));
		Assert.Empty(HostFixture.Sent(mark, "/api/store/purchase_ap"));
		Host.Run("click UIAlert-Button-Confirm");
		// With 340 gems the same offer goes through, and 340 minus 50 leaves the 290 shown next.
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
		// The purchase_gold cost parameter is JSON text that holds the gem value.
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
		// MaxFreq sets the slider to its highest count and SliderChange applies it; starting 5
		// sweeps with only 3 tickets opens the purchase offer.
		Host.Run("call ExpeditionPopupPage MaxFreq");
		Host.Run("call ExpeditionPopupPage SliderChange");
		Host.Run("call ExpeditionPopupPage StartSweep");
		Assert.Contains("label messageLabel: SweepPurchase", HostFixture.WaitFor("label costLabel: [4E3D33]30[-]", 3f));
		Host.Run("click UIAlert-Button-Confirm");
		// The 5 bought tickets raise 3 to 8, and the cost label shows the 5 sweeps chosen.
		screen = HostFixture.WaitFor("label itemValueLabel:  / 08", 3f);
		Assert.Contains("label gems: 310", screen);
		Assert.Contains("label costValueLabel: 05\nlabel itemValueLabel:  / 08", screen);
		Assert.Equal("30", HostFixture.LastSent("/api/store/purchase_sweep_ticket").Parameters["gem_cost"]);
		Host.Run("call ExpeditionPopupPage OnClose");
	}

	// From the opened stage popup: the battle button with the day's tries used offers a reset; its
	// confirm sends the reset, whose answer gives the tries back.
	static string Reset(string tries, string cost)
	{
		// The tries must be fully used, 0 of N, for the battle button to offer a reset rather than
		// a battle.
		Assert.Contains("label completeLimitLabel: 0/" + tries, HostFixture.WaitFor("label completeLimitLabel:", 5f));
		Host.Run("call StageDetailPopup BattleButtonClick");
		// The reset alert shows 2 of 2 chances and the cost passed in.
		Assert.Contains("label chancesLabel: (purchaseChances 2/2)\nlabel titleLabel: popup_reset_challenge", HostFixture.WaitFor("label costLabel: [4E3D33]" + cost + "[-]", 3f));
		Host.Run("click UIAlert-Button-Confirm");
		// The answer gives back all N tries, shown as N/N, and the screen text is returned for the
		// caller's gem check.
		string screen = HostFixture.WaitFor("label completeLimitLabel: " + tries + "/" + tries, 3f);
		Assert.Contains("label completeLimitLabel: " + tries + "/" + tries, screen);
		Host.Run("call StageDetailPopup CloseButtonClick");
		return screen;
	}

	[Fact]
	public void A_stage_s_used_tries_are_reset_for_gems()
	{
		// The player of state/tries_used.json: the day's tries of story stage 1-2, of the clock
		// tower's Starfall trial and of its daily stages used.
		var state = Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "GameServer", "data", "state", "tries_used.json")));
		var player = MainGameController.RunningGame.playerInfo;
		// Merged under the Meta lock before the main page opens, so the game loads the used tries.
		lock (GameServerStandIn.Meta)
		{
			GameServerStandIn.Me.Merge(state["me"]);
			GameServerStandIn.Kept.Merge(state["kept"]);
		}
		try
		{
			host.MainPage();
			Host.Run("wait 3");
			Host.Run("call pageMain OnChapterClicked");
			HostFixture.WaitFor("label stageNumber: 1 - 2", 10f);
			Host.Run("wait 3");
			// The chapter's second stage icon is stage 1-2.
			Host.Run("click NewStageSelectionIcon(Clone)#2");
			Assert.Contains("label gems: 320", Reset("3", "20"));
			Assert.True(HostFixture.Sent("battle/reset_battle_count", "battle_id", "1002"));
			host.MainPage();
			Host.Run("wait 3");
			Host.Run("call pageMain ClockTower_OnClick");
			Host.Run("wait 3");
			Host.Run("call \"1.Starfall trial\" OnSelected");
			HostFixture.WaitFor("label NameLabel: Starfall gate", 5f);
			Host.Run("call battle0 OnCellSelected");
			Assert.Contains("label gems: 330", Reset("3", "10"));
			// The event stage's reset path carries the battle id 9802.
			Assert.NotNull(HostFixture.LastSent("/api/battle/reset_event_battle_count/9802"));
			host.MainPage();
			Host.Run("wait 3");
			Host.Run("call pageMain ClockTower_OnClick");
			Host.Run("wait 3");
			Host.Run("call prefabClockTower(Clone) OnClick_TabDaily");
			HostFixture.WaitFor("label StageNameLabel: Gold cavern", 5f);
			Host.Run("call \"0.Gold cavern\" OnSelected");
			HostFixture.WaitFor("label NameLabel: Gold cavern gate", 5f);
			Host.Run("call battle0 OnCellSelected");
			HostFixture.WaitFor("label completeLimitLabel: 0/5", 5f);
			// Mistake: no daily resets left (2 of 2 used): the code's own notice, nothing sent.
			int mark = HostFixture.Mark();
			// Set on the player directly, so the battle button finds no reset chance left.
			player.dailyBattleResetCount.Value = 2;
			Host.Run("call StageDetailPopup BattleButtonClick");
			Assert.Contains("label messageLabel: outOfResetChances", HostFixture.WaitFor("outOfResetChances", 3f));
			Host.Run("click UIAlert-Button-Cancel");
			Assert.Empty(HostFixture.Sent(mark, "/api/battle/reset_daily_battle_count"));
			// With 0 resets used, the reset is offered again at 30 gems for the 5 tries.
			player.dailyBattleResetCount.Value = 0;
			Assert.Contains("label gems: 310", Reset("5", "30"));
			Assert.Equal("30", HostFixture.LastSent("/api/battle/reset_daily_battle_count").Parameters["cost"]);
		}
		finally
		{
			// Runs even after a failure and removes the tries counters and key meta tables the
			// state file added, so later tests see no used tries; the ?. steps skip answers that
			// are not present.
			lock (GameServerStandIn.Meta)
			{
				foreach (string key in new[] { "daily_battle_enter_count", "daily_battle_reset_count" })
				{
					GameServerStandIn.Me.Remove(key);
					(GameServerStandIn.Kept["api/user/init_game"]?["me"] as Newtonsoft.Json.Linq.JObject)?.Remove(key);
				}
				foreach (string key in new[] { "battle_key_meta", "stage_key_meta" })
					(GameServerStandIn.Kept["api/user/init_game"] as Newtonsoft.Json.Linq.JObject)?.Remove(key);
			}
		}
	}
}
