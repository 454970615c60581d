using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

// The spirit shop (pets' and gods') and a god's star up, from the main page as the player reaches them.
[Collection("Host")]
public class SpiritShopGodStarTests : System.IDisposable
{
	readonly HostFixture host;

	public SpiritShopGodStarTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	[Fact]
	public void The_spirit_shop_lists_its_goods_sells_one_refuses_a_dear_one_and_switches_to_the_gods()
	{
		host.MainPage();
		int mark = HostFixture.Mark();
		Host.Run("wait 3");
		Host.Run("call MainSceneController OnClick_PageTeam");
		Host.Run("wait 2");
		Host.Run("call pageTeam OnClick_SpiritShop");
		HostFixture.WaitFor("label pointLabel: 150", 5f);
		Host.Run("click tabShop");
		// The goods by their sort: the leaf sprite's spirit (2 of 3 left), the AP potion (no limit),
		// the fire crystal at 200, more than the player's 150 points (red).
		string shop = HostFixture.WaitFor("label itemNameLabel: Fire crystal", 5f);
		Assert.Contains("label itemNameLabel: PetFragment_title\nlabel CommonAmountLabel: 5\nlabel pointLabel: [FFFFFF]50[-]\nlabel amountLabel: 2/3\nlabel itemNameLabel: AP potion\nlabel CommonAmountLabel: 1\nlabel pointLabel: [FFFFFF]30[-]\nlabel itemNameLabel: Fire crystal\nlabel CommonAmountLabel: 2\nlabel pointLabel: [EB1310]200[-]\nlabel amountLabel: 5/5\n", shop);
		Assert.Single(HostFixture.Sent(mark, "/api/store/get_spirit_shop_data"));

		// The spirit bought: the answer's points (100) and the good counted (1 of 3 left).
		Host.Run("call SpiritShopCell(Clone)#1 OnCellClick");
		HostFixture.WaitFor("button m_BtnConfirm", 3f);
		Host.Run("click m_BtnConfirm");
		string bought = HostFixture.WaitFor("label pointLabel: 100", 5f);
		Assert.Contains("label pointLabel: [FFFFFF]50[-]\nlabel amountLabel: 1/3\n", bought);
		var purchase = Assert.Single(HostFixture.Sent(mark, "/api/store/spirit_shop_purchase_gift"));
		Assert.Equal(("1", "1"), (purchase.Parameters["gift_id"], purchase.Parameters["amount"]));

		// The crystal, dearer than the points: the dialog's price red, its confirm off; nothing sent.
		Host.Run("wait 2");
		Host.Run("call SpiritShopCell(Clone)#3 OnCellClick");
		string dear = HostFixture.WaitFor("label m_LabelPrice:", 3f);
		Assert.Contains("button m_BtnConfirm (disabled)", dear);
		Assert.Contains("label m_LabelPrice: [EB1310]200[-]\nlabel currencyLabel: 100\n", dear);
		Host.Run("click m_BtnConfirm");
		Host.Run("wait 1");
		Assert.Single(HostFixture.Sent(mark, "/api/store/spirit_shop_purchase_gift"));
		Host.Run("click m_BtnCancel");

		// The title bar's switch: the gods' shop and points (none: every good red).
		Host.Run("call navTitleBar OnClick_LeftBtn");
		string gods = HostFixture.WaitFor("label itemNameLabel: God essence", 5f);
		Assert.Contains("label itemNameLabel: GodFragment_title\nlabel CommonAmountLabel: 5\nlabel pointLabel: [EB1310]40[-]\nlabel amountLabel: 4/4\nlabel itemNameLabel: God essence\nlabel CommonAmountLabel: 1\nlabel pointLabel: [EB1310]20[-]\n", gods);
		Assert.Contains("label pointLabel: 0\n", gods);
		Assert.Single(HostFixture.Sent(mark, "/api/store/get_god_spirit_shop_data"));
	}

	[Fact]
	public void A_god_with_enough_spirit_stars_up_then_lacks_spirit_for_the_next()
	{
		// The server keeps the player of god_spirit.json: the god with 25 spirit and its skills.
		JObject state = JObject.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "GameServer", "data", "state", "god_spirit.json")));
		JToken before;
		lock (GameServerStandIn.Meta)
		{
			before = GameServerStandIn.Kept["api/user/init_game"]?.DeepClone();
			GameServerStandIn.Kept["api/user/init_game"] = state["kept"]["api/user/init_game"].DeepClone();
		}
		try
		{
			host.MainPage();
			int mark = HostFixture.Mark();
			Host.Run("wait 3");
			Host.Run("call MainSceneController OnClick_PageTeam");
			Host.Run("wait 2");
			Host.Run("call pageTeam OnClick_God");
			HostFixture.WaitFor("label lb_starSoul: 25/20", 5f);
			Host.Run("wait 1");
			Host.Run("call GodBanner(Clone)#1 onClicked");
			Assert.Contains("label fragment: 25 / 20", HostFixture.WaitFor("label lvCur: 5", 5f));

			// Star 2 from the answer: its level cap (30), the spirit left of the next star's 30, and
			// the popup of its skills a level up.
			Host.Run("call prefabGodDetail(Clone) OnClick_StarUp");
			string up = HostFixture.WaitFor("label TitleLabel: limitBreak", 6f);
			Assert.Contains("label lvMax: 30\nlabel fragment: 5 / 30\n", up);
			Assert.Contains("label nameLabel: Sun flare\nlabel beforeLevelLabel: 2\nlabel currentLevelLabel: 3\n", up);
			Assert.Contains("label nameLabel: Sun's grace\nlabel beforeLevelLabel: 2\nlabel currentLevelLabel: 3\n", up);
			var star = Assert.Single(HostFixture.Sent(mark, "/api/pet/god_star_up"));
			Assert.Equal(("2001", "10001", "1"), (star.Parameters["pet_god_id"], star.Parameters["user_id"], star.Parameters["pet_god_star"]));

			// 5 of 30: where the spirit is found, nothing sent.
			Host.Run("call PetLimitBreakResultPopup OnClose");
			Host.Run("wait 1");
			Host.Run("call prefabGodDetail(Clone) OnClick_StarUp");
			Assert.Contains("label rewardName: Sun goddess", HostFixture.WaitFor("label rewardName:", 3f));
			Host.Run("wait 1");
			Assert.Single(HostFixture.Sent(mark, "/api/pet/god_star_up"));
		}
		finally
		{
			lock (GameServerStandIn.Meta)
			{
				if (before == null) GameServerStandIn.Kept.Remove("api/user/init_game");
				else GameServerStandIn.Kept["api/user/init_game"] = before;
			}
		}
	}
}
