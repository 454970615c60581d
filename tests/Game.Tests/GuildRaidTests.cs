using System.Linq;
using Xunit;

namespace Game.Tests
{
	// The guild raid's page of a guild member: an enemy's detail closed on its button, the raid's
	// skills (listed, drawn, used: its buff on the page) and the last raid's guild ranking.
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
	}
}
