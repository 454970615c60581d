// Stand-in for the game's server: on 127.0.0.1 it answers each API path with the JSON kept for it in a data folder and logs each request.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class GameServerStandIn
{
	// One request as the server saw it: method, path and parameters (query and form fields; a JSON
	// body is kept under "json").
	public class Request
	{
		public string Method;
		public string Path;
		public Dictionary<string, string> Parameters = new Dictionary<string, string>();
		public int Status;

		public override string ToString()
		{
			return Method + " " + Path + " " + Status + " {" + string.Join(", ", Parameters.Select(p => p.Key + "=" + p.Value)) + "}";
		}
	}

	// The requests so far, oldest first; lock it while reading.
	public static readonly List<Request> Requests = new List<Request>();

	// The player's meta as the game stored it (update_user_meta's key and value) and as the answer
	// to a change (a POST) gave it, given back over the "meta" of each read's answer (init_game); kept
	// in the file that GAME_SERVER_STATE names, where a later start finds it. Lock it while using it.
	public static readonly JObject Meta = new JObject();
	// The player's own fields that the state file keeps under "me" (a player in a guild: its
	// "guild_info"), given over the "me" of each read's answer (init_game). Lock Meta while using it.
	public static readonly JObject Me = new JObject();
	// What a change's answer keeps for a read (its "kept": {read path: fields}), given over that
	// read's answer from then on, arrays item by item (a won tower floor: the tower's detail); kept in
	// the state file under "kept" (where "{DAY...}" and "{UNIX...}" strings are dated as a file's). Lock Meta while using it.
	public static readonly JObject Kept = new JObject();
	static readonly JsonMergeSettings ByItem = new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Merge };
	static string statePath;

	static HttpListener listener;
	static string dataFolder;
	static string host;

	// Starts the server on 127.0.0.1 at the port (0 takes a free one) and returns its base URL,
	// e.g. "http://127.0.0.1:8080/". A path is answered by dataFolder/<path>.json (or .txt, sent as
	// plain text), with "{HOST}" in it replaced by 127.0.0.1:port, "{SOCKET_HOST}" by the socket
	// server stand-in's host and "{NOW}" by the UTC time of
	// the answer ("yyyy-MM-dd HH:mm:ss", the player's last login time), "{UNIX}" or "{UNIX+SECONDS}"
	// by that time in Unix seconds (a quest's end), "{PARAM:name}" by the request's parameter of that
	// name, as a JSON string's text (a posted chat message; a rename's name, which the answer keeps
	// for a read); an image (.png) without a file is a blank PNG,
	// an asset bundle (.unity3d) a blank bundle ("UnityFS"), a settings file (.puzzlerpg) its plain JSON encrypted (Checked),
	// a zip patch (.zip) its CSV zipped (Zipped); else 404. Where the answer depends on a
	// parameter's value, dataFolder/<path>@<name>=<value>.json answers a request carrying it (a
	// summon of type "ten": api/gacha/summon_pet@type=ten.json). A payload the game's server sends
	// encrypted is kept plain in dataFolder/<path>.e.json and answered as {"success": true,
	// "response": {"e": ...}}, AES-CBC with the key and IV of GAME_CIPHER_KEY and GAME_CIPHER_IV
	// (the game's defaults where unset), as the client's ThreadSave reads it.
	public static string Start(string dataFolder, int port)
	{
		Stop();
		if (port == 0) port = FreePort();
		GameServerStandIn.dataFolder = Path.GetFullPath(dataFolder);
		statePath = Environment.GetEnvironmentVariable("GAME_SERVER_STATE");
		lock (Meta)
		{
			Meta.RemoveAll();
			Me.RemoveAll();
			Kept.RemoveAll();
			if (!string.IsNullOrEmpty(statePath) && File.Exists(statePath)) Meta.Merge(JObject.Parse(File.ReadAllText(statePath)));
			if (Meta["me"] is JObject me) Me.Merge(me);
			if (Meta["kept"] is JObject kept) Kept.Merge(kept);
			Meta.Remove("me");
			Meta.Remove("kept");
		}
		host = "127.0.0.1:" + port;
		listener = new HttpListener();
		listener.Prefixes.Add("http://" + host + "/");
		listener.Start();
		HttpListener current = listener;
		Task.Run(() => Serve(current));
		return "http://" + host + "/";
	}

	// A free port of 127.0.0.1.
	internal static int FreePort()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	public static void Stop()
	{
		if (listener != null)
		{
			listener.Close();
			listener = null;
		}
	}

	static async Task Serve(HttpListener server)
	{
		while (server.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = await server.GetContextAsync();
			}
			catch (Exception)
			{
				return;
			}
			try
			{
				Answer(context);
			}
			catch (Exception e)
			{
				Console.WriteLine("[GameServer] " + e.Message);
				context.Response.Abort();
			}
		}
	}

	internal static string Encrypt(string text)
	{
		using (var aes = System.Security.Cryptography.Aes.Create())
		{
			aes.Key = Encoding.UTF8.GetBytes(Environment.GetEnvironmentVariable("GAME_CIPHER_KEY") ?? "game-client-payload-cipher-key-0");
			aes.IV = Encoding.UTF8.GetBytes(Environment.GetEnvironmentVariable("GAME_CIPHER_IV") ?? "game-client-iv-0");
			byte[] plain = Encoding.UTF8.GetBytes(text);
			return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
		}
	}

	static void Answer(HttpListenerContext context)
	{
		HttpListenerRequest http = context.Request;
		var request = new Request { Method = http.HttpMethod, Path = http.Url.AbsolutePath };
		foreach (string key in http.QueryString.AllKeys)
		{
			request.Parameters[key ?? ""] = http.QueryString[key];
		}
		if (http.HasEntityBody)
		{
			string body;
			using (var reader = new StreamReader(http.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}
			if ((http.ContentType ?? "").Contains("json"))
			{
				request.Parameters["json"] = body;
			}
			else
			{
				foreach (string field in body.Split('&'))
				{
					if (field.Length == 0) continue;
					int eq = field.IndexOf('=');
					string key = WebUtility.UrlDecode(eq < 0 ? field : field.Substring(0, eq));
					request.Parameters[key] = eq < 0 ? "" : WebUtility.UrlDecode(field.Substring(eq + 1));
				}
			}
		}

		string name = Uri.UnescapeDataString(request.Path).Trim('/');
		string file = null;
		if (name.Length > 0 && !name.Split('/').Any(part => part == ".." || part == "."))
		{
			file = request.Parameters.Where(p => p.Value.All(char.IsLetterOrDigit))
				.Select(p => Path.Combine(dataFolder, name + "@" + p.Key + "=" + p.Value + ".json")).FirstOrDefault(File.Exists)
				?? new[] { ".json", ".txt", ".e.json" }.Select(ext => Path.Combine(dataFolder, name + ext)).FirstOrDefault(File.Exists);
		}

		HttpListenerResponse response = context.Response;
		byte[] bytes;
		if (file != null)
		{
			response.StatusCode = 200;
			response.ContentType = file.EndsWith(".json") ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
			string now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
			long unix = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			long today = unix - unix % 86400;  // {DAY}: this UTC day's midnight, for dates counted in whole days
			string Dated(string s) => System.Text.RegularExpressions.Regex.Replace(s, @"\{(UNIX|DAY)([+-]\d+)?\}", m => ((m.Groups[1].Value == "DAY" ? today : unix) + (m.Groups[2].Success ? long.Parse(m.Groups[2].Value) : 0)).ToString());
			string text = Dated(File.ReadAllText(file));
			// {PARAM:name}: the request's value of that parameter, put in before a change's answer keeps it (a rename's name).
			text = System.Text.RegularExpressions.Regex.Replace(text, @"\{PARAM:([^}]+)\}", m => request.Parameters.TryGetValue(m.Groups[1].Value, out string sent) ? JsonConvert.ToString(sent)[1..^1] : "");
			if (file.EndsWith(".json")) text = Dated(KeptFor(name, StoredMeta(request, name, text)));
			text = text.Replace("{HOST}", host).Replace("{SOCKET_HOST}", SocketServerStandIn.Host).Replace("{NOW}", now);
			text = System.Text.RegularExpressions.Regex.Replace(text, @"\{(MD5|SIZE):([^}]+)\}", m => Checked(m.Groups[1].Value, m.Groups[2].Value));
			if (name.EndsWith(".puzzlerpg")) text = Encrypt(text);
			else if (file.EndsWith(".e.json")) text = "{\"success\": true, \"response\": {\"e\": \"" + Encrypt(text) + "\"}}";
			bytes = Encoding.UTF8.GetBytes(text);
		}
		else if (name.EndsWith(".png"))
		{
			// The game's asset server: an image it downloads (a pet's icon) is a blank placeholder.
			response.StatusCode = 200;
			response.ContentType = "image/png";
			bytes = UnityEngine.BlankPng.Encode(2, 2);
		}
		else if (name.EndsWith(".unity3d"))
		{
			// An asset bundle it downloads (a pet's skeleton) is a blank one: what its prefab holds
			// the engine stand-in gives.
			response.StatusCode = 200;
			response.ContentType = "application/octet-stream";
			bytes = Encoding.ASCII.GetBytes("UnityFS");
		}
		else if (name.EndsWith(".zip") && File.Exists(Path.Combine(dataFolder, name[..^4] + ".csv")))
		{
			// A zip patch it downloads and unzips into its assets (Localization.zip: the language table).
			response.StatusCode = 200;
			response.ContentType = "application/zip";
			bytes = Zipped(Path.Combine(dataFolder, name[..^4] + ".csv"));
		}
		else
		{
			response.StatusCode = 404;
			response.ContentType = "text/plain; charset=utf-8";
			bytes = Encoding.UTF8.GetBytes("no data for " + request.Path);
		}
		request.Status = response.StatusCode;
		lock (Requests)
		{
			Requests.Add(request);
		}
		Console.WriteLine("[GameServer] " + request);
		response.ContentLength64 = bytes.Length;
		response.OutputStream.Write(bytes, 0, bytes.Length);
		response.Close();
	}

	// A game settings file of the asset server (assets/<path>.puzzlerpg, kept plain in
	// dataFolder/assets/<path>.puzzlerpg.e.json) is sent encrypted, as the client's ThreadSave reads
	// it; the download list gets the MD5 or size of those bytes for {MD5:<path>} and {SIZE:<path>}, or of a zip
	// patch's (Zipped).
	static string Checked(string what, string path)
	{
		byte[] bytes = path.EndsWith(".zip") ? Zipped(Path.Combine(dataFolder, "assets", path[..^4] + ".csv"))
			: Encoding.UTF8.GetBytes(Encrypt(File.ReadAllText(Path.Combine(dataFolder, "assets", path + ".e.json"))));
		if (what == "SIZE") return bytes.Length.ToString();
		using (var md5 = System.Security.Cryptography.MD5.Create())
			return string.Concat(md5.ComputeHash(bytes).Select(b => b.ToString("x2")));
	}

	// A zip patch of the asset server (assets/<name>.zip, kept plain as dataFolder/assets/<name>.csv):
	// that file alone, dated as the file, so the same bytes each time.
	static byte[] Zipped(string csv)
	{
		using (var memory = new MemoryStream())
		{
			using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
				zip.CreateEntryFromFile(csv, Path.GetFileName(csv));
			return memory.ToArray();
		}
	}

	// Keeps the meta that update_user_meta sends and that a change's answer holds, and the "me" fields
	// of a change's "kept"; a read's answer holding "meta" gets the kept meta over its own, one holding
	// "me" the kept "me" fields over its own.
	static string StoredMeta(Request request, string name, string text)
	{
		string value = null;
		bool update = name == "api/user/update_user_meta" && request.Parameters.TryGetValue("value", out value);
		if (!update && !text.Contains("\"meta\"") && !text.Contains("\"me\"")) return text;
		var answer = JsonConvert.DeserializeObject<JObject>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal });
		var own = answer["response"] is JObject response ? response["meta"] as JObject : null;
		var me = answer["response"] is JObject player ? player["me"] as JObject : null;
		lock (Meta)
		{
			// A change's "kept" may hold "me": the player's own fields the server keeps from then on, this
			// answer's too (a field kept as null goes: a guild left).
			if (answer["kept"] is JObject kept && kept["me"] is JObject keptMe)
			{
				kept.Remove("me");
				foreach (JProperty field in keptMe.Properties())
					if (field.Value.Type == JTokenType.Null) Me.Remove(field.Name);
					else Me[field.Name] = field.Value;
				SaveState();
				text = answer.ToString(Formatting.None);
			}
			if (update)
			{
				JToken token;
				try { token = JToken.Parse(value); }
				catch (JsonReaderException) { token = value; }
				Meta[request.Parameters["key"]] = token;
			}
			else if (own != null && request.Method == "POST") Meta.Merge(own);
			else if (own != null || me != null && request.Method != "POST")
			{
				own?.Merge(Meta);
				me?.Merge(Me);
				return answer.ToString(Formatting.None);
			}
			else return text;
			SaveState();
		}
		return text;
	}

	// Takes what a change's answer keeps for later reads out of it, and gives a read what was kept for it.
	static string KeptFor(string name, string text)
	{
		lock (Meta)
		{
			if (!text.Contains("\"kept\"") && !Kept.ContainsKey(name)) return text;
			var answer = JsonConvert.DeserializeObject<JObject>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal });
			if (answer["kept"] is JObject kept)
			{
				answer.Remove("kept");
				// A read kept as null is forgotten: its own answer file answers it again (a tower's reset ends its run).
				foreach (JProperty forgotten in kept.Properties().Where(p => p.Value.Type == JTokenType.Null).ToList())
				{
					Kept.Remove(forgotten.Name);
					forgotten.Remove();
				}
				Kept.Merge(kept, ByItem);
				SaveState();
			}
			if (Kept[name] is JObject over && answer["response"] is JObject response) response.Merge(over, ByItem);
			return answer.ToString(Formatting.None);
		}
	}

	// The state file: the meta, with the player's own fields under "me" and what changes kept under "kept".
	static void SaveState()
	{
		var state = (JObject)Meta.DeepClone();
		if (Me.Count > 0) state["me"] = Me.DeepClone();
		if (Kept.Count > 0) state["kept"] = Kept.DeepClone();
		if (!string.IsNullOrEmpty(statePath)) File.WriteAllText(statePath, state.ToString());
	}
}
