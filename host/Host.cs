using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The engine's part: starts the game's server stand-in, gives the scene table, opens the first
/// scene and steps the player loop, driven by typed commands (click, call, press, drag, type, wait, show, quit).
/// </summary>
public static class Host
{
	public const float FrameTime = 1f / 30f;
	const int FramesBetweenCommands = 3;

	public static bool Quitting { get; private set; }

	public static void Main()
	{
		Start();
		Console.WriteLine("ready: click NAME | call NAME METHOD [SENDER] | press NAME SECONDS | drag X,Y X,Y ... | type NAME TEXT | wait SECONDS | show | quit");
		string line;
		while (!Quitting && (line = Console.ReadLine()) != null)
		{
			string output = Run(line);
			if (output.Length > 0) Console.Write(output);
		}
		GameServerStandIn.Stop();
		SocketServerStandIn.Stop();
	}

	/// <summary>Starts the server, points the game at it, gives the scene table and opens scene 0.</summary>
	public static string Start()
	{
		string data = Path.Combine(AppContext.BaseDirectory, "GameServer", "data");
		// The server keeps the player's stored meta beside the player's prefs: new paths, a new account.
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER_STATE")))
			Environment.SetEnvironmentVariable("GAME_SERVER_STATE", Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_PATH") ?? Path.Combine(Path.GetTempPath(), "unity-standin", "playerprefs.json"))), "server-state.json"));
		string url = GameServerStandIn.Start(data, 0);
		SocketServerStandIn.Start(data, 0);
		// Before any game type is touched: APIPath reads it once.
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
		Application.quitting += () => Quitting = true;
		Scenes.Register();
		SceneManager.LoadScene(0);
		Step(FramesBetweenCommands);
		return url;
	}

	/// <summary>Runs one command line and returns what it prints.</summary>
	public static string Run(string line)
	{
		string[] parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0) return "";
		string arg = parts.Length > 1 ? parts[1].Trim() : "";
		string output = "";
		// Click, call and type run the game's code as the frame's input; drag's runs in the frames it steps.
		switch (parts[0])
		{
			case "click":
				EngineLoop.RunInput(() => output = Click(arg));
				break;
			case "call":
				// An object whose name holds spaces (a list cell named by its data) is given in quotes.
				string[] call = arg.StartsWith("\"") && arg.IndexOf('"', 1) > 0
					? new[] { arg.Substring(1, arg.IndexOf('"', 1) - 1) }.Concat(arg.Substring(arg.IndexOf('"', 1) + 1).Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries)).ToArray()
					: arg.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
				if (call.Length < 2) return "call needs OBJECT METHOD [SENDER]\n";
				EngineLoop.RunInput(() => output = Call(call[0], call[1], call.Length > 2 ? call[2] : null));
				break;
			case "press":
				string[] press = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				float held;
				if (press.Length != 2 || !float.TryParse(press[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out held))
					return "press needs NAME SECONDS\n";
				output = Press(press[0], held);
				break;
			case "drag":
				output = Drag(arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
				break;
			case "type":
				string[] nameText = arg.Split(new[] { ' ' }, 2);
				EngineLoop.RunInput(() => output = Type(nameText[0], nameText.Length > 1 ? nameText[1] : ""));
				break;
			case "wait":
				float seconds;
				if (!float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
					return "wait needs seconds\n";
				Wait(seconds);
				return "";
			case "show":
				return Show();
			case "quit":
				Quitting = true;
				return "";
			default:
				return "unknown command: " + parts[0] + "\n";
		}
		Step(FramesBetweenCommands);
		return output;
	}

	/// <summary>A click on the active object of that name or path, as NGUI's camera sends it.</summary>
	public static string Click(string name)
	{
		GameObject go = Find(name);
		if (go == null) return "no active object " + name + "\n";
		if (ColliderOff(go)) return "collider off: " + name + " takes no click\n";
		UICamera.currentTouch = new UICamera.MouseOrTouch { current = go, pressed = go, last = go };
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		return "";
	}

	/// <summary>NGUI's camera sends a touch only to an object whose collider, where it has one, is on.</summary>
	static bool ColliderOff(GameObject go)
	{
		Collider collider = go.GetComponent<Collider>();
		return collider != null && !collider.enabled;
	}

	/// <summary>
	/// A press held on the active object of that name or path for that long in game time, as NGUI's
	/// camera sends it: the finger down where the UI camera shows the object, OnPress(true), the hold,
	/// OnPress(false) and the finger lifted (no click follows: that is `click`).
	/// </summary>
	public static string Press(string name, float seconds)
	{
		GameObject go = Find(name);
		if (go == null) return "no active object " + name + "\n";
		if (ColliderOff(go)) return "collider off: " + name + " takes no press\n";
		Camera camera = UICamera.currentCamera;
		Vector3 point = camera != null ? camera.ViewportToScreenPoint(camera.WorldToViewportPoint(go.transform.position)) : Vector3.zero;
		var touch = new UICamera.MouseOrTouch { pos = point, current = go, pressed = go, last = go };
		EngineLoop.RunInput(() =>
		{
			Input.Press(point);
			UICamera.currentTouch = touch;
			go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		});
		Wait(seconds);
		EngineLoop.RunInput(() =>
		{
			UICamera.currentTouch = touch;
			go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			Input.Release();
		});
		return "";
	}

	/// <summary>
	/// What a button that a scene wires does: calls that public method of a component on the active
	/// object; a GameObject parameter gets the sender (the named object, else the object itself), a
	/// component parameter the sender's component of that type, an optional parameter its default.
	/// </summary>
	public static string Call(string name, string method, string senderName)
	{
		GameObject go = Find(name);
		if (go == null) return "no active object " + name + "\n";
		GameObject sender = senderName == null ? go : Find(senderName);
		if (sender == null) return "no active object " + senderName + "\n";
		foreach (MonoBehaviour component in go.GetComponents<MonoBehaviour>())
		{
			System.Reflection.MethodInfo m = component.GetType().GetMethods()
				.FirstOrDefault(info => info.Name == method && info.GetParameters().All(p => p.IsOptional || typeof(GameObject) == p.ParameterType || typeof(Component).IsAssignableFrom(p.ParameterType)));
			if (m == null) continue;
			object[] args = m.GetParameters()
				.Select(p => p.IsOptional ? p.DefaultValue : p.ParameterType == typeof(GameObject) ? (object)sender : sender.GetComponent(p.ParameterType)).ToArray();
			try
			{
				if (m.Invoke(component, args) is System.Collections.IEnumerator routine) component.StartCoroutine(routine);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			return "";
		}
		return "no public method " + method + " on " + name + "\n";
	}

	// NAME#N: the Nth active object of that name in the order show lists them (a list's cells share
	// their prefab's name); else the active object of that name or path.
	static GameObject Find(string name)
	{
		int hash = name.LastIndexOf('#');
		if (hash < 0 || !int.TryParse(name.Substring(hash + 1), out int n)) return GameObject.Find(name);
		string cell = name.Substring(0, hash);
		return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)
			.SelectMany(root => root.GetComponentsInChildren<Transform>()).Select(t => t.gameObject)
			.Where(go => go.name == cell && go.activeInHierarchy).Skip(n - 1).FirstOrDefault();
	}

	/// <summary>
	/// A finger's drag over the battle board's cells X,Y (as the board numbers them): down on the
	/// first cell's block where its camera shows it, moved over each next one, lifted.
	/// </summary>
	public static string Drag(string[] cells)
	{
		BlockSystem board = UnityEngine.Object.FindObjectOfType<BlockSystem>();
		if (board == null) return "no board\n";
		var points = new List<Vector3>();
		foreach (string cell in cells)
		{
			string[] xy = cell.Split(',');
			int x = -1, y = -1;
			if (xy.Length != 2 || !int.TryParse(xy[0], out x) || !int.TryParse(xy[1], out y) || x < 0 || y < 0 || x >= board.Cols || y >= board.Rows || board[x, y] == null)
				return "no block at " + cell + "\n";
			Camera camera = board.core._camera;
			points.Add(camera.ViewportToScreenPoint(camera.WorldToViewportPoint(board[x, y].transform.position)));
		}
		foreach (Vector3 point in points)
		{
			Input.Press(point);
			Step(FramesBetweenCommands);
		}
		Input.Release();
		return "";
	}

	public static string Type(string name, string text)
	{
		GameObject go = Find(name);
		UIInput input = go != null ? go.GetComponent<UIInput>() : null;
		if (input == null) return "no active input " + name + "\n";
		input.value = text;
		return "";
	}

	public static void Wait(float seconds)
	{
		Step(Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime)));
	}

	// Frames of game time, each followed by a real pause (game time runs about three times faster
	// than real time), so the server's answers arrive within the game's time-outs.
	static void Step(int frames)
	{
		for (int i = 0; i < frames && !Quitting; i++)
		{
			EngineLoop.Step(FrameTime);
			Thread.Sleep(10);
		}
	}

	/// <summary>
	/// The active screen as text: its scene, then the labels, buttons (a disabled one, or one whose collider is off, marked) and
	/// inputs shown, and a battle board's blocks by cell (column, row: its BlockType).
	/// </summary>
	public static string Show()
	{
		var text = new StringBuilder("scene " + SceneManager.GetActiveScene().name + "\n");
		foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
			Describe(root.gameObject, text);
		return text.ToString();
	}

	static void Describe(GameObject go, StringBuilder text)
	{
		if (!go.activeInHierarchy) return;
		UIInput input = go.GetComponent<UIInput>();
		if (input != null && input.enabled)
		{
			text.Append("input " + go.name + ": " + input.value + "\n");
			return;
		}
		UILabel label = go.GetComponent<UILabel>();
		if (label != null && label.enabled && !string.IsNullOrEmpty(label.text))
			text.Append("label " + go.name + ": " + label.text + "\n");
		UIButton button = go.GetComponent<UIButton>();
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if ((button != null && button.enabled) || (listener != null && listener.onClick != null))
			text.Append("button " + go.name + ((button != null && button.enabled && !button.isEnabled) || ColliderOff(go) ? " (disabled)" : "") + "\n");
		BlockSystem board = go.GetComponent<BlockSystem>();
		if (board != null)
			for (int y = 0; y < board.Rows; y++)
				for (int x = 0; x < board.Cols; x++)
					if (board[x, y] != null)
						text.Append("block " + x + "," + y + ": " + (BlockType)board[x, y]._type + "\n");
		foreach (Transform child in go.transform)
			Describe(child.gameObject, text);
	}
}
