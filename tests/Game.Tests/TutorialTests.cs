using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// The tutorial of a new player: the player's tutorial state is what the server kept of the game's
// update_user_meta calls.
[Collection("Host")]
public class TutorialTests : System.IDisposable
{
	readonly HostFixture host;

	public TutorialTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	[Fact]
	public void NewPlayerGoesThroughTheTutorialToTheMainPageAndLogsStraightInAgain()
	{
		host.MainPage();
		AsNewPlayer(from =>
		{
			MainGameController.initMainGameScene(true);
			// init_game without a finished guide stores the guide's first step and sends the player to the
			// intro, which goes on to the guide's scene: the prologue map, whose Start picks its first battle.
			// The guide's scenes and battle play without an exception.
			var thrown = new System.Collections.Generic.List<string>();
			UnityEngine.Application.LogCallback keep = (text, stack, type) => { if (type == UnityEngine.LogType.Exception) thrown.Add(text + "\n" + stack); };
			UnityEngine.Application.logMessageReceived += keep;
			string screen = HostFixture.WaitFor("label _battleNameLabel: map_prologue_1", 30f);
			Assert.Contains("scene MainGame_UserGuideScene\nlabel _battleNameLabel: map_prologue_1\nbutton 990\nbutton 991", screen);
			// The step waits its turn behind the sign-in's calls in the game's request list.
			for (int tries = 0; tries < 20 && Steps(from).Count == 0; tries++) Host.Run("wait 0.5");
			Assert.Equal("{\"Stage1Battle1\":\"True\"}", Assert.Single(Steps(from)).Parameters["value"]);
			// The map goes on to the guide's battle: its team (the HP that pet_test gives) against the first
			// of its waves, and the guide's first step.
			screen = HostFixture.WaitFor("label textLabel: guide_msg_1.01.1", 30f);
			Assert.Contains("scene Game_LinkMatch\nlabel textLabel: guide_msg_1.01.1", screen);
			Assert.Contains("label label: 7400/7400\n", screen);
			Assert.Contains("label _stageLabel: WAVE 1/2\n", screen);
			// Its four dialogs tapped, the guide unlocks three blocks of its round's three moves; a finger
			// links them: a move is spent and the pet of their colour (attack 620) charges its attack.
			Tap("guide_msg_1.01.1");
			// The tip (TipsPanel_Userguide, a tips panel) stays up over the next two dialogs; its
			// confirm unlocks after its count-down and closes it.
			Assert.Contains("button _confirmBtn (disabled)\nlabel _countDownLabel: (3)\n", HostFixture.WaitFor("label _countDownLabel: (3)", 3f));
			Host.Run("wait 3.5");
			Assert.Contains("button _confirmBtn\n", Host.Show());
			Host.Run("click _confirmBtn");
			Host.Run("wait 0.5");
			Assert.DoesNotContain("_confirmBtn", Host.Show());
			foreach (string dialog in new[] { "guide_msg_1.01.2", "guide_msg_1.02", "guide_msg_1.021" })
				Tap(dialog);
			Host.Run("wait 1");
			Assert.Contains("label _moveCountLabel: 3\n", Host.Show());
			Host.Run("drag 0,1 1,1 2,0");
			HostFixture.WaitFor("label textLabel: guide_msg_1.03\n", 15f);
			Host.Run("wait 1");  // the charge counts up to its value
			screen = Host.Show();
			Assert.Contains("label _moveCountLabel: 2\n", screen);
			Assert.Contains("label _attackChargeLabel: 620\n", screen);
			// Tapped, the team attacks (the enemies' turn counts down) and the round goes on to its
			// next move: the guide's next step, four blocks; then its third, three blocks.
			Tap("guide_msg_1.03");
			screen = HostFixture.WaitFor("label textLabel: guide_msg_1.04\n", 30f);
			Assert.Contains("label turnLabel: 2\n", screen);
			Assert.Contains("label _moveCountLabel: 2\n", screen);
			Tap("guide_msg_1.04");
			Host.Run("wait 0.5");
			Host.Run("drag 5,1 5,2 4,2 4,3");
			screen = HostFixture.WaitFor("label textLabel: guide_msg_1.06.0\n", 30f);
			Assert.Contains("label turnLabel: 1\n", screen);
			Assert.Contains("label _moveCountLabel: 1\n", screen);
			Tap("guide_msg_1.06.0");
			Tap("guide_msg_1.06.1");
			Host.Run("wait 0.5");
			// The round's last move: its attack clears the first wave, the boss wave begins its round.
			Host.Run("drag 4,1 3,2 3,3");
			screen = HostFixture.WaitFor("label textLabel: guide_msg_1.07\n", 45f);
			Assert.Contains("label _stageLabel: BOSS WAVE!!!\n", screen);
			Assert.Contains("label _moveCountLabel: 3\n", screen);
			// The guide's skip button asks; cancelled, the guide goes on.
			Host.Run("call GameSystem SkipTutorial");
			Assert.Contains("label messageLabel: 你要跳过教学吗?\n", HostFixture.WaitFor("你要跳过教学吗?", 3f));
			Host.Run("click UIAlert-Button-Cancel");
			// The boss wave's three moves: a link, a link with a thunder block (its bolts hit the
			// guide's four blocks), and a link that the boss, kept alive, outlives.
			Tap("guide_msg_1.07");
			Host.Run("wait 0.5");
			Host.Run("drag 5,0 5,1 6,1");
			screen = HostFixture.WaitFor("label textLabel: guide_msg_1.09.1\n", 45f);
			Assert.Contains("label turnLabel: 1\n", screen);
			Assert.Contains("label _moveCountLabel: 2\n", screen);
			Tap("guide_msg_1.09.1");
			Tap("guide_msg_1.09.2");
			Host.Run("wait 0.5");
			Host.Run("drag 3,4 4,3 5,4 6,4");
			screen = HostFixture.WaitFor("label textLabel: guide_msg_1.11.1\n", 60f);
			Assert.Contains("label wave: 2/2\n", screen);
			Assert.Contains("label _moveCountLabel: 1\n", screen);
			Tap("guide_msg_1.11.1");
			Tap("guide_msg_1.11.2");
			Host.Run("wait 0.5");
			Host.Run("drag 4,0 5,1 6,1 5,2");
			// The next round plays story 275 (its answer), then the guide readies the first pet's skill:
			// tapped, its alert shows the skill from the settings; fired, it beats the boss.
			foreach (string line in new[] { "The beast is too strong for blades alone.", "Then let my fire answer it!", "Call on its skill when its power is full." })
				Next(line);
			Tap("guide_msg_2.01.1");
			Tap("guide_msg_2.01.2");
			Host.Run("wait 0.5");
			Host.Run("call 1 iconClicked");
			screen = HostFixture.WaitFor("button Fire Button\n", 9f);
			Assert.Contains("label _name: Flame burst\nlabel _description: Deals 300% of attack to one enemy.\n", screen);
			Host.Run("call SkillAlert OnClick_Launch");
			// The battle's closing story (pet_test's post_story), then the guide ends (GameClear):
			// the registration scene.
			Next("The beast is down. You fight well, ");
			Next("Then tell us your name, traveller.");
			UnityEngine.Application.logMessageReceived -= keep;
			Assert.Empty(thrown);
			Registration(from);
			lock (GameServerStandIn.Requests)
			{
				var calls = GameServerStandIn.Requests.Skip(from).Select(r => r.Path + " " + string.Join(",", r.Parameters.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value)));
				Assert.Equal(new[] { "/api/system/guide_log action=tutorial-step,data=990-start", "/api/system/pet_test battle_id=990", "/api/story/275 ", "/api/system/guide_log action=tutorial-step,data=990-end", "/api/system/guide_log action=tutorial-step,data=993-end" },
					calls.Where(c => c.StartsWith("/api/system/guide_log") || c.StartsWith("/api/system/pet_test") || c.StartsWith("/api/story/")));
				from = GameServerStandIn.Requests.Count;
			}
			// A second start reads the meta the server kept: straight to the main page, no guide.
			Assert.Contains("scene MainGameScene\n", host.MainPage());
			lock (GameServerStandIn.Requests) Assert.DoesNotContain(GameServerStandIn.Requests.Skip(from), r => r.Path == "/api/system/guide_log");
			// The intro conversation reads as done once the first map's first battle is won.
			JObject meta = MainGameController.RunningGame.playerInfo.MetaNode;
			meta["completed_battle_id"] = JObject.Parse("{\"1\": \"3\"}");
			Assert.True(TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.IntroConversation).AsBool());
			// Back on the main page from the pet level-up, the step is stored and its loading indicator hidden.
			for (int i = 0; i < 20 && Utility.IsLoading; i++) Host.Run("wait 0.5");
			meta["tutorial_step"] = JObject.Parse("{\"LeavePetLevelUp\": \"True\", \"PortalIntro\": \"True\", \"ExploreIntro\": \"True\", \"TowerIntro\": \"True\", \"PVPIntro\": \"True\"}");
			Host.Run("call MainSceneController RestorePageCheck");
			Host.Run("wait 1");
			Assert.Contains("\"LeavePetLevelUp\":\"True\"", Steps(from).Last().Parameters["value"]);
			Assert.False(Utility.IsLoading);
		});
	}

	// A guide dialog taken (it takes no tap in its first 0.2 s) and tapped.
	static void Tap(string dialog)
	{
		HostFixture.WaitFor("label textLabel: " + dialog + "\n", 15f);
		Host.Run("wait 0.5");
		Host.Run("call GuideDialog(Clone) OnTapped");
	}

	// A story's line shown (a tap in its first half second is dropped) and tapped on.
	static void Next(string line)
	{
		Assert.Contains("label messageLabel: " + line, HostFixture.WaitFor("label messageLabel: " + line, 60f));
		Host.Run("wait 0.6");
		Host.Run("call StoryPlayer StoryNext");
	}

	void Registration(int from)
	{
		// The guide's end (BattleMode_Guide.GoToRegisterScene) loads the registration scene.
		Assert.Contains("scene RegisterScene\n", HostFixture.WaitFor("input inputName: root", 10f));  // the Nutaku nickname
		// The name rule cuts a name at 24 bytes and drops symbols and punctuation.
		Host.Run("type inputName Abcdefghijklmnopqrstuvwxyz");
		Host.Run("call Registration onNameInputChanged inputName");
		Assert.Contains("input inputName: Abcdefghijklmnopqrstuvwx\n", Host.Show());
		Host.Run("type inputName Hero!");
		Host.Run("call Registration onNameInputChanged inputName");
		Assert.Contains("input inputName: Hero\n", Host.Show());
		Host.Run("call Registration Submit");
		Assert.Contains("label messageLabel: confirm_displayname\nHero", HostFixture.WaitFor("button UIAlert-Button-Confirm", 3f));
		Host.Run("click UIAlert-Button-Confirm");
		// The server counts the rename in the player's meta and keeps the name, init_game gives them
		// back: the guide is finished and the main scene follows with the new name.
		Assert.Contains("scene MainGameScene", HostFixture.WaitFor("scene MainGameScene", 30f));
		Assert.Contains("label playerName: Hero\n", HostFixture.WaitFor("label playerName:", 5f));
		// The main page guides the next step open at the player's level (the explore intro): its
		// dialog, tapped, points the finger at the quest button and stores the step.
		Assert.Contains("label textLabel: guide_msg_907.1", HostFixture.WaitFor("label textLabel: guide_msg_907.1", 5f));
		Host.Run("wait 0.5");
		Host.Run("call GuideDialog(Clone) OnTapped");
		Host.Run("wait 1");
		Assert.DoesNotContain("guide_msg_907.1", Host.Show());
		Assert.Equal("_questBtn", MainGameController.RunningGame.pageManager.TutorialControl.targetObj.name);
		Assert.Contains("\"ExploreIntro\":\"True\"", Steps(from).Last().Parameters["value"]);
		lock (GameServerStandIn.Requests)
		{
			var calls = GameServerStandIn.Requests.Skip(from).Select(r => r.Path + " " + string.Join(",", r.Parameters.Select(p => p.Key + "=" + p.Value))).ToList();
			Assert.Contains("/api/user/change_nickname display_name=Hero", calls);
			Assert.True(calls.LastIndexOf("/api/user/init_game sver=1") > calls.IndexOf("/api/user/change_nickname display_name=Hero"));
		}
	}

	// The server and the game forget the player's meta and what the server kept (a new account, as
	// after a relogin) for the test, which gets the count of requests before it; the jobs' player
	// comes back after it.
	static void AsNewPlayer(System.Action<int> test)
	{
		JObject kept, keptReads, known = MainGameController.RunningGame.playerInfo.MetaNode;
		int from;
		Host.Run("wait 2");  // the steps the main page stores (UnlockKizuna) go to the jobs' player
		lock (GameServerStandIn.Meta)
		{
			kept = (JObject)GameServerStandIn.Meta.DeepClone();
			keptReads = (JObject)GameServerStandIn.Kept.DeepClone();
			GameServerStandIn.Meta.RemoveAll();
			GameServerStandIn.Kept.RemoveAll();
		}
		lock (GameServerStandIn.Requests) from = GameServerStandIn.Requests.Count;
		try
		{
			MainGameController.RunningGame.playerInfo.ResetMeta();
			test(from);
		}
		finally
		{
			Host.Run("wait 2");  // the steps the last page stores go to the new account
			lock (GameServerStandIn.Meta)
			{
				GameServerStandIn.Meta.RemoveAll();
				GameServerStandIn.Meta.Merge(kept);
				GameServerStandIn.Kept.RemoveAll();
				GameServerStandIn.Kept.Merge(keptReads);
			}
			MainGameController.RunningGame.playerInfo.MetaNode = known;
			// The guide's dialog marks the tutorial as running for the rest of the game: the next test's
			// player has ended it.
			GuideDialog.DismissGuideText();
			TutorialManager.DoingTutorial = false;
			// The guide's map goes on to its battle after its title: the next test's player goes to the main page.
			ChapterMap_UserGuide guide = UnityEngine.Object.FindObjectOfType<ChapterMap_UserGuide>();
			if (guide != null) UnityEngine.Object.DestroyImmediate(guide.gameObject);
			ChapterMap_UserGuide.RemoveBlackTutorialMask();
		}
	}

	static System.Collections.Generic.List<GameServerStandIn.Request> Steps(int from)
	{
		lock (GameServerStandIn.Requests) return GameServerStandIn.Requests.Skip(from).Where(r => r.Path == "/api/user/update_user_meta").ToList();
	}
}
