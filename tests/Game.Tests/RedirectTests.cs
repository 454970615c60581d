using System.Linq;
using Xunit;

// Where a reward is found (RedirectPopup): the sources of get_rederict_data's item_source (asked at
// login), a cell each, laid out in the code's order (summon, shops, battles) without the closed
// ones; a cell's click takes the player there.
[Collection("Host")]
public class RedirectTests : System.IDisposable
{
	readonly HostFixture host;

	public RedirectTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	// The popup's cells as its grid lays them out (their names are the code's sort keys).
	static string[] Cells()
	{
		return UnityEngine.Object.FindObjectsOfType<RedirectCell>()
			.OrderBy(cell => -cell.transform.localPosition.y).ThenBy(cell => cell.transform.localPosition.x)
			.Select(cell => cell.name).ToArray();
	}

	static int Count(string path)
	{
		lock (GameServerStandIn.Requests)
			return GameServerStandIn.Requests.Count(r => r.Path == path);
	}

	[Fact]
	public void A_bag_materials_sources_are_listed_and_a_battles_cell_opens_its_stage_detail()
	{
		lock (GameServerStandIn.Requests)
			Assert.Contains(GameServerStandIn.Requests, r => r.Path == "/api/system/get_rederict_data" && r.Parameters["sver"] == "0");
		host.MainPage();
		Host.Run("call MainSceneController OnClick_PageBag");
		HostFixture.WaitFor("label lb_QTY: 3", 5f);
		Host.Run("click tabMaterials");
		Host.Run("wait 1");
		Host.Run("call MaterialIcon(Clone)#1 iconClicked");
		string popup = HostFixture.WaitFor("label rewardName: Fire crystal", 3f);
		Assert.Contains("label rewardName: Fire crystal\nlabel rewardQuantity: 12\n", popup);
		// The event shop, the package shop, the clock tower's Hourglass gate, the story's battle 1-2.
		Assert.Equal(new[] { "[B]", "[C]", "[KN]998000300098031", "[N]01000200001002" }, Cells());
		Assert.Contains("button [KN]998000300098031\nlabel lb_chapterName: clockTower\nlabel lb_battleName: Hourglass gate\n", popup);
		Assert.Contains("button [N]01000200001002\nlabel lb_chapterName: chapter_1 1-2\nlabel lb_battleName: battle_1002\n", popup);
		Assert.Contains("button [B]\nlabel lb_chapterName: redirect_event_shop\n", popup);
		Assert.Contains("button [C]\nlabel lb_chapterName: redirect_package_shop\n", popup);

		// The gate's cell asks its chapter and opens the battle's stage detail.
		int asked = Count("/api/battle/chapter/998");
		Host.Run("click [KN]998000300098031");
		string detail = HostFixture.WaitFor("label nameLabel: Hourglass gate", 5f);
		Assert.Contains("label nameLabel: Hourglass gate\nlabel completeLimitLabel: ∞\nlabel needAPLabel: 8\n", detail);
		Assert.Equal(asked + 1, Count("/api/battle/chapter/998"));
		Host.Run("call StageDetailPopup CloseButtonClick");
		Host.Run("call ItemRedirectPopup OnClose");
		Host.Run("wait 1");

		// A currency that the currency settings lack opens its popup, its name blank.
		Utility.ShowAssetRedirect(RewardType.GameCurrency, "summer_coin");
		Host.Run("wait 1");
		Assert.True(RedirectPopup.instance.gameObject.activeInHierarchy);
		Assert.Equal(string.Empty, RedirectPopup.instance.rewardName.text);
		Host.Run("call ItemRedirectPopup OnClose");
		Host.Run("wait 1");
	}

	[Fact]
	public void A_pet_short_of_spirit_lists_its_open_sources_and_the_summon_cell_opens_the_summon_page()
	{
		// The leaf sprite at star 1 with 5 spirit (as its limit break leaves it), 10 asked.
		var pets = MainGameController.RunningGame.playerInfo.PetList;
		foreach (string serial in pets.Keys.Where(serial => serial != "1" && serial != "2" && serial != "3").ToList())
			pets.Remove(serial);
		string file = System.IO.Path.Combine(System.AppContext.BaseDirectory, "GameServer", "data", "api", "user", "init_game.json");
		SimpleJSON.JSONNode leaf = SimpleJSON.JSON.Parse(System.IO.File.ReadAllText(file))["response"]["pet_list_v2"][2];
		leaf["star_spirit"] = "5";
		pets["3"].setupData(leaf);
		host.MainPage();
		Host.Run("wait 3");
		Host.Run("call MainSceneController OnClick_PageTeam");
		Host.Run("wait 2");
		Host.Run("call pageTeam OnClick_Summon");
		HostFixture.WaitFor("label lb_level: 8", 5f);
		Host.Run("call PetIcon(Clone)#3 iconClicked");
		Assert.Contains("label fragmentCount: 5/10", HostFixture.WaitFor("label title: Leaf sprite", 5f));
		int sent = Count("/api/pet/pet_star_up");
		Host.Run("call prefabPetDetail(Clone) OnClick_StarUp");
		string popup = HostFixture.WaitFor("label rewardName: Leaf sprite", 3f);
		Assert.Equal(sent, Count("/api/pet/pet_star_up"));
		// Summon, the package shop, the story's battles 1-1 and 1-2; the death match shop (a closed
		// system) and battle 1-3 (its battle before not won) are dropped.
		Assert.Equal(new[] { "[A]", "[C]", "[N]01000100001001", "[N]01000200001002" }, Cells());
		Assert.Contains("button [A]\nlabel lb_chapterName: redirect_summon\nlabel lb_battleName: redirect_summon_desc\n", popup);
		Assert.DoesNotContain("redirect_death_match_shop", popup);
		Assert.DoesNotContain("battle_1003", popup);

		Host.Run("click [A]");
		Assert.Contains("label m_CostLabel: x270", HostFixture.WaitFor("label title: summon", 5f));
		Host.Run("call MainSceneController OnClick_PageMain");
		Host.Run("wait 1");
		pets["3"].setupData(SimpleJSON.JSON.Parse(System.IO.File.ReadAllText(file))["response"]["pet_list_v2"][2]);
	}
}
