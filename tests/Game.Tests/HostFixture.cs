using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// The one start of the game that every test making server calls shares (APIPath reads the server's
// address once a process): the host, from the splash to the main page, with the screens it saw.
public class HostFixture : IDisposable
{
	public readonly string Splash, Login, Languages, LoginButtons, Click, Main;
	// The exceptions logged on the way from the splash to the main page.
	public readonly List<string> StartExceptions = new List<string>();
	// The exceptions logged since the last test's check.
	readonly List<string> thrown = new List<string>();

	public HostFixture()
	{
		string folder = Path.Combine(Path.GetTempPath(), "host-test-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(folder, "persistent"));
		Environment.SetEnvironmentVariable("UNITY_TEMPORARY_CACHE_PATH", Path.Combine(folder, "cache"));
		Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_PATH", Path.Combine(folder, "playerprefs.json"));
		// The jobs' player has ended the tutorial: the server keeps that player's meta.
		Directory.CreateDirectory(folder);
		File.Copy(Path.Combine(AppContext.BaseDirectory, "GameServer", "data", "state", "tutorial_ended.json"), Path.Combine(folder, "server-state.json"));
		Environment.SetEnvironmentVariable("GAME_SERVER_STATE", Path.Combine(folder, "server-state.json"));
		UnityEngine.Application.LogCallback keep = (text, stack, type) => { if (type == UnityEngine.LogType.Exception) StartExceptions.Add(text + "\n" + stack); };
		UnityEngine.Application.logMessageReceived += keep;
		Host.Start();
		Splash = Host.Show();
		// The splash loads the login scene, which checks the server and, a new player's language not
		// stored yet, asks for it among the server list's; picked, it shows the login buttons.
		Login = WaitFor("scene Game_Login", 10f);
		Languages = WaitFor("button 1_en", 10f);
		Host.Run("click 1_en");
		LoginButtons = WaitFor("button 1\n", 10f);
		// A new player signs in by picking a first pet; the game logs in and loads the main page.
		Click = Host.Run("click 1");
		Main = WaitFor("scene MainGameScene", 30f);
		// The main page opens its first popups.
		Host.Run("wait 3");
		// The day's sign-in popup opens on the day's first main page: this player has seen it today.
		MainGameController.RunningGame.playerInfo.lastSignIn = GameTime.Instance.ServerTime.Date;
		UnityEngine.Application.logMessageReceived -= keep;
		UnityEngine.Application.logMessageReceived += (text, stack, type) => { if (type == UnityEngine.LogType.Exception) lock (thrown) thrown.Add(text + "\n" + stack); };
	}

	// After each test (its class's Dispose): a job's run logs no exception but the device id's read
	// of /sys/class/net/wlan0/address, which Config catches.
	public void CheckNoExceptions()
	{
		string[] logged;
		lock (thrown)
		{
			logged = thrown.Where(e => !e.Contains("/sys/class/net/wlan0/address")).ToArray();
			thrown.Clear();
		}
		Assert.True(logged.Length == 0, logged.Length + " exceptions logged; the first:\n" + string.Join("\n", logged.Take(3)));
	}

	// Each job's test starts from the main page: the game's own way back to it (init_game, then the
	// main scene anew), as after a battle.
	public string MainPage()
	{
		// The rule tests move the server's clock (the stand-in sends no server_time): back to now, or
		// the scene sees a new day and asks to log in again.
		GameTime.Instance.SetServerTime(DateTimeOffset.UtcNow.ToUnixTimeSeconds());
		MainSceneController before = UnityEngine.Object.FindObjectOfType<MainSceneController>();
		MainGameController.initMainGameScene(true);
		// The old screen shows the player's name too: first the new scene.
		for (float waited = 0f; waited < 30f; waited += 0.5f)
		{
			MainSceneController now = UnityEngine.Object.FindObjectOfType<MainSceneController>();
			if (now != null && now != before) break;
			Host.Run("wait 0.5");
		}
		// A toast that a test left up goes with its scene, but PopupAlert's list of shown toasts (one
		// at a time) keeps it and would hold every later toast back: the new scene starts with none.
		((System.Collections.IList)typeof(PopupAlert).GetField("objList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
		return WaitFor("label playerName:", 30f);
	}

	// A language change logs out to the login scene, which asks for the language (the pick: 1_en,
	// 0_zh), and a click on the stored account's button signs in again: the sign-in reads the
	// settings and the language table anew.
	public void Relogin(string language)
	{
		MainPage();
		Host.Run("wait 2");
		Host.Run("call MainSceneController ShowSettingPage");
		WaitFor("label versionLabel:", 4f);
		Host.Run("call SettingPage(Clone) OnClick_ChangeLanguage");
		WaitFor("label messageLabel: Language_Change_Message", 2f);
		Host.Run("click UIAlert-Button-Confirm");
		WaitFor("button " + language, 15f);
		Host.Run("click " + language);
		WaitFor("button ResetObj", 15f);
		Host.Run("click ResetObj");
		Assert.Contains("scene MainGameScene", WaitFor("scene MainGameScene", 30f));
		WaitFor("label playerName:", 10f);
	}

	// Waits in game time, half a second at a time, until the shown screen holds the text.
	public static string WaitFor(string text, float seconds)
	{
		return WaitFor(screen => screen.Contains(text), seconds);
	}

	// Waits the same way until the shown screen matches the pattern.
	public static string WaitForMatch(string pattern, float seconds)
	{
		return WaitFor(screen => System.Text.RegularExpressions.Regex.IsMatch(screen, pattern), seconds);
	}

	static string WaitFor(Func<string, bool> shown, float seconds)
	{
		string screen = Host.Show();
		for (float waited = 0f; !shown(screen) && waited < seconds; waited += 0.5f)
		{
			Host.Run("wait 0.5");
			screen = Host.Show();
		}
		return screen;
	}

	// The count of the server's requests so far: a mark for Sent.
	public static int Mark()
	{
		lock (GameServerStandIn.Requests) return GameServerStandIn.Requests.Count;
	}

	// The requests to that path since the mark.
	public static GameServerStandIn.Request[] Sent(int mark, string path)
	{
		lock (GameServerStandIn.Requests) return GameServerStandIn.Requests.Skip(mark).Where(r => r.Path == path).ToArray();
	}

	// The last request to that path (null if none).
	public static GameServerStandIn.Request LastSent(string path)
	{
		lock (GameServerStandIn.Requests) return GameServerStandIn.Requests.LastOrDefault(r => r.Path == path);
	}

	// Whether a request to /api/<path> was sent with that parameter's value.
	public static bool Sent(string path, string key, string value)
	{
		lock (GameServerStandIn.Requests) return GameServerStandIn.Requests.Any(r => r.Path == "/api/" + path && r.Parameters.TryGetValue(key, out string v) && v == value);
	}

	// From the main page into the clock tower's daily Twilight gate (battle 97031) with Helper Ren:
	// the battle scene's screen once its opening story shows.
	public static string EnterTwilightGateBattle()
	{
		Host.Run("call pageMain ClockTower_OnClick");
		WaitFor("label StageNameLabel: Starfall trial", 10f);
		Host.Run("call prefabClockTower(Clone) OnClick_TabDaily");
		WaitFor("label StageNameLabel: Twilight", 10f);
		Host.Run("call 2.Twilight OnSelected");
		WaitFor("label NameLabel: Twilight gate", 10f);
		Host.Run("call battle0 OnCellSelected");
		WaitFor("label needAPLabel: 4", 5f);
		Host.Run("call StageDetailPopup BattleButtonClick");
		WaitFor("label lb_petName: Helper Ren", 10f);
		Host.Run("call Friend_1 FriendSelected");
		WaitFor("label lb_battle: team_battle", 10f);
		Host.Run("call prefabTeamEditor(Clone) btnBattleClicked");
		return WaitFor("label nameLabel: Aria", 20f);
	}

	// From the main page: chapter 1's stage 1, helper Aki, team 1's battle; its first screen.
	public string StageBattle()
	{
		MainPage();
		Host.Run("wait 3");
		Host.Run("call pageMain OnChapterClicked");
		WaitFor("label stageNumber: 1 - 1", 10f);
		Host.Run("wait 3");  // the map's page move ends
		Host.Run("click NewStageSelectionIcon(Clone)");
		WaitFor("label needAPLabel: 6", 10f);
		Host.Run("call StageDetailPopup BattleButtonClick");
		WaitFor("label lb_petName: Helper Aki", 10f);
		Host.Run("call Friend_0 FriendSelected");
		WaitFor("label lb_battle: team_battle", 10f);
		Host.Run("call prefabTeamEditor(Clone) btnBattleClicked");
		return WaitFor("label turnLabel: 3", 20f);
	}

	// The server keeps this player in Star Forge (the state file of a guild member: guild_member.json,
	// its leader, or another, with the reads it keeps); a test's finally takes it out again
	// (Me.RemoveAll, and Kept.Remove of those reads).
	public static void MakeGuildMember(string stateFile = "guild_member.json")
	{
		var state = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "GameServer", "data", "state", stateFile)));
		lock (GameServerStandIn.Meta)
		{
			GameServerStandIn.Me.Merge(state["me"]);
			foreach (var read in (state["kept"] as Newtonsoft.Json.Linq.JObject)?.Properties() ?? Enumerable.Empty<Newtonsoft.Json.Linq.JProperty>())
				GameServerStandIn.Kept[read.Name] = read.Value.DeepClone();
		}
	}

	// From the main page, a guild member's (MakeGuildMember) guild page: Star Forge's lobby.
	public string GuildMemberPage()
	{
		MainPage();
		Host.Run("wait 4");
		Host.Run("call MainSceneController OnClick_PageGuild");
		return WaitFor("label _nameLabel: Star Forge", 5f);
	}

	public void Dispose()
	{
		GameServerStandIn.Stop();
		SocketServerStandIn.Stop();
	}
}

[CollectionDefinition("Host")]
public class HostCollection : ICollectionFixture<HostFixture>
{
}
