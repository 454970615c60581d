using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	// The block battle (job 5): from a chapter's stage, its helper and the team editor, the battle
	// scene plays the stage's two waves on auto or by hand to the win, sends battle_end, shows the
	// result page's rewards from the answer and goes back to the main scene; a pause quit loses.
	[Collection("Host")]
	public class BattleTests : System.IDisposable
	{
		readonly HostFixture host;

		public BattleTests(HostFixture host)
		{
			this.host = host;
		}

		public void Dispose()
		{
			host.CheckNoExceptions();
		}

		// The result page's confirm: back to the main scene, on the battle's chapter map.
		static string Confirm()
		{
			Host.Run("wait 3");
			Host.Run("call prefabResultPage(Clone) OnConfirmClicked");
			return HostFixture.WaitFor("label playerName:", 30f);
		}

		static SimpleJSON.JSONNode BattleEnd()
		{
			lock (GameServerStandIn.Requests)
				return SimpleJSON.JSON.Parse(ThreadSave.GetValue(GameServerStandIn.Requests.Last(r => r.Path == "/api/battle/battle_end/1001").Parameters["e"]));
		}

		[Fact]
		public void A_stage_battle_plays_on_auto_to_the_win_and_its_result()
		{
			// The first wave's two enemies of the stage's battle data (battle_start/1001): their HP
			// summed, and their turns to attack.
			string battle = host.StageBattle();
			Assert.StartsWith("scene Game_LinkMatch", battle);
			Assert.Contains("label label: 849/849", battle);
			Assert.Contains("label _stageLabel: WAVE 1/2", battle);
			Host.Run("call GameSystem OnClick_AutoBattle");
			// The pets' links and skills beat wave 1; the boss wave comes on with its HP.
			Assert.Contains("label label: 1449/1449", HostFixture.WaitFor("label label: 1449/1449", 40f));
			// The wave's background fade ends with the next background in front, in full.
			Host.Run("wait 2");
			var background = UnityEngine.Object.FindObjectOfType<CoreGameSystem>().ui.SecondBackground.bf_BackTexture;
			Assert.True(background.enabled);
			Assert.Equal(1f, background.alpha);
			// The win sends battle_end; the result page shows the answer's rewards.
			string result = HostFixture.WaitFor("label CommonAmountLabel: 5", 60f);  // the gems
			Assert.Contains("label addCoinsLabel: + 420", result);
			Assert.Contains("label addExpLabel: + 60", result);
			Assert.Contains("label StageNameLabel: battle_1001", result);
			var record = BattleEnd();
			Assert.Equal("BL1001", record["battle_log_id"].Value);
			Assert.True(record["win"].AsBool);
			Assert.Equal("20001", record["helper"].Value);
			Assert.StartsWith("scene MainGameScene", Confirm());
		}

		// Played by hand, as the README reads the board: each move drags the first three touching
		// cells that may link, until the result page (the destroy effects go back to their pool).
		// The win's page has no suggestions; the next battle quit from its pause page is lost.
		[Fact]
		public void A_stage_battle_played_by_hand_ends_in_its_result_and_a_quit_one_is_lost()
		{
			string screen = host.StageBattle();
			for (int move = 0; move < 150 && !screen.Contains("label StageNameLabel:"); move++)
			{
				var board = Regex.Matches(screen, @"block (\d),(\d): (\w+)").ToDictionary(m => (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value)), m => Enum.Parse<BlockType>(m.Groups[3].Value));
				var link = board.Keys.SelectMany(a => Touching(a).SelectMany(b => Touching(b).Select(c => new[] { a, b, c })))
					.FirstOrDefault(cells => cells[2] != cells[0] && cells.All(board.ContainsKey) && Links(cells.Select(c => board[c]).ToArray()));
				if (link != null)
					Host.Run("drag " + string.Join(" ", link.Select(c => c.Item1 + "," + c.Item2)));
				Host.Run("wait 1");
				screen = Host.Show();
			}
			screen = HostFixture.WaitFor("label CommonAmountLabel: 5", 10f);  // the rewards count up
			Assert.Contains("label addCoinsLabel: + 420", screen);
			Assert.DoesNotContain("btnSuggest", screen);
			Assert.True(BattleEnd()["win"].AsBool);
			// The battle's highest hit, sent as highest_dmg when it beats the player's record.
			Assert.True(UnityEngine.Object.FindObjectOfType<CoreGameSystem>().Mode.damageHighest > 0);
			Confirm();
			host.StageBattle();
			Host.Run("call GameSystem OnPauseTapped");
			HostFixture.WaitFor("label missionWave: 1/2", 5f);
			Host.Run("call _pausePageObj OnQuitTapped");
			string lost = HostFixture.WaitFor("label StageNameLabel: battle_1001", 20f);
			Assert.Contains("label label: 0/7132", lost);
			Assert.Contains("button btnSuggestSummon", lost);
			Assert.False(BattleEnd()["win"].AsBool);
			Assert.Equal("Pause Quit", BattleEnd()["reason_lose"].Value);
			Assert.StartsWith("scene MainGameScene", Confirm());
		}

		// The story's progression: stage 1-2 (80 AP: the battle button's AP offer bought) won on auto
		// shows battle_end/1002's rewards; back on the map, stage 1-3, locked before, is open and its
		// battle (battle_start/1003) starts on its board with the stage's enemies, then ends (a battle
		// left open would leave its page to restore). The server's kept win is undone after.
		[Fact]
		public void Stage_1_2_won_shows_its_result_and_opens_stage_1_3_whose_battle_starts()
		{
			StageSelectionStatus Stage3() => UnityEngine.Object.FindObjectOfType<ChapterMap>()._stageIcons[2].Status;
			void Battle(string stage, string name)
			{
				Host.Run("click NewStageSelectionIcon(Clone)#" + stage);
				HostFixture.WaitFor("label nameLabel: " + name, 10f);
				Host.Run("call StageDetailPopup BattleButtonClick");
				HostFixture.WaitFor("label titleLabel: AP_Purchase_Title", 5f);
				Host.Run("click UIAlert-Button-Confirm");
				HostFixture.WaitFor("label lb_petName: Helper Aki", 10f);
				Host.Run("call Friend_0 FriendSelected");
				HostFixture.WaitFor("label lb_battle: team_battle", 10f);
				Host.Run("call prefabTeamEditor(Clone) btnBattleClicked");
			}
			try
			{
				host.MainPage();
				Host.Run("wait 3");
				Host.Run("call pageMain OnChapterClicked");
				HostFixture.WaitFor("label stageNumber: 1 - 3", 10f);
				Host.Run("wait 3");  // the map's page move ends
				Assert.Equal(StageSelectionStatus.StatusLocked, Stage3());
				Assert.Contains("button NewStageSelectionIcon(Clone) (disabled)", Host.Show());
				int mark = HostFixture.Mark();
				Assert.Equal("collider off: NewStageSelectionIcon(Clone)#3 takes no click\n", Host.Run("click NewStageSelectionIcon(Clone)#3"));
				Host.Run("wait 2");
				Assert.DoesNotContain("label nameLabel:", Host.Show());
				Assert.Empty(HostFixture.Sent(mark, "/api/battle/stage/103"));
				Battle("2", "battle_1002");
				HostFixture.WaitFor("label turnLabel: 3", 20f);
				Host.Run("call GameSystem OnClick_AutoBattle");
				string result = HostFixture.WaitFor("label CommonAmountLabel: 5", 90f);  // the gems
				Assert.Contains("label addExpLabel: + 60\nlabel addCoinsLabel: + 420", result);
				Assert.Contains("label StageNameLabel: battle_1002\nlabel StageNumberLabel: 1-2", result);
				Confirm();
				HostFixture.WaitFor("label stageNumber: 1 - 3", 10f);
				Host.Run("wait 3");
				Assert.Equal(StageSelectionStatus.StatusCurrent, Stage3());
				Assert.DoesNotContain("button NewStageSelectionIcon(Clone) (disabled)", Host.Show());
				Battle("3", "battle_1003");
				string battle = HostFixture.WaitFor("label turnLabel: 3", 20f);
				Assert.StartsWith("scene Game_LinkMatch", battle);
				Assert.Contains("label label: 849/849", battle);
				Assert.Contains("label _stageLabel: WAVE 1/2", battle);
				Assert.NotNull(HostFixture.LastSent("/api/battle/battle_start/1003"));
				Host.Run("call GameSystem OnClick_AutoBattle");
				Assert.Contains("label StageNameLabel: battle_1003", HostFixture.WaitFor("label CommonAmountLabel: 5", 90f));
				Confirm();
			}
			finally
			{
				lock (GameServerStandIn.Meta)
				{
					(GameServerStandIn.Meta["completed_battle_id"] as Newtonsoft.Json.Linq.JObject)?.Remove("1002");
					GameServerStandIn.Kept.Remove("api/battle/map_group/1/0");
				}
				(MainGameController.RunningGame.playerInfo.MetaNode["completed_battle_id"] as Newtonsoft.Json.Linq.JObject)?.Remove("1002");
				MainGameController.RunningGame.dict_MapGroup.Remove("1");
			}
		}

		// The cells that touch a cell: above and below, and in each next column the one at its row
		// and the one above (odd columns sit half a block higher) or below (even columns).
		static (int, int)[] Touching((int x, int y) c)
		{
			int side = c.x % 2 == 1 ? c.y - 1 : c.y + 1;
			return new[] { (c.x, c.y - 1), (c.x, c.y + 1), (c.x - 1, c.y), (c.x - 1, side), (c.x + 1, c.y), (c.x + 1, side) };
		}

		// Blocks link when they are of one colour, with items of one kind (a type's tens, as Block
		// reads its group), and no colour switcher.
		static bool Links(BlockType[] types)
		{
			return types.Where(t => t <= BlockType.COLOR_YELLOW).Distinct().Count() == 1 && !types.Contains(BlockType.COLOR_SWITCHER)
				&& types.Where(t => t > BlockType.COLOR_YELLOW).Select(t => (int)t / 10 % 10).Distinct().Count() <= 1;
		}

		// A pet's attack in a round: its attack scaled by the runes it took (a full share at 3,
		// more past 3) and by the round's combo.
		[Fact]
		public void A_pets_damage_follows_its_runes_and_the_combo()
		{
			Assert.Equal(400f, BattleFormula.CalculatePetDamage(2, 600f, 1, 0.1f), 3);
			Assert.Equal(600f, BattleFormula.CalculatePetDamage(3, 600f, 1, 0.1f), 3);
			Assert.Equal(600f * (1 + 2 * Config.blockDamageOver3), BattleFormula.CalculatePetDamage(5, 600f, 1, 0.1f), 3);
			Assert.Equal(600f * 1.2f, BattleFormula.CalculatePetDamage(3, 600f, 3, 0.1f), 3);
		}
	}
}
