using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using SocketIO;
using UnityEngine;

/// <summary>
/// Socket control of the co-op lobby: lists the open rooms and their count, and creates, joins and
/// leaves a room over the global socket.
/// </summary>
public class CoopLobbySocket : MonoBehaviour
{
	public const float RESPONSE_TIMEOUT = 10f;

	public bool isInRoom;
	// True while a room list or room count request waits for its answer.
	public bool callAPI;
	public List<object> roomList = new List<object>();
	public int roomCount;
	public Action onGetRooms;

	// Serial ids of the two pets this player brings into the room.
	public string pet1 = string.Empty;
	public string pet2 = string.Empty;

	private bool waitEnter;

	// shortcut instance getter.
	public static CoopLobbySocket Instance
	{
		get { return GlobalSocket.Lobby; }
	}

	public static bool IsInRoom
	{
		get { return Instance != null && Instance.isInRoom; }
	}

	/// <summary>
	/// In a room that the registered socket has joined.
	/// </summary>
	public bool IsJoined
	{
		get { return isInRoom && !string.IsNullOrEmpty(GlobalSocket.Room.lobbyId) && GlobalSocket.Instance.isRegistered; }
	}

	void Start()
	{
		var socket = GlobalSocket.Socket;
		socket.On("get_lobby_rooms_response", OnGetRoomsResponse);
		socket.On("get_lobby_room_count_response", OnGetRoomCountResponse);
		socket.On("create_lobby_room_response", OnEnterRoomResponse);
		socket.On("join_lobby_room_response", OnEnterRoomResponse);
	}

	/// <summary>
	/// NOTE: Action. Asks for the open rooms; roomList is refreshed and onGetRooms called on the
	/// answer.
	/// </summary>
	public static void GetRooms()
	{
		Instance.callAPI = true;
		GlobalSocket.Socket.Emit("get_lobby_rooms", JSON.Parse("{}"));
	}

	/// <summary>
	/// NOTE: Action. Asks for the number of open rooms (roomCount).
	/// </summary>
	public static void GetRoomCount()
	{
		Instance.callAPI = true;
		GlobalSocket.Socket.Emit("get_lobby_room_count", JSON.Parse("{}"));
	}

	/// <summary>
	/// Creates (owner) or joins the room and waits for the answer; isInRoom tells the result and
	/// the room socket holds the room's id, password, battle and details.
	/// </summary>
	public IEnumerator EnterRoom(JSONNode room, bool owner, string pass, bool near, bool showLoading = true)
	{
		var roomSocket = GlobalSocket.Room;
		roomSocket.battleNode = room;
		roomSocket.roomPass = pass;
		roomSocket.roomNear = near;
		roomSocket.roomLoaded = false;
		roomSocket.RoomDetailNode = null;
		isInRoom = false;

		var data = JSON.Parse("{}");
		data["pass"] = pass;
		if (owner)
		{
			roomSocket.lobbyId = string.Empty;
			data["battle_id"] = room["battle_id"];
			data["battle_number"] = room["battle_number"];
			data["name"] = room["name"];
			data["near"] = near ? "1" : "0";
		}
		else
		{
			roomSocket.lobbyId = room["lobbyId"].Value;
			data["lobby_id"] = roomSocket.lobbyId;
		}

		if (showLoading)
		{
			Utility.showLoadingIndicator(false);
		}
		waitEnter = true;
		GlobalSocket.Socket.Emit(owner ? "create_lobby_room" : "join_lobby_room", data);

		float timeout = Time.time + RESPONSE_TIMEOUT;
		while (waitEnter && Time.time < timeout)
		{
			yield return null;
		}
		waitEnter = false;
		if (showLoading)
		{
			Utility.hideHalfLoadingIndicator();
		}
	}

	/// <summary>
	/// Leaves the current room and waits a moment for the server to take it.
	/// </summary>
	public IEnumerator QuitRoom()
	{
		CoopRoomSocket.Leave();
		isInRoom = false;
		GlobalSocket.Room.lobbyId = string.Empty;
		GlobalSocket.Room.RoomDetailNode = null;
		yield return new WaitForSeconds(0.5f);
	}

	public void OnGetRoomsResponse(SocketIOEvent e)
	{
		callAPI = false;
		roomList = new List<object>();
		if (MonoSocket.isSucceedResponse(e.data))
		{
			var info = JSON.Parse(e.data.ToString());
			foreach (JSONNode lobby in info["response"]["room_list"].Childs)
			{
				roomList.Add(lobby);
			}
		}
		roomCount = roomList.Count;
		if (onGetRooms != null)
		{
			onGetRooms();
		}
	}

	public void OnGetRoomCountResponse(SocketIOEvent e)
	{
		if (MonoSocket.isSucceedResponse(e.data))
		{
			roomCount = JSON.Parse(e.data.ToString())["response"]["room_count"].AsInt;
		}
		callAPI = false;
	}

	public void OnEnterRoomResponse(SocketIOEvent e)
	{
		if (!waitEnter)
		{
			return;
		}
		waitEnter = false;
		if (!MonoSocket.isSucceedResponse(e.data))
		{
			return;
		}

		var response = JSON.Parse(e.data.ToString())["response"];
		var roomSocket = GlobalSocket.Room;
		if (response["lobby_id"] != null)
		{
			roomSocket.lobbyId = response["lobby_id"].Value;
		}
		if (response["message"] != null)
		{
			roomSocket.roomMessage = response["message"].Value;
		}
		roomSocket.RoomDetailNode = response["room_detail"];

		// The server keeps the pets this player brings; they are read from the player's own entry.
		var me = roomSocket.RoomDetailNode != null ? roomSocket.RoomDetailNode[MainGameController.RunningGame.playerInfo.UserID] : null;
		if (me != null)
		{
			var serials = me["user_info"]["pet_serial"];
			pet1 = serials.Count > 0 ? serials[0]["pet_serial_id"].Value : string.Empty;
			pet2 = serials.Count > 1 ? serials[1]["pet_serial_id"].Value : string.Empty;
		}
		isInRoom = true;
	}
}
