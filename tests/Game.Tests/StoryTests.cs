using System.Linq;
using Xunit;

namespace Game.Tests
{
	// Story chapters: the map of chapter 1 from the main page, its crown rewards, a stage's popup, a
	// stage dearer than the player's AP and the clock tower; the team editor with a helper.
	[Collection("Host")]
	public class StoryTests : System.IDisposable
	{
		readonly HostFixture host;

		public StoryTests(HostFixture host)
		{
			this.host = host;
		}

		public void Dispose()
		{
			host.CheckNoExceptions();
		}

		static bool Requested(string path)
		{
			lock (GameServerStandIn.Requests)
				return GameServerStandIn.Requests.Any(r => r.Path == path);
		}

		// The attack, HP and recovery of each pet icon of the team editor's first view.
		static int[][] Icons(string screen)
		{
			string view = screen.Split(new[] { "label lb_teamID:" }, System.StringSplitOptions.None)[1];
			string[] lines = view.Split('\n');
			return lines.Select((line, i) => line.StartsWith("label lb_ATK: ") ? new[] { line, lines[i + 1], lines[i + 2] }.Select(l => int.Parse(l.Substring(l.LastIndexOf(' ') + 1))).ToArray() : null)
				.Where(icon => icon != null).ToArray();
		}

		static int Requests(string path)
		{
			lock (GameServerStandIn.Requests)
				return GameServerStandIn.Requests.Count(r => r.Path == path);
		}

		[Fact]
		public void The_chapter_map_lists_its_stages_and_a_stage_shows_its_battle_and_cost()
		{
			host.MainPage();
			Host.Run("wait 3");
			Host.Run("call pageMain OnChapterClicked");
			string map = HostFixture.WaitFor("label stageNumber: 1 - 3", 10f);
			// Chapter 1 of the player's progress (completed_chapter 0), its three stages numbered by the map.
			Assert.Contains("label _lb_title: chapter_1", map);
			Assert.Contains("label stageNumber: 1 - 1", map);
			Assert.Contains("label stageNumber: 1 - 2", map);
			Assert.True(Requested("/api/battle/map_group/1/0"));
			// The crown bar: the stars of battle_mission against the chapter's thresholds 1, 2, 6.
			Assert.Contains("label m_CurrentCrownPoint: [B0FB05]2[-]/9", map);

			// The first box is claimed already (get_chapter_reward_status); the second is reached: claim it.
			Host.Run("call RewardBox1 OnBoxClicked");
			Assert.Contains("label _LabelClaim: claimedAlready", HostFixture.WaitFor("label _LabelClaim:", 5f));
			Host.Run("call ChapterRewardPopup OnClose");
			Host.Run("wait 1");
			Host.Run("call RewardBox2 OnBoxClicked");
			string reward = HostFixture.WaitFor("label _LabelClaim: claim", 5f);
			Assert.Contains("label CommonAmountLabel: 1000", reward);
			Host.Run("call ChapterRewardPopup OnBtnClaimClicked");
			HostFixture.WaitFor("label _LabelClaim: claimedAlready", 5f);
			lock (GameServerStandIn.Requests)
				Assert.Contains(GameServerStandIn.Requests, r => r.Path == "/api/battle/claim_chapter_reward" && r.Parameters["setting_id"] == "12");
			Host.Run("call ChapterRewardPopup OnClose");
			Host.Run("wait 1");

			Host.Run("click NewStageSelectionIcon(Clone)");
			string popup = HostFixture.WaitFor("label needAPLabel:", 10f);
			Assert.True(Requested("/api/battle/stage/101"));
			Assert.Contains("label nameLabel: battle_1001", popup);
			Assert.Contains("label needAPLabel: 6", popup);
			Assert.Contains("label completeLimitLabel: ∞", popup);
			Host.Run("call StageDetailPopup CloseButtonClick");

			// Stage 2 costs 80 AP, the player has 60: the battle button offers AP for gems instead.
			Host.Run("click NewStageSelectionIcon(Clone)#2");
			HostFixture.WaitFor("label needAPLabel: 80", 10f);
			int helpers = Requests("/api/friend/friend_list");
			Host.Run("call StageDetailPopup BattleButtonClick");
			string dialog = HostFixture.WaitFor("label titleLabel: AP_Purchase_Title", 5f);
			Assert.Contains("label costLabel: [4E3D33]50[-]", dialog);
			Host.Run("click UIAlert-Button-Cancel");
			Host.Run("wait 1");
			Assert.Equal(helpers, Requests("/api/friend/friend_list"));

			// The clock tower (the portal: battle 1001 done): its event stages (chapter 998), then its daily ones (997).
			host.MainPage();
			Host.Run("wait 3");
			Host.Run("call pageMain ClockTower_OnClick");
			Assert.Contains("label StageNameLabel: Moonlight trial", HostFixture.WaitFor("label StageNameLabel: Starfall trial", 10f));
			Assert.True(Requested("/api/battle/chapter/998"));
			Host.Run("call prefabClockTower(Clone) OnClick_TabDaily");
			Assert.Contains("label StageNameLabel: Gold cavern", HostFixture.WaitFor("label StageNameLabel: Experience garden", 10f));
			Assert.True(Requested("/api/battle/chapter/997"));
		}

		[Fact]
		public void A_stage_s_battles_show_their_battle_button_again_after_the_views_come_round()
		{
			host.MainPage();
			Host.Run("wait 2");
			Host.Run("call pageMain ClockTower_OnClick");
			HostFixture.WaitFor("label StageNameLabel: Hourglass", 5f);
			Host.Run("call 2.Hourglass OnSelected");
			HostFixture.WaitFor("label NameLabel: Hourglass gate", 5f);
			// The layer's switch (what its button calls): the missions, without a battle button; the
			// restriction (none here: the missions stay); the details again, with it.
			Host.Run("call StageSelectionLayer(Clone) SwitchDisplayMode");
			Assert.DoesNotContain("button battleButton", HostFixture.WaitFor("label missionDesc1: mission_win", 3f));
			Host.Run("call StageSelectionLayer(Clone) SwitchDisplayMode");
			Host.Run("call StageSelectionLayer(Clone) SwitchDisplayMode");
			Host.Run("wait 1");
			Assert.Equal(2, Host.Show().Split("button battleButton\n").Length - 1);
		}
	

		[Fact]
		public void The_team_editor_sums_the_team_with_the_picked_helper_and_saves_an_auto_set_team()
		{
			host.MainPage();
			Host.Run("wait 3");
			Host.Run("call pageMain OnChapterClicked");
			HostFixture.WaitFor("label stageNumber: 1 - 1", 10f);
			Host.Run("wait 3");  // the map's page move ends
			Host.Run("click NewStageSelectionIcon(Clone)");
			HostFixture.WaitFor("label needAPLabel: 6", 10f);
			Host.Run("call StageDetailPopup BattleButtonClick");
			Assert.Contains("label lb_petName: Helper Aki", HostFixture.WaitFor("label lb_petName: Helper Ren", 10f));

			// Ren (a property 4 leader) joins team 1 (pets of property 1, 2, 3). The power sums the shown
			// view's icons, attack by property (pet 1's stats follow what other tests did to it).
			Host.Run("call Friend_1 FriendSelected");
			string team = HostFixture.WaitFor("label lb_battle: team_battle", 10f);
			Host.Run("wait 1");
			team = Host.Show();
			int[][] icons = Icons(team);
			Assert.Equal(4, icons.Length);
			Assert.Equal(new[] { 176, 264, 18 }, icons[3]);  // Ren's leader
			Assert.Contains("label lb_property1: " + icons[0][0] + "\nlabel lb_property2: " + icons[1][0] + "\nlabel lb_property3: " + icons[2][0]
				+ "\nlabel lb_property4: 176\nlabel lb_property5: 0\nlabel lb_hp: " + icons.Sum(i => i[1]) + "\nlabel lb_rhp: " + icons.Sum(i => i[2]) + "\n", team);

			// Team 2 is empty: the helper alone; the auto button fills it with the strongest pets and the
			// player's god and saves it. The god (level 5: attack 400, hp 2000, rhp 200) gives each icon
			// its share at that level (5%).
			Host.Run("call teamController changeTeamBtnClicked btn_nextTeam");
			string empty = HostFixture.WaitFor("label lb_hp: 264", 5f);
			Assert.Contains("label lb_property1: 0\nlabel lb_property2: 0\nlabel lb_property3: 0\nlabel lb_property4: 176\nlabel lb_property5: 0\nlabel lb_hp: 264\nlabel lb_rhp: 18\n", empty);
			Host.Run("call prefabTeamEditor(Clone) AutoSetTeam");
			HostFixture.WaitFor("label lb_battle: team_battle", 5f);
			Host.Run("wait 1");
			Assert.Contains("label lb_property1: " + (icons[0][0] + 20) + "\nlabel lb_property2: " + (icons[1][0] + 20) + "\nlabel lb_property3: " + (icons[2][0] + 20)
				+ "\nlabel lb_property4: 196\nlabel lb_property5: 0\nlabel lb_hp: " + (icons.Sum(i => i[1]) + 4 * 100) + "\nlabel lb_rhp: " + (icons.Sum(i => i[2]) + 4 * 10) + "\n", Host.Show());
			lock (GameServerStandIn.Requests)
			{
				Assert.Contains(GameServerStandIn.Requests, r => r.Path == "/api/user/update_team" && r.Parameters["team_id"] == "2"
					&& r.Parameters["pet_team[0]"] == "1" && r.Parameters["pet_team[1]"] == "2" && r.Parameters["pet_team[2]"] == "3");
				Assert.Contains(GameServerStandIn.Requests, r => r.Path == "/api/user/update_god_team" && r.Parameters["team_id"] == "2"
					&& r.Parameters["pet_god_team[0]"] == "2001");
			}
		}
	}
}
