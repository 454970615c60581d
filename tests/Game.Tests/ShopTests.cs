using System.Linq;
using Xunit;

// Summon, shops, events and welfare, each from the main page as a player reaches it.
[Collection("Host")]
public class ShopTests
{
	readonly HostFixture host;

	public ShopTests(HostFixture host)
	{
		this.host = host;
	}

	static int Mark()
	{
		lock (GameServerStandIn.Requests)
		{
			return GameServerStandIn.Requests.Count;
		}
	}

	// The requests to that path since the mark.
	static GameServerStandIn.Request[] Sent(int mark, string path)
	{
		lock (GameServerStandIn.Requests)
		{
			return GameServerStandIn.Requests.Skip(mark).Where(r => r.Path == path).ToArray();
		}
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
		int mark = Mark();
		Host.Run("wait 2");  // the main page settles
		Host.Run("call MainSceneController OnClick_PageSummon");
		string page = HostFixture.WaitFor("label m_CostLabel: x270", 10f);
		Assert.Contains("label gems: 340", page);

		// The free draw goes at once; its pet is shown, then the result.
		Host.Run("call pageSummon OnBtnSingleDrawClicked");
		Reveal("Leaf sprite");
		HostFixture.WaitFor("button confirmBtn", 10f);
		Host.Run("call SummonResultController(Clone) OnConfirm");
		// The free draw is used: its countdown shows and a single draw costs 30 gems.
		string used = HostFixture.WaitFor("label m_FreeDrawCountDown", 10f);
		Assert.Contains("label m_CostLabel: x30", used);
		Assert.True(MainGameController.RunningGame.playerInfo.PetList.ContainsKey("P5"));

		// Ten draws for 270 gems after the confirmation: the pets are revealed, the fragments listed.
		Host.Run("call pageSummon OnBtnMultiDrawClicked");
		Assert.Contains("label costLabel: [4E3D33]270[-]", HostFixture.WaitFor("button UIAlert-Button-Confirm", 5f));
		Host.Run("click UIAlert-Button-Confirm");
		Reveal("Flame fox");
		Reveal("Tide turtle");
		Reveal("Leaf sprite");
		string result = HostFixture.WaitFor("button confirmBtn", 10f);
		Assert.Contains("label gems: 70", result);
		Assert.Contains("label CommonAmountLabel: 20", result);
		Assert.Equal(7, result.Split('\n').Count(line => line.StartsWith("label CommonAmountLabel:")));
		Assert.True(new[] { "P6", "P7", "P8" }.All(MainGameController.RunningGame.playerInfo.PetList.ContainsKey));
		Host.Run("call SummonResultController(Clone) OnConfirm");
		Host.Run("wait 3");

		// Another ten draws cost more gems than are left: the game's own message, nothing sent.
		Host.Run("call pageSummon OnBtnMultiDrawClicked");
		Assert.Contains("label titleLabel: GemNoEnoughTitle", HostFixture.WaitFor("GemNoEnoughTitle", 5f));
		Host.Run("click UIAlert-Button-Cancel");

		GameServerStandIn.Request[] summons = Sent(mark, "/api/gacha/summon_pet");
		Assert.Equal(2, summons.Length);
		Assert.Equal(new[] { "once", "1", "2" }, new[] { "type", "id", "cost_type" }.Select(k => summons[0].Parameters[k]));
		Assert.Equal(new[] { "ten", "1", "0" }, new[] { "type", "id", "cost_type" }.Select(k => summons[1].Parameters[k]));
	}
}
