using System.Collections;
using SimpleJSON;
using SocketIO;
using UnityEngine;

/// <summary>
/// Base of the game's socket.io clients (the co-op GlobalSocket and the ChatSocket): connects to
/// its server, registers the signed-in player ("register", answered by "register_response"),
/// retries a failed registration a few times, and sends events.
/// </summary>
public class MonoSocket : MonoBehaviour
{
	// Tries of one registration; registerFail counts the tries left, so it is 0 during the last.
	protected const int REGISTER_TRIES = 3;
	protected const float CONNECT_TIMEOUT = 5f;

	public bool isRegistered;
	// A silent socket shows no connecting indicator.
	public bool slient;
	// Whether the socket should stay connected (and the indicator shows while it reconnects).
	public bool keepConnect = true;

	// The socket server's time against the local server clock, from the last battle entry.
	public long serverTime;
	public long localTime;
	public long timeOffset;
	public bool timeTune;

	protected int registerFail;
	private Coroutine registering;
	private bool bound;
	private bool ponged;
	private SocketIOComponent ptr;

	public SocketIOComponent socket
	{
		get
		{
			if (ptr == null)
			{
				ptr = NGUITools.AddMissingComponent<SocketIOComponent>(gameObject);
			}
			return ptr;
		}
	}

	/// <summary>
	/// Address of this socket's server (ws://host/socket.io/?EIO=4&amp;transport=websocket).
	/// </summary>
	protected virtual string ServerUrl
	{
		get { return APIPath.COOP_SERVER_DOMAIN; }
	}

	protected virtual void Update()
	{
		// Reconnects on its own while it should stay connected.
		if (keepConnect && !isRegistered && registering == null && MainGameController.RunningGame.isUserLogined())
		{
			Register();
		}
	}

	public virtual void Register()
	{
		if (isRegistered || registering != null || string.IsNullOrEmpty(ServerUrl))
		{
			return;
		}
		registering = StartCoroutine(RegisterProcess());
	}

	private IEnumerator RegisterProcess()
	{
		if (!bound)
		{
			bound = true;
			socket.On("register_response", OnRegister);
			socket.On("disconnect", OnDisconnect);
		}

		registerFail = REGISTER_TRIES;
		while (!isRegistered && registerFail > 0)
		{
			registerFail--;
			if (!socket.IsConnected)
			{
				socket.url = ServerUrl;
				socket.Connect();
				float timeout = Time.time + CONNECT_TIMEOUT;
				while (!socket.IsConnected && Time.time < timeout)
				{
					yield return null;
				}
			}

			if (RegisterClient())
			{
				float timeout = Time.time + CONNECT_TIMEOUT;
				while (!isRegistered && Time.time < timeout)
				{
					yield return null;
				}
			}

			if (!isRegistered)
			{
				RegisterFail();
				yield return new WaitForSeconds(1f);
			}
		}
		registering = null;
	}

	/// <summary>
	/// Sends the player's registration; false when the socket is not connected.
	/// </summary>
	protected virtual bool RegisterClient()
	{
		if (!socket.IsConnected)
		{
			return false;
		}
		PlayerData pi = MainGameController.RunningGame.playerInfo;
		JSONNode node = JSON.Parse("{}");
		node["user_id"] = pi.UserID;
		node["token"] = pi.UserToken;
		node["prefix"] = pi.ServerPrefix;
		node["name"] = pi.PlayerName;
		socket.Emit("register", node);
		return true;
	}

	protected virtual void RegisterFail()
	{
		Debug.Log(GetType().Name + " register failed, tries left: " + registerFail);
	}

	public virtual void OnRegister(SocketIOEvent e)
	{
		isRegistered = isSucceedResponse(e.data);
	}

	private void OnDisconnect(SocketIOEvent e)
	{
		isRegistered = false;
		SocketDisconnect();
	}

	/// <summary>
	/// The connection was lost; the base waits for Update to register again.
	/// </summary>
	protected virtual void SocketDisconnect()
	{
	}

	/// <summary>
	/// Waits for the connection, then sends "ping" and waits for its "ping_response" (at most
	/// CONNECT_TIMEOUT in all), so the server has the connection before what follows.
	/// </summary>
	public IEnumerator PingPong()
	{
		float timeout = Time.time + CONNECT_TIMEOUT;
		while (!socket.IsConnected && Time.time < timeout)
		{
			yield return null;
		}
		if (!socket.IsConnected)
		{
			yield break;
		}
		ponged = false;
		socket.On("ping_response", OnPong, true);
		socket.Emit("ping", JSON.Parse("{}"));
		while (!ponged && Time.time < timeout)
		{
			yield return null;
		}
	}

	private void OnPong(SocketIOEvent e)
	{
		ponged = true;
	}

	public void Emit(string ev, JSONNode data)
	{
		socket.Emit(ev, data);
	}

	public static bool isSucceedResponse(JSONObject data)
	{
		return data != null && data["success"] != null && data["success"].b;
	}
}
