// Stand-in for the game's chat and co-op socket.io servers: on 127.0.0.1 over WebSocketSharp it speaks the socket.io framing of the client stand-in, keeps each socket's rooms, answers kept requests and passes every other event to the sockets of its room, logging each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using WebSocketSharp;
using WebSocketSharp.Server;

public static class SocketServerStandIn
{
	// One event as the server saw it: the socket that sent it, its name and its data (JSON text).
	public class Event
	{
		public string Socket;
		public string Name;
		public string Data;

		public override string ToString() { return Socket + " " + Name + " " + Data; }
	}

	// The events so far, oldest first; lock it while reading.
	public static readonly List<Event> Events = new List<Event>();

	// "127.0.0.1:port" of the running server, which the server list ({SOCKET_HOST}) points at.
	public static string Host { get; private set; }

	static WebSocketServer server;
	static string dataFolder;
	static int nextRoom;
	static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();

	// Starts the server on 127.0.0.1 at the port (0 takes a free one) and returns its host. An event
	// "ev" that has an answer file dataFolder/socket/ev.json is a request: the sender gets the file
	// back as "ev_response" (a file dataFolder/socket/ev.answer.json: as "answer"), with "{DATA}"
	// replaced by the event's data, "{ROOM}" by the sender's room and "{UNIX}" or "{UNIX+SECONDS}" by
	// the time in Unix seconds (then or that many seconds on); a file in the folder
	// dataFolder/socket/<room> answers the sockets of that room first; a payload the game's server
	// sends encrypted is kept plain in ev.e.json and answered as {"success": true, "response":
	// {"e": ...}}, encrypted as the game server stand-in does. Every other event is passed as
	// it came to the other sockets of the sender's room, or to every socket, the sender included,
	// while the sender is in no room. An event whose name starts with "create" or "join" puts its
	// socket in a room (the data's "lobby_id", else the "lobby_id" of its answer's "response", else a
	// new one); one starting with "leave" or "quit" takes it out. A "join" naming a room that no socket
	// is in and that has no folder is refused: the sender gets "ev_response" with success false.
	public static string Start(string dataFolder, int port)
	{
		Stop();
		if (port == 0) port = GameServerStandIn.FreePort();
		SocketServerStandIn.dataFolder = Path.Combine(Path.GetFullPath(dataFolder), "socket");
		server = new WebSocketServer(IPAddress.Loopback, port, false);
		server.AddWebSocketService<Session>("/socket.io");
		server.Start();
		Host = "127.0.0.1:" + port;
		return Host;
	}

	public static void Stop()
	{
		if (server == null) return;
		server.Stop();
		server = null;
	}

	static void Log(string line)
	{
		Console.WriteLine("[SocketServer] " + line);
	}

	// The event from a socket: the room change its name asks for, then its answer or its passing on.
	static void Received(Session from, string name, string data)
	{
		var ev = new Event { Socket = from.ID, Name = name, Data = data };
		lock (Events) Events.Add(ev);
		Log(ev.ToString());

		Session[] all;
		string file;
		lock (sessions)
		{
			file = AnswerFile(from.Room, name);
			if (name.StartsWith("create") || name.StartsWith("join"))
			{
				string lobby = SimpleJSON.JSON.Parse(data)["lobby_id"].Value;
				if (name.StartsWith("join") && lobby.Length > 0 && !sessions.Values.Any(s => s.Room == lobby)
					&& (lobby.IndexOfAny(new[] { '/', '\\', '.' }) >= 0 || !Directory.Exists(Path.Combine(dataFolder, lobby))))
				{
					Log(from.ID + " finds no room " + lobby);
					from.Emit(name + "_response", "{\"success\":false,\"message\":\"no room " + lobby + "\"}");
					return;
				}
				if (lobby.Length == 0 && file != null) lobby = SimpleJSON.JSON.Parse(File.ReadAllText(file))["response"]["lobby_id"].Value.Replace("{ROOM}", "");
				from.Room = lobby.Length > 0 ? lobby : "room" + ++nextRoom;
				Log(from.ID + " joins " + from.Room);
			}
			else if ((name.StartsWith("leave") || name.StartsWith("quit")) && from.Room != null)
			{
				Log(from.ID + " leaves " + from.Room);
				from.Room = null;
			}
			all = sessions.Values.ToArray();
		}

		if (file != null)
		{
			string answer = File.ReadAllText(file).Replace("{DATA}", data).Replace("{ROOM}", from.Room ?? "");
			answer = System.Text.RegularExpressions.Regex.Replace(answer, @"\{UNIX([+-]\d+)?\}", m => (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + (m.Groups[1].Success ? long.Parse(m.Groups[1].Value) : 0)).ToString());
			string reply = Path.GetFileNameWithoutExtension(file).Substring(name.Length);
			if (file.EndsWith(".e.json"))
			{
				answer = "{\"success\": true, \"response\": {\"e\": \"" + GameServerStandIn.Encrypt(answer) + "\"}}";
				reply = "";
			}
			from.Emit(reply.Length > 0 ? reply.Substring(1) : name + "_response", answer);
			return;
		}
		foreach (Session to in all)
		{
			if (from.Room == null || to != from && to.Room == from.Room) to.Emit(name, data);
		}
	}

	// The answer file: <event>.json answers as <event>_response, <event>.<answer>.json as <answer>;
	// one in the folder of the sender's room before one in the socket folder.
	static string AnswerFile(string room, string name)
	{
		if (name.IndexOfAny(new[] { '/', '\\', '.' }) >= 0) return null;
		string[] folders = { room == null || room.IndexOfAny(new[] { '/', '\\', '.' }) >= 0 ? null : Path.Combine(dataFolder, room), dataFolder };
		foreach (string folder in folders)
		{
			if (folder == null || !Directory.Exists(folder)) continue;
			string file = Directory.GetFiles(folder, name + ".*json").OrderBy(f => f.Length).FirstOrDefault();
			if (file != null) return file;
		}
		return null;
	}

	// One client's socket. Engine.IO packets: 0 open, 1 close, 2 ping, 3 pong, 4 message; socket.io
	// inside a message: 0 connect, 1 disconnect, 2 event.
	public class Session : WebSocketBehavior
	{
		public string Room;

		protected override void OnOpen()
		{
			lock (sessions) sessions[ID] = this;
			Log(ID + " connects");
			Send("0{\"sid\":\"" + ID + "\",\"upgrades\":[],\"pingInterval\":25000,\"pingTimeout\":20000}");
		}

		protected override void OnClose(CloseEventArgs e)
		{
			lock (sessions) sessions.Remove(ID);
			Log(ID + " disconnects");
		}

		protected override void OnMessage(MessageEventArgs e)
		{
			string packet = e.Data ?? "";
			if (packet == "2") Send("3");
			else if (packet.StartsWith("40")) Send("40{\"sid\":\"" + ID + "\"}");
			else if (packet.StartsWith("41")) Sessions.CloseSession(ID);
			else if (packet.StartsWith("42"))
			{
				int bracket = packet.IndexOf('[');
				if (bracket < 0) return;
				SimpleJSON.JSONNode args = SimpleJSON.JSON.Parse(packet.Substring(bracket));
				string data = args.Count > 1 ? args[1].ToString() : "{}";
				Received(this, args[0].Value, data);
			}
		}

		public void Emit(string name, string data)
		{
			if (State == WebSocketState.Open) Send("42[\"" + name + "\"," + data + "]");
		}
	}
}
