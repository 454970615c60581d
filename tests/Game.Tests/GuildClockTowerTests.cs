/*
 * Plays the game through the shared host: Host.Run sends it text commands such as call, click,
 * type and wait, and HostFixture.WaitFor takes a text to wait for and a time limit, then returns
 * the screen as lines like "label Name: text", which the asserts search. Requests the game made
 * are checked in one of two ways: with HostFixture.Sent, by endpoint and a parameter's value or
 * counted from a HostFixture.Mark, or by scanning GameServerStandIn.Requests under its lock. xUnit
 * gives every test a new instance with the Host collection's HostFixture.
 */
using System.Linq;
using Xunit;

// The guild's icon pick and building upgrade, the clock tower from a mission, its event stage's
// shop and its locked stage's unlock, and the co-op boss that a battle triggers: each from the main
// page through the host.
[Collection("Host")]
public class GuildClockTowerTests : System.IDisposable
{
	readonly HostFixture host;

	public GuildClockTowerTests(HostFixture host)
	{
		this.host = host;
	}

	/// <summary>
	/// xUnit calls this after each test on that test's own instance, so the exception check runs
	/// once after every test.
	/// </summary>
	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	[Fact]
	public void A_new_guild_takes_the_picked_icon_and_its_lobby_is_upgraded_from_its_buildings()
	{
		host.MainPage();
		Host.Run("wait 4");
		Host.Run("call MainSceneController OnClick_PageGuild");
		HostFixture.WaitFor("label _gemCostLabel: 200", 5f);
		// The picker lists pre_create_guild's icons; a pick closes it and goes into create_guild.
		Host.Run("call _createGuildPage OnChangeIconBtnClicked");
		string icons = HostFixture.WaitFor("label TitleLabel: 選擇公會頭像", 3f);
		Assert.Contains("button 1\nbutton 2\nlabel TitleLabel: 選擇公會頭像", icons);
		// The path picks child 2 of the popup's grid, the second listed icon, so icon_id 2 is what
		// create_guild must carry.
		Host.Run("click GuildIconSelectionPopupPage(Clone)/_gridList/2");
		Host.Run("wait 1");
		// Show returns the current screen text; the title's absence shows the pick closed the
		// picker.
		Assert.DoesNotContain("選擇公會頭像", Host.Show());
		Host.Run("type _inputField Star Forge");
		Host.Run("call _createGuildPage OnCreateGuild");
		HostFixture.WaitFor("label _nameLabel: Star Forge", 8f);
		// Sent, as called here, answers whether a guild/create_guild request carried icon_id equal
		// to 2.
		Assert.True(HostFixture.Sent("guild/create_guild", "icon_id", "2"));

		// The lobby (Lv. 2, its exp past the next level's) opens its upgrade popup, whose upgrade opens the
		// level-up popup (its tickets are enough): the level-up is sent and the lobby is Lv. 3.
		Host.Run("call GuildPanel(Clone) OnGuildBuildingClicked");
		HostFixture.WaitFor("label NameLabel: Forge", 5f);
		Host.Run("call GuildBuildingCell(Clone) OnCellClicked");
		string upgrade = HostFixture.WaitFor("label lb_Title: guildBuildingUpgrade", 3f);
		Assert.Contains("label lb_qualityBtn: upgrade\nlabel lb_close: close\nlabel NameLabel: Lobby\nlabel DescriptionLabel: [FFCC00FF]guild lobby[-][FFFCDCFF] + 1[-]\nlabel LevelLabel: Lv. 2\nlabel ExpLabel: 98 / 44\n", upgrade);
		Host.Run("call GuildBuildingUpgradePage btn_confirmClicked");
		Assert.Contains("label lb_RequestAmount: guild_building_require", HostFixture.WaitFor("lb_RequestAmount", 3f));
		Host.Run("call GuildBuildingLevelUpPage ButtonOnClick");
		// The wait is for the quality button's label to change from upgrade, asserted above, to
		// donate.
		string upgraded = HostFixture.WaitFor("label lb_qualityBtn: donate", 4f);
		// The lobby had 98 exp; the 44 that Lv. 2 needed are used, which leaves 54 toward Lv. 3's
		// 67, and the description's bonus goes from + 1 to + 2.
		Assert.Contains("label NameLabel: Lobby\nlabel DescriptionLabel: [FFCC00FF]guild lobby[-][FFFCDCFF] + 2[-]\nlabel LevelLabel: Lv. 3\nlabel ExpLabel: 54 / 67\n", upgraded);
		Assert.True(HostFixture.Sent("guild/guild_building_level_up", "building_id", "1"));
		// level carries the lobby's level before the level-up, 2, not the 3 it reaches.
		Assert.True(HostFixture.Sent("guild/guild_building_level_up", "level", "2"));
		Host.Run("call GuildBuildingUpgradePage OnClose");
		Host.Run("wait 1");
	}

	[Fact]
	public void A_clock_tower_missions_goto_opens_the_clock_towers_daily_stages()
	{
		host.MainPage();
		Host.Run("wait 4");
		Host.Run("call pageMain OnRewardClick");
		HostFixture.WaitFor("button tabAchievements", 4f);
		Host.Run("click tabAchievements");
		string missions = HostFixture.WaitFor("label m_Description: Clear 3 daily tower stages", 4f);
		// One of the three stages already counts as cleared before the goto.
		Assert.Contains("label m_ProgressLabel: 1/3", missions);
		// Its goto (game system 22, the clock tower; sub-system 2, its daily tab).
		Host.Run("call QuestElement(Clone)#3 Redirect");
		string tower = HostFixture.WaitFor("label StageNameLabel: Twilight", 4f);
		Assert.Contains("label title: clockTower", tower);
		Assert.Contains("label StageNameLabel: Gold cavern\nlabel StageNameLabel: Experience garden\n", tower);
		lock (GameServerStandIn.Requests)
			Assert.Contains(GameServerStandIn.Requests, r => r.Path == "/api/battle/chapter/997");
		Host.Run("call PagesManager OnBackButtonTapped");
		Host.Run("wait 2");
	}

	[Fact]
	public void A_clock_tower_event_stage_with_a_shop_lists_its_goods_and_buys_one_with_the_stages_points()
	{
		// The check comes before this test opens anything, so the shop settings must have been
		// asked for earlier in the host's run; the stage's shop tab is built from them.
		lock (GameServerStandIn.Requests)
			Assert.Contains(GameServerStandIn.Requests, r => r.Path == "/api/event/get_event_shop_setting");
		host.MainPage();
		Host.Run("wait 4");
		Host.Run("call pageMain ClockTower_OnClick");
		HostFixture.WaitFor("label StageNameLabel: Stardust", 4f);
		// The stage has goods in the event shop's settings: its page opens on its battles, its shop tab on the goods.
		Host.Run("call 3.Stardust OnSelected");
		string stage = HostFixture.WaitFor("label NameLabel: Stardust gate", 4f);
		Assert.Contains("label eventPointLabel: 120", stage);
		Host.Run("call ClockTowerStagePagePanel(Clone) OnClick_TabEventShop");
		string shop = HostFixture.WaitFor("label itemNameLabel: Rune dust", 3f);
		Assert.Contains("label m_EventPoint: 120", shop);
		Assert.Contains("label itemNameLabel: AP potion\nlabel CommonAmountLabel: 1\nlabel pointLabel: [FFFFFF]20[-]\nlabel amountLabel: 3/3\n", shop);
		Assert.Contains("label itemNameLabel: Rune dust\nlabel CommonAmountLabel: 2\nlabel pointLabel: [FFFFFF]50[-]\n", shop);

		// Cell #1 is the AP potion. The purchase takes its 20 from the 120 points, which leaves
		// 100, and its buys left drop from 3/3 to 2/3.
		Host.Run("call EventShopItemCell(Clone)#1 OnCellClick");
		Assert.Contains("label currencyLabel: 120", HostFixture.WaitFor("label purchaseAmountLabel: 1/3", 3f));
		Host.Run("call MultiPurchasePopup OnBtnConfirmClicked");
		string bought = HostFixture.WaitFor("label m_EventPoint: 100", 4f);
		Assert.Contains("label amountLabel: 2/3", bought);
		Assert.True(HostFixture.Sent("store/purchase_item", "setting_id", "1"));
		Assert.True(HostFixture.Sent("store/purchase_item", "amount", "1"));
		Host.Run("call PagesManager OnBackButtonTapped");
		Host.Run("wait 2");
	}

	[Fact]
	public void A_locked_clock_tower_stage_unlocks_with_a_moon_key_and_opens_its_battles()
	{
		// A deep copy, so the unlock's changes to the kept init_game answer don't reach what the
		// finally puts back. It stays null when nothing is kept, and the finally then removes the
		// entry.
		Newtonsoft.Json.Linq.JToken before;
		lock (GameServerStandIn.Meta)
			before = GameServerStandIn.Kept["api/user/init_game"]?.DeepClone();
		try
		{
			host.MainPage();
			Host.Run("wait 4");
			Host.Run("call pageMain ClockTower_OnClick");
			HostFixture.WaitFor("label UnlockRemainLabel: unlockRemain: [4DBF31]3[-]", 4f);
			Host.Run("call \"4.Eclipse vault\" OnLockScreenClicked");
			HostFixture.WaitFor("label messageLabel: unlockMsg", 3f);
			// Sent with this mark counts only requests made after it, so Assert.Single proves that
			// the confirm sent exactly one unlock_stage request.
			int mark = HostFixture.Mark();
			Host.Run("click UIAlert-Button-Confirm");
			HostFixture.WaitFor("label UnlockRemainLabel: unlockRemain: [4DBF31]2/3[-]", 4f);
			Assert.Equal("9805", Assert.Single(HostFixture.Sent(mark, "/api/battle/unlock_stage")).Parameters["stage_id"]);
			// The unlocked vault opens on its battle.
			Host.Run("call \"4.Eclipse vault\" OnSelected");
			// (.*\n)* lets any lines stand between the title and the battle cell's lines, whose
			// own order stays fixed.
			const string stage = "label title: Eclipse vault\n(.*\n)*label NumberLabel: Eclipse 1\nlabel NameLabel: Eclipse gate\nlabel ApCostLabel: 12\n";
			Assert.Matches(stage, HostFixture.WaitForMatch(stage, 4f));
			// Opening the vault fetched its stage once after the mark, and the server answered
			// 200.
			Assert.Equal(200, Assert.Single(HostFixture.Sent(mark, "/api/battle/stage/9805")).Status);
			Host.Run("call PagesManager OnBackButtonTapped");
			Host.Run("wait 2");
		}
		finally
		{
			// The next sign-ins give the keys and the locked vault of init_game again.
			lock (GameServerStandIn.Meta)
			{
				if (before == null) GameServerStandIn.Kept.Remove("api/user/init_game");
				else GameServerStandIn.Kept["api/user/init_game"] = before;
			}
		}
	}

	[Fact]
	public void A_battle_whose_end_triggers_a_coop_boss_shows_the_boss_which_is_given_up()
	{
		host.MainPage();
		Host.Run("wait 4");
		Host.Run("call pageMain ClockTower_OnClick");
		HostFixture.WaitFor("label StageNameLabel: Stardust", 4f);
		Host.Run("call 3.Stardust OnSelected");
		HostFixture.WaitFor("label NameLabel: Stardust gate", 4f);
		Host.Run("call battle0 OnCellSelected");
		HostFixture.WaitFor("label needAPLabel: 6", 5f);
		Host.Run("call StageDetailPopup BattleButtonClick");
		HostFixture.WaitFor("label lb_petName: Helper Ren", 10f);
		Host.Run("call Friend_1 FriendSelected");
		HostFixture.WaitFor("label lb_battle: team_battle", 10f);
		Host.Run("call prefabTeamEditor(Clone) btnBattleClicked");
		HostFixture.WaitFor("label turnLabel: 3", 20f);
		// Quit: battle_end's answer holds a co-op boss, which the result's confirm shows.
		Host.Run("call GameSystem OnPauseTapped");
		// The pause page shows wave 1 of 2, so the quit ends the battle before its last wave.
		HostFixture.WaitFor("label missionWave: 1/2", 5f);
		Host.Run("call _pausePageObj OnQuitTapped");
		HostFixture.WaitFor("label addCoinsLabel: + 300", 20f);
		Host.Run("wait 3");
		Host.Run("call prefabResultPage(Clone) OnConfirmClicked");
		string boss = HostFixture.WaitFor("button GiveUpBtn", 10f);
		Host.Run("wait 2");  // its opening: the boss pet comes in
		Assert.Contains("label NameLabel: Coral golem\nlabel SourceUserLabel: Tester\nlabel HPLabel: 24,000/30,000\nbutton GiveUpBtn\n", boss);
		lock (GameServerStandIn.Requests)
			Assert.Contains(GameServerStandIn.Requests, r => r.Path == "/api/battle/battle_end/98041");

		Host.Run("call CoopTriggerPanel(Clone) OnBattleGiveUp");
		// Giving up returns to the clock tower's stage list in the main game scene, and the boss
		// panel is gone.
		string main = HostFixture.WaitFor("label StageNameLabel: Stardust", 30f);
		Assert.Contains("scene MainGameScene", main);
		Assert.DoesNotContain("GiveUpBtn", main);
	}
}
