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
		JObject kept, known = MainGameController.RunningGame.playerInfo.MetaNode;
		int from;
		// The server forgets the player's meta (a new account), and so does the game, as a relogin does.
		lock (GameServerStandIn.Meta)
		{
			kept = (JObject)GameServerStandIn.Meta.DeepClone();
			GameServerStandIn.Meta.RemoveAll();
		}
		lock (GameServerStandIn.Requests) from = GameServerStandIn.Requests.Count;
		try
		{
			MainGameController.RunningGame.playerInfo.ResetMeta();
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
		}
		finally
		{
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
