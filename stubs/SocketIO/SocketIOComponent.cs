// Stand-in for the socket.io client: SocketIOComponent, a small socket.io client over a WebSocket (.NET's ClientWebSocket) to its url; handlers run on the player loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SimpleJSON;
using UnityEngine;

namespace SocketIO
{
	public class SocketIOComponent : MonoBehaviour
	{
		// ws://host:port/socket.io/?EIO=4&transport=websocket, set by the game before Connect.
		public string url;
		// Connects in Start when set (and url is known).
		public bool autoConnect;
		public string sid;

		ClientWebSocket ws;
		bool connected;
		int nextAck;
		float pingInterval = 25f;
		float nextPing;
		readonly Dictionary<string, List<Action<SocketIOEvent>>> handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();
		readonly Dictionary<int, Action<JSONObject>> acks = new Dictionary<int, Action<JSONObject>>();
		readonly Queue<Action> received = new Queue<Action>();

		public bool IsConnected { get { return connected && ws != null && ws.State == WebSocketState.Open; } }

		void Start()
		{
			if (autoConnect && !string.IsNullOrEmpty(url)) Connect();
		}

		public void Connect()
		{
			if (string.IsNullOrEmpty(url)) throw new InvalidOperationException("SocketIOComponent.url is not set");
			Close();
			var socket = new ClientWebSocket();
			ws = socket;
			// websocket-sharp's client loses a message that comes in while its Connect is still opening
			// (it hands it on with delegate BeginInvoke, which .NET lacks), as a socket.io server's first
			// packet often does: .NET's own client connects and reads on a worker task instead.
			var uri = new Uri(url);
			Task.Run(() => Run(socket, uri));
		}

		// Connects, then hands each text message on until the connection closes.
		async Task Run(ClientWebSocket socket, Uri uri)
		{
			try
			{
				await socket.ConnectAsync(uri, CancellationToken.None);
				var buffer = new byte[8192];
				var message = new MemoryStream();
				while (socket.State == WebSocketState.Open)
				{
					WebSocketReceiveResult part = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
					if (part.MessageType == WebSocketMessageType.Close)
					{
						// The server closes: the close is answered.
						lock (socket) socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
						break;
					}
					message.Write(buffer, 0, part.Count);
					if (!part.EndOfMessage) continue;
					if (part.MessageType == WebSocketMessageType.Text) Receive(socket, Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
					message.SetLength(0);
				}
			}
			catch (Exception e)
			{
				Post(() => { if (socket == ws) Dispatch("error", JSONObject.CreateStringObject(e.Message)); });
			}
			Post(() => Closed(socket));
		}

		// One send at a time on a socket (the player loop's and the reader's pongs).
		static void Send(ClientWebSocket socket, string text)
		{
			lock (socket)
			{
				if (socket.State != WebSocketState.Open) return;
				try { socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None).Wait(); }
				catch (AggregateException) { }
			}
		}

		public void Close()
		{
			if (ws == null) return;
			ClientWebSocket socket = ws;
			ws = null;
			connected = false;
			Send(socket, "41");
			Task.Run(() =>
			{
				lock (socket)
				{
					if (socket.State == WebSocketState.Open) socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
				}
			});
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
			Send(ws, "42" + id + args.ToString());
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
				Send(ws, "2");
			}
		}

		void OnDestroy() { Close(); }

		void Post(Action a)
		{
			lock (received) received.Enqueue(a);
		}

		// Engine.IO packets: 0 open, 1 close, 2 ping, 3 pong, 4 message; socket.io inside a message: 0 connect, 1 disconnect, 2 event, 3 ack, 4 error.
		void Receive(ClientWebSocket socket, string packet)
		{
			if (packet.Length == 0) return;
			char kind = packet[0];
			if (kind == '2')
			{
				Send(socket, "3" + packet.Substring(1));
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
					Send(socket, "40");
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

		void Closed(ClientWebSocket socket)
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
