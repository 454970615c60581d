using System.Linq;
using Xunit;

// The VIP benefits popup, the gem shop popup and the limited-time quests, each from its route as a
// player reaches it.
[Collection("Host")]
public class VipShopQuestTests : System.IDisposable
{
	readonly HostFixture host;

	public VipShopQuestTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	static int Mark()
	{
		lock (GameServerStandIn.Requests)
			return GameServerStandIn.Requests.Count;
	}

	static GameServerStandIn.Request[] Sent(int mark, string path)
	{
		lock (GameServerStandIn.Requests)
			return GameServerStandIn.Requests.Skip(mark).Where(r => r.Path == path).ToArray();
	}

	// The benefits popup: the player's tier (VIP 0) between its neighbours (VIP 1 both ways, of two
	// tiers), each with the benefits its progression setting gives, under the VIP bar; then closed.
	static void Benefits()
	{
		string popup = HostFixture.WaitFor("label preLabel: 1", 3f);
		Assert.Contains("label showVIPLevel: 1\nlabel benefitLabel: vipGemPurchaseRequirement\nlabel benefitLabel: getSweepTicket\n", popup);
		Assert.Contains("label showVIPLevel: 0\nlabel benefitLabel: progression_apPurchaseLimit\n", popup);
		Assert.Contains("label benefitLabel: progression_pvpResetLimit\nlabel benefitLabel: progression_secretShopRefresh\nlabel showVIPLevel: 0", popup);
		Assert.Contains("label nextLabel: 1\nbutton btn_preTeam\nbutton btn_nextTeam\nlabel playerVIPLevel: 0\n", popup);
		Host.Run("call ProgressionDetailPopup OnClose");
		Host.Run("wait 1");
		Assert.DoesNotContain("showVIPLevel", Host.Show());
	}

	[Fact]
	public void Vip_benefits_open_from_the_shop_bar_the_top_bar_and_the_profile()
	{
		host.MainPage();
		int mark = Mark();
		Host.Run("wait 2");
		Host.Run("call MainSceneController OnClick_PageShop");
		HostFixture.WaitFor("label gemRequirementLabel: /100", 5f);
		Host.Run("call progressionBar OnBenefitsButtonClick");
		Benefits();
		Host.Run("call MainSceneController OnClick_PageMain");
		Host.Run("wait 2");
		Host.Run("call navTopBar OnVIPButtonClick");
		Benefits();
		Host.Run("call MainSceneController ShowProfile");
		HostFixture.WaitFor("UID", 3f);
		Host.Run("call PlayerProfile(Clone)/info ShowProgressPopup");
		Benefits();
		Assert.Equal(3, Sent(mark, "/api/user/get_user_progression_record").Length);  // the shop's, the top bar's, the profile's
	}

	[Fact]
	public void Too_few_gems_offer_the_gem_shop_popup_whose_pack_ends_unpaid()
	{
		host.MainPage();
		Host.Run("wait 2");
		Host.Run("call MainSceneController OnClick_PageShop");
		HostFixture.WaitFor("button storeButton", 5f);
		Host.Run("call pageShop StoreOnClick");
		HostFixture.WaitFor("label itemNameLabel: Bronze chest", 5f);
		// The chest costs 400 gems, the player has 340: the game offers the gem shop.
		Host.Run("call StoreCell(Clone)#3 OnCellClick");
		Assert.Contains("label titleLabel: GemNoEnoughTitle", HostFixture.WaitFor("GemNoEnoughTitle", 3f));
		Host.Run("click UIAlert-Button-Confirm");
		string popup = HostFixture.WaitFor("label TitleLabel: gemShop", 3f);
		Assert.Contains("label priceLabel: currency5\nlabel firstPurchaseGemLabel: firstPurchaseGem\nlabel vipExpLabel: VIP EXP +50\n", popup);
		Assert.Contains("label priceLabel: currency20\nlabel firstPurchaseGemLabel: firstPurchaseGem\nlabel vipExpLabel: VIP EXP +200\nlabel TitleLabel: gemShop", popup);
		// A pack bought goes to the billing stand-in, which leaves it unpaid: nothing is collected.
		int mark = Mark();
		Host.Run("call GemPopupCell(Clone)#2 OnCellClick");
		Host.Run("wait 4");
		GameServerStandIn.Request bought = Sent(mark, "/api/store/purchase_gem").Single();
		Assert.Equal(new[] { "2", "1" }, new[] { "id", "amount" }.Select(k => bought.Parameters[k]));
		Assert.Empty(Sent(mark, "/api/iap/collect_transaction"));
		Assert.Equal(340, MainGameController.RunningGame.playerInfo.GemsAmount);
		Host.Run("call GemShopPopup OnClose");
		Host.Run("call MultiPurchasePopup OnBtnCancelClicked");
		Host.Run("wait 1");
		Assert.DoesNotContain("label TitleLabel: gemShop", Host.Show());
	}
}
