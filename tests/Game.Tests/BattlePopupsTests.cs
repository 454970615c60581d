using System.Linq;
using Xunit;

// The popups of a battle and its result: the rank up after a won battle and after a sweep (and
// the menus' rank up of an answer whose player data raises the rank), the helper's friend request,
// a pet's and an enemy's detail in battle and in the guild raid, and the tutorial battle's tip.
[Collection("Host")]
public class BattlePopupsTests : System.IDisposable
{
	readonly HostFixture host;

	public BattlePopupsTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	// The clock tower's daily Twilight gate (battle 97031) with Helper Ren, who is no friend: its
	// win (battle_end/97031) lifts the rank 12 to 13; the rank up, then Ren's friend request.
	[Fact]
	public void A_won_battle_that_raises_the_rank_shows_the_rank_up_then_offers_the_helpers_friendship()
	{
		host.MainPage();
		Host.Run("wait 3");
		HostFixture.EnterTwilightGateBattle();
		Host.Run("call StoryPlayer OnClick_Skip");
		HostFixture.WaitFor("label turnLabel: 2", 10f);
		Host.Run("call GameSystem OnClick_AutoBattle");

		// The exp bar runs through rank 12 into 13; the rank up shows the ranks.
		string rankUp = HostFixture.WaitFor("label newLevelLabel: 13", 60f);
		Assert.Contains("label addExpLabel: + 900", rankUp);
		Assert.Contains("label levelLabel: 13\nlabel _nextLevelExpLabel: 5700\n", rankUp);
		Assert.Contains("label oldLevelLabel: 12\nlabel newLevelLabel: 13\nlabel oldAPLabel: 60\nlabel newAPLabel: 60\n", rankUp);
		Host.Run("call RankUp(Clone) OnClose");
		string friend = HostFixture.WaitFor("label message: Send Helper Ren a friend request?", 5f);
		Assert.DoesNotContain("newLevelLabel", friend);
		Assert.Contains("label lb_level: 7", friend);  // Ren's leader
		Host.Run("call AddFDConfirmPopup(Clone) OnConfirm");
		Host.Run("wait 3");
		Assert.Equal("20002", HostFixture.LastSent("/api/friend/add_fd_request").Parameters["user_id"]);
		// The result page goes on to its confirm: back to the clock tower.
		Host.Run("call prefabResultPage(Clone) OnConfirmClicked");
		Assert.Contains("label title: clockTower", HostFixture.WaitFor("label title: clockTower", 30f));
	}

	// A sweep whose answer raises the rank: its player data ("me", rank 13) shows the menus' rank
	// up at once; the sweep's result follows, and closed it shows the rank up again.
	[Fact]
	public void A_sweep_that_raises_the_rank_shows_the_menus_rank_up_with_what_the_rank_gives()
	{
		host.MainPage();
		Host.Run("wait 3");
		Host.Run("call pageMain ClockTower_OnClick");
		HostFixture.WaitFor("label StageNameLabel: Starfall trial", 10f);
		Host.Run("call 2.Hourglass OnSelected");
		HostFixture.WaitFor("label NameLabel: Hourglass gate", 10f);
		Host.Run("call battle0 OnCellSelected");
		HostFixture.WaitFor("label needAPLabel: 8", 5f);
		Host.Run("call StageDetailPopup SweepButtonClick");
		Host.Run("call ExpeditionPopupPage SliderChange");
		HostFixture.WaitFor("label CurrentNumlabel: 01", 5f);
		Host.Run("call ExpeditionPopupPage StartSweep");
		string shown = HostFixture.WaitFor("label addExpLabel: + 900", 5f);
		const string gives = "label oldLevelLabel: 12\nlabel newLevelLabel: 13\nlabel oldAPLabel: 60\nlabel newAPLabel: 65\nlabel oldCurrentAPLabel: 60\nlabel newCurrentAPLabel: 65\nlabel oldFDLabel: 50\nlabel newFDLabel: 55\n";
		Assert.Contains(gives, shown);
		Assert.Contains("label rank: Lv.13", shown);
		Assert.Contains("label addCoinsLabel: + 210", shown);
		Assert.Equal("1", HostFixture.LastSent("/api/battle/battle_raid").Parameters["count"]);
		Host.Run("call MenuRankUp(Clone) OnClose");
		Host.Run("wait 1");
		Assert.DoesNotContain("newLevelLabel", Host.Show());
		Host.Run("call SweepResultPopup OnClose");
		Assert.Contains(gives, HostFixture.WaitFor("label newLevelLabel: 13", 5f));
		Host.Run("call MenuRankUp(Clone) OnClose");
	}

	// A long press in chapter 1's first battle (helper Aki): on a team icon, the pet's detail with
	// its skill; on an enemy, the enemy's; a touch on the board closes it and the battle goes on.
	[Fact]
	public void A_long_press_in_battle_shows_a_pets_and_an_enemys_detail_and_the_battle_goes_on()
	{
		host.StageBattle();
		Host.Run("wait 2");
		Host.Run("press 1002 1.5");  // the icon of pet 1002
		string pet = HostFixture.WaitFor("label NameLabel: Tide turtle", 2f);
		Assert.Contains("label NameLabel: Tide turtle\nlabel AttackLabel: 300\nlabel HPLabel: 2400\nlabel RHPLabel: 240\nlabel DefenseRateLabel: 0.00%\n", pet);
		Assert.Contains("label _name: Tidal wave", pet);
		Host.Run("call SkillAlert OnClick_Cancel");
		Host.Run("wait 1");
		Host.Run("press PetBody#6 1.5");  // the first wave's second enemy
		string enemy = HostFixture.WaitFor("label NameLabel: enemy_name_102", 2f);
		Assert.Contains("label NameLabel: enemy_name_102\nlabel AttackLabel: 33\nlabel HPLabel: 457\nlabel RHPLabel: 0\n", enemy);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<CoreGameSystem>());
		Host.Run("drag 0,0 0,1");
		Host.Run("wait 1");
		Assert.DoesNotContain("NameLabel: enemy_name_102", Host.Show());
		Host.Run("call GameSystem OnClick_AutoBattle");
		Assert.Contains("label addCoinsLabel: + 420", HostFixture.WaitFor("label CommonAmountLabel: 5", 90f));
		Host.Run("wait 3");
		Host.Run("call prefabResultPage(Clone) OnConfirmClicked");
		HostFixture.WaitFor("label playerName:", 30f);
	}

	// The guild raid's tower (a guild member): a long press on the boss floor's enemy shows its
	// detail (PetBattleDetailMenuPopup).
	[Fact]
	public void A_long_press_on_the_guild_raids_enemy_shows_its_detail()
	{
		HostFixture.MakeGuildMember();
		try
		{
			host.GuildMemberPage();
			Host.Run("call prefabGuild(Clone) OnGuildBossClicked");
			HostFixture.WaitFor("label battleAmountLabel: 2", 10f);
			Host.Run("press PetBody 1.5");
			string detail = HostFixture.WaitFor("label NameLabel: enemy_name_103", 2f);
			Assert.Contains("label NameLabel: enemy_name_103\nlabel AttackLabel: 313\nlabel HPLabel: 6400\nlabel RHPLabel: 0\n", detail);
			Host.Run("call PagesManager OnBackButtonTapped");
			HostFixture.WaitFor("label _nameLabel: Star Forge", 5f);
		}
		finally
		{
			lock (GameServerStandIn.Meta) GameServerStandIn.Me.RemoveAll();
		}
	}
}
