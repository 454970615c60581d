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
		int mark = HostFixture.Mark();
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
		Assert.Equal(3, HostFixture.Sent(mark, "/api/user/get_user_progression_record").Length);  // the shop's, the top bar's, the profile's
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
		int mark = HostFixture.Mark();
		Host.Run("call GemPopupCell(Clone)#2 OnCellClick");
		Host.Run("wait 4");
		GameServerStandIn.Request bought = HostFixture.Sent(mark, "/api/store/purchase_gem").Single();
		Assert.Equal(new[] { "2", "1" }, new[] { "id", "amount" }.Select(k => bought.Parameters[k]));
		Assert.Empty(HostFixture.Sent(mark, "/api/iap/collect_transaction"));
		Assert.Equal(340, MainGameController.RunningGame.playerInfo.GemsAmount);
		Host.Run("call GemShopPopup OnClose");
		Host.Run("call MultiPurchasePopup OnBtnCancelClicked");
		Host.Run("wait 1");
		Assert.DoesNotContain("label TitleLabel: gemShop", Host.Show());
	}

	[Fact]
	public void Limited_time_quests_open_from_their_button_and_one_is_claimed()
	{
		host.MainPage();
		for (int i = 0; i < 40 && (Utility.IsLoading || MainPageController.instance == null); i++) Host.Run("wait 0.5");
		Host.Run("wait 1");
		// The event's button (top left) with its badge (a quest is done) and the event's time left.
		NotificationObject badge = UnityEngine.GameObject.Find("8.LimitedTimeQuest").GetComponent<NotificationObject>();
		Assert.True(badge.notificationObject.activeSelf);
		Assert.Matches(@"^\d+:\d\d:\d\d:\d\d$", badge.remainTimeLabel.text);
		int mark = HostFixture.Mark();
		Host.Run("click 8.LimitedTimeQuest");
		string page = HostFixture.WaitFor("label m_Description: Win 10 story battles this week", 4f);
		Assert.Contains("label title: LimitedTimeQuest", page);
		// Claimable first: the summons done (2/2, 40 gems) with its claim button, then the battles (4/10).
		Assert.Contains("label m_Description: Summon 2 pets this week\nlabel m_RewardTitle: reward: \nbutton m_Button\nlabel m_UILabel: claimReward\nlabel m_ProgressLabel: 2/2\nlabel CommonAmountLabel: 40\n", page);
		Assert.Contains("label m_ProgressLabel: 4/10\nlabel CommonAmountLabel: 5000\n", page);
		Host.Run("call SevenDayQuestCell_v2(Clone)#1 OnClaimRewardClick");
		string claimed = HostFixture.WaitFor("label TitleLabel: claimAllPopupTitle", 4f);
		Assert.Contains("label gems: 380", claimed);
		Assert.Contains("label CommonAmountLabel: 40\nlabel m_LabClose: close", claimed);
		Assert.Equal("5101", HostFixture.Sent(mark, "/api/quest/claim_event_quest").Single().Parameters["quest_id"]);
		Host.Run("call GachaBoxPopup OnClose");
	}
}
