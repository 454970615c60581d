using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// PvP, the PvP tower and the death match, each from the main page as the player opens them.
[Collection("Host")]
public class PvpTests
{
	readonly HostFixture host;

	public PvpTests(HostFixture host)
	{
		this.host = host;
	}

	static GameServerStandIn.Request[] RequestsSince(int before)
	{
		lock (GameServerStandIn.Requests)
		{
			return GameServerStandIn.Requests.Skip(before).ToArray();
		}
	}

	static int RequestCount()
	{
		lock (GameServerStandIn.Requests)
		{
			return GameServerStandIn.Requests.Count;
		}
	}

	// The battle's start as the code sends it: its "e" payload as ThreadSave encodes it.
	static string StartPayload(int before, string path)
	{
		GameServerStandIn.Request start = RequestsSince(before).Last(r => r.Path == path);
		return ThreadSave.GetValue(start.Parameters["e"]);
	}

	// The main page's first calls (the quests) put up the loading overlay, under which its buttons
	// do nothing (MainPageController.IsBtnOpened): the player waits for them before the tap.
	static void OpenFromMainPage(string tap, string opened)
	{
		Host.Run("wait 2");
		Host.Run(tap);
		HostFixture.WaitFor(opened, 10f);
	}

	[Fact]
	public void The_arena_shows_the_players_rank_and_opponents_a_challenge_without_a_defence_team_says_so_and_the_ranking()
	{
		host.MainPage();
		int before = RequestCount();
		OpenFromMainPage("call pageMain OnPVPClicked", "label m_LabelChallenge:");
		string arena = HostFixture.WaitFor("label m_LabPlayerName: Old Tom", 10f);

		// pvp_init: 4 of 5 challenges left, an ELO score of 1650 in rank B, whose band ends at 1800.
		// pvp_init's "me" is the player's own row: the top bar keeps the player's level and gems.
		Assert.Contains("label gems: 340\nlabel ap: 60[-]/60\nlabel rank: Lv.12\n", arena);
		Assert.Contains("label m_LabelChallengeRemain: 4/5", arena);
		Assert.Contains("label m_PointLabel: 1650/1800", arena);
		// One of the three free refreshes used.
		Assert.Contains("label freeRefreshOpponentCountLabel: 2/3", arena);
		Assert.Contains("label m_LabPlayerName: Blaze", arena);
		Assert.Contains("label m_RankPoints: 1820", arena);

		// A challenge before the defence team (team 6) has a pet gives the code's own dialog.
		Host.Run("call Opponent0 OnChallengeClick");
		Assert.Contains("label titleLabel: popup_nodef_title\nlabel messageLabel: popup_nodef_message\n", Host.Show());
		Host.Run("click UIAlert-Button-Cancel");

		// The battle records: the attacks, a win's points rounded with a plus, a loss's as they are.
		Host.Run("call m_BattlePanel OnBtnBattleRecordClick");
		string records = HostFixture.WaitFor("label TitleLabel: pvpRecord", 5f);
		Assert.Contains("label m_RankPoints: [4DBF31]+15[-]\nlabel m_LabPlayerName: Blaze\nlabel m_PlayerLvl: 15\n", records);
		Assert.Contains("label m_RankPoints: [EB1310]-9[-]\nlabel m_LabPlayerName: Mira\n", records);
		Assert.Contains("label m_ResultLabel: [EB1310]LOSE[-]", records);
		Host.Run("call Tab1#2 ButtonDiClick");
		Assert.Contains("label m_LabPlayerName: Old Tom", HostFixture.WaitFor("Old Tom", 3f));
		Host.Run("call PvPRecordPopup OnClose");

		Host.Run("call Tab1 ButtonDiClick");
		string ranking = HostFixture.WaitFor("label m_LabPlayerName: Queen Ana", 10f);
		Assert.Contains("label m_RankPoints: 2210", ranking);
		Assert.Contains("label m_IndicatorLabel: groupRanking", ranking);
		Host.Run("wait 2");  // the previous season's and the friends' rankings follow

		string[] calls = RequestsSince(before).Select(r => r.Path + " " + string.Join(",", r.Parameters.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value))).ToArray();
		Assert.Contains("/api/pvp/pvp_init ", calls);
		Assert.Contains("/api/pvp/pvp_battle_record ", calls);
		Assert.Contains("/api/pvp/pvp_opponent_list tutorial=0", calls);
		Assert.Contains("/api/pvp/pvp_ranking_list type=current", calls);
		Assert.Contains("/api/pvp/pvp_ranking_list type=friend", calls);
	}

	[Fact]
	public void A_challenge_sets_the_defence_team_then_the_attack_team_and_starts_the_battle_against_the_picked_opponent()
	{
		host.MainPage();
		int before = RequestCount();
		OpenFromMainPage("call pageMain OnPVPClicked", "label m_LabPlayerName: Old Tom");
		// No defence team yet: the dialog's confirm opens the defence team's editor, whose auto set
		// takes the strongest pets and saves them as team 7 (the defence slot, 6, counted from 1).
		Host.Run("call Opponent0 OnChallengeClick");
		Host.Run("click UIAlert-Button-Confirm");
		Assert.Contains("label title: editDefTeam", HostFixture.WaitFor("label title: editDefTeam", 5f));
		Host.Run("call prefabTeamEditor(Clone) AutoSetTeam");
		HostFixture.WaitFor("label lb_property1: 640", 5f);
		Host.Run("call PagesManager OnBackButtonTapped");
		Host.Run("wait 2");

		// Now the challenge opens the attack team (team 6), set the same way, and its battle button
		// sends the start: the attack team's pets and the picked opponent (Blaze, 20001).
		Host.Run("call Opponent0 OnChallengeClick");
		string attack = HostFixture.WaitFor("label title: editAttackTeam", 5f);
		Assert.Contains("label title: editAttackTeam", attack);
		Host.Run("call prefabTeamEditor(Clone) AutoSetTeam");
		// The strongest first (a pet another job summoned may follow them).
		string team = HostFixture.WaitFor("label lb_property1: 640", 5f);
		Assert.Contains("label lb_level: Lv.12\nlabel lb_ATK: 640\nlabel lb_HP: 3013\nlabel lb_RHP: 342\nlabel lb_level: Lv.5\nlabel lb_ATK: 300\n", team);
		Host.Run("call prefabTeamEditor(Clone) btnBattleClicked");
		Host.Run("wait 3");

		GameServerStandIn.Request[] calls = RequestsSince(before);
		Assert.Contains(calls, r => r.Path == "/api/user/update_team" && r.Parameters["team_id"] == "7" && r.Parameters["pet_team[2]"] == "3");
		Assert.Contains(calls, r => r.Path == "/api/user/update_team" && r.Parameters["team_id"] == "6" && r.Parameters["pet_team[0]"] == "1");
		Assert.Contains(calls, r => r.Path == "/api/pvp/user/10001/update-skill-complement");
		string payload = StartPayload(before, "/api/pvp/pvp_battle_start");
		Assert.Contains("\"pet_serial_ids\":[\"1\",\"2\",\"3\"", payload);
		Assert.Contains("],\"opponent_user_id\":\"20001\"", payload);
		Assert.Contains("\"round_limit\":\"20\"", payload);

		// The start's answer (pvp_battle_start.e.json): the PvP scene with both names, the team's pool
		// and Blaze's two pets' HP summed as the code's PvP pool; the teams take turns by themselves.
		string battle = HostFixture.WaitFor("label _opponentName: Blaze", 10f);
		Assert.StartsWith("scene Game_PVP", battle);
		Assert.Contains("label _playerName: Tester\nlabel _opponentName: Blaze\n", battle);
		Assert.Matches(@"label label: \d+/\d+\n", battle);  // the team's pool (its pets as other jobs left them)
		// The enemy's pool falls as the player's pets hit it.
		System.Func<string, int> enemyHP = screen => { var m = System.Text.RegularExpressions.Regex.Match(screen, @"label label: (\d+)/5530\n"); return m.Success ? int.Parse(m.Groups[1].Value) : 5530; };
		string fight = Host.Show();
		for (float waited = 0f; waited < 20f && enemyHP(fight) >= 5530; waited += 0.5f)
		{
			Host.Run("wait 0.5");
			fight = Host.Show();
		}
		Assert.InRange(enemyHP(fight), 1, 5529);
	}

	[Fact]
	public void A_challenge_with_no_tickets_left_says_so()
	{
		// The server keeps this player with no challenges left (the state file of a spent player).
		JObject state = JObject.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "GameServer", "data", "state", "pvp_no_tickets.json")));
		lock (GameServerStandIn.Meta) GameServerStandIn.Me.Merge(state["me"]);
		try
		{
			host.MainPage();
			OpenFromMainPage("call pageMain OnPVPClicked", "label m_LabPlayerName: Old Tom");
			Assert.Contains("label m_LabelChallengeRemain: 0/5", HostFixture.WaitFor("label m_LabelChallengeRemain: 0/5", 5f));
			// A defence team first (the challenge asks for it before the tickets).
			Host.Run("call Opponent0 OnChallengeClick");
			Host.Run("click UIAlert-Button-Confirm");
			HostFixture.WaitFor("label title: editDefTeam", 5f);
			Host.Run("call prefabTeamEditor(Clone) AutoSetTeam");
			HostFixture.WaitFor("label lb_property1: 640", 5f);
			Host.Run("call PagesManager OnBackButtonTapped");
			Host.Run("wait 2");
			Host.Run("call Opponent0 OnChallengeClick");
			string toast = Host.Show();
			Assert.Contains("label TextLabel: [ff0000]popup_pvp_no_remain[-]", toast);
			Assert.DoesNotContain("editAttackTeam", toast);
		}
		finally
		{
			lock (GameServerStandIn.Meta) GameServerStandIn.Me.RemoveAll();
		}
	}

	[Fact]
	public void The_reward_preview_shows_the_seasons_rewards_by_place_and_the_daily_rewards_by_rank()
	{
		host.MainPage();
		int before = RequestCount();
		OpenFromMainPage("call pageMain OnPVPClicked", "label m_LabPlayerName: Old Tom");
		Host.Run("call m_BattlePanel OnBtnRewardClick");
		// pvp_season_reward: the player's rewards at place 12, then a row for each band of places,
		// the first three with their medals, the others numbered from their band.
		string season = HostFixture.WaitFor("label m_PositionLabel: 51+", 5f);
		Assert.Contains("label TitleLabel: pvpRankRewardPreview", season);
		Assert.Contains("label CommonAmountLabel: 150\nlabel CommonAmountLabel: 20000\nlabel m_SeasonEndLabel: seasonRewardLabel\nlabel CommonAmountLabel: 1000\nlabel CommonAmountLabel: 800\nlabel CommonAmountLabel: 600\nlabel CommonAmountLabel: 300\nlabel m_PositionLabel: 4\n~\n10\n", season);
		Assert.Contains("label CommonAmountLabel: 20000\nlabel m_PositionLabel: 11\n~\n50\n", season);
		Assert.DoesNotContain("currentClass", season);

		// The daily tab: each rank's rewards (S to D), then the player's rank's (B: 1650 points).
		Host.Run("call Tab1#2 ButtonDiClick");
		string daily = HostFixture.WaitFor("label TitleLabel: pvpPersonalRewardPreview", 3f);
		Assert.Contains("label CommonAmountLabel: 50\nlabel CommonAmountLabel: 30\nlabel CommonAmountLabel: 40\nlabel CommonAmountLabel: 20\nlabel CommonAmountLabel: 30\nlabel CommonAmountLabel: 15\nlabel CommonAmountLabel: 20\nlabel CommonAmountLabel: 10\nlabel currentClassLabel1: currentClass\nlabel currentClassLabel2: canGetReward\nlabel CommonAmountLabel: 30\nlabel CommonAmountLabel: 15\n", daily);
		Assert.DoesNotContain("m_PositionLabel", daily);
		Assert.Contains(RequestsSince(before), r => r.Path == "/api/pvp/pvp_season_reward");
	}

	[Fact]
	public void The_tower_shows_its_floors_and_a_floors_opponent_and_a_cleared_floor_says_so()
	{
		host.MainPage();
		int before = RequestCount();
		OpenFromMainPage("call pageMain ToPVPTowerPage", "label levelLabel: 6");
		// pvp_tower_get_detail: normal difficulty, six floors, their opponents' pets' levels.
		string tower = HostFixture.WaitFor("label levelLabel: 6", 10f);
		Assert.Contains("label _lb_title: PVPTower_Title_0", tower);
		Assert.Contains("label levelLabel: 1\nlabel lb_level: 10\n", tower);
		Assert.Contains("label levelLabel: 6\nlabel lb_level: 25\n", tower);

		// Two floors are cleared (completed_level 2): the first one says so.
		Host.Run("call Floor1 OnIconClicked");
		Assert.Contains("PVPTower_LevelCompleted", Host.Show());

		// The fourth floor, the player's, shows its opponent, the HP left and the reward.
		Host.Run("call Floor4 OnIconClicked");
		string floor = HostFixture.WaitFor("label label: 2400/2400", 5f);  // the bar fills up to it
		Assert.Contains("label nameLabel: PVPTower_s1Nadia", floor);
		Assert.Contains("label lb_level: 19\nlabel CommonAmountLabel: 80\nlabel label: 2400/2400\n", floor);
		Assert.Contains(RequestsSince(before), r => r.Path == "/api/pvp_tower/pvp_tower_get_detail");

		// Its challenge opens the tower team (the pets with action points left: 1 and 2), whose
		// battle button sends the floor's start: the team, the floor (3, counted from 0) and its opponent.
		Host.Run("call PVPTowerEnemyDetailPopup ConfirmClick");
		string team = HostFixture.WaitFor("label lb_property2: 300", 5f);
		Assert.Contains("label lb_property1: 640\nlabel lb_property2: 300\nlabel lb_property3: 0\n", team);
		Host.Run("call prefabTeamEditor(Clone) btnBattleClicked");
		Host.Run("wait 3");
		string payload = StartPayload(before, "/api/pvp_tower/pvp_tower_battle_start");
		Assert.Contains("\"pet_serial_ids\":[\"1\",\"2\"],\"opponent_user_id\":\"30004\"", payload);
		Assert.Contains("\"difficulty\":\"0\",\"tower_level\":\"3\",\"opponent_id\":\"30004\"", payload);

		// The floor's battle (pvp_tower_battle_start.e.json): the tower team's two pets against
		// Nadia's, fought to its end, whose record goes to the server: the battle, its turns and
		// the floor's HP left.
		string battle = HostFixture.WaitFor("label _opponentName: Nadia", 10f);
		Assert.StartsWith("scene Game_PVP", battle);
		Assert.Contains("/5413\n", battle);
		Assert.Contains("/2104\n", HostFixture.WaitFor("/2104\n", 10f));
		for (float waited = 0f; waited < 120f && !RequestsSince(before).Any(r => r.Path == "/api/pvp_tower/pvp_tower_battle_end"); waited += 1f)
			Host.Run("wait 1");
		string record = StartPayload(before, "/api/pvp_tower/pvp_tower_battle_end");
		Assert.StartsWith("{\"battle_log_id\":\"701\",\"win\":", record);
		Assert.Contains("\"player_pet\":{\"1\":{\"hp\":3013,\"rhp\":342,\"atk\":640,\"skill\":0},\"2\":{\"hp\":2400,", record);
		Assert.Contains("\"target\":[\"t4\"]", record);
		Assert.Contains("\"client_full_hp\":\"2104\"}", record);
	}
}
