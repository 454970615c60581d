using System;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Battle;
using SimpleJSON;
using SocketIO;
using UniRx;
using UnityEngine;

/// <summary>
/// The chat server's socket: global, private (friend) and co-op lobby chat, friend notices, and
/// the server-verified PvP and death match starts. Battle chat goes over the co-op socket as a
/// "chat" broadcast and comes back through Recevice. A message is sent and received with the
/// short keys u (user id), n (name), m (message), p (leader pet), s (seat), f (friend the private
/// message is for), t (unix time) and, on the chat server, c (the ChatType number).
/// </summary>
public class ChatSocket : MonoSocket
{
	public const float RESPONSE_TIMEOUT = 15f;

	public enum ChatType
	{
		GlobalChat,
		GuildChat,
		FriendChat,
		LobbyChat,
		Battle,
	}

	public class ChatMessage
	{
		public string uid = string.Empty;
		public string who = string.Empty;
		public string message = string.Empty;
		public string leaderPetId = string.Empty;
		public string friendId = string.Empty;
		public int seat;
		public DateTime time;

		public static ChatMessage FromJson(JSONNode node)
		{
			return new ChatMessage {
				uid = node["u"].Value,
				who = node["n"].Value,
				message = node["m"].Value,
				leaderPetId = node["p"].Value,
				friendId = node["f"].Value,
				seat = node["s"].AsInt,
				time = node["t"] != null ? Utility.UnixtimeToDateTime(node["t"].AsLong) : GameTime.Instance.ServerTime,
			};
		}
	}

	/// <summary>
	/// Listeners called with each message a channel receives.
	/// </summary>
	public class ChatEvent
	{
		private List<Action<ChatMessage>> listeners = new List<Action<ChatMessage>>();

		public void AddListener(Action<ChatMessage> listener)
		{
			listeners.Add(listener);
		}

		public void Invoke(ChatMessage message)
		{
			foreach (var listener in listeners.ToArray())
			{
				listener(message);
			}
		}
	}

	/// <summary>
	/// The messages of one chat type, the newest MAX_MESSAGES kept.
	/// </summary>
	public class ChatChannel
	{
		public const int MAX_MESSAGES = 50;

		protected List<ChatMessage> messages = new List<ChatMessage>();
		public ChatEvent handle = new ChatEvent();

		public virtual void Add(ChatMessage message)
		{
			messages.Add(message);
			if (messages.Count > MAX_MESSAGES)
			{
				messages.RemoveAt(0);
			}
			handle.Invoke(message);
		}

		/// <summary>
		/// The newest count messages, oldest first.
		/// </summary>
		public virtual List<ChatMessage> Get(int count)
		{
			return Last(messages, count);
		}

		public virtual void Clear()
		{
			messages.Clear();
		}

		protected static List<ChatMessage> Last(List<ChatMessage> list, int count)
		{
			int skip = Math.Max(0, list.Count - count);
			return list.GetRange(skip, list.Count - skip);
		}

		/// <summary>
		/// Private messages, kept per friend; Get gives those with the friend chosen as target.
		/// </summary>
		public class Friend : ChatChannel
		{
			private Dictionary<string, List<ChatMessage>> byFriend = new Dictionary<string, List<ChatMessage>>();
			private HashSet<string> unread = new HashSet<string>();

			public override void Add(ChatMessage message)
			{
				bool mine = message.uid == MainGameController.RunningGame.playerInfo.UserID;
				string friend = mine ? message.friendId : message.uid;
				List<ChatMessage> list;
				if (!byFriend.TryGetValue(friend, out list))
				{
					byFriend[friend] = list = new List<ChatMessage>();
				}
				list.Add(message);
				if (list.Count > MAX_MESSAGES)
				{
					list.RemoveAt(0);
				}
				if (!mine && friend != Instance.targetFriendUserId)
				{
					unread.Add(friend);
				}
				base.Add(message);
			}

			public override List<ChatMessage> Get(int count)
			{
				string friend = Instance.targetFriendUserId;
				unread.Remove(friend);
				List<ChatMessage> list;
				return byFriend.TryGetValue(friend, out list) ? Last(list, count) : new List<ChatMessage>();
			}

			public bool HadNewMessage(string uid)
			{
				return unread.Contains(uid);
			}

			public override void Clear()
			{
				base.Clear();
				byFriend.Clear();
				unread.Clear();
			}
		}
	}

	/// <summary>
	/// The answer of a server-verified PvP start: the whole answer and its encrypted start info.
	/// </summary>
	public class PVPStartResponse
	{
		public JSONObject responseObj;
		public string startInfo;
	}

	public static bool hadNewGlobalMessage;
	public static bool hadNewPrivateMessage;

	public string targetFriendUserId = string.Empty;
	// This player's seat in the co-op room, sent with battle and lobby messages.
	public int mySeat;
	public Action onFriendAccept;
	public Action onFriendRemove;

	private Dictionary<ChatType, ChatChannel> channels = new Dictionary<ChatType, ChatChannel>();
	// Answers waited for by event name (the PvP and death match starts).
	private Dictionary<string, JSONObject> answers = new Dictionary<string, JSONObject>();
	private bool bound;

	private static ChatSocket _instance;
	public static ChatSocket Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject obj = new GameObject("ChatSocket");
				DontDestroyOnLoad(obj);
				_instance = obj.AddComponent<ChatSocket>();
			}
			return _instance;
		}
	}

	protected override string ServerUrl
	{
		get { return APIPath.CHAT_SERVER_DOMAIN; }
	}

	public bool isConnected
	{
		get { return socket.IsConnected; }
	}

	public ChatChannel this[ChatType type]
	{
		get
		{
			ChatChannel channel;
			if (!channels.TryGetValue(type, out channel))
			{
				channel = type == ChatType.FriendChat ? new ChatChannel.Friend() : new ChatChannel();
				channels[type] = channel;
			}
			return channel;
		}
	}

	public ChatChannel SwitchChannel(ChatType type)
	{
		return this[type];
	}

	public static List<ChatMessage> Get(ChatType type, int count)
	{
		return Instance[type].Get(count);
	}

	public override void Register()
	{
		if (!bound)
		{
			bound = true;
			socket.On("chat_message", OnChatMessage);
			socket.On("accept_friend_response", e => { if (isSucceedResponse(e.data) && onFriendAccept != null) onFriendAccept(); });
			socket.On("remove_friend_response", e => { if (isSucceedResponse(e.data) && onFriendRemove != null) onFriendRemove(); });
			socket.On("pvp_battle_start_response", e => answers["pvp_battle_start"] = e.data);
			socket.On("death_match_start_response", e => answers["death_match_start"] = e.data);
		}
		base.Register();
	}

	/// <summary>
	/// Sends a message on a channel. Battle messages go to the co-op room; global messages come
	/// back from the chat server to every reader, the sender included, while lobby and private
	/// messages go to the others only and are added here at once.
	/// </summary>
	public static void Talk(string msg, ChatType type, string iconPetId = null)
	{
		PlayerData pi = MainGameController.RunningGame.playerInfo;
		JSONNode node = JSON.Parse("{}");
		node["u"] = pi.UserID;
		node["n"] = pi.PlayerName;
		node["m"] = msg;
		node["p"] = iconPetId ?? string.Empty;
		node["s"] = new JSONData(Instance.mySeat);
		node["t"] = GameTime.Instance.ServerUnixForCountDown.ToString();

		if (type == ChatType.Battle)
		{
			node["key"] = "chat";
			GlobalSocket.Boardcast(node);
		}
		else
		{
			node["c"] = new JSONData((int)type);
			if (type == ChatType.FriendChat)
			{
				node["f"] = Instance.targetFriendUserId;
			}
			else if (type == ChatType.LobbyChat)
			{
				node["l"] = GlobalSocket.Room.lobbyId;
			}
			Instance.Emit("chat_message", node);
			if (type != ChatType.GlobalChat)
			{
				Instance[type].Add(ChatMessage.FromJson(node));
			}
		}

		if (MainSceneController.Instance != null && MainSceneController.Instance.TalkCallBack != null)
		{
			MainSceneController.Instance.TalkCallBack();
		}
	}

	private void OnChatMessage(SocketIOEvent e)
	{
		JSONNode node = JSON.Parse(e.data.ToString());
		Recevice(e.data, (ChatType)node["c"].AsInt);
	}

	/// <summary>
	/// Adds a received message to its channel, marks it unread and tells the open chat page.
	/// </summary>
	public void Recevice(JSONObject resultObj, ChatType type)
	{
		ChatMessage msg = ChatMessage.FromJson(JSON.Parse(resultObj.ToString()));
		this[type].Add(msg);

		if (msg.uid != MainGameController.RunningGame.playerInfo.UserID)
		{
			if (type == ChatType.GlobalChat)
			{
				hadNewGlobalMessage = true;
			}
			else if (type == ChatType.FriendChat)
			{
				hadNewPrivateMessage = true;
			}
		}

		if (MainSceneController.Instance != null && MainSceneController.Instance.ReceviceCallBack != null)
		{
			MainSceneController.Instance.ReceviceCallBack();
		}
	}

	/// <summary>
	/// Tells the chat server a friend request was accepted (onFriendAccept runs on its answer).
	/// </summary>
	public void AcceptFriend(string friendId)
	{
		JSONNode node = JSON.Parse("{}");
		node["friend_id"] = friendId;
		Emit("accept_friend", node);
	}

	/// <summary>
	/// Tells the chat server a friend was removed (onFriendRemove runs on its answer).
	/// </summary>
	public void RemoveFriend(string friendId)
	{
		JSONNode node = JSON.Parse("{}");
		node["friend_id"] = friendId;
		Emit("remove_friend", node);
	}

	/// <summary>
	/// Starts a server-verified PvP battle; the answer carries the start info ("e") and the result.
	/// </summary>
	public IObservable<PVPStartResponse> StartPVPBattle(JSONNode data)
	{
		return Observable.FromCoroutine<PVPStartResponse>((observer, cancel) => Request("pvp_battle_start", data, answer => {
			observer.OnNext(new PVPStartResponse {
				responseObj = answer,
				startInfo = JSON.Parse(answer.ToString())["response"]["e"].Value,
			});
		}, observer.OnError, observer.OnCompleted));
	}

	/// <summary>
	/// Starts a death match against the opponent; the answer is the match.
	/// </summary>
	public IObservable<DeathMatchGameInfo> DeathMatch_startBattle(string opponentId)
	{
		JSONNode data = JSON.Parse("{}");
		data["opponent_id"] = opponentId;
		return Observable.FromCoroutine<DeathMatchGameInfo>((observer, cancel) => Request("death_match_start", data, answer => {
			observer.OnNext(new DeathMatchGameInfo(JSON.Parse(answer.ToString())["response"]));
		}, observer.OnError, observer.OnCompleted));
	}

	private IEnumerator Request(string ev, JSONNode data, Action<JSONObject> onAnswer, Action<Exception> onError, Action onDone)
	{
		answers.Remove(ev);
		Emit(ev, data);
		float timeout = Time.time + RESPONSE_TIMEOUT;
		while (!answers.ContainsKey(ev) && Time.time < timeout)
		{
			yield return null;
		}

		JSONObject answer;
		if (!answers.TryGetValue(ev, out answer))
		{
			onError(new Exception("timeout"));
			yield break;
		}
		answers.Remove(ev);
		if (!isSucceedResponse(answer))
		{
			onError(new Exception(JSON.Parse(answer.ToString())["error_message"].Value));
			yield break;
		}
		onAnswer(answer);
		onDone();
	}

	internal void SelfDestroy()
	{
		socket.ClearCallback();
		socket.Close();
		_instance = null;
		Destroy(gameObject);
	}
}
