using System.Linq;
using Xunit;

// Gods, from the main page as the player reaches them: a god's level up, and the way back to the list.
[Collection("Host")]
public class GodsTests : System.IDisposable
{
	readonly HostFixture host;

	public GodsTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	[Fact]
	public void The_god_levels_up_with_its_nodes_materials_and_then_lacks_them()
	{
		host.MainPage();
		int before = HostFixture.Sent(0, "/api/pet/god_level_up").Length;
		Host.Run("wait 3");
		Host.Run("call MainSceneController OnClick_PageTeam");
		Host.Run("wait 2");
		Host.Run("call pageTeam OnClick_God");
		HostFixture.WaitFor("label lb_name: Sun goddess", 5f);
		Host.Run("wait 1");  // the list shows before the page ends its opening (its preload layer's lock)
		Host.Run("call GodBanner(Clone)#1 onClicked");
		// The detail shows the god's own labels and buttons, none of a battle's (the Pet the detail adds
		// at run time starts with its fields empty).
		Assert.DoesNotContain("btnPause", HostFixture.WaitFor("label lvCur: 5", 5f));
		Host.Run("call prefabGodDetail(Clone) OnClick_Levelup");
		// The next node (level 6) of the first area asks 2 god essences (the settings' material
		// type 1); the player holds 5.
		string page = HostFixture.WaitFor("label lb_godLevel: 5", 5f);
		Assert.Contains("label lb_level: 6\nlabel pointDetailTitle: god_levelup_items\nlabel lb_confirmButton: god_levelup_btn\nlabel lb_godLevel: 5\nlabel lb_godMaxLevel: /20\n", page);
		Assert.Contains("label lb_QTY: [01DF3A]5[-][735D3F]/2[-]\n", page);
		// The page asks for the area's battle (its tenth node).
		Assert.Equal("20011", HostFixture.Sent(0, "/api/battle/get_battle_obj").Last().Parameters["battle_id"]);

		Host.Run("call GodLevelUpPage(Clone) onConfirmClicked");
		// The answer: level 6, 3 essences left; the next node (level 7) asks 4.
		page = HostFixture.WaitFor("label lb_godLevel: 6", 5f);
		Assert.Contains("label lb_level: 7\n", page);
		Assert.Contains("label lb_QTY: [FF0000]3[-][735D3F]/4[-]\n", page);
		GameServerStandIn.Request levelUp = HostFixture.Sent(0, "/api/pet/god_level_up").Skip(before).Single();
		Assert.Equal("2001", levelUp.Parameters["pet_god_id"]);
		Assert.Equal("10001", levelUp.Parameters["user_id"]);
		Assert.Equal("5", levelUp.Parameters["pet_god_level"]);

		// Too few essences: the page's own message, nothing sent.
		Host.Run("call GodLevelUpPage(Clone) onConfirmClicked");
		Assert.Contains("label titleLabel: God_levelUp_Material_not_enough_title\nlabel messageLabel: God_levelUp_Material_not_enough_message\n", HostFixture.WaitFor("God_levelUp_Material_not_enough", 3f));
		Host.Run("wait 1");
		Assert.Single(HostFixture.Sent(0, "/api/pet/god_level_up").Skip(before));
		Host.Run("click UIAlert-Button-Confirm");

		// Back to the detail, then back to the god list: its banners again (the god at its new
		// level), none of the detail's labels, no sort label (the list hides the sort button).
		Host.Run("call PagesManager OnBackButtonTapped");
		HostFixture.WaitFor("label lvCur: 6", 5f);
		Host.Run("call PagesManager OnBackButtonTapped");
		string list = HostFixture.WaitForMatch("^(?![\\s\\S]*lvCur)[\\s\\S]*label title: god_backpack\n(.*\n)*label lb_starSoul: 0/30\n", 5f);
		Assert.Contains("label lb_name: Sun goddess\nlabel lb_starSoul: 0/20\nlabel lb_level: 6\nlabel lb_levelMax: 20\nlabel lb_name: Moon god\n", list);
		Assert.DoesNotContain("lvCur", list);
		Assert.DoesNotContain("btnLabel", list);
	}
}
