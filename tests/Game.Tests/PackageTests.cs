using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The mall's packages (the shop's package list and carousel, a package's detail from the main page's
// buttons), the main page's online reward button and the secret shop's button.
[Collection("Host")]
public class PackageTests : System.IDisposable
{
	readonly HostFixture host;

	public PackageTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	// The main page as the player opens it: no page left to restore by an earlier test's battle (the
	// arena's would open over it).
	void MainPage()
	{
		MainGameController.RunningGame.RestorePageActionEnd();
		host.MainPage();
	}

	static int Mark()
	{
		lock (GameServerStandIn.Requests)
			return GameServerStandIn.Requests.Count;
	}

	// The requests to that path since the mark.
	static GameServerStandIn.Request[] Sent(int mark, string path)
	{
		lock (GameServerStandIn.Requests)
			return GameServerStandIn.Requests.Skip(mark).Where(r => r.Path == path).ToArray();
	}

	// The screen's labels, in order.
	static string Labels(string screen)
	{
		return string.Concat(screen.Split('\n').Where(line => line.StartsWith("label ")).Select(line => line + "\n"));
	}

	static string[] Values(GameServerStandIn.Request request, params string[] keys)
	{
		return keys.Select(k => request.Parameters[k]).ToArray();
	}

	[Fact]
	public void Package_shop_lists_the_packages_for_sale_and_buys_one_for_gems()
	{
		MainPage();
		Host.Run("wait 2");
		// The shop's carousel: a banner each package for sale (two, so each shown twice, with arrows).
		Host.Run("call MainSceneController OnClick_PageShop");
		string shop = HostFixture.WaitFor("label nameLabel: Gold chest", 10f);
		Assert.Contains("label nameLabel: Starter pack\nlabel priceLabel: 4.99\n", shop);
		Assert.Contains("button leftArrow", shop);
		// The package shop lists them, and only them: the first purchase's and the growth pack left out.
		Host.Run("wait 2");
		Host.Run("call pageShop PackageShopOnClick");
		string list = HostFixture.WaitFor("label title: packageShop", 5f);
		Assert.EndsWith("label title: packageShop\nlabel nameLabel: Starter pack\nlabel priceLabel: 4.99\nlabel buyLimitLabel: purchaseLimitLeft\nlabel nameLabel: Gold chest\nlabel priceLabel: 100\nlabel buyLimitLabel: purchaseLimitLeft\n",
			Labels(list));

		// The gold chest for 100 gems: bought, its gold shown, the record asked again.
		int mark = Mark();
		Host.Run("call PackageBanner(Clone)#2 OnBannerClick");
		string bought = HostFixture.WaitFor("label CommonAmountLabel: 20000", 8f);
		Assert.Contains("label gems: 240", bought);
		Assert.Contains("label TitleLabel: claimAllPopupTitle", bought);
		Assert.Equal(new[] { "12", "1" }, Values(Sent(mark, "/api/store/purchase_package").Single(), "id", "amount"));
		Assert.Single(Sent(mark, "/api/store/get_user_package_record"));
		Host.Run("click UIAlert-Button-Confirm");
		Host.Run("call MailClaimAllPopup OnClose");
		Host.Run("wait 1");
	}

	[Fact]
	public void Package_detail_opens_after_the_sign_in_and_from_the_first_pay_and_first_purchase_buttons_money_stays_unpaid()
	{
		// The day's first main page (the last sign-in two days ago; the day's events not shown yet, as
		// after a new day's relogin): the sign-in, then the first purchase's package.
		MainGameController.RunningGame.playerInfo.lastSignIn = GameTime.Instance.ServerTime.Date.AddDays(-2);
		MainPageController.isOpenedLimitedEvent = false;
		MainPage();
		HostFixture.WaitFor("lb_day", 5f);
		Host.Run("wait 1");  // today's cells pop up first
		Host.Run("call DailySignInPopup OnClose");  // signs in first
		HostFixture.WaitFor("label gems: 390", 5f);
		Host.Run("wait 2");
		Host.Run("call DailySignInPopup OnClose");
		string first = HostFixture.WaitFor("label realMoneyPriceLabel: goToPurchase", 8f);
		Assert.Contains("label CommonAmountLabel: 100\nlabel realMoneyPriceLabel: goToPurchase\nlabel buyLimitLabel: purchaseLimitLeft\nlabel vipExpLabel: VIP EXP +10\n", Labels(first));
		Host.Run("call PackageDetailPopup OnClose");
		Host.Run("wait 2");

		// Package 11's detail from the first-pay button: its rewards, price and extras; bought with
		// money, the billing stand-in leaves it unpaid.
		int mark = Mark();
		Host.Run("click 3.First Pay");
		string detail = HostFixture.WaitFor("label extraValueLabel: x3", 5f);
		Assert.Contains("label CommonAmountLabel: 300\nlabel CommonAmountLabel: 50000\nlabel realMoneyPriceLabel: currency5\nlabel buyLimitLabel: purchaseLimitLeft\nlabel vipExpLabel: VIP EXP +50\nlabel oriCostLabel: oriCost\n", Labels(detail));
		var log = new List<string>();
		Application.LogCallback record = (condition, stackTrace, type) => log.Add(condition);
		Application.logMessageReceived += record;
		try
		{
			Host.Run("call PackageDetailPopup PurchasePackage");
			Host.Run("wait 4");
		}
		finally
		{
			Application.logMessageReceived -= record;
		}
		Assert.Contains("Payment Cancel", log);
		Assert.Equal(new[] { "11", "1" }, Values(Sent(mark, "/api/store/purchase_package").Single(), "id", "amount"));
		Assert.Empty(Sent(mark, "/api/iap/collect_transaction"));
		Host.Run("call PackageDetailPopup OnClose");
		Host.Run("wait 2");

		// The first purchase's button opens its package again.
		Host.Run("click 1.FirstPurchasePackage");
		Assert.Contains("label vipExpLabel: VIP EXP +10", HostFixture.WaitFor("label realMoneyPriceLabel: goToPurchase", 5f));
		Host.Run("call PackageDetailPopup OnClose");
		Host.Run("wait 1");
	}

	[Fact]
	public void Online_reward_button_shows_the_step_and_its_time_and_claims_it_moving_to_the_next_step_secret_shop_counts_down()
	{
		MainPage();
		int mark = Mark();
		// The open window of the first step (an hour from the progress's first read): its reward's
		// icon and the window's time left.
		string main = HostFixture.WaitFor("label LabelTime: 00:", 10f);
		Assert.Matches("label LabelTime: 00:[0-5][0-9]:[0-5][0-9]\n", main);
		Assert.NotEmpty(Sent(0, "/api/event/get_online_reward_status"));  // once a run: the manager keeps it
		Assert.Equal("9001002", GameObject.Find("OnlineRewardBtn/RewardIcon").GetComponent<RewardIconController>().rewardData.AssetId);
		// The secret shop's two hours left.
		Assert.StartsWith("01:5", GameObject.Find("6.SecretShop").GetComponentInChildren<UILabel>().text);

		// The claim: the answer's progress updates the status that the button holds (the next step's
		// window opens 2 s after it) and its item list gives the step's AP potion.
		OnlineEventStatus status = OnlineRewardManager.instance.GetOnlineRewardEventStatuByEventId("51");
		long start = status.startTime, next = status.nextStart;
		ItemData potions = MainGameController.RunningGame.playerInfo.itemDict["9001002"];
		int count = potions.ItemQTY;
		try
		{
			Host.Run("click OnlineRewardBtn");
			Host.Run("wait 9");
			Assert.Equal(new[] { "51", "1" }, Values(Sent(mark, "/api/event/claim_online_reward").Single(), "event_id", "step"));
			Assert.Equal(1, status.completedStep);
			Assert.Equal("4101001", GameObject.Find("OnlineRewardBtn/RewardIcon").GetComponent<RewardIconController>().rewardData.AssetId);
			Assert.Equal(4, MainGameController.RunningGame.playerInfo.itemDict["9001002"].ItemQTY);
		}
		finally
		{
			status.completedStep = 0;
			status.startTime = start;
			status.nextStart = next;
			potions.ItemQTY = count;
			MainGameController.RunningGame.playerInfo.itemDict["9001002"] = potions;
		}
	}
}
