using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// The tutorial of a new player: the player's tutorial state is what the server kept of the game's
// update_user_meta calls.
[Collection("Host")]
public class TutorialTests
{
	readonly HostFixture host;

	public TutorialTests(HostFixture host)
	{
		this.host = host;
	}

	[Fact]
	public void NewPlayerBeginsTheTutorial()
	{
		host.MainPage();
		AsNewPlayer(from =>
		{
			MainGameController.initMainGameScene(true);
			// init_game without a finished guide sends the player to the intro, which goes on to the guide's scene.
			string screen = HostFixture.WaitFor("scene MainGame_UserGuideScene", 30f);
			Assert.Contains("scene MainGame_UserGuideScene", screen);
			// Each step is stored with the record so far: the guide's battle, then the intro conversation of its page.
			var steps = Steps(from);
			for (int i = 0; i < 20 && steps.Count < 2; i++)
			{
				Host.Run("wait 0.5");
				steps = Steps(from);
			}
			Assert.Equal(new[] { "tutorial_step", "tutorial_step" }, steps.Select(r => r.Parameters["key"]));
			Assert.Equal("{\"Stage1Battle1\":\"True\"}", steps[0].Parameters["value"]);
			Assert.Equal("{\"Stage1Battle1\":true,\"IntroConversation\":\"True\"}", steps[1].Parameters["value"]);
			// The server keeps what the game stored.
			lock (GameServerStandIn.Meta) Assert.Equal("True", (string)GameServerStandIn.Meta["tutorial_step"]["IntroConversation"]);
		});
	}

	[Fact]
	public void RegistrationNamesThePlayerAndTheMainPageGuidesTheNextStep()
	{
		host.MainPage();
		AsNewPlayer(Registration);
	}

	void Registration(int from)
	{
		// The guide's battle ends by loading the registration scene (BattleMode_Guide.GoToRegisterScene).
		UnityEngine.Application.LoadLevelAsync("RegisterScene");
		HostFixture.WaitFor("input inputName: root", 10f);  // the Nutaku nickname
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
		// The server counts the rename in the player's meta, init_game gives it back: the guide is
		// finished and the main scene follows.
		Assert.Contains("scene MainGameScene", HostFixture.WaitFor("scene MainGameScene", 30f));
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
			Assert.True(calls.IndexOf("/api/user/init_game sver=1") > calls.IndexOf("/api/user/change_nickname display_name=Hero"));
		}
	}

	// The server and the game forget the player's meta (a new account, as after a relogin) for the
	// test, which gets the count of requests before it; the jobs' player comes back after it.
	static void AsNewPlayer(System.Action<int> test)
	{
		JObject kept, known = MainGameController.RunningGame.playerInfo.MetaNode;
		int from;
		lock (GameServerStandIn.Meta)
		{
			kept = (JObject)GameServerStandIn.Meta.DeepClone();
			GameServerStandIn.Meta.RemoveAll();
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
			}
			MainGameController.RunningGame.playerInfo.MetaNode = known;
			// The guide's dialog marks the tutorial as running for the rest of the game: the next test's
			// player has ended it.
			GuideDialog.DismissGuideText();
			TutorialManager.DoingTutorial = false;
		}
	}

	static System.Collections.Generic.List<GameServerStandIn.Request> Steps(int from)
	{
		lock (GameServerStandIn.Requests) return GameServerStandIn.Requests.Skip(from).Where(r => r.Path == "/api/user/update_user_meta").ToList();
	}
}
