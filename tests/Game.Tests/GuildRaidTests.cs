using System.Linq;
using Xunit;

namespace Game.Tests
{
	// The guild raid's page of a guild member: an enemy's detail closed on its button, the raid's
	// skills (listed, drawn, used: its buff on the page) and the last raid's guild ranking; the altar's
	// reward box and ranking, and a building's donations.
	[Collection("Host")]
	public class GuildRaidTests : System.IDisposable
	{
		readonly HostFixture host;

		public GuildRaidTests(HostFixture host)
		{
			this.host = host;
		}

		public void Dispose()
		{
			host.CheckNoExceptions();
		}

		[Fact]
		public void The_guild_raids_skills_are_drawn_and_used_and_its_last_ranking_lists_the_guilds()
		{
			HostFixture.MakeGuildMember();
			try
			{
				host.GuildMemberPage();
				Host.Run("call prefabGuild(Clone) OnGuildBossClicked");
				// The player's skill of get_guild_raid_current_user_buff, named by the login's skill settings.
				string tower = HostFixture.WaitFor("label skillNameLabel: Forge fury", 10f);
				Assert.Contains("label activeSkillLabel: active", tower);

				// An enemy's detail closes on its button.
				Host.Run("press PetBody 1.5");
				HostFixture.WaitFor("label NameLabel: enemy_name_103", 2f);
				Host.Run("click closeEnemyDetailBtn");
				Assert.DoesNotContain("enemy_name_103", Host.Show());

				Host.Run("call stagePanel ShowGuildRaidSkillList");
				string list = HostFixture.WaitFor("label nameLabel: Quick hands", 3f);
				Assert.Contains("label nameLabel: Iron skin\nlabel desriptionLabel: The guild's pets take 15% less damage for 15 minutes\nlabel timeLabel: 15minuteLong", list);
				Host.Run("call GuildRaidSkillsPopup OnClose");
				Host.Run("wait 1");  // the popup closes

				// A draw for 10 gems gives another skill; the next draw costs 20.
				int mark = HostFixture.Mark();
				Host.Run("call stagePanel ShowGuildRaidSkillRefreshPopup");
				HostFixture.WaitFor("label TitleLabel: refreshGuildRaidSkill", 3f);
				Host.Run("call GuildRaidSkillUpdatePopup RefreshSkill");
				string drawn = HostFixture.WaitFor("label nameLabel: Iron skin", 3f);
				Assert.Contains("label gems: 330", drawn);
				Assert.Contains("label costLabel: 20", drawn);
				Assert.Single(HostFixture.Sent(mark, "/api/guild_boss/draw_guild_raid_current_user_buff"));
				Host.Run("call GuildRaidSkillUpdatePopup OnClose");
				Host.Run("wait 1");

				// Its use goes to the co-op server; its buff shows on the page and the guild's skill mission counts it.
				Host.Run("call stagePanel ShowGuildRaidSkillActivePopup");
				HostFixture.WaitFor("label TitleLabel: myGuildRaidSkill", 3f);
				Host.Run("call GuildRaidSkillUpdatePopup ActiveSkill");
				string used = HostFixture.WaitFor("label timeLabel: 00:14:", 5f);
				Assert.Contains("label activeSkillLabel: cooldownTime", used);
				Assert.Contains("label skillNameLabel: Iron skin", used);
				lock (SocketServerStandIn.Events)
					Assert.Contains(SocketServerStandIn.Events, e => e.Name == "guild_boss_buff_trigger" && e.Data.Contains("\"guild_id\":\"303\",\"buff_id\":\"2\""));
				var mission = HostFixture.Sent(mark, "/api/guild_boss/update_guild_boss_mission").Single().Parameters;
				Assert.Equal("5", mission["mission_id"]);
				Assert.Equal("1", mission["progress"]);

				// The last raid's guilds by contribution, the player's guild second.
				Host.Run("call Tab2 ButtonDiClick");
				string ranks = HostFixture.WaitFor("label guildRankingLabel: 2", 5f);
				Assert.Contains("label guildLevelLabel: 3\nlabel guildNameLabel: Moon Wardens\nlabel joinCountLabel: 18/30\nlabel scoreLabel: 48,200\n"
					+ "label guildLevelLabel: 1\nlabel guildNameLabel: Star Forge\nlabel joinCountLabel: 2/20\nlabel scoreLabel: 18,971\n"
					+ "label guildLevelLabel: 12\nlabel guildNameLabel: Sun Keepers", ranks);
				Assert.Contains("label guildScoreLabel: 18,971", ranks);
				Assert.Single(HostFixture.Sent(mark, "/api/guild_boss/get_guild_boss_ranking"));
				Host.Run("call PagesManager OnBackButtonTapped");
				HostFixture.WaitFor("label _nameLabel: Star Forge", 5f);
			}
			finally
			{
				lock (GameServerStandIn.Meta) GameServerStandIn.Me.RemoveAll();
			}
		}
	

		[Fact]
		public void In_the_raid_battle_the_boost_button_uses_the_drawn_skill()
		{
			HostFixture.MakeGuildMember();
			try
			{
				host.GuildMemberPage();
				Host.Run("call prefabGuild(Clone) OnGuildBossClicked");
				HostFixture.WaitFor("label skillNameLabel: Forge fury", 10f);
				Host.Run("call stagePanel ShowGuildRaidSkillRefreshPopup");
				HostFixture.WaitFor("label TitleLabel: refreshGuildRaidSkill", 3f);
				Host.Run("call GuildRaidSkillUpdatePopup RefreshSkill");
				HostFixture.WaitFor("label costLabel: 20", 3f);  // Iron skin drawn
				Host.Run("call GuildRaidSkillUpdatePopup OnClose");
				Host.Run("wait 1");
				Host.Run("call stagePanel OnBattleBtnCleck");
				HostFixture.WaitFor("label title: selectTeam", 5f);
				Host.Run("call prefabTeamEditor(Clone) btnBattleClicked");
				HostFixture.WaitFor("label turnLabel: 3", 30f);

				// The boost button opens the drawn skill's popup (taken once the board is in play); its cancel closes it.
				string popup = Host.Show();
				for (int i = 0; i < 10 && !popup.Contains("label BoostLabel: active"); i++)
				{
					Host.Run("click btnBoost");
					popup = HostFixture.WaitFor("label BoostLabel: active", 1f);
				}
				Assert.Contains("label name: Iron skin\nlabel duration: 15minuteLong\nlabel description: The guild's pets take 15% less damage for 15 minutes\nbutton BoostButton", popup);
				Host.Run("click CancelButton");
				Assert.DoesNotContain("label name: Iron skin", Host.Show());
				Host.Run("wait 1");  // the button takes a click 0.3 s after the last

				// Its confirm: the skill goes to the co-op server, its buff's icon shows its time left, the guild's skill mission counts it.
				int mark = HostFixture.Mark(), sent;
				lock (SocketServerStandIn.Events) sent = SocketServerStandIn.Events.Count;
				Host.Run("click btnBoost");
				HostFixture.WaitFor("label BoostLabel: active", 2f);
				Host.Run("click BoostButton");
				string used = HostFixture.WaitFor("label timer: 14:", 5f);
				Assert.DoesNotContain("label name: Iron skin", used);
				lock (SocketServerStandIn.Events)
					Assert.Single(SocketServerStandIn.Events.Skip(sent), e => e.Name == "guild_boss_buff_trigger"
						&& e.Data == "{\"guild_id\":\"303\",\"buff_id\":\"2\",\"battle_log_id\":\"9201\",\"difficulty\":\"0\"}");
				Assert.Equal("5", HostFixture.Sent(mark, "/api/guild_boss/update_guild_boss_mission").Single().Parameters["mission_id"]);

				// The group's tap shows its buffs' strip (the buff's icon with its time left, under the group's); a second tap adds
				// nothing; the strip goes once still for 3 s, and a tap shows it again.
				const string group = "button prefabBuffGroup\\(Clone\\)\nlabel timer: 14:\\d\\d\n", strip = group + "label timer: 14:\\d\\d\n(?!label timer)";
				Host.Run("click prefabBuffGroup(Clone)");
				Assert.Matches(strip, HostFixture.WaitForMatch(strip, 1f));
				Host.Run("wait 0.5");
				Host.Run("click prefabBuffGroup(Clone)");
				Assert.Matches(strip, Host.Show());
				Host.Run("wait 2");
				Assert.Matches(strip, Host.Show());
				Assert.Matches(group + "(?!label timer)", HostFixture.WaitForMatch(group + "(?!label timer)", 3f));
				Host.Run("click prefabBuffGroup(Clone)");
				Assert.Matches(strip, HostFixture.WaitForMatch(strip, 1f));
			}
			finally
			{
				lock (GameServerStandIn.Meta) GameServerStandIn.Me.RemoveAll();
			}
		}

		[Fact]
		public void The_altars_box_and_ranking_and_a_buildings_donations_show_the_answers()
		{
			// A member whose state keeps its building items and its guild's buildings (the lobby at Lv. 3).
			HostFixture.MakeGuildMember("guild_builder.json");
			try
			{
				host.GuildMemberPage();
				int mark = HostFixture.Mark();
				Host.Run("call prefabGuild(Clone) OnGuildAltarClicked");
				HostFixture.WaitFor("label m_CurrentDonatePoint: 45", 5f);
				// A box not reached (100 points): its claim disabled, its click sends nothing.
				Host.Run("call RewardBox2 OnBoxClicked");
				Assert.Contains("button m_BtnClaim (disabled)", HostFixture.WaitFor("label TitleLabel: claim_reward", 3f));
				Host.Run("click m_BtnClaim");
				Host.Run("call GuildDonateRewardPopup OnClose");
				Host.Run("wait 1");
				Assert.Empty(HostFixture.Sent(mark, "/api/guild/guild_donate_reward_claim"));
				Host.Run("call RewardBox1 OnBoxClicked");
				Assert.Contains("label _LabelClaim: claim\nbutton m_BtnClaim\n", HostFixture.WaitFor("label TitleLabel: claim_reward", 3f));
				Host.Run("click m_BtnClaim");
				string claimed = HostFixture.WaitFor("label _LabelClaim: claimedAlready", 3f);
				Assert.Contains("label coins: 14,500\nlabel gems: 360", claimed);
				Assert.Equal("1", HostFixture.Sent(mark, "/api/guild/guild_donate_reward_claim").Single().Parameters["id"]);
				Host.Run("call GuildDonateRewardPopup OnClose");
				Host.Run("wait 1");
				Host.Run("call Tab1 ButtonDiClick");
				string ranks = HostFixture.WaitFor("label guildCountLabel: /2", 3f);
				Assert.Contains("label nameLabel: Tester\nlabel donatePointLabel: 3\nlabel expLabel: 0\nlabel nameLabel: Mira\nlabel donatePointLabel: 1\n", ranks);
				Assert.DoesNotContain("m_CurrentDonatePoint", ranks);
				Host.Run("call PagesManager OnBackButtonTapped");
				HostFixture.WaitFor("label _nameLabel: Star Forge", 5f);

				// The Forge: with no material chosen its donate button is disabled and sends nothing.
				Host.Run("call prefabGuild(Clone) OnGuildBuildingClicked");
				HostFixture.WaitFor("label NameLabel: Forge", 5f);
				Host.Run("call GuildBuildingCell(Clone)#2 OnCellClicked");
				HostFixture.WaitFor("label lb_Title: guildBuildingUpgrade", 3f);
				Host.Run("click btn_qualityUp");
				Host.Run("wait 1");
				Assert.Contains("button btn_qualityUp (disabled)", Host.Show());
				Assert.Empty(HostFixture.Sent(mark, "/api/guild/guild_building_update"));
				// A plank (20 exp): the answer's exp is past the next level's, the planks one fewer.
				Host.Run("call GuildBuildingMaterialCell(Clone)#1 AddItem");
				Host.Run("click btn_qualityUp");
				string donated = HostFixture.WaitFor("label lb_qualityBtn: upgrade", 3f);
				Assert.Contains("label lb_owmQty: 4", donated);
				Assert.Contains("label LevelLabel: Lv. 1\nlabel ExpLabel: 60 / 50", donated);
				Assert.Contains("\"building_id\":\"3\",\"items\":[{\"item_id\":\"7005004\",\"value\":1}]", HostFixture.Sent(mark, "/api/guild/guild_building_update").Single().Parameters["data"]);
				// Its level-up wants a ticket: one donated, then the level-up.
				Host.Run("wait 1");  // the button takes a click 0.3 s after the last
				Host.Run("click btn_qualityUp");
				Assert.Contains("label lb_qualityBtn: donate\nlabel lb_close: close\nlabel lb_RequestAmount", HostFixture.WaitFor("label lb_RequestAmount", 3f));
				Host.Run("call GuildBuildingMaterialCell(Clone)#3 AddItem");
				Host.Run("call GuildBuildingLevelUpPage ButtonOnClick");
				HostFixture.WaitFor("label lb_qualityBtn: upgrade\nlabel lb_close: close\nlabel lb_RequestAmount", 3f);
				var ticket = HostFixture.Sent(mark, "/api/guild/guild_building_donate_ticket").Single().Parameters;
				Assert.Equal("3", ticket["building_id"]);
				Assert.Equal("1", ticket["amount"]);
				Host.Run("call GuildBuildingLevelUpPage ButtonOnClick");
				string upgraded = HostFixture.WaitFor("label LevelLabel: Lv. 2", 4f);
				Assert.Contains("label LevelLabel: Lv. 2\nlabel ExpLabel: 10 / 100", upgraded);
				Assert.True(HostFixture.Sent("guild/guild_building_level_up", "building_id", "3"));
				Host.Run("call GuildBuildingUpgradePage OnClose");
				Host.Run("wait 1");
			}
			finally
			{
				lock (GameServerStandIn.Meta)
				{
					GameServerStandIn.Me.RemoveAll();
					GameServerStandIn.Kept.Remove("api/user/init_game");
					GameServerStandIn.Kept.Remove("api/guild/guild_building_detail");
				}
				foreach (string item in new[] { "7005004", "7005010", "7006005" })
					MainGameController.RunningGame.playerInfo.itemDict.Remove(item);
			}
		}
	}
}
