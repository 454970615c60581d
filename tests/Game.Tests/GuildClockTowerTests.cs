using System.Linq;
using Xunit;

// The guild's icon pick and building upgrade, the clock tower from a mission and its event stage's
// shop, and the co-op boss that a battle triggers: each from the main page through the host.
[Collection("Host")]
public class GuildClockTowerTests : System.IDisposable
{
	readonly HostFixture host;

	public GuildClockTowerTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	static bool Sent(string path, string key, string value)
	{
		lock (GameServerStandIn.Requests)
			return GameServerStandIn.Requests.Any(r => r.Path == "/api/" + path && r.Parameters.TryGetValue(key, out string v) && v == value);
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
		Host.Run("click GuildIconSelectionPopupPage(Clone)/_gridList/2");
		Host.Run("wait 1");
		Assert.DoesNotContain("選擇公會頭像", Host.Show());
		Host.Run("type _inputField Star Forge");
		Host.Run("call _createGuildPage OnCreateGuild");
		HostFixture.WaitFor("label _nameLabel: Star Forge", 8f);
		Assert.True(Sent("guild/create_guild", "icon_id", "2"));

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
		string upgraded = HostFixture.WaitFor("label lb_qualityBtn: donate", 4f);
		Assert.Contains("label NameLabel: Lobby\nlabel DescriptionLabel: [FFCC00FF]guild lobby[-][FFFCDCFF] + 2[-]\nlabel LevelLabel: Lv. 3\nlabel ExpLabel: 54 / 67\n", upgraded);
		Assert.True(Sent("guild/guild_building_level_up", "building_id", "1"));
		Assert.True(Sent("guild/guild_building_level_up", "level", "2"));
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
}
