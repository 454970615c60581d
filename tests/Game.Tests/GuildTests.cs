using System.Linq;
using Xunit;

namespace Game.Tests
{
	// Chat, guild, guild raid and co-op, each from the main page through the host.
	[Collection("Host")]
	public class GuildTests : System.IDisposable
	{
		readonly HostFixture host;

		public GuildTests(HostFixture host)
		{
			this.host = host;
		}

		public void Dispose()
		{
			host.CheckNoExceptions();
		}

		[Fact]
		public void A_world_chat_message_goes_through_the_chat_server_and_comes_back_to_the_room()
		{
			host.MainPage();
			// The main page settles (its opening pages) before the player opens the chat.
			Host.Run("wait 4");
			Host.Run("call NavBar chatButtonClicked");
			Assert.Contains("label title: global_chatroom", HostFixture.WaitFor("global_chatroom", 5f));
			// The chat socket registers with the player's id.
			for (int i = 0; i < 20 && !ChatSocket.Instance.isRegistered; i++) Host.Run("wait 0.5");
			lock (SocketServerStandIn.Events)
				Assert.Contains(SocketServerStandIn.Events, e => e.Name == "register" && e.Data.Contains("\"user_id\":\"10001\""));

			Host.Run("type inputField Hello guild world");
			Host.Run("call messageControl onSubmit");
			string room = HostFixture.WaitFor("label lb_msg: Hello guild world", 5f);

			Assert.Contains("label lb_msg: Hello guild world", room);
			lock (SocketServerStandIn.Events)
				Assert.Contains(SocketServerStandIn.Events, e => e.Name == "chat_message"
					&& e.Data.Contains("\"m\":\"Hello guild world\"") && e.Data.Contains("\"n\":\"Tester\"") && e.Data.Contains("\"c\":0"));

			// The emoji templates (after the message's cool-down): a picked one is sent as a message.
			Host.Run("wait 3");
			Host.Run("call messageControl OnClick_Emoji");
			Host.Run("wait 1");
			Host.Run("click EmojiTemplateCell 01");
			Assert.Contains("label lb_msg: emoji_cry", HostFixture.WaitFor("label lb_msg: emoji_cry", 5f));
			lock (SocketServerStandIn.Events)
				Assert.Contains(SocketServerStandIn.Events, e => e.Name == "chat_message" && e.Data.Contains("\"m\":\"emoji_cry\""));
		}

		[Fact]
		public void With_no_guild_the_player_searches_applies_and_creates_one_which_then_opens()
		{
			host.MainPage();
			Host.Run("wait 4");
			Host.Run("call MainSceneController OnClick_PageGuild");
			string list = HostFixture.WaitFor("label NameLabel: Sun Keepers", 5f);
			Assert.Contains("label NameLabel: Moon Wardens", list);
			Assert.Contains("label MemberLimiteLabel:  / 30", list);
			Assert.Contains("label _gemCostLabel: 200", HostFixture.WaitFor("label _gemCostLabel: 200", 3f));

			Host.Run("type _keywordInput Moon");
			Host.Run("call _joinGuildPage SearchGuildList");
			Assert.Contains("label _titleLabel: searchGuildResult", HostFixture.WaitFor("searchGuildResult", 3f));
			Assert.True(HostFixture.Sent("guild/find_guilds", "guild_name", "Moon"));

			Host.Run("call GuildCell(Clone) OnJoinGuildBtnClicked");
			Assert.Contains("joinGuildSent", HostFixture.WaitFor("joinGuildSent", 3f));
			Assert.True(HostFixture.Sent("guild/join_guild_request", "guild_id", "301"));

			Host.Run("type _inputField Star Forge");
			Host.Run("call _createGuildPage OnCreateGuild");
			string guild = HostFixture.WaitFor("label _nameLabel: Star Forge", 8f);
			Assert.Contains("label gems: 140", guild);  // create_guild's me: the cost paid, the player a leader
			Assert.Contains("label _memberCountLabel: 2/20", guild);
			Assert.Contains("label _bulletinLabel: Welcome, forgers!", guild);
			Assert.True(HostFixture.Sent("guild/create_guild", "guild_name", "Star Forge"));
			Assert.True(HostFixture.Sent("guild/create_guild", "icon_id", "1"));

			// The lobby: the members of the guild's detail, each with its position and donations.
			Host.Run("call GuildPanel(Clone) OnGuildLobbyClicked");
			string members = HostFixture.WaitFor("label lb_petName: Mira", 5f);
			Assert.Contains("label lb_petName: Tester", members);
			Assert.Contains("label m_LabelGuildRank: GuildPos_Member\nlabel m_LabelBuildPoint: 2\nlabel m_LabelDonatePoint: 1", members);
		}

		[Fact]
		public void A_guild_member_opens_the_guild_donates_at_its_altar_and_talks_in_its_chat_room()
		{
			HostFixture.MakeGuildMember();
			try
			{
				string guild = host.GuildMemberPage();
				Assert.Contains("label _memberCountLabel: 2/20", guild);

				// The altar: the donation tiers of guild_donation_prize and the guild's points; a donation.
				Host.Run("call prefabGuild(Clone) OnGuildAltarClicked");
				string altar = HostFixture.WaitFor("label m_LabPrize: advanceDonateReward", 5f);
				Assert.Contains("label m_CurrentDonatePoint: 45", altar);
				Assert.Contains("label m_LabPrize: basicDonateReward\nlabel m_LabAmount: 10\nlabel m_LabAmount: 20\nlabel m_LabAmount: 1000\nlabel m_CostLabel: 10000\nbutton m_Button\nlabel m_UILabel: donate\n", altar);
				Host.Run("call DonateCell1 OnBtnPurchaseClicked");
				Assert.Contains("label costLabel: [4E3D33]10000[-]", HostFixture.WaitFor("costLabel", 3f));
				Host.Run("click UIAlert-Button-Confirm");
				string donated = HostFixture.WaitFor("label m_CurrentDonatePoint: 55", 5f);
				Assert.Contains("label m_UILabel: donateReady", donated);
				Assert.True(HostFixture.Sent("guild/guild_donate", "oblation_id", "1"));
				Host.Run("call PagesManager OnBackButtonTapped");
				Host.Run("wait 2");

				Host.Run("call NavBar chatButtonClicked");
				HostFixture.WaitFor("global_chatroom", 5f);
				Host.Run("wait 2");
				Host.Run("call ChatGroupPage(Clone) SwitchToGuildChannel");
				string room = HostFixture.WaitFor("label lb_msg: Boss raid at nine tonight", 5f);
				Assert.Contains("label _lb_title: guild_chatroom", room);
				Assert.Contains("label lb_systemMsg: Action_ID_04", room);
				Assert.True(HostFixture.Sent("guild/guild_chat_room_get_history", "log_id", "0"));
				// The history's answer takes the loading indicator away (before the 15 s poll's answer).
				for (int i = 0; i < 10 && UnityEngine.GameObject.Find(FullScreenLoading.ObjectName) != null; i++) Host.Run("wait 0.5");
				Assert.Null(UnityEngine.GameObject.Find(FullScreenLoading.ObjectName));

				Host.Run("type inputField Ready at nine");
				Host.Run("call messageControl onSubmit");
				Assert.Contains("label lb_msg: Ready at nine", HostFixture.WaitFor("label lb_msg: Ready at nine", 5f));
				Assert.True(HostFixture.Sent("guild/guild_chat_room_send_message", "message", "Ready at nine"));
			}
			finally
			{
				lock (GameServerStandIn.Meta) GameServerStandIn.Me.RemoveAll();
			}
		}

		[Fact]
		public void The_coop_lobby_lists_the_open_rooms_of_the_coop_server_and_a_full_one_says_so()
		{
			host.MainPage();
			Host.Run("wait 4");
			Host.Run("call pageMain coopBattleClicked");
			// The global socket registers, then the lobby asks for its rooms.
			string list = HostFixture.WaitFor("label NameLabel: Storm drake", 20f);
			Assert.Contains("label lb_Chapter: 3-1\nlabel NameLabel: Coral golem", list);
			Assert.Contains("label CostLabel: 15", list);
			// The password room is not listed.
			Assert.DoesNotContain("Ivy", list);
			lock (SocketServerStandIn.Events)
				Assert.Contains(SocketServerStandIn.Events, e => e.Name == "get_lobby_rooms");

			Host.Run("call Tab1 ButtonDiClick");
			string rooms = HostFixture.WaitFor("roomOwner：Ren", 10f);
			Assert.Contains("label roomOwner: roomOwner：Aki\nlabel roomMessage: Quick clear, all welcome", rooms);
			Host.Run("call CoopBattleRoomCell(Clone)#2 OnClick_RoomisFull");
			Assert.Contains("label messageLabel: coop_full_notice", HostFixture.WaitFor("coop_full_notice", 3f));
			Host.Run("click UIAlert-Button-Confirm");
		}

		[Fact]
		public void A_player_joins_a_coop_room_sees_its_members_and_gets_ready()
		{
			host.MainPage();
			Host.Run("wait 4");
			Host.Run("call pageMain coopBattleClicked");
			HostFixture.WaitFor("label NameLabel: Storm drake", 20f);
			Host.Run("call CoopBattleRoomCell(Clone) OnPlayButtonClicked");
			// The room: Aki hosts (1P), the player is 2P; each seat shows its pet's level.
			string room = HostFixture.WaitFor("label name: Tester", 15f);
			Assert.Contains("label Namelabel: Coral golem\nlabel roomMessage: Quick clear, all welcome", room);
			Assert.Contains("label lb_level: Lv.30", room);
			Assert.Contains("label idx: 1P\nlabel name: Aki", room);
			Assert.Contains("label lb_level: Lv.12", room);
			Assert.Contains("label idx: 2P\nlabel name: Tester", room);
			Assert.Contains("button btnReady", room);
			lock (SocketServerStandIn.Events)
			{
				Assert.Contains(SocketServerStandIn.Events, e => e.Name == "join_lobby_room" && e.Data.Contains("\"lobby_id\":\"lobby-7\""));
				Assert.Contains(SocketServerStandIn.Events, e => e.Name == "edit_pet" && e.Data.Contains("\"pet_serial_ids\":[\"1\",\"2\"]"));
			}

			// The team confirmed on the team page opened from the room (EditTeam's confirm) is sent:
			// its first two pets.
			var pets = MainGameController.RunningGame.playerInfo.PetList;
			UnityEngine.Object.FindObjectOfType<CoopRoomWaitingNavPage>().updateTeamData(new PlayerBattleTeam { PetList = { pets["3"], pets["1"] } });
			Host.Run("wait 1");
			lock (SocketServerStandIn.Events)
				Assert.Contains(SocketServerStandIn.Events, e => e.Name == "edit_pet" && e.Data.Contains("\"pet_serial_ids\":[\"3\",\"1\"]"));

			Host.Run("call CoopRoomWaitingNavPage(Clone) ReadyClient");
			string ready = HostFixture.WaitFor("button btnCancel", 5f);
			Assert.DoesNotContain("button btnReady", ready);
			lock (SocketServerStandIn.Events)
				Assert.Contains(SocketServerStandIn.Events, e => e.Name == "user_ready" && e.Data.Contains("\"is_ready\":true"));
		}

		[Fact]
		public void Joining_a_coop_room_the_server_no_longer_has_gives_the_codes_join_failure()
		{
			host.MainPage();
			Host.Run("wait 4");
			Host.Run("call pageMain coopBattleClicked");
			string list = HostFixture.WaitFor("label NameLabel: Storm drake", 20f);
			Assert.Equal(2, list.Split('\n').Count(line => line == "label NameLabel: Storm drake"));  // Ren's room and Sora's
			// Sora's room of the list has closed: the co-op server knows no such room.
			Host.Run("call CoopBattleRoomCell(Clone)#3 OnPlayButtonClicked");
			string failed = HostFixture.WaitFor("label messageLabel: coop_join_fail", 4f);  // at the answer, not the room's load timeout
			Assert.Contains("label titleLabel: coop_join_title\nlabel messageLabel: coop_join_fail", failed);
			lock (SocketServerStandIn.Events)
				Assert.Contains(SocketServerStandIn.Events, e => e.Name == "join_lobby_room" && e.Data.Contains("\"lobby_id\":\"lobby-12\""));
			Host.Run("click UIAlert-Button-Confirm");

			// An invite's join while the co-op server cannot be reached: the code's join failure once
			// its waits run out, not a wait for ever.
			string server = APIPath.COOP_SERVER_DOMAIN;
			NoticeCoop invite = new UnityEngine.GameObject("NoticeCoop").AddComponent<NoticeCoop>();
			invite.roomId = "lobby-7";
			try
			{
				GlobalSocket.Instance.socket.url = APIPath.COOP_SERVER_DOMAIN = "ws://127.0.0.1:1/socket.io/?EIO=4&transport=websocket";
				GlobalSocket.Instance.socket.Connect();
				Host.Run("wait 1");
				Host.Run("call NoticeCoop OnClick_Join");
				Assert.Contains("label titleLabel: coop_join_title\nlabel messageLabel: coop_join_fail", HostFixture.WaitFor("coop_join_fail", 40f));
				Host.Run("click UIAlert-Button-Confirm");
			}
			finally
			{
				APIPath.COOP_SERVER_DOMAIN = server;
				UnityEngine.Object.Destroy(invite.gameObject);
				for (int i = 0; i < 40 && !GlobalSocket.Instance.isRegistered; i++) Host.Run("wait 0.5");
			}
		}

		[Fact]
		public void A_player_creates_a_coop_room_sees_its_member_get_ready_and_starts_the_battle_which_plays_alone_to_its_result()
		{
			host.MainPage();
			Host.Run("wait 4");
			Host.Run("call pageMain coopBattleClicked");
			HostFixture.WaitFor("label NameLabel: Storm drake", 20f);
			// The create tab: a room's battle opens the create popup (its rank range), created for all.
			Host.Run("call Tab1 ButtonDiClick");
			HostFixture.WaitFor("roomOwner：Ren", 10f);
			Host.Run("call CoopBattleRoomCell(Clone) OnPlayButtonClicked");
			HostFixture.WaitFor("rankRangeLabel", 5f);
			Host.Run("call CoopCreateRoomPopup(Clone) CreateRoom");
			// The player hosts (1P); Noa has joined as 2P and is preparing.
			string room = HostFixture.WaitFor("label name: Noa", 15f);
			Assert.Contains("label Namelabel: Coral golem\ninput InputField: Golem run, come along", room);
			Assert.Contains("label idx: 1P\nlabel name: Tester", room);
			Assert.Contains("label lb_level: Lv.22", room);
			Assert.Contains("label idx: 2P\nlabel name: Noa\nlabel prepareMark: preparing", room);
			lock (SocketServerStandIn.Events)
				Assert.Contains(SocketServerStandIn.Events, e => e.Name == "create_lobby_room"
					&& e.Data.Contains("\"battle_id\":\"2301\"") && e.Data.Contains("\"pass\":\"\"") && e.Data.Contains("\"near\":\"0\""));
			CoopRoomWaitingNavPage page = UnityEngine.Object.FindObjectOfType<CoopRoomWaitingNavPage>();
			Assert.False(page.btnStart.isEnabled);

			// The room's status: Noa is ready, so the host may start.
			Host.Run("call CoopRoomWaitingNavPage(Clone) GetRoomStatus");
			Assert.Contains("label idx: 2P\nlabel name: Noa\nlabel readyMark: ready", HostFixture.WaitFor("readyMark", 5f));
			Assert.True(page.btnStart.isEnabled);
			try
			{
				// The start: the seats' order with each seat's pet goes to the co-op server, whose
				// answer (the battle's log id) the player joins on the game server.
				Host.Run("call CoopRoomWaitingNavPage(Clone) EnterBattle");
				Assert.Contains("scene Game_LinkMatch", HostFixture.WaitFor("scene Game_LinkMatch", 10f));
				lock (SocketServerStandIn.Events)
					Assert.Contains(SocketServerStandIn.Events, e => e.Name == "battle_enter" && System.Text.RegularExpressions.Regex.IsMatch(e.Data,
						"\"user_id\":\"10001\".*\"pet_serial_id\":\"1\".*\"user_id\":\"20003\".*\"pet_serial_id\":\"81\".*\"user_id\":\"10001\".*\"pet_serial_id\":\"2\".*\"user_id\":\"20003\".*\"pet_serial_id\":\"82\""));
				lock (GameServerStandIn.Requests)
					Assert.Contains(GameServerStandIn.Requests, r => r.Path == "/api/coop_battle/coop_battle_join");

				// The battle's co-op link (CoreGameSystem._socket) is null: after its wait the code
				// plays on alone, the player taking every seat (Noa's too).
				string alone = HostFixture.WaitFor("messageLabel: coop_tosingle", 20f);
				Assert.Contains("label coopName: Tester\nlabel coopName: Tester\nlabel coopName: Tester\nlabel coopName: Tester", alone);
				Host.Run("click UIAlert-Button-Confirm");
				HostFixture.WaitFor("label turnLabel:", 20f);
				for (int i = 0; i < 20 && !UnityEngine.Object.FindObjectOfType<Coop_LinkMatch>().isAutoBattleMode; i++)
				{
					Host.Run("call GameSystem OnClick_AutoBattle");  // taken once the board is in play
					Host.Run("wait 1");
				}
				// The boss's fall ends the battle: its end goes to the game server, the result shows its answer.
				string result = HostFixture.WaitFor("label CommonAmountLabel: 50", 120f);  // the gems
				Assert.Contains("label addExpLabel: + 80\nlabel addCoinsLabel: + 1200", result);
				Assert.Contains("label StageNameLabel: Coral golem", result);
				lock (GameServerStandIn.Requests)
				{
					var record = SimpleJSON.JSON.Parse(ThreadSave.GetValue(GameServerStandIn.Requests.Last(r => r.Path == "/api/coop_battle/coop_battle_end").Parameters["e"]));
					Assert.Equal("9101", record["battle_log_id"].Value);
					Assert.Equal("7701", record["battle_coop_id"].Value);
					Assert.True(record["win"].AsBool);
					Assert.Equal("True", record["single_play"].Value);
					Assert.Equal("1", record["player_count"].Value);
					Assert.Equal("0", record["is_guild_battle"].Value);
				}
				Host.Run("wait 3");
				Host.Run("call prefabResultPage(Clone) OnConfirmClicked");
				Assert.StartsWith("scene MainGameScene", HostFixture.WaitFor("label playerName:", 30f));
			}
			finally
			{
				// The battle's start took the room's socket handlers: the next test gets a new socket.
				UnityEngine.Object.Destroy(GlobalSocket.Instance.gameObject);
				Host.Run("wait 1");
			}
		}

		[Fact]
		public void A_guild_member_opens_the_guild_raid_and_its_battle_sends_the_boss_damage_to_the_raid_end_and_result()
		{
			HostFixture.MakeGuildMember();
			try
			{
				host.GuildMemberPage();
				// The raid of the guild's difficulty: its floors from the wave detail, the member's battles left.
				Host.Run("call prefabGuild(Clone) OnGuildBossClicked");
				string tower = HostFixture.WaitFor("label battleAmountLabel: 2", 10f);
				Assert.Contains("label floorNameLabel: Abyss titan", tower);
				Assert.Contains("label battleAmountLabel: 2\nlabel BattleMaxLabel: /3\nbutton batlleBtn", tower);
				Assert.True(HostFixture.Sent("guild_boss/get_guild_boss_wave_detail", "guild_id", "303"));
				Assert.True(HostFixture.Sent("guild_boss/get_guild_boss_wave_detail", "difficulty", "0"));
				Assert.True(GuildBossStagePage.instance.batlleBtn.isEnabled);

				// A co-op battle's end may already stand in the log: the raid's is the next one.
				int Ends() { lock (GameServerStandIn.Requests) return GameServerStandIn.Requests.Count(r => r.Path == "/api/coop_battle/coop_battle_end"); }
				int before = Ends();
				// The battle: the team, the raid's battle made on the game server, joined on the co-op server.
				Host.Run("call stagePanel OnBattleBtnCleck");
				HostFixture.WaitFor("label title: selectTeam", 5f);
				Host.Run("call prefabTeamEditor(Clone) btnBattleClicked");
				Assert.Contains("scene Game_GuildRaid", HostFixture.WaitFor("scene Game_GuildRaid", 15f));
				lock (GameServerStandIn.Requests)
					Assert.Contains(GameServerStandIn.Requests, r => r.Path == "/api/coop_battle/coop_battle_create");
				lock (SocketServerStandIn.Events)
					Assert.Contains(SocketServerStandIn.Events, e => e.Name == "guild_boss_join_battle"
						&& e.Data.Contains("\"battle_log_id\":\"9201\"") && e.Data.Contains("\"battle_coop_id\":\"8801\"") && e.Data.Contains("\"pet_id\":\"1\""));

				// The raid on auto: each hit on the boss goes to the co-op server, the raid's members
				// are counted there; the boss's fall ends the raid on the game server.
				HostFixture.WaitFor("label turnLabel: 3", 20f);
				for (int i = 0; i < 20 && !Host.Show().Contains("autoBattleLabelMessage: battle_auto"); i++)
				{
					Host.Run("call GameSystem OnClick_AutoBattle");  // taken once the board is in play
					Host.Run("wait 1");
				}
				for (int i = 0; i < 120 && Ends() == before; i++) Host.Run("wait 1");
				Assert.Contains("label memberCount: 3", Host.Show());
				lock (SocketServerStandIn.Events)
					Assert.Contains(SocketServerStandIn.Events, e => e.Name == "boss_damage_detail"
						&& System.Text.RegularExpressions.Regex.IsMatch(e.Data, "\"wave_id\":\"0\",\"boss_damage\":\\[\\{\"index\":\"0\",\"petid\":\"103\",\"isheal\":\"0\",\"damage\":\"[1-9]"));
				lock (GameServerStandIn.Requests)
				{
					var record = SimpleJSON.JSON.Parse(ThreadSave.GetValue(GameServerStandIn.Requests.Last(r => r.Path == "/api/coop_battle/coop_battle_end").Parameters["e"]));
					Assert.Equal("9201", record["battle_log_id"].Value);
					Assert.True(record["win"].AsBool);
					Assert.Equal("8801", record["battle_coop_id"].Value);
					Assert.Equal("1", record["is_guild_battle"].Value);
				}
				// The result page shows the answer's rewards; its confirm opens the main scene again on the raid's tower.
				string result = HostFixture.WaitFor("label CommonAmountLabel: 50", 20f);  // the gems
				Assert.Contains("label addExpLabel: + 80", result);
				Assert.Contains("label addCoinsLabel: + 1200", result);
				Assert.Contains("label StageNameLabel: Abyss titan", result);
				Host.Run("wait 3");
				Host.Run("call prefabResultPage(Clone) OnConfirmClicked");
				string back = HostFixture.WaitFor("label btnLabel: ruleDescription", 30f);  // the tower has come in
				Assert.StartsWith("scene MainGameScene", back);
				Assert.Contains("label _lb_title: guildRaidName", back);
				Assert.Contains("label floorNameLabel: Abyss titan", back);
				// Back to the main page as a user goes: the guild page under the raid, then the bottom bar's main page.
				Host.Run("call PagesManager OnBackButtonTapped");
				HostFixture.WaitFor("label _nameLabel: Star Forge", 5f);
				Host.Run("wait 1");  // the guild page's detail and requests answered while the player is still in the guild
				Host.Run("call MainSceneController OnClick_PageMain");
				Assert.Contains("button _mapBtn", HostFixture.WaitFor("button _mapBtn", 5f));
			}
			finally
			{
				lock (GameServerStandIn.Meta) GameServerStandIn.Me.RemoveAll();
			}
		}

		[Fact]
		public void The_guild_raids_ranking_lists_the_members_by_damage_with_the_players_own()
		{
			HostFixture.MakeGuildMember();
			try
			{
				host.GuildMemberPage();
				Host.Run("call prefabGuild(Clone) OnGuildBossClicked");
				HostFixture.WaitFor("label btnLabel: ruleDescription", 10f);
				// The ranking tab: the members of the answer by damage, the most first, and the player's rank and damage.
				Host.Run("call Tab1 ButtonDiClick");
				string ranks = HostFixture.WaitFor("label myRankingLabel:", 5f);
				Assert.Contains("label guildLevelLabel: 20\nlabel guildNameLabel: Mira\nlabel joinCountLabel: 3\nlabel scoreLabel: 12,480\n"
					+ "label guildLevelLabel: 12\nlabel guildNameLabel: Tester\nlabel joinCountLabel: 1\nlabel scoreLabel: 6,491\n", ranks);
				Assert.Contains("label myDamageLabel: 6,491\nlabel myRankingLabel: 2", ranks);
				Assert.DoesNotContain("floorNameLabel", ranks);
				lock (GameServerStandIn.Requests)
					Assert.Contains(GameServerStandIn.Requests, r => r.Path == "/api/guild_boss/get_guild_member_boss_damage_ranking");
				Host.Run("call PagesManager OnBackButtonTapped");
				HostFixture.WaitFor("label _nameLabel: Star Forge", 5f);
				Host.Run("wait 1");  // the guild page's detail and requests answered while the player is still in the guild
			}
			finally
			{
				lock (GameServerStandIn.Meta) GameServerStandIn.Me.RemoveAll();
			}
		}
	}
}
