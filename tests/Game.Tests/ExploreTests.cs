using System.Linq;
using Xunit;

namespace Game.Tests
{
	// Expedition and explore quests, companion training, the album and stories, through the host
	// from the main page.
	[Collection("Host")]
	public class ExploreTests : System.IDisposable
	{
		readonly HostFixture host;

		public ExploreTests(HostFixture host)
		{
			this.host = host;
		}

		public void Dispose()
		{
			host.CheckNoExceptions();
		}

		// The main page anew (its scene loads after the game's init call answers).
		void MainPage()
		{
			host.MainPage();
			Host.Run("wait 3");
		}

		[Fact]
		public void Companion_training_spends_one_item_and_shows_the_level_the_server_answers()
		{
			MainPage();
			Host.Run("call pageMain SwitchBossTrainingViewPage");
			string list = HostFixture.WaitFor("button Companion_101", 5f);
			Assert.True(list.Contains("label name: Luna"), list);

			Host.Run("click Companion_101");
			string room = HostFixture.WaitFor("label loyaltyExp:", 5f);
			Assert.True(room.Contains("label loyaltyLevel: LV1\nlabel loyaltyExp: 45/50\nlabel skillPoint: 2\nlabel trainingPoint: 5/10"), room);
			Assert.Contains("label quantityLabel: 3", room);

			Host.Run("call itemPrefab(Clone) OnPress");
			Host.Run("call itemPrefab(Clone) OnRelease");
			string trained = HostFixture.WaitFor("label loyaltyLevel: LV2", 5f);

			Assert.Contains("label loyaltyLevel: LV2\nlabel loyaltyExp: 5/100\nlabel skillPoint: 2\nlabel trainingPoint: 4/10", trained);
			Assert.Contains("label quantityLabel: 2", trained);
			Assert.Contains("loyaltyGain + 10", trained);
			GameServerStandIn.Request train = HostFixture.LastSent("/api/companion/train_companion");
			Assert.NotNull(train);
			Assert.Equal(("101", "1", "801", "0", "1"), (train.Parameters["c_id"], train.Parameters["t_id"], train.Parameters["item_id"], train.Parameters["item_cost"], train.Parameters["count"]));
		}

		[Fact]
		public void The_album_counts_the_companions_owned_and_opens_one_with_its_episode_gallery()
		{
			MainPage();
			Host.Run("call pageMain OnClick_Album");
			HostFixture.WaitFor("label numLabel:", 5f);
			Host.Run("click monstersButton");
			string album = HostFixture.WaitFor("label numLabel: 1/2", 5f);
			Assert.Contains("label numLabel: 1/2", album);
			Assert.NotNull(HostFixture.LastSent("/api/companion/get_user_companion_list"));

			Host.Run("call AlbumBox(Clone) OnBoxClick");
			string info = HostFixture.WaitFor("label mName: Luna", 5f);
			Assert.Contains("label mName: Luna\nlabel mHeight: 158cm", info);
			Assert.Contains("label VideoLabel: 1/3", info);

			Host.Run("call InfoPage(Clone) VideoButtonClick");
			string gallery = HostFixture.WaitFor("label episodeOneLabel:", 5f);
			Assert.Contains("label episodeOneLabel: Luna EP1\nlabel episodeTwoLabel: Luna EP2", gallery);
		}

		[Fact]
		public void Explore_lists_the_quests_with_their_times_and_rewards_and_collects_an_ended_one()
		{
			MainPage();
			Host.Run("call pageMain onMaterialStageClicked");
			string list = HostFixture.WaitFor("label questLabel: Tide pools", 5f);
			Assert.Contains("label questLabel: Herb gathering\nlabel advantageLabel: Fire clan pets find more herbs\nbutton boostBtn\nlabel exploreTimeLabel: 30minuteLong\nlabel CommonAmountLabel: 3000", list);
			Assert.Contains("label questLabel: Moonlit ruins\nlabel advantageLabel: Rarer pets dig deeper\nbutton boostBtn\nlabel CommonAmountLabel: 50", list);
			Assert.Contains("label exploreLeftLabel: 3", list);
			Assert.NotNull(HostFixture.LastSent("/api/explore/get_user_explore_quests"));

			// The second quest's time is up: a tap asks for its result and shows its rewards, merged
			// by kind: gems 70 and 15, gold 900 (both currencies of asset id "0").
			Host.Run("call ExploreQuestCell#2 OnClickCell");
			string reward = HostFixture.WaitFor("label questNameLabel: Moonlit ruins", 5f);
			Assert.Contains("label questNameLabel: Moonlit ruins\nlabel CommonAmountLabel: 85\nlabel CommonAmountLabel: 900\n", reward);
			Assert.Equal("502", HostFixture.LastSent("/api/explore/get_explore_quest_result").Parameters["quest_id"]);
		}

		[Fact]
		public void A_team_set_by_the_quest_goes_exploring_and_its_quest_counts_down()
		{
			MainPage();
			Host.Run("call pageMain onMaterialStageClicked");
			HostFixture.WaitFor("label questLabel: Tide pools", 5f);
			Host.Run("call ExploreQuestCell OnClickCell");
			Assert.Contains("label questLabel: Herb gathering", HostFixture.WaitFor("label title: explore_select_team", 5f));
			Host.Run("wait 2");
			Host.Run("call ExploreTeamEditor(Clone) AutoSetTeam");
			// The team's view (the team editor's views) shows the three pets picked.
			Assert.Contains("label lb_level: Lv.12\nlabel lb_ATK: 640\n", HostFixture.WaitFor("label lb_level: Lv.8\nlabel lb_ATK: 190\n", 3f));  // their stats count up
			Host.Run("call ExploreTeamEditor(Clone) Explore");
			string list = HostFixture.WaitFor("label timeLabel:", 5f);

			// The three pets (the quest takes three) are sent; the quest's cell counts down its 30 minutes.
			GameServerStandIn.Request start = HostFixture.LastSent("/api/explore/start_explore_quest");
			Assert.Equal(("501", "1", "2", "3"), (start.Parameters["quest_id"], start.Parameters["pet_serial_ids[0]"], start.Parameters["pet_serial_ids[1]"], start.Parameters["pet_serial_ids[2]"]));
			Assert.Matches(@"label questLabel: Herb gathering\nlabel advantageLabel: Fire clan pets find more herbs\nbutton boostBtn\nlabel timeLabel: 00:(29:[0-5]\d|30:00)\n", list);
		}
		// A quest out: its team page gives it up (after the notice; cancelled, nothing is sent) and
		// the list's cell hurries it for gems; the answers' quest data show it free, then ended.
		[Fact]
		public void A_quest_out_is_given_up_then_sent_again_and_boosted_to_its_end()
		{
			MainPage();
			Host.Run("call pageMain onMaterialStageClicked");
			HostFixture.WaitFor("label questLabel: Tide pools", 5f);
			Host.Run("call ExploreQuestCell OnClickCell");
			HostFixture.WaitFor("button exploreBtn", 5f);
			Host.Run("wait 2");
			Host.Run("call ExploreTeamEditor(Clone) AutoSetTeam");
			Host.Run("wait 1");
			Host.Run("call ExploreTeamEditor(Clone) Explore");
			HostFixture.WaitFor("label timeLabel:", 5f);
			Host.Run("call ExploreQuestCell OnClickCell");
			Assert.Contains("button giveUpBtn\nbutton boostBtn", HostFixture.WaitFor("button giveUpBtn", 5f));
			int mark = HostFixture.Mark();
			Host.Run("call ExploreTeamEditor(Clone) GiveUp");
			HostFixture.WaitFor("label messageLabel: giveUpExploreMsg", 3f);
			Host.Run("click UIAlert-Button-Cancel");
			Host.Run("wait 1");
			Assert.Empty(HostFixture.Sent(mark, "/api/explore/cancel_explore_quest"));
			Host.Run("call ExploreTeamEditor(Clone) GiveUp");
			HostFixture.WaitFor("label messageLabel: giveUpExploreMsg", 3f);
			Host.Run("click UIAlert-Button-Confirm");
			string freed = HostFixture.WaitFor("button exploreBtn", 5f);
			Assert.DoesNotContain("giveUpBtn", freed);
			Assert.Contains("label exploreTimeLabel: 30minuteLong", freed);
			Assert.Equal("501", HostFixture.Sent(mark, "/api/explore/cancel_explore_quest").Single().Parameters["quest_id"]);

			// Sent again; the list's cell hurries it: 30 minutes at 2 gems a 10 minutes.
			Host.Run("call ExploreTeamEditor(Clone) Explore");
			HostFixture.WaitFor("label timeLabel:", 5f);
			Host.Run("call ExploreQuestCell Boost");
			Assert.Contains("label costLabel: [4E3D33]6[-]", HostFixture.WaitFor("label messageLabel: finishExploreNowMsg", 3f));
			Host.Run("click UIAlert-Button-Confirm");
			string ended = HostFixture.WaitFor("label gems: 334", 5f);
			Assert.Matches(@"label questLabel: Herb gathering\nlabel advantageLabel: [^\n]*\nbutton boostBtn\nlabel CommonAmountLabel: 3000", ended);
			GameServerStandIn.Request boost = HostFixture.LastSent("/api/explore/explore_quest_boost");
			Assert.Equal(("501", "6"), (boost.Parameters["quest_id"], boost.Parameters["gem_cost"]));
			Host.Run("call ExploreQuestCell OnClickCell");
			Assert.Contains("label questNameLabel: Herb gathering\nlabel CommonAmountLabel: 3000\nlabel CommonAmountLabel: 20", HostFixture.WaitFor("label questNameLabel:", 5f));
		}

		// A player on an expedition (the state files on_expedition.json, then expedition_ended.json):
		// the chapter map's icon opens its stages; a stage's skip and the finish of the rest cost gems
		// and show the stages' and the whole's rewards; an ended one's icon claims them.
		static void Expedition(string file)
		{
			var state = Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "GameServer", "data", "state", file)));
			lock (GameServerStandIn.Meta)
			{
				GameServerStandIn.Me.Merge(state["me"]);
				GameServerStandIn.Kept.Remove("api/user/init_game");  // an ended expedition's
				foreach (var kept in state.Value<Newtonsoft.Json.Linq.JObject>("kept")) GameServerStandIn.Kept[kept.Key] = kept.Value.DeepClone();
			}
		}

		[Fact]
		public void An_expedition_skips_a_stage_finishes_for_gems_and_an_ended_one_is_claimed()
		{
			Expedition("on_expedition.json");
			try
			{
				MainPage();
				Host.Run("call pageMain OnChapterClicked");
				Assert.Matches(@"button expeditionButton\nlabel TimeLabel: 00:1[78]:", HostFixture.WaitFor("label TimeLabel:", 10f));
				Host.Run("click expeditionButton");
				string stages = HostFixture.WaitFor("label FinishAllCostLabel: 38", 5f);
				Assert.Matches(@"label CommonAmountLabel: 30\nlabel CommonAmountLabel: 1\nlabel BattleNumberLabel: expediton_stage\nlabel CountDownLabel: 08:\d\d\nbutton SkipButton\nlabel SkipRequireLabel: 18\n", stages);
				Host.Run("call Expedition1 OnSkip");
				HostFixture.WaitFor("label messageLabel: speedConfirm", 3f);
				Host.Run("click UIAlert-Button-Confirm");
				string stageTwo = @"(?=[\s\S]*label FinishAllCostLabel: 20\n)label gems: 322\n(.*\n)*label CommonAmountLabel: 30\nlabel CommonAmountLabel: 5\nlabel BattleNumberLabel: expediton_stage\nlabel CountDownLabel: (09:\d\d|10:00)\n";
				string skipped = HostFixture.WaitForMatch(stageTwo, 5f);
				Assert.True(System.Text.RegularExpressions.Regex.IsMatch(skipped, stageTwo), skipped);
				GameServerStandIn.Request skip = HostFixture.LastSent("/api/explore/speed_expedition");
				Assert.Equal(("1", "18"), (skip.Parameters["current_stage"], skip.Parameters["gem_cost"]));
				Host.Run("call ExpeditionStatusPopupPage FinishAllExpedition");
				HostFixture.WaitFor("label messageLabel: speedConfirm", 3f);
				Host.Run("click UIAlert-Button-Confirm");
				string result = "label StageNumberLabel: 1-1\nlabel StageNameLabel: battle_1001\nlabel addExpLabel: + 100\nlabel addCoinsLabel: + 500\nlabel CommonAmountLabel: 2\nlabel CommonAmountLabel: 5\n";
				Assert.Contains(result, HostFixture.WaitFor(result, 5f));
				Assert.Contains("label gems: 302", HostFixture.WaitFor("label gems: 302", 3f));
				Assert.Equal(("0", "20"), (HostFixture.LastSent("/api/explore/speed_expedition").Parameters["current_stage"], HostFixture.LastSent("/api/explore/speed_expedition").Parameters["gem_cost"]));
				Host.Run("click ExpeditonResultPage(Clone)");
				Host.Run("wait 2");
				Assert.DoesNotContain("expeditionButton", Host.Show());  // the expedition is over

				Expedition("expedition_ended.json");
				MainPage();
				Host.Run("call pageMain OnChapterClicked");
				HostFixture.WaitFor("label TimeLabel: finish!", 10f);
				int mark = HostFixture.Mark();
				Host.Run("click expeditionButton");
				Assert.Contains(result, HostFixture.WaitFor(result, 5f));
				Assert.Contains("label gems: 345", HostFixture.WaitFor("label gems: 345", 3f));
				Assert.Single(HostFixture.Sent(mark, "/api/explore/claim_expedition"));
				Host.Run("click ExpeditonResultPage(Clone)");
			}
			finally
			{
				lock (GameServerStandIn.Meta)
				{
					GameServerStandIn.Me.Remove("is_on_expedition");
					foreach (string read in new[] { "explore/get_expedition_record", "explore/claim_expedition", "user/init_game" }) GameServerStandIn.Kept.Remove("api/" + read);
				}
			}
		}

			[Fact]
		public void A_pets_event_album_plays_its_cg_dialogue_line_by_line_on_presses()
		{
			MainPage();
			Host.Run("call pageMain OnClick_Album");
			HostFixture.WaitFor("label numLabel:", 5f);
			Host.Run("call AlbumBox(Clone) OnBoxClick");
			HostFixture.WaitFor("label cName: Leaf sprite", 5f);
			Host.Run("call InfoPage(Clone) EventAlbumClick");
			HostFixture.WaitFor("label _lb_title: LEAF SPRITE'S ALBUM", 5f);
			Assert.NotNull(HostFixture.LastSent("/api/user/get_pet_serial_cg"));

			// CG 1 is unlocked (pet_serial_cgs): its panel types its first line; each press ends a line
			// or its hold, and after the last line the dialogue starts again.
			Host.Run("wait 1");
			Host.Run("call EventAlbumBox(Clone) OnBoxClick");
			Host.Run("wait 1");
			Host.Run("call EventAlbumPanel(Clone) OnBackgroundClick");
			Assert.Contains("label m_conversationLabel: Leaf sprite: You came to see me again?\n", HostFixture.WaitFor("label m_conversationLabel:", 2f));
			string[] next = { "The festival lanterns are lit tonight.", "Stay until the last one goes out.", "You came to see me again?" };
			foreach (string line in next)
			{
				Host.Run("wait 0.5");
				Host.Run("call EventAlbumPanel(Clone) OnBackgroundClick");
				Host.Run("wait 0.2");
				Host.Run("call EventAlbumPanel(Clone) OnBackgroundClick");
				Host.Run("wait 0.5");
				Assert.Contains("label m_conversationLabel: Leaf sprite: " + line + "\n", Host.Show());
			}
		}

		static UIButton SweepButton()
		{
			return UnityEngine.GameObject.Find("StageDetailPopup").GetComponent<StageDetailPopup>().sweepBtn;
		}

		[Fact]
		public void A_stage_with_its_three_missions_cleared_sweeps_as_often_as_the_tickets_allow()
		{
			MainPage();
			GameServerStandIn.Request before = HostFixture.LastSent("/api/battle/battle_raid");  // another test's sweep
			Host.Run("call pageMain ClockTower_OnClick");
			HostFixture.WaitFor("label StageNameLabel: Starfall trial", 10f);
			Host.Run("call 2.Hourglass OnSelected");
			Assert.Contains("label NameLabel: Hourglass tower\nlabel ApCostLabel: 10", HostFixture.WaitFor("label NameLabel: Hourglass gate", 10f));
			// Two of the tower's three missions are cleared: its popup keeps the sweep button off.
			Host.Run("call battle1 OnCellSelected");
			HostFixture.WaitFor("label needAPLabel: 10", 5f);
			Assert.False(SweepButton().isEnabled);
			Host.Run("call StageDetailPopup CloseButtonClick");
			Host.Run("call battle0 OnCellSelected");
			HostFixture.WaitFor("label needAPLabel: 8", 5f);
			Assert.True(SweepButton().isEnabled);
			Host.Run("call StageDetailPopup SweepButtonClick");
			Host.Run("call ExpeditionPopupPage SliderChange");  // the slider's change as it opens
			// 5 at most a request (the server's cap under the stage's 10), 8 AP a sweep, 3 tickets held.
			string one = HostFixture.WaitFor("label CurrentNumlabel: 01", 5f);
			Assert.Contains("label CurrentNumlabel: 01\nlabel LimitNumlabel: / 05\nlabel ExpectAplabel: 8\n", one);
			Assert.Contains("label itemValueLabel:  / 03", one);

			// Five sweeps want five tickets: the game offers to buy more instead of sweeping.
			Host.Run("call ExpeditionPopupPage MaxFreq");
			Host.Run("call ExpeditionPopupPage SliderChange");
			Host.Run("call ExpeditionPopupPage StartSweep");
			string offer = HostFixture.WaitFor("label messageLabel: SweepPurchase", 5f);
			Assert.Contains("label CurrentNumlabel: 05\nlabel LimitNumlabel: / 05\nlabel ExpectAplabel: 40\n", offer);
			Assert.Contains("label chancesLabel: (purchaseChances 2/2)\nlabel titleLabel: notice\nlabel messageLabel: SweepPurchase\nlabel costLabel: [4E3D33]30[-]", offer);
			Host.Run("click UIAlert-Button-Cancel");
			Host.Run("wait 1");
			Assert.Same(before, HostFixture.LastSent("/api/battle/battle_raid"));

			// Two sweeps: the raid is sent and its answer's rewards are added up.
			Host.Run("call ExpeditionPopupPage MinFreq");
			Host.Run("call ExpeditionPopupPage SliderChange");
			Host.Run("call ExpeditionPopupPage AddExpeditionFreq");
			Host.Run("call ExpeditionPopupPage SliderChange");
			Assert.Contains("label CurrentNumlabel: 02\nlabel LimitNumlabel: / 05\nlabel ExpectAplabel: 16\n", Host.Show());
			Host.Run("call ExpeditionPopupPage StartSweep");
			string result = HostFixture.WaitFor("label addExpLabel:", 5f);
			Assert.Contains("label addExpLabel: + 80\nlabel addCoinsLabel: + 395\nlabel CommonAmountLabel: 2\nlabel CommonAmountLabel: 5\n", result);
			GameServerStandIn.Request raid = HostFixture.LastSent("/api/battle/battle_raid");
			Assert.Equal(("98031", "2"), (raid.Parameters["battle_id"], raid.Parameters["count"]));
			Assert.Equal(1, MainGameController.RunningGame.playerInfo.itemDict["4001007"].ItemQTY);
		}

		// A stage's battle with an opening story (the battle_start answer's pre_story): the battle
		// scene plays its lines, each tap the next, and the fight starts when the story ends.
		[Fact]
		public void A_battle_plays_its_opening_story_line_by_line_before_the_fight()
		{
			MainPage();
			string first = HostFixture.EnterTwilightGateBattle();
			Assert.StartsWith("scene Game_LinkMatch", first);
			Assert.Contains("label nameLabel: Aria\nlabel messageLabel: The gate only opens under a full moon.\n", first);
			Assert.DoesNotContain("turnLabel", first);  // the enemies wait for the story
			Assert.NotNull(HostFixture.LastSent("/api/battle/battle_start/97031"));
			// A tap in a line's first moments is dropped: each tap after a short wait. The player's
			// name in place of $name.
			Host.Run("wait 0.5");
			Host.Run("call StoryPlayer StoryNext");
			Assert.Contains("label nameLabel: Gatekeeper\nlabel messageLabel: Who dares wake me, Tester?\n", HostFixture.WaitFor("Gatekeeper", 3f));
			Host.Run("wait 0.5");
			Host.Run("call StoryPlayer StoryNext");
			Assert.Contains("label nameLabel: Aria\nlabel messageLabel: Stand aside, or fall.\n", HostFixture.WaitFor("Stand aside", 3f));
			Host.Run("wait 0.5");
			Host.Run("call StoryPlayer StoryNext");
			string fight = HostFixture.WaitFor("label turnLabel: 2", 10f);
			Assert.DoesNotContain("messageLabel", fight);
			Assert.Contains("label label: 437/437", fight);
			// The story is over: the battle takes its buttons again.
			Host.Run("call GameSystem OnClick_AutoBattle");
			Assert.Contains("label autoBattleLabelMessage: battle_auto", HostFixture.WaitFor("battle_auto", 5f));
			// The battle is left unfinished: its end would take the restore info it keeps (the way
			// back to the clock tower); the next test's main page starts without it.
			MainGameController.RunningGame.RestorePageActionEnd();
		}
	}
}
