// Stand-in for the socket.io client: SocketIOComponent, a small socket.io client over a WebSocket (WebSocketSharp) to its url; handlers run on the player loop.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SimpleJSON;
using UnityEngine;
using WebSocketSharp;

namespace SocketIO
{
	public class SocketIOComponent : MonoBehaviour
	{
		// ws://host:port/socket.io/?EIO=4&transport=websocket, set by the game before Connect.
		public string url;
		// Connects in Start when set (and url is known).
		public bool autoConnect;
		public string sid;

		WebSocket ws;
		bool connected;
		int nextAck;
		float pingInterval = 25f;
		float nextPing;
		readonly Dictionary<string, List<Action<SocketIOEvent>>> handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();
		readonly Dictionary<int, Action<JSONObject>> acks = new Dictionary<int, Action<JSONObject>>();
		readonly Queue<Action> received = new Queue<Action>();

		public bool IsConnected { get { return connected && ws != null && ws.ReadyState == WebSocketState.Open; } }

		void Start()
		{
			if (autoConnect && !string.IsNullOrEmpty(url)) Connect();
		}

		public void Connect()
		{
			if (string.IsNullOrEmpty(url)) throw new InvalidOperationException("SocketIOComponent.url is not set");
			Close();
			var socket = new WebSocket(url);
			ws = socket;
			socket.OnMessage += (sender, e) => { if (e.IsText) Receive(socket, e.Data); };
			socket.OnClose += (sender, e) => Post(() => Closed(socket));
			socket.OnError += (sender, e) => Post(() => Dispatch("error", JSONObject.CreateStringObject(e.Message)));
			// The library's own async calls use delegate BeginInvoke, which .NET lacks: connect on a worker thread.
			Task.Run(() => socket.Connect());
		}

		public void Close()
		{
			if (ws == null) return;
			WebSocket socket = ws;
			ws = null;
			connected = false;
			if (socket.ReadyState == WebSocketState.Open) socket.Send("41");
			Task.Run(() => socket.Close());
		}

		// With unique set, the same handler is not added twice for the event.
		public void On(string ev, Action<SocketIOEvent> callback, bool unique = false)
		{
			List<Action<SocketIOEvent>> list;
			if (!handlers.TryGetValue(ev, out list)) handlers[ev] = list = new List<Action<SocketIOEvent>>();
			if (unique) list.Remove(callback);
			list.Add(callback);
		}

		public void ClearCallback()
		{
			handlers.Clear();
			acks.Clear();
		}

		public void Emit(string ev, JSONNode data) { Emit(ev, data, null); }

		// Sends ["ev", data]; with a callback, the server's acknowledgement is passed to it.
		public void Emit(string ev, JSONNode data, Action<JSONObject> callback)
		{
			if (!IsConnected)
			{
				Debug.LogWarning("SocketIO: emit '" + ev + "' while not connected");
				return;
			}
			var args = new JSONArray();
			args.Add(new JSONData(ev));
			if (data != null) args.Add(data);
			string id = "";
			if (callback != null)
			{
				int n = nextAck++;
				acks[n] = callback;
				id = n.ToString();
			}
			ws.Send("42" + id + args.ToString());
		}

		void Update()
		{
			while (true)
			{
				Action a;
				lock (received)
				{
					if (received.Count == 0) break;
					a = received.Dequeue();
				}
				a();
			}
			// Engine.IO 3 servers wait for the client's pings; version 4 servers send their own.
			if (IsConnected && url.Contains("EIO=3") && Time.realtimeSinceStartup >= nextPing)
			{
				nextPing = Time.realtimeSinceStartup + pingInterval;
				ws.Send("2");
			}
		}

		void OnDestroy() { Close(); }

		void Post(Action a)
		{
			lock (received) received.Enqueue(a);
		}

		// Engine.IO packets: 0 open, 1 close, 2 ping, 3 pong, 4 message; socket.io inside a message: 0 connect, 1 disconnect, 2 event, 3 ack, 4 error.
		void Receive(WebSocket socket, string packet)
		{
			if (packet.Length == 0) return;
			char kind = packet[0];
			if (kind == '2')
			{
				socket.Send("3" + packet.Substring(1));
				return;
			}
			Post(() =>
			{
				if (socket != ws) return;
				if (kind == '0')
				{
					var open = new JSONObject(packet.Substring(1));
					sid = open.GetString("sid", sid);
					float interval = open.GetInt("pingInterval", 25000) / 1000f;
					if (interval > 0) pingInterval = interval;
					socket.Send("40");
				}
				else if (kind == '1') Closed(socket);
				else if (kind == '4' && packet.Length > 1) Message(packet.Substring(2), packet[1]);
			});
		}

		void Message(string body, char kind)
		{
			if (kind == '0')
			{
				if (body.StartsWith("{")) sid = new JSONObject(body).GetString("sid", sid);
				connected = true;
				Dispatch("connect", new JSONObject());
				return;
			}
			if (kind == '1')
			{
				Closed(ws);
				return;
			}
			if (kind == '4')
			{
				Dispatch("error", new JSONObject(body.Length > 0 && (body[0] == '{' || body[0] == '"') ? body : null));
				return;
			}
			if (kind != '2' && kind != '3') return;
			int bracket = body.IndexOf('[');
			if (bracket < 0) return;
			int id;
			bool hasId = int.TryParse(body.Substring(0, bracket), out id);
			var args = new JSONObject(body.Substring(bracket));
			if (kind == '3')
			{
				Action<JSONObject> ack;
				if (hasId && acks.TryGetValue(id, out ack))
				{
					acks.Remove(id);
					ack(args);
				}
				return;
			}
			if (args.list == null || args.list.Count == 0) return;
			Dispatch(args.list[0].str, args.list.Count > 1 ? args.list[1] : new JSONObject());
		}

		void Closed(WebSocket socket)
		{
			if (socket != ws || ws == null) return;
			ws = null;
			connected = false;
			Dispatch("disconnect", new JSONObject());
		}

		void Dispatch(string ev, JSONObject data)
		{
			List<Action<SocketIOEvent>> list;
			if (ev == null || !handlers.TryGetValue(ev, out list)) return;
			var e = new SocketIOEvent(ev, data);
			foreach (var h in list.ToArray()) h(e);
		}
	}
}
