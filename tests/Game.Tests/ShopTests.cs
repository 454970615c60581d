using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Summon, shops, events and welfare, each from the main page as a player reaches it.
[Collection("Host")]
public class ShopTests : System.IDisposable
{
	readonly HostFixture host;

	public ShopTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	// The result's tap once the pet of that name is shown.
	static void Reveal(string pet)
	{
		Assert.Contains("label nameLabel: " + pet, HostFixture.WaitFor("label nameLabel: " + pet, 20f));
		Assert.Contains("button tapObject", HostFixture.WaitFor("button tapObject", 10f));
		Host.Run("call SummonResultController(Clone) OnTap");
	}

	[Fact]
	public void Summon_once_free_then_ten_for_gems_new_pets_join_the_backpack()
	{
		host.MainPage();
		int mark = HostFixture.Mark();
		Host.Run("wait 2");  // the main page settles
		Host.Run("call MainSceneController OnClick_PageSummon");
		string page = HostFixture.WaitFor("label m_CostLabel: x270", 10f);
		Assert.Contains("label gems: 340", page);

		// The free draw goes at once; its pet (one the player doesn't own) is shown, then the result.
		Host.Run("call pageSummon OnBtnSingleDrawClicked");
		Reveal("pet_name_4");
		HostFixture.WaitFor("button confirmBtn", 10f);
		Host.Run("call SummonResultController(Clone) OnConfirm");
		// The free draw is used: its countdown shows and a single draw costs 30 gems.
		string used = HostFixture.WaitFor("label m_FreeDrawCountDown", 10f);
		Assert.Contains("label m_CostLabel: x30", used);
		Assert.True(MainGameController.RunningGame.playerInfo.PetList.ContainsKey("P5"));

		// Ten draws for 270 gems after the confirmation: the new pets are revealed, the fragments listed.
		Host.Run("call pageSummon OnBtnMultiDrawClicked");
		Assert.Contains("label costLabel: [4E3D33]270[-]", HostFixture.WaitFor("button UIAlert-Button-Confirm", 5f));
		Host.Run("click UIAlert-Button-Confirm");
		Reveal("pet_name_2");
		Reveal("pet_name_3");
		string result = HostFixture.WaitFor("button confirmBtn", 10f);
		Assert.Contains("label gems: 70", result);
		Assert.Contains("label CommonAmountLabel: 20", result);
		Assert.Equal(8, result.Split('\n').Count(line => line.StartsWith("label CommonAmountLabel:")));
		Assert.True(new[] { "P6", "P7" }.All(MainGameController.RunningGame.playerInfo.PetList.ContainsKey));
		Host.Run("call SummonResultController(Clone) OnConfirm");
		Host.Run("wait 3");

		// Another ten draws cost more gems than are left: the game's own message, nothing sent.
		Host.Run("call pageSummon OnBtnMultiDrawClicked");
		Assert.Contains("label titleLabel: GemNoEnoughTitle", HostFixture.WaitFor("GemNoEnoughTitle", 5f));
		Host.Run("click UIAlert-Button-Cancel");

		GameServerStandIn.Request[] summons = HostFixture.Sent(mark, "/api/gacha/summon_pet");
		Assert.Equal(2, summons.Length);
		Assert.Equal(new[] { "once", "1", "2" }, new[] { "type", "id", "cost_type" }.Select(k => summons[0].Parameters[k]));
		Assert.Equal(new[] { "ten", "1", "0" }, new[] { "type", "id", "cost_type" }.Select(k => summons[1].Parameters[k]));
	}

	static string[] Values(GameServerStandIn.Request request, params string[] keys)
	{
		return keys.Select(k => request.Parameters[k]).ToArray();
	}

	[Fact]
	public void Shop_gem_pack_ends_unpaid_store_buys_for_gems_and_refreshes()
	{
		host.MainPage();
		int mark = HostFixture.Mark();
		Host.Run("wait 2");  // the main page settles
		Host.Run("call MainSceneController OnClick_PageShop");
		HostFixture.WaitFor("button storeButton", 10f);
		// The page greys the shut guild and PvP shops, then asks the player's packages for its
		// carousel: two on sale (PackageTests), so its arrows.
		for (int i = 0; i < 20 && HostFixture.Sent(mark, "/api/store/get_user_package_record").Length == 0; i++)
			Host.Run("wait 0.5");
		Assert.Single(HostFixture.Sent(mark, "/api/store/get_user_package_record"));
		Host.Run("wait 1");  // its answer handled
		Assert.Contains("button leftArrow", Host.Show());

		// The gem shop lists the mall's packs; buying one goes to Nutaku's billing, which leaves it
		// unpaid: the game logs its own cancel and grants nothing.
		Host.Run("call pageShop GemShopOnClick");
		string gemShop = HostFixture.WaitFor("label vipExpLabel: VIP EXP +200", 5f);
		Assert.Contains("label priceLabel: currency20", gemShop);
		var log = new List<string>();
		Application.LogCallback record = (condition, stackTrace, type) => log.Add(condition);
		Application.logMessageReceived += record;
		try
		{
			Host.Run("call GemCell(Clone)#2 OnCellClick");
			Host.Run("wait 4");
		}
		finally
		{
			Application.logMessageReceived -= record;
		}
		Assert.Contains("Payment Cancel", log);
		Assert.Equal(new[] { "2", "1" }, Values(HostFixture.Sent(mark, "/api/store/purchase_gem").Single(), "id", "amount"));
		Assert.Empty(HostFixture.Sent(mark, "/api/iap/collect_transaction"));
		Assert.Equal(340, MainGameController.RunningGame.playerInfo.GemsAmount);

		// Back slides from the gem shop to the shop's menu, back again leaves for the main page.
		Host.Run("call pageShop MoveToShopMenu");
		Host.Run("wait 1");
		Host.Run("call pageShop MoveToShopMenu");
		Host.Run("wait 2");
		string main = Host.Show();
		Assert.Contains("button _mapBtn", main);
		Assert.DoesNotContain("button storeButton", main);

		// The store: each good's price for its amount, red where the gems do not reach it.
		Host.Run("call MainSceneController OnClick_PageShop");
		Host.Run("wait 3");  // the page's push plays out
		Host.Run("call pageShop StoreOnClick");
		string store = HostFixture.WaitFor("label itemNameLabel: Bronze chest", 10f);
		Assert.Contains("label pointLabel: [FFFFFF]20[-]", store);
		Assert.Contains("label amountLabel: 4/5", store);
		Assert.Contains("label pointLabel: [EB1310]400[-]", store);
		Assert.Equal("1", HostFixture.Sent(mark, "/api/store/get_store_data").Single().Parameters["store_id"]);

		// The chest costs more gems than the player has: the game's own dialog.
		Host.Run("call StoreCell(Clone)#3 OnCellClick");
		Assert.Contains("label titleLabel: GemNoEnoughTitle", HostFixture.WaitFor("GemNoEnoughTitle", 5f));
		Host.Run("click UIAlert-Button-Cancel");
		Host.Run("call MultiPurchasePopup OnBtnCancelClicked");

		// Two lots of AP potions for 20 gems each: 40 gems go, two of four left.
		Host.Run("call StoreCell(Clone)#1 OnCellClick");
		HostFixture.WaitFor("label m_LabelItemName: AP potion", 5f);
		Host.Run("call MultiPurchasePopup OnBtnAddClicked");
		Host.Run("call MultiPurchasePopup OnBtnConfirmClicked");
		string bought = HostFixture.WaitFor("label gems: 300", 10f);
		Assert.Contains("label amountLabel: 2/5", bought);
		Assert.Equal(new[] { "1", "20", "11", "2", "1" },
			Values(HostFixture.Sent(mark, "/api/store/store_purchase_item").Single(), "store_id", "cost", "item_id", "amount", "cost_type"));

		// A refresh for 20 gems: new goods, one refresh of two left.
		Host.Run("wait 2");
		Host.Run("call StorePage(Clone) OnClickRefresh");
		string ask = HostFixture.WaitFor("label titleLabel: popup_reset_shop", 5f);
		Assert.Contains("label chancesLabel: (purchaseChances 2/2)", ask);
		Host.Run("click UIAlert-Button-Confirm");
		string refreshed = HostFixture.WaitFor("label resetCountLabel: 1/2", 10f);
		Assert.Contains("label gems: 280", refreshed);
		Assert.DoesNotContain("Bronze chest", refreshed);
		Assert.Equal(new[] { "1", "20" }, Values(HostFixture.Sent(mark, "/api/store/store_refresh_item").Single(), "store_id", "cost"));
	}

	[Fact]
	public void Shop_guild_shop_sells_for_guild_points_a_sold_out_good_gives_the_codes_toast()
	{
		// The server keeps this player in a guild with 100 guild points (state guild_shop.json).
		JObject state = JObject.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "GameServer", "data", "state", "guild_shop.json")));
		lock (GameServerStandIn.Meta) GameServerStandIn.Me.Merge(state["me"]);
		try
		{
			host.MainPage();
			int mark = HostFixture.Mark();
			Host.Run("wait 2");  // the main page settles
			Host.Run("call MainSceneController OnClick_PageShop");
			Host.Run("wait 2");
			Host.Run("call pageShop GuildShopOnClick");
			string shop = HostFixture.WaitFor("label amountLabel: 1/5", 10f);
			Assert.Contains("label m_GuildPoint: 100", shop);
			Assert.Contains("label pointLabel: [FFFFFF]30[-]\nlabel amountLabel: 1/5\n", shop);

			// The last AP potion for 30 points: the answer's points and amount, the gold now too dear.
			Host.Run("call GuildShopCell(Clone)#1 OnCellClick");
			HostFixture.WaitFor("label m_LabelItemName: AP potion", 5f);
			Host.Run("call MultiPurchasePopup OnBtnConfirmClicked");
			string bought = HostFixture.WaitFor("label m_GuildPoint: 70", 10f);
			Assert.Contains("label amountLabel: [AF090F]0[-][4E3D33]/5[-]", bought);
			Assert.Contains("label pointLabel: [EB1310]80[-]", bought);
			Assert.Equal(new[] { "1", "1" }, Values(HostFixture.Sent(mark, "/api/guild/guild_purchase_gift").Single(), "gift_id", "amount"));

			// The potion is sold out: the game's own toast, nothing sent.
			Host.Run("wait 3");
			Host.Run("call GuildShopCell(Clone)#1 OnCellClick");
			Assert.Contains("sellout", HostFixture.WaitFor("sellout", 5f));
			Assert.Single(HostFixture.Sent(mark, "/api/guild/guild_purchase_gift"));
		}
		finally
		{
			lock (GameServerStandIn.Meta) GameServerStandIn.Me.RemoveAll();
		}
	}

	[Fact]
	public void Welfare_level_rewards_first_week_exchange_and_the_purchase_events_list_and_claim()
	{
		host.MainPage();
		int mark = HostFixture.Mark();
		Host.Run("wait 2");  // the main page settles
		Host.Run("call pageMain OnClick_Welfare");
		string page = HostFixture.WaitFor("label title: welfare_levelreward", 10f);
		// Level 12: the level 10 reward may be claimed (first, with its button), the level 20 one
		// not yet, the level 5 one was claimed (growth_data).
		string[] progress = page.Split('\n').Where(line => line.StartsWith("label m_ProgressLabel:")).ToArray();
		Assert.Equal(new[] { "label m_ProgressLabel: 12/10", "label m_ProgressLabel: 12/20", "label m_ProgressLabel: 12/5" }, progress);
		Assert.Single(page.Split('\n').Where(line => line == "button m_Button"));

		Host.Run("call LevelRewardCell(Clone)#1 OnClaimRewardClick");
		string claimed = HostFixture.WaitFor("label gems: 440", 10f);
		Assert.DoesNotContain("button m_Button", claimed);
		Assert.EndsWith("12/10", claimed.Split('\n').Last(line => line.StartsWith("label m_ProgressLabel:")));
		Assert.Equal("2", HostFixture.Sent(mark, "/api/user/claim_level_reward").Single().Parameters["id"]);

		// The first week tab (sign-in 99, day 1 signed before today): day 2 next with its button,
		// then days 3 and the final 4, day 1 claimed last; day 2 claimed moves to the end.
		Host.Run("click BBtn");
		string week = HostFixture.WaitFor("label title: welfare_firstweek", 10f);
		Assert.Equal(new[] { "1/2", "1/3", "1/4", "1/1" }, Progress(week));
		Host.Run("click m_Button");
		string signed = HostFixture.WaitFor("label m_ProgressLabel: 2/3", 10f);
		Assert.Equal(new[] { "2/3", "2/4", "2/1", "2/2" }, Progress(signed));
		Assert.Equal("FW2612", HostFixture.Sent(mark, "/api/user/sigin_get_reward").Single().Parameters["group_id"]);

		// The exchange tab (exchange setting 7): 1000 gold for 30 gems, three times; 1000 gems (more
		// than the player has) for 50000 gold, once. The first exchanged once counts 1/3.
		Host.Run("click CBtn");
		string exchange = HostFixture.WaitFor("label title: collectAndExchangeItem", 10f);
		Assert.Equal(new[] { "0/3", "0/1" }, Progress(exchange));
		Assert.Contains("label m_Description: exchange Gem_title x30", exchange);
		Host.Run("call ExchangeCell(Clone)#1 OnExchangeClick");
		HostFixture.WaitFor("label messageLabel: exchange?", 5f);
		Host.Run("click confimBtn");
		string exchanged = HostFixture.WaitFor("label TitleLabel: claimAllPopupTitle", 10f);
		Assert.Equal(new[] { "1/3", "0/1" }, Progress(exchanged));
		Assert.Equal("71", HostFixture.Sent(mark, "/api/exchange/exchangeItem").Single().Parameters["setting_id"]);
		Assert.Equal(2, MainGameController.RunningGame.playerInfo.itemDict["9001002"].ItemQTY);  // one of the 3 AP potions it costs taken off
		Host.Run("call GachaBoxPopup OnClose");

		// The events of the sign-in's settings, each its tiers against the player's record, those to
		// claim first, the claimed last: the pay rush (25 paid, tier 1 claimed, tier 2 to claim)...
		Host.Run("click EBtn");
		string rush = HostFixture.WaitFor("label title: welfare_payrush", 10f);
		Assert.Equal(new[] { "25/20", "25/50", "25/5" }, Progress(rush));
		Assert.Single(rush.Split('\n').Where(line => line == "button m_Button"));
		Host.Run("call 2 OnClick_Claim");
		Assert.Contains("popup_collect_success", HostFixture.WaitFor("popup_collect_success", 5f));
		Assert.Equal(new[] { "61", "2" }, Values(HostFixture.Sent(mark, "/api/event/claim_topup_event_reward").Single(), "event_id", "reward_id"));
		// ...the spending (320 gems spent: two tiers to claim)...
		Host.Run("click FBtn");
		string spending = HostFixture.WaitFor("label title: welfare_spending", 10f);
		Assert.Equal(new[] { "320/100", "320/300", "320/1000" }, Progress(spending));
		Host.Run("call 1 OnClick_Claim");
		HostFixture.WaitFor("popup_collect_success", 5f);
		Assert.Equal(new[] { "62", "1" }, Values(HostFixture.Sent(mark, "/api/event/claim_spending_event_reward").Single(), "event_id", "reward_id"));
		// ...the single consumer (each pack bought at a tier's price: one to claim, one not bought, one at its limit).
		Host.Run("click GBtn");
		string single = HostFixture.WaitFor("label title: welfare_singleconsumer", 10f);
		Assert.Equal(new[] { "1/3", "0/2", "1/1" }, single.Split('\n').Where(line => line.StartsWith("label m_claimCountLabel: numberOfTries: ")).Select(line => line.Substring(line.LastIndexOf(' ') + 1)).ToArray());
		Host.Run("call 1 OnClick_Claim");
		HostFixture.WaitFor("popup_collect_success", 5f);
		Assert.Equal(new[] { "63", "1" }, Values(HostFixture.Sent(mark, "/api/event/claim_single_consumer_event_reward").Single(), "event_id", "reward_id"));

		// The growth pack (pack 35, not bought): its milestones against level 12, the reached one with
		// its button, which asks the player to buy first; buying it goes to billing and stays unpaid.
		Host.Run("click HBtn");
		string growth = HostFixture.WaitFor("label packPrice: currency9.99", 10f);
		Assert.Equal(new[] { "12/10", "12/20", "12/30" }, Progress(growth));
		Host.Run("click m_Button");
		Assert.Contains("label messageLabel: packageGrowBuy", HostFixture.WaitFor("packageGrowBuy", 5f));
		Host.Run("click UIAlert-Button-Confirm");
		Host.Run("call Welfare_GrowingPack OnClick_BuyPack");
		HostFixture.WaitFor("label messageLabel: purchaseSuccess", 10f);
		Assert.Equal(new[] { "35", "1" }, Values(HostFixture.Sent(mark, "/api/store/purchase_package").Single(), "id", "amount"));
		Host.Run("click UIAlert-Button-Confirm");
		// The period packs: today's free gift and the paid gem pack; the gift taken shows its rewards.
		Host.Run("click IBtn");
		string packs = HostFixture.WaitFor("label priceLabel: 2.99", 10f);
		Assert.Equal(new[] { "label priceLabel: 0", "button freeButton", "label priceLabel: 2.99", "button purchaseButton" }, packs.Split('\n').Where(line => line.StartsWith("label priceLabel") || line == "button freeButton" || line == "button purchaseButton").ToArray());
		Host.Run("call EventPackageBar(Clone)#1 onPurchaseButtonClick");
		HostFixture.WaitFor("label messageLabel: purchaseSuccess", 10f);
		Assert.Equal("41", HostFixture.Sent(mark, "/api/store/purchase_period_package").Single().Parameters["id"]);
		Host.Run("click UIAlert-Button-Confirm");
		Assert.Contains("label CommonAmountLabel: 1000\nlabel m_LabClose", HostFixture.WaitFor("claimAllPopupTitle", 10f));
		Host.Run("call MailClaimAllPopup OnClose");
		Assert.Empty(HostFixture.Sent(mark, "/api/iap/collect_transaction"));
	}

	[Fact]
	public void Event_wheel_shows_its_slots_and_costs_spins_once_ten_spins_lack_tokens()
	{
		host.MainPage();
		int mark = HostFixture.Mark();
		Host.Run("wait 2");  // the main page settles
		Host.Run("call pageMain OnClick_WheelPageBtn");
		// Wheel 3's eight slots, the player's tokens and coins, one spin 10 tokens, ten 90 (10% off).
		string wheel = HostFixture.WaitFor("label chipLabel: 25", 10f);
		Assert.Equal(new[] { "50", "5000", "2", "300", "1", "1000", "3", "2500" }, Amounts(wheel));
		Assert.Contains("label TenDrawCost: 90", wheel);
		Assert.Equal("0", HostFixture.Sent(mark, "/api/event/query_user_wheel_record").Single().Parameters["type"]);

		// One spin lands on slot 4 (300 gems), with the wheel coins it refunds; 15 tokens left.
		Host.Run("call WheelPage(Clone) DrawOnceClicked");
		string won = HostFixture.WaitFor("label TitleLabel: claimAllPopupTitle", 15f);
		Assert.Contains("label chipLabel: 15", won);
		Assert.Equal("300", Amounts(won).Last());
		Assert.Contains("label currencyLabel: 5", won);
		Assert.Equal(new[] { "3", "10", "0" }, Values(HostFixture.Sent(mark, "/api/event/spin_wheel").Single(), "id", "cost", "multi"));
		Host.Run("call GachaBoxPopup OnClose");
		Host.Run("wait 1");

		// Ten spins need 90 tokens: the game's own toast, then its token purchase; nothing sent.
		Host.Run("call WheelPage(Clone) DrawTenClicked");
		Assert.Contains("InsufficientToken", HostFixture.WaitFor("InsufficientToken", 5f));
		Assert.Contains("label m_LabelItemName: wheel_chip_title", HostFixture.WaitFor("wheel_chip_title", 5f));
		Host.Run("call MultiPurchasePopup OnBtnCancelClicked");
		Assert.Single(HostFixture.Sent(mark, "/api/event/spin_wheel"));
	}

	[Fact]
	public void Event_step_gacha_shows_the_players_step_summons_it_and_the_next_step_costs_more_gems()
	{
		host.MainPage();
		int mark = HostFixture.Mark();
		Host.Run("wait 2");  // the main page settles
		Host.Run("call pageMain OnClick_StepGaChaBtn");
		// Event 5, the player at step 2 of 3 (step_down_record): its cost, 120 gems.
		string page = HostFixture.WaitFor("label currencyLable: 120", 10f);
		Assert.Contains("label playerTicketQtyLable: 340", page);
		Assert.Equal("5", HostFixture.Sent(mark, "/api/gacha/step_down_record").Single().Parameters["event_id"]);

		Host.Run("call prefabPageStepGacha(Clone) OnClickSummon");
		Assert.Contains("label costLabel: [4E3D33]120[-]", HostFixture.WaitFor("button UIAlert-Button-Confirm", 5f));
		Host.Run("click UIAlert-Button-Confirm");
		// The draw's pet and fragments, the gems from the answer.
		string result = HostFixture.WaitFor("button confirmBtn", 15f);
		Assert.Equal(new[] { "5", "10" }, Amounts(result));
		Assert.Contains("label gems: 220", result);
		Assert.Equal(new[] { "5", "52", "[{\"asset_type\":1,\"asset_id\":\"0\",\"value\":120}]" },
			Values(HostFixture.Sent(mark, "/api/gacha/step_down_ga_cha_summon_pet").Single(), "event_id", "step_id", "asset_cost"));

		// Closed, the page moves to step 3 of the answer: 400 gems, more than are left.
		Host.Run("call GachaResultPage(Clone) OnConfirm");
		Assert.Contains("label playerTicketQtyLable: 220", HostFixture.WaitFor("label currencyLable: 400", 5f));
		Host.Run("call prefabPageStepGacha(Clone) OnClickSummon");
		Assert.Contains("GemNoEnoughTitle", HostFixture.WaitFor("GemNoEnoughTitle", 5f));
		Assert.Single(HostFixture.Sent(mark, "/api/gacha/step_down_ga_cha_summon_pet"));
	}

	[Fact]
	public void Event_step_gacha_with_every_round_used_shows_the_finished_page_with_its_last_steps_cost()
	{
		// The player past step 3 of the last round (3): the event is done for them.
		lock (GameServerStandIn.Meta) GameServerStandIn.Kept["api/gacha/step_down_record"] = JObject.Parse("{\"current_step\": 4, \"round\": 3}");
		try
		{
			host.MainPage();
			Host.Run("wait 2");  // the main page settles
			Host.Run("call pageMain OnClick_StepGaChaBtn");
			// The finished page shows the cost of the last step, gems: the player's.
			string page = HostFixture.WaitFor("label finishLable: StepGaCha_EventFinish_Button", 10f);
			Assert.Contains("label playerTicketQtyLable: 340", page);
		}
		finally
		{
			lock (GameServerStandIn.Meta) GameServerStandIn.Kept.Remove("api/gacha/step_down_record");
		}
	}

	[Fact]
	public void Event_shop_of_the_wheel_sells_for_wheel_coins_a_sold_out_good_gives_the_codes_toast()
	{
		host.MainPage();
		int mark = HostFixture.Mark();
		Host.Run("wait 2");  // the main page settles
		Host.Run("call pageMain OnClick_WheelPageBtn");
		HostFixture.WaitFor("label coinLabel: 40", 10f);
		// The wheel's shop: each good's price in wheel coins and what is left of its limit (the gems
		// were bought once, their limit).
		Host.Run("call WheelPage(Clone) OnShopPageClicked");
		string shop = HostFixture.WaitFor("label itemNameLabel: God essence", 10f);
		Assert.Contains("label pointLabel: 40", shop);
		Assert.Contains("label amountLabel: 3/3", shop);
		Assert.Contains("label pointLabel: [FFFFFF]30[-]", shop);
		Assert.Equal("3", HostFixture.Sent(mark, "/api/event/wheel_purchase_recrod").Single().Parameters["wheel_id"]);

		// Two AP potions for 15 coins each: 10 coins left, one of three, the essence now too dear.
		Host.Run("call WheelShopCell(Clone)#1 OnCellClick");
		HostFixture.WaitFor("label m_LabelItemName: AP potion", 5f);
		Host.Run("call MultiPurchasePopup OnBtnAddClicked");
		Host.Run("call MultiPurchasePopup OnBtnConfirmClicked");
		string bought = HostFixture.WaitFor("label amountLabel: 1/3", 10f);
		Assert.Contains("label pointLabel: 10\n", bought);
		Assert.Contains("label pointLabel: [EB1310]30[-]", bought);
		Assert.Equal(new[] { "3", "1", "2", "30" },
			Values(HostFixture.Sent(mark, "/api/event/wheel_shop_purchase").Single(), "wheel_id", "item_id", "amount", "cost"));

		// The gems are sold out: the game's own toast, nothing sent.
		Host.Run("wait 3");
		Host.Run("call WheelShopCell(Clone)#3 OnCellClick");
		Assert.Contains("sellout", HostFixture.WaitFor("sellout", 5f));
		Assert.Single(HostFixture.Sent(mark, "/api/event/wheel_shop_purchase"));
	}

	[Fact]
	public void Event_carnival_shows_its_coins_and_shop_sells_for_them_a_sold_out_good_gives_the_codes_toast()
	{
		host.MainPage();
		int mark = HostFixture.Mark();
		Host.Run("wait 2");  // the main page settles
		Host.Run("call pageMain OnClick_CarnivalBtn");
		string page = HostFixture.WaitFor("label title: Carnival\n", 10f);
		Assert.Contains("label currencyLabel: 120", page);
		Assert.Contains("label amountLabel: 4/5", page);  // a starred good: the AP potion, one of five bought

		// Its shop, by the goods' sort: the essence (sold out), the potion, the gems (dearer than the coins).
		Host.Run("call CarnivalMainPage(Clone) SwitchShopPage");
		string shop = HostFixture.WaitFor("label itemNameLabel: Gem_title", 10f);
		Assert.Contains("label amountLabel: [AF090F]0[-][4E3D33]/2[-]", shop);
		Assert.Contains("label pointLabel: [EB1310]500[-]", shop);
		Host.Run("call CarnivalShopItemCell(Clone)#2 OnCellClick");
		HostFixture.WaitFor("label m_LabelItemName: AP potion", 5f);
		Host.Run("call MultiPurchasePopup OnBtnAddClicked");
		Host.Run("call MultiPurchasePopup OnBtnConfirmClicked");
		string bought = HostFixture.WaitFor("label amountLabel: 2/5", 10f);
		Assert.Contains("label pointLabel: 80\n", bought);
		Assert.Equal(new[] { "31", "1", "2", "40" },
			Values(HostFixture.Sent(mark, "/api/event/carnival_store_purchase").Single(), "event_id", "gift_id", "amount", "cost"));

		// The essence is sold out: the game's own toast, nothing sent.
		Host.Run("wait 3");
		Host.Run("call CarnivalShopItemCell(Clone)#1 OnCellClick");
		Assert.Contains("sellout", HostFixture.WaitFor("sellout", 5f));
		Assert.Single(HostFixture.Sent(mark, "/api/event/carnival_store_purchase"));
	}

	[Fact]
	public void Event_carnival_quests_show_their_progress_by_state_and_one_done_is_claimed()
	{
		host.MainPage();
		int mark = HostFixture.Mark();
		Host.Run("wait 2");  // the main page settles
		Host.Run("call pageMain OnClick_CarnivalBtn");
		// Event 31's quests: the done one first with its claim, then those under way by id, the claimed one last.
		string page = HostFixture.WaitFor("label processLabel: 100/100", 10f);
		Assert.Equal(new[] { "3/3", "2/5", "1/3", "100/100" }, Process(page));
		Assert.Contains("label currencyLabel: 120", page);

		// Its 30 carnival coins claimed: the quest goes to the claimed ones, the coins from the answer.
		Host.Run("call CarnivalQuestCell(Clone)#1 Claim");
		string claimed = HostFixture.WaitFor("label currencyLabel: 150", 10f);
		Assert.Equal(new[] { "2/5", "1/3", "3/3", "100/100" }, Process(claimed));
		Assert.Equal("3101", HostFixture.Sent(mark, "/api/quest/claim_event_quest").Single().Parameters["quest_id"]);
	}

	[Fact]
	public void Event_subspace_shows_its_bosses_costs_a_locked_one_gives_the_codes_toast_a_ticket_unlocks_one()
	{
		host.MainPage();
		int mark = HostFixture.Mark();
		Host.Run("wait 2");  // the main page settles
		Host.Run("call pageMain OnClick_Subspace");
		string page = HostFixture.WaitFor("label title: SubspaceTitle\n", 10f);
		Assert.Equal("7", HostFixture.Sent(mark, "/api/subspace/subspace_user_boss_record").Single().Parameters["event_id"]);
		// The player's key, the hard and inferno bosses' costs (the normal one's fight goes on: no cost).
		Assert.Contains("label ticketQtyLabel: 1\n", page);
		Assert.Contains("label ticketQtyLabel: x2", page);
		Assert.Contains("label ticketQtyLabel: x3", page);
		Assert.DoesNotContain("label ticketQtyLabel: x1", page);
		Host.Run("call SubspaceGuidePopup OnClose");  // the guide of a first visit
		Host.Run("wait 1");  // its close plays out before the next popup

		// The hard boss waits for the normal one: the game's own toast.
		Host.Run("call hardBossCell OnClickLockBtn");
		Assert.Contains("SubspaceHardBossIsLock", HostFixture.WaitFor("SubspaceHardBossIsLock", 5f));

		// The normal boss for one key: unlocked, then its helpers are picked.
		Host.Run("call normalBossCell OnClickBossBtn");
		Assert.Contains("label costQtyLabel: x1", HostFixture.WaitFor("label difficultyLabel: NORMAL", 5f));
		Host.Run("call SubspaceBossPopup OnClickEnterBtn");
		HostFixture.WaitFor("label messageLabel: unlockMsg", 5f);
		Host.Run("click UIAlert-Button-Confirm");
		Assert.Contains("label lb_petName: Helper Aki", HostFixture.WaitFor("label title: chooseAlly", 10f));
		Assert.Equal("91011", HostFixture.Sent(mark, "/api/battle/unlock_battle").Single().Parameters["battle_id"]);
	}

	[Fact]
	public void Welfare_monthly_cards_show_the_owned_one_claimed_today_a_purchase_of_the_other_ends_unpaid()
	{
		host.MainPage();
		int mark = HostFixture.Mark();
		Host.Run("wait 2");  // the main page settles
		Host.Run("call pageMain OnClick_Welfare");
		HostFixture.WaitFor("label title: welfare_levelreward", 10f);
		Host.Run("click DBtn");
		string cards = HostFixture.WaitFor("label title: welfare_monthlycard", 10f);
		// The card owned (the sign-in's subscription record) was claimed today; the golden one is for sale.
		Assert.Contains("label getButtonLabel: claimedAlready", cards);
		Assert.Contains("label priceLabel: currency14.99", cards);
		Assert.Single(cards.Split('\n').Where(line => line == "button mothlyBuyButton"));

		Host.Run("call goldenMonthlyCard Purchase");
		// The transaction's creation gives the code's notice; the billing stand-in leaves it unpaid.
		Assert.Contains("label messageLabel: purchaseSuccess", HostFixture.WaitFor("label messageLabel: purchaseSuccess", 10f));
		Assert.Equal(new[] { "2", "1" }, Values(HostFixture.Sent(mark, "/api/store/purchase_subscribe").Single(), "id", "amount"));
		Host.Run("click UIAlert-Button-Confirm");
		Host.Run("wait 2");
		Assert.Empty(HostFixture.Sent(mark, "/api/iap/collect_transaction"));
		Assert.Empty(HostFixture.Sent(mark, "/api/store/get_subscription_record"));  // no record asked again: nothing bought

		// Its own background leaves with it (else it covers the next tab) and comes back with it.
		Welfare_MonthlyCard tab = UnityEngine.Object.FindObjectOfType<Welfare_MonthlyCard>();
		Host.Run("click EBtn");
		HostFixture.WaitFor("label title: welfare_payrush", 10f);
		Assert.False(tab.bgTex.activeSelf);
		Host.Run("click DBtn");
		HostFixture.WaitFor("label title: welfare_monthlycard", 10f);
		Assert.True(tab.bgTex.activeSelf);
	}

	static string[] Amounts(string screen)
	{
		return screen.Split('\n').Where(line => line.StartsWith("label CommonAmountLabel: ")).Select(line => line.Substring(25)).ToArray();
	}

	static string[] Process(string screen)
	{
		return screen.Split('\n').Where(line => line.StartsWith("label processLabel: ")).Select(line => line.Substring(20)).ToArray();
	}

	static string[] Progress(string screen)
	{
		return screen.Split('\n').Where(line => line.StartsWith("label m_ProgressLabel: ")).Select(line => line.Substring(23)).ToArray();
	}
}
