using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// PvP, the PvP tower and the death match, each from the main page as the player opens them.
[Collection("Host")]
public class PvpTests : System.IDisposable
{
	readonly HostFixture host;

	public PvpTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		// What a battle's end, a cooldown cut or a refill kept for the arena's pvp_init goes.
		lock (GameServerStandIn.Meta) GameServerStandIn.Kept.Remove("api/pvp/pvp_init");
		host.CheckNoExceptions();
	}

	static GameServerStandIn.Request[] RequestsSince(int before)
	{
		lock (GameServerStandIn.Requests)
		{
			return GameServerStandIn.Requests.Skip(before).ToArray();
		}
	}

	static int SocketEventCount()
	{
		lock (SocketServerStandIn.Events)
		{
			return SocketServerStandIn.Events.Count;
		}
	}

	// The battle's start as the code sends it: its "e" payload as ThreadSave encodes it.
	static string StartPayload(int before, string path)
	{
		GameServerStandIn.Request start = RequestsSince(before).Last(r => r.Path == path);
		return ThreadSave.GetValue(start.Parameters["e"]);
	}

	// A PvP battle's double speed, once tapped, stays on for the next battles (PlayerPrefs
	// "PVPSpeedUp"): each battle test starts from normal speed and taps it.
	static void NormalSpeed()
	{
		UnityEngine.PlayerPrefs.DeleteKey("PVPSpeedUp");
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
		int before = HostFixture.Mark();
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
		NormalSpeed();
		int before = HostFixture.Mark();
		OpenFromMainPage("call pageMain OnPVPClicked", "label m_LabPlayerName: Old Tom");
		// No defence team yet: the dialog's confirm opens the defence team's editor, whose auto set
		// takes the strongest pets and the player's god and saves them as team 7 (the defence slot, 6,
		// counted from 1); the god (level 5) adds its share to each pet: attack 20, HP 100, recovery 10.
		Host.Run("call Opponent0 OnChallengeClick");
		Host.Run("click UIAlert-Button-Confirm");
		Assert.Contains("label title: editDefTeam", HostFixture.WaitFor("label title: editDefTeam", 5f));
		Host.Run("call prefabTeamEditor(Clone) AutoSetTeam");
		HostFixture.WaitFor("label lb_property1: 660", 5f);
		Host.Run("call PagesManager OnBackButtonTapped");
		Host.Run("wait 2");

		// Now the challenge opens the attack team (team 6), set the same way, and its battle button
		// sends the start: the attack team's pets, its god and the picked opponent (Blaze, 20001).
		Host.Run("call Opponent0 OnChallengeClick");
		string attack = HostFixture.WaitFor("label title: editAttackTeam", 5f);
		Assert.Contains("label title: editAttackTeam", attack);
		Host.Run("call prefabTeamEditor(Clone) AutoSetTeam");
		// The strongest first (a pet another job summoned may follow them).
		string team = HostFixture.WaitFor("label lb_property1: 660", 5f);
		Assert.Contains("label lb_level: Lv.12\nlabel lb_ATK: 660\nlabel lb_HP: 3113\nlabel lb_RHP: 352\nlabel lb_level: Lv.5\nlabel lb_ATK: 320\n", team);
		int events = SocketEventCount();
		Host.Run("call prefabTeamEditor(Clone) btnBattleClicked");
		Host.Run("wait 3");

		GameServerStandIn.Request[] calls = RequestsSince(before);
		Assert.Contains(calls, r => r.Path == "/api/user/update_team" && r.Parameters["team_id"] == "7" && r.Parameters["pet_team[2]"] == "3");
		Assert.Contains(calls, r => r.Path == "/api/user/update_team" && r.Parameters["team_id"] == "6" && r.Parameters["pet_team[0]"] == "1");
		Assert.Contains(calls, r => r.Path == "/api/pvp/user/10001/update-skill-complement");
		// With the game server's PvP check on (init_game's pvp_node_server_verify), the start goes
		// to the socket server with the battle's seed; its "e" is the payload as ThreadSave encodes it.
		SimpleJSON.JSONNode start;
		lock (SocketServerStandIn.Events)
			start = SimpleJSON.JSON.Parse(SocketServerStandIn.Events.Skip(events).Last(e => e.Name == "pvp_battle_start").Data);
		Assert.Equal("20", start["roundLimit"].Value);
		Assert.Equal(36, start["battleSeed"].Value.Length);
		string payload = ThreadSave.GetValue(start["e"].Value);
		Assert.Contains("\"pet_serial_ids\":[\"1\",\"2\",\"3\"", payload);
		Assert.Contains("],\"pet_god_id\":\"2001\",\"opponent_user_id\":\"20001\"", payload);
		Assert.Contains("\"round_limit\":\"20\"", payload);

		// Its answer (socket/pvp_battle_start.e.json): the PvP scene with both names, the team's pool
		// and Blaze's two pets' HP summed as the code's PvP pool; the teams take turns by themselves.
		string battle = HostFixture.WaitFor("label _opponentName: Blaze", 10f);
		Assert.StartsWith("scene Game_PVP", battle);
		Assert.Contains("label _playerName: Tester\nlabel _opponentName: Blaze\n", battle);
		Assert.Contains("label label: 6678/6678\n", battle);
		// The random table it plays from: the seed it drew (read before the end reloads the scene).
		string played = UnityEngine.Object.FindObjectOfType<PVP_LinkMatch>()._arcR.source;
		Assert.Contains("/5530\n", HostFixture.WaitFor("/5530\n", 10f));

		// At double speed the battle runs to its end, whose record goes to pvp_battle_end; the result
		// page shows the answer's score change rounded (1640.6 from 1650), the place (12 to 14), the
		// honour and the reward.
		Host.Run("call GameSystem ToggleSpeedup");
		HostFixture.WaitFor("label addPVPScoreLabel:", 120f);
		string result = HostFixture.WaitFor("label CommonAmountLabel: 200\n", 10f);  // the reward icons follow
		Assert.Contains("label m_PointLabel: 1641/1800\n", result);
		Assert.Contains("label addPVPScoreLabel: - 9\nlabel addBigPVPScoreLabel: - 9\nlabel addPVPRankingLabel: - 2\nlabel addPVPHonorLabel: + 5\n", result);
		// The record as the code built it: the battle, the win it computed, the seed it played from.
		string end = StartPayload(before, "/api/pvp/pvp_battle_end");
		Assert.Matches("^\\{\"battle_log_id\":\"601\",\"win\":(true|false),", end);
		var record = SimpleJSON.JSON.Parse(end);
		// The seed a replay of it plays from is the one the battle played from.
		Assert.Equal(played, SimpleJSON.JSON.Parse(record["pvp_data"].Value)[PVP_LinkMatch.SeedKey].Value);

		// The result's confirm goes back to the main scene and its arena.
		Host.Run("wait 3");
		Host.Run("call prefabResultPage(Clone) OnConfirmClicked");
		string arena = HostFixture.WaitFor("label m_LabelChallengeRemain:", 30f);
		Assert.StartsWith("scene MainGameScene", arena);
		Assert.Contains("label m_LabPlayerName: Blaze", arena);
		// The arena stays the page the main scene restores: the next test's main page starts without it.
		MainGameController.RunningGame.RestorePageActionEnd();
	}

	[Fact]
	public void The_arenas_paid_refresh_lists_new_opponents_the_cooldown_cut_ends_the_wait_and_a_vip_refills_the_challenges()
	{
		// A player who fought a minute ago and has used the day's free refreshes.
		lock (GameServerStandIn.Meta) GameServerStandIn.Me.Merge(new JObject { ["refresh_opponent"] = 3, ["pvp_last_used_time"] = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60 });
		try
		{
			host.MainPage();
			int before = HostFixture.Mark();
			OpenFromMainPage("call pageMain OnPVPClicked", "label m_LabPlayerName: Old Tom");
			string arena = Host.Show();
			Assert.Contains("label refreshOpponentCostLabel: 10\n", arena);
			Assert.Contains("label challengeStatusLabel: challengeCoolDown:", arena);
			// VIP0 has no refills (pvp_reset_limit): the code's VIP dialog, nothing sent.
			Host.Run("call m_BattlePanel OnBtnRefillClick");
			Assert.Contains("label messageLabel: outOfResetChances\n", Host.Show());
			Host.Run("click UIAlert-Button-Cancel");
			Assert.Empty(HostFixture.Sent(before, "/api/pvp/pvp_refill"));

			// The paid refresh (10 gems): the answer's opponents and gems; the next costs 20.
			Host.Run("call m_BattlePanel OnBtnRefreshClick");
			Host.Run("click UIAlert-Button-Confirm");
			string refreshed = HostFixture.WaitFor("label messageLabel: refreshPVPOpponentContent", 5f);
			Assert.Contains("label gems: 330\n", refreshed);
			Assert.Contains("label refreshOpponentCostLabel: 20\n", refreshed);
			Assert.Contains("label m_LabPlayerName: Rook\n", refreshed);
			Assert.DoesNotContain("Blaze", refreshed);
			Host.Run("click UIAlert-Button-Confirm");

			// The cooldown cut (20 gems): challenges open again.
			Host.Run("call m_BattlePanel OnChallengeCDReduceButtonClick");
			Host.Run("click UIAlert-Button-Confirm");
			string cut = HostFixture.WaitFor("label challengeStatusLabel: canChallenge", 5f);
			Assert.Contains("label gems: 320\n", cut);
			Assert.DoesNotContain("m_BtnCdReduce", cut);

			// At VIP1 (2 refills a day) the refill (50 gems) fills the challenges.
			lock (GameServerStandIn.Meta) GameServerStandIn.Me["progression_lv"] = 2;
			host.MainPage();
			OpenFromMainPage("call pageMain OnPVPClicked", "label m_LabPlayerName: Old Tom");
			Host.Run("call m_BattlePanel OnBtnRefillClick");
			Assert.Contains("label chancesLabel: (purchaseChances 2/2)", Host.Show());
			Host.Run("click UIAlert-Button-Confirm");
			string refilled = HostFixture.WaitFor("label m_LabelChallengeRemain: 5/5", 5f);
			Assert.Contains("label gems: 290\n", refilled);
			Assert.Equal("10", HostFixture.Sent(before, "/api/pvp/pvp_refresh_opponent").Single().Parameters["gem_cost"]);
			Assert.Equal("20", HostFixture.Sent(before, "/api/pvp/pvp_cd_reduce").Single().Parameters["gem_cost"]);
			Assert.Equal("50", HostFixture.Sent(before, "/api/pvp/pvp_refill").Single().Parameters["gem_cost"]);
		}
		finally
		{
			lock (GameServerStandIn.Meta) GameServerStandIn.Me.RemoveAll();
		}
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
			HostFixture.WaitFor("label lb_property1: 660", 5f);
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
		int before = HostFixture.Mark();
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
	public void The_tower_with_no_run_picks_a_difficulty_and_a_pool_fights_the_first_floor_and_a_cleared_floor_says_so()
	{
		host.MainPage();
		NormalSpeed();
		int before = HostFixture.Mark();
		try
		{
			// pvp_tower_get_detail with no run: the difficulty page; the hard tower waits for rank 30.
			OpenFromMainPage("call pageMain ToPVPTowerPage", "label _lb_title: PVPTower\n");
			Host.Run("call PVPTowerDifficluty(Clone) OnLockedSelected");
			Assert.Contains("label TextLabel: [ff0000]tipsStringFormat_rank[-]", Host.Show());
			Host.Run("call PVPTowerDifficluty(Clone) OnNormalSelected");
			HostFixture.WaitFor("label _lb_title: PVPTower_memberSelection", 5f);
			Host.Run("wait 2");  // the rank's message goes
			// The pool, fewer pets than pvp_tower_min_pet_number (3): the code's own message.
			Host.Run("call PVPTowerMemberSelectionPage(Clone) OnEnterGame");
			Assert.Contains("label TextLabel: [ff0000]popup_pvp_tower_pet_pool_not_enough[-]", Host.Show());
			// The pet list picks the three pets; back, the member page shows them.
			Host.Run("call PVPTowerMemberSelectionPage(Clone) OpenTeamEdit");
			HostFixture.WaitFor("label title: selectPet", 5f);
			for (int i = 1; i <= 3; i++) Host.Run("call PetIcon(Clone)#" + i + " iconClicked");
			Host.Run("call PagesManager OnBackButtonTapped");
			Assert.Contains("label lb_level: 12\nlabel lb_level: 5\nlabel lb_level: 8\n", HostFixture.WaitFor("label title: PVPTower_memberSelection", 5f));

			// The run's start (pvp_tower_init_tower): six floors, none cleared (completed_level -1).
			Host.Run("call PVPTowerMemberSelectionPage(Clone) OnEnterGame");
			string tower = HostFixture.WaitFor("label levelLabel: 6", 10f);
			Assert.Contains(RequestsSince(before), r => r.Path == "/api/pvp_tower/pvp_tower_init_tower" && r.Parameters["difficulty"] == "0" && r.Parameters["pet_serial_id_list"] == "[\"1\",\"2\",\"3\"]");
			Assert.Contains("label _lb_title: PVPTower_Title_0", tower);
			Assert.Contains("label levelLabel: 1\nlabel lb_level: 10\n", tower);
			Assert.Contains("label levelLabel: 6\nlabel lb_level: 25\n", tower);
			Host.Run("call Floor1 OnIconClicked");
			string floor = HostFixture.WaitFor("label label: 1500/1500", 5f);  // the bar fills up to it
			Assert.Contains("label nameLabel: PVPTower_s1Gatekeeper Rho\nlabel lb_level: 10\nlabel CommonAmountLabel: 20\n", floor);

			// Its challenge opens the tower team, empty; the auto button takes the pool's pets with
			// action points left, the battle button sends the floor's start: the team, the floor (0) and its opponent.
			Host.Run("call PVPTowerEnemyDetailPopup ConfirmClick");
			HostFixture.WaitFor("label lb_battle: team_no_member", 5f);
			Host.Run("call prefabTeamEditor(Clone) AutoSetTeam");
			Assert.Contains("label lb_property1: 640\nlabel lb_property2: 300\nlabel lb_property3: 190\n", HostFixture.WaitFor("label lb_property3: 190", 5f));
			Host.Run("call prefabTeamEditor(Clone) btnBattleClicked");
			Host.Run("wait 3");
			string payload = StartPayload(before, "/api/pvp_tower/pvp_tower_battle_start");
			Assert.Contains("\"pet_serial_ids\":[\"1\",\"2\",\"3\"],\"opponent_user_id\":\"30001\"", payload);
			Assert.Contains("\"difficulty\":\"0\",\"tower_level\":\"0\",\"opponent_id\":\"30001\"", payload);

			// The floor's battle (pvp_tower_battle_start.e.json): the team against Rho's pet, fought to
			// its end, whose record goes to the server: the battle, its turns and the floor's HP left.
			string battle = HostFixture.WaitFor("label _opponentName: Gatekeeper Rho", 10f);
			Assert.StartsWith("scene Game_PVP", battle);
			Assert.Contains("/6678\n", battle);
			Assert.Contains("/1281\n", HostFixture.WaitFor("/1281\n", 10f));
			Host.Run("call GameSystem ToggleSpeedup");
			// The result page: the floor's reward and tower points of the end's answer.
			HostFixture.WaitFor("label towerPointLabel: 15", 120f);
			Assert.Contains("label CommonAmountLabel: 20\n", HostFixture.WaitFor("label CommonAmountLabel: 20\n", 10f));
			string record = StartPayload(before, "/api/pvp_tower/pvp_tower_battle_end");
			Assert.StartsWith("{\"battle_log_id\":\"701\",\"win\":true,", record);
			Assert.Contains("\"player_pet\":{\"1\":{\"hp\":3013,\"rhp\":342,\"atk\":640,\"skill\":0},\"2\":{\"hp\":2400,", record);
			Assert.Contains("\"target\":[\"t1\"]", record);
			Assert.Contains("\"enemy_hp\":\"0\",\"client_full_hp\":\"1281\"}", record);

			// The end's special_reward_list: four cards face up, the first draw free. A first tap
			// turns and shuffles them, a second turns them face down, a third draws that card:
			// pvp_tower_card_draw's reward on its face, the next draw's price (draw_cost_list).
			Host.Run("call prefabResultPage(Clone) ShowCardRewards");
			string cards = Host.Show();
			Assert.Contains("label costLabel: CardReward_Free\n", cards);
			foreach (string reward in new[] { "AP potion", "Gold", "Gem_title", "Fire crystal" }) Assert.Contains("label rewardNameLabel: " + reward + "\n", cards);
			Host.Run("call cardPrefab(Clone) ChooseCard");
			Host.Run("wait 4");
			Host.Run("call cardPrefab(Clone) ChooseCard");
			Host.Run("wait 1");
			Assert.Contains("label costLabel: CardReward_Free\nlabel _moveCountLabel", Host.Show());
			Host.Run("call cardPrefab(Clone)#2 ChooseCard");
			Assert.Contains("label costLabel: 20\nlabel CommonAmountLabel: 2\nlabel rewardNameLabel: Fire crystal\nlabel _moveCountLabel", HostFixture.WaitFor("rewardNameLabel: Fire crystal", 3f));
			Assert.True(HostFixture.Sent("pvp_tower/pvp_tower_card_draw", "draw_count", "1") && HostFixture.LastSent("/api/pvp_tower/pvp_tower_card_draw").Parameters["cost"] == "0");

			// Its confirm goes back to the tower, whose detail the server now gives with the run
			// (kept by init_tower) and the floor won (kept by battle_end): the first floor is
			// cleared and the second is the player's.
			Host.Run("wait 3");
			Host.Run("call prefabResultPage(Clone) OnConfirmClicked");
			Assert.StartsWith("scene MainGameScene", HostFixture.WaitFor("label levelLabel: 6", 30f));
			Assert.Equal(2, RequestsSince(before).Count(r => r.Path == "/api/pvp_tower/pvp_tower_get_detail"));
			Host.Run("call Floor1 OnIconClicked");
			Assert.Contains("PVPTower_LevelCompleted", Host.Show());
			Host.Run("call Floor2 OnIconClicked");
			Assert.Contains("label nameLabel: PVPTower_s1Iron Vex\nlabel lb_level: 13\nlabel CommonAmountLabel: 40\n", HostFixture.WaitFor("label label: 1800/1800", 5f));
			Host.Run("call PVPTowerEnemyDetailPopup OnClose");

			// The title bar's restart (free the first time, 3 a day) sends the reset and opens the difficulty page.
			Host.Run("call PVPTowerPage(Clone) ResetTowerBattle");
			Assert.Contains("label chancesLabel: (purchaseChances 3/3)", Host.Show());
			Host.Run("click UIAlert-Button-Confirm");
			HostFixture.WaitFor("label _lb_title: PVPTower\n", 5f);
			Assert.Contains(RequestsSince(before), r => r.Path == "/api/pvp_tower/pvp_tower_reset_battle" && r.Parameters["gem_cost"] == "0");
			// The run is over: back on the main page, the tower opens on the difficulty page again.
			Host.Run("call MainSceneController OnClick_PageMain");
			HostFixture.WaitFor("label playerName:", 10f);
			OpenFromMainPage("call pageMain ToPVPTowerPage", "label _lb_title: PVPTower\n");
			Assert.DoesNotContain("label levelLabel: 6", Host.Show());
			Assert.Contains("label _lb_title: PVPTower\n", Host.Show());
		}
		finally
		{
			lock (GameServerStandIn.Meta) GameServerStandIn.Kept.Remove("api/pvp_tower/pvp_tower_get_detail");
		}
	}

	[Fact]
	public void The_towers_shop_sells_a_good_for_tower_points_and_refuses_a_dearer_one()
	{
		// The server keeps this player with 120 tower points (the state file of a player who won some).
		JObject state = JObject.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "GameServer", "data", "state", "pvp_tower_points.json")));
		lock (GameServerStandIn.Meta) GameServerStandIn.Me.Merge(state["me"]);
		try
		{
			host.MainPage();
			int before = HostFixture.Mark();
			OpenFromMainPage("call pageMain ToPVPTowerPage", "label _lb_title: PVPTower\n");
			// get_pvp_tower_shop_data's record over get_item_settings' goods, by their sort: the
			// potion (40 points, 4 of 5 left), the crystal (200: more than the player has, in red), the gold.
			Host.Run("call PVPTowerDifficluty(Clone) SwitchToShopPage");
			string shop = HostFixture.WaitFor("label itemNameLabel: Gold", 5f);
			Assert.Contains("label pointLabel: 120\nlabel itemNameLabel: AP potion\nlabel CommonAmountLabel: 2\nlabel pointLabel: [FFFFFF]40[-]\nlabel amountLabel: 4/5\nlabel itemNameLabel: Fire crystal\nlabel CommonAmountLabel: 3\nlabel pointLabel: [EB1310]200[-]\n", shop);
			// The crystal: its price in red, the confirm disabled, nothing sent.
			Host.Run("call TowerShopCell(Clone)#2 OnCellClick");
			Assert.Contains("button m_BtnConfirm (disabled)", HostFixture.WaitFor("label m_LabelItemName: Fire crystal", 3f));
			Host.Run("click m_BtnConfirm");
			Host.Run("click m_BtnCancel");
			Host.Run("wait 1");
			Assert.Empty(HostFixture.Sent(before, "/api/pvp_tower/pvp_tower_shop_purchase_item"));
			// Two potions: 80 points; the answer's points left and record.
			Host.Run("call TowerShopCell(Clone) OnCellClick");
			HostFixture.WaitFor("label m_LabelItemName: AP potion", 3f);
			Host.Run("click m_BtnAdd");
			Host.Run("click m_BtnConfirm");
			Assert.Contains("label amountLabel: 2/5\n", HostFixture.WaitFor("label pointLabel: 40\n", 5f));
			GameServerStandIn.Request bought = HostFixture.Sent(before, "/api/pvp_tower/pvp_tower_shop_purchase_item").Single();
			Assert.Equal("1,2,80", bought.Parameters["gift_id"] + "," + bought.Parameters["amount"] + "," + bought.Parameters["cost"]);
		}
		finally
		{
			lock (GameServerStandIn.Meta)
			{
				GameServerStandIn.Me.RemoveAll();
				GameServerStandIn.Kept.Remove("api/pvp_tower/get_pvp_tower_shop_data");
			}
		}
	}

	[Fact]
	public void A_records_replay_plays_the_stored_team_from_the_stored_seed_then_goes_back_to_the_records()
	{
		host.MainPage();
		NormalSpeed();
		int before = HostFixture.Mark();
		OpenFromMainPage("call pageMain OnPVPClicked", "label m_LabPlayerName: Old Tom");
		Host.Run("call m_BattlePanel OnBtnBattleRecordClick");
		HostFixture.WaitFor("label TitleLabel: pvpRecord", 5f);
		// The first attack's replay (record 501) asks the server for its stored battle.
		Host.Run("call PvPRecordElement(Clone) OnReplayClick");
		string replay = HostFixture.WaitFor("/2859\n", 15f);
		Assert.Contains(RequestsSince(before), r => r.Path == "/api/pvp/pvp_replay" && r.Parameters["battle_log_id"] == "501");
		// pvp_replay's answer: the team as it was (pets 1 and 2: 5413, not the player's team of
		// now) against Blaze's stored wave.
		Assert.StartsWith("scene Game_PVP", replay);
		Assert.Contains("label _opponentName: Blaze\n", replay);
		Assert.Contains("/5413\n", replay);
		// Played from the record's seed (its pvp_data), the fight goes as it went: the same turns to
		// the same end.
		Host.Run("call GameSystem ToggleSpeedup");
		string end = HostFixture.WaitFor("label label: 0/5413\n", 120f);
		Assert.Contains("label label: 0/5413\nlabel label: 452/2859\n", end);
		// A replay's end has no answer to show: the game goes back to the main scene and its arena,
		// which opens the records again (the restore the end set: "isReplay").
		string back = HostFixture.WaitFor("label m_ResultLabel: [4DBF31]WIN[-]", 30f);
		Assert.StartsWith("scene MainGameScene", back);
		Assert.Contains("label m_LabelChallengeRemain: 4/5", back);
		Assert.Contains("label TitleLabel: pvpRecord", back);
		Assert.Equal(2, RequestsSince(before).Count(r => r.Path == "/api/pvp/pvp_battle_record"));
		Host.Run("call PvPRecordPopup OnClose");
		NormalSpeed();
	}

	[Fact]
	public void The_shop_pages_pvp_shop_lists_its_goods_sells_one_for_honour_and_a_sold_out_one_says_so()
	{
		// The server keeps this player with story battle 1016 won and 120 honour (the state file of
		// a player whose PvP shop is open).
		JObject state = JObject.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "GameServer", "data", "state", "pvp_shop.json")));
		lock (GameServerStandIn.Meta)
		{
			GameServerStandIn.Meta.Merge(new JObject { ["completed_battle_id"] = state["completed_battle_id"] });
			GameServerStandIn.Me.Merge(state["me"]);
		}
		try
		{
			host.MainPage();
			int before = HostFixture.Mark();
			Host.Run("wait 2");
			Host.Run("call MainSceneController OnClick_PageShop");
			Host.Run("wait 2");
			Host.Run("call pageShop PvPShopOnClick");
			// pvp_store_list's goods by their sort: the potion (30 honour, 4 of 5 left), the crystal
			// (200: more than the player has, in red), the gold (bought out).
			string shop = HostFixture.WaitFor("label itemNameLabel: Gold", 10f);
			Assert.Contains("label _lb_title: exchangeReward", shop);
			Assert.Contains("label m_LabHonorPoint: 120", shop);
			Assert.Contains("label itemNameLabel: AP potion\nlabel CommonAmountLabel: 2\nlabel pointLabel: [FFFFFF]30[-]\nlabel amountLabel: 4/5\n", shop);
			Assert.Contains("label itemNameLabel: Fire crystal\nlabel CommonAmountLabel: 3\nlabel pointLabel: [EB1310]200[-]\n", shop);
			Assert.Contains("label amountLabel: [AF090F]0[-][4E3D33]/1[-]", shop);

			// Two potions: 60 honour; the answer's honour left and amount bought.
			Host.Run("call PvPShopCell(Clone) OnCellClick");
			HostFixture.WaitFor("label TitleLabel: popup_purchase_confirm", 3f);
			Host.Run("call MultiPurchasePopup OnBtnAddClicked");
			Assert.Contains("label m_LabelPrice: [FFFFFF]60[-]", Host.Show());
			Host.Run("call MultiPurchasePopup OnBtnConfirmClicked");
			string bought = HostFixture.WaitFor("label m_LabHonorPoint: 60", 10f);
			Assert.Contains("label m_LabHonorPoint: 60", bought);
			Assert.Contains("label amountLabel: 2/5\n", bought);
			Assert.Contains(RequestsSince(before), r => r.Path == "/api/pvp/pvp_store_list");
			Assert.Contains(RequestsSince(before), r => r.Path == "/api/pvp/pvp_purchase_gift" && r.Parameters["gift_id"] == "11" && r.Parameters["amount"] == "2");

			// The bought-out gold: the code's own notice, nothing sent.
			int sent = HostFixture.Mark();
			Host.Run("wait 1");
			Host.Run("call PvPShopCell(Clone)#3 OnCellClick");
			Assert.Contains("label messageLabel: peeQuantity", HostFixture.WaitFor("peeQuantity", 3f));
			Assert.DoesNotContain(RequestsSince(sent), r => r.Path == "/api/pvp/pvp_purchase_gift");
			Host.Run("click UIAlert-Button-Confirm");
		}
		finally
		{
			lock (GameServerStandIn.Meta)
			{
				GameServerStandIn.Me.RemoveAll();
				((JObject)GameServerStandIn.Meta["completed_battle_id"]).Remove("1016");
			}
			((JObject)MainGameController.RunningGame.playerInfo.MetaNode["completed_battle_id"]).Remove("1016");
		}
	}

	[Fact]
	public void The_shop_pages_guild_shop_opens_for_a_guild_member()
	{
		HostFixture.MakeGuildMember();
		try
		{
			host.MainPage();
			int before = HostFixture.Mark();
			Host.Run("wait 2");
			Host.Run("call MainSceneController OnClick_PageShop");
			Host.Run("wait 2");
			Host.Run("call pageShop GuildShopOnClick");
			// guild_shop_data's goods, in red: the member has no guild points.
			string shop = HostFixture.WaitFor("label itemNameLabel: AP potion", 10f);
			Assert.Contains("label title: guild_shop", shop);
			Assert.Contains("label pointLabel: [EB1310]30[-]\nlabel amountLabel: 1/5\n", shop);
			Assert.Contains(RequestsSince(before), r => r.Path == "/api/guild/guild_shop_data");
		}
		finally
		{
			lock (GameServerStandIn.Meta) GameServerStandIn.Me.RemoveAll();
		}
	}
}
