/*
 * Keeps the local player's co-op room state and exchanges room requests and replies with the
 * server over the shared Socket.IO connection. The static methods build SimpleJSON payloads and
 * emit them: ready state, room message, team, battle start, leave, invites and peer broadcasts.
 * Start subscribes the instance handlers to the matching response events. Each handler stores what
 * it needs in public fields, then invokes the matching Action so listeners can react.
 * RoomDetailNode comes from room status replies, so one must arrive before EnterBattle or
 * BoardcastRoomDetail read it, and battleNode must be set before InviteFriends.
 */
using System;
using System.Collections.Generic;
using GameEngine_Pet;
using SimpleJSON;
using SocketIO;
using UnityEngine;

/// <summary>
/// Socket control in team view.
/// </summary>
public class CoopRoomSocket : MonoBehaviour {
    public bool gotoBattle;
    public bool singlePlay;
    public JSONNode battleNode;
    public string lobbyId;
    public string roomPass;
    public bool roomNear;

    public string roomMessage;

    public JSONNode RoomDetailNode;
    public bool roomLoaded;

    /// <summary>
    /// Set by OnEnterBattleReponse, either to the server's block_seed or to a value derived from
    /// the battle ids.
    /// </summary>
    public SecretString randomSeed = (SecretString)string.Empty;

    // shortcut instance getter.
    public static CoopRoomSocket Instance {
        // Goes through GlobalSocket.Room, so the first access also creates the shared socket
        // object.
        get { return GlobalSocket.Room; }
    }

    /// <summary>
    /// Each callback is invoked only when non-null, and only after its handler has updated the
    /// related fields.
    /// </summary>
    public Action onRoomMessage;
    public Action onRoomStatus;
    public Action<JSONNode> onEnterBattle;
    public Action onOwnerQuit;
    public Action<JSONObject> onAlive;
    public string BattleLogId;
    public string BattleCoopId;

    /// <summary>
    /// These four subscriptions are not restored by GlobalSocket.ClearSocketCallback, which re-adds
    /// only the broadcast and alive handlers.
    /// </summary>
    void Start() {
        var socket = GlobalSocket.Socket;
        socket.On("room_status_response", OnRoomStatusChangedReponse);
        socket.On("battle_enter_response", OnEnterBattleReponse);
        socket.On("quit_room_response", OnRoomOwnerQuitReponse);
        socket.On("room_message_response", OnRoomMessageReponse);
    }

    /// <summary>
    /// NOTE: Action
    /// </summary>
    public static void Ready(bool ready) {
        var data = JSON.Parse("{}");
        // Sent as a JSON boolean, not as a string.
        data["is_ready"] = new JSONData(ready);
        Utility.Log("user_ready: " + data.ToString());
        GlobalSocket.Socket.Emit("user_ready", data);
    }

    /// <summary>
    /// NOTE: Action
    /// </summary>
    public static void UpdateRoom(string message) {
        var data = JSON.Parse("{}");
        data["message"] = message;
        Utility.Log("update_lobby_message: " + data.ToString());
        GlobalSocket.Socket.Emit("update_lobby_message", data);
    }

    /// <summary>
    /// NOTE: Action
    /// </summary>
    public static void UpdateTeam(
        PetSerializedData_v2 pet1,
        PetSerializedData_v2 pet2,
        GodSerializedData god) {
        var data = JSON.Parse("{}");

        // Null pets are skipped, so the array holds zero to two serial ids. With only pet2 set, it
        // becomes the first element.
        var serial_ids = new JSONArray();
        if (pet1 != null) {
            serial_ids.Add(pet1.SerialId);
        }
        if (pet2 != null) {
            serial_ids.Add(pet2.SerialId);
        }
        data.Add("pet_serial_ids", serial_ids);

        // pet_god_id is left out entirely when no god is given.
        if (god != null) {
            data.Add("pet_god_id", god.pet_id);
        }

        // kizuna is an object keyed by pet serial id and is sent only while KizunaManager.Opened
        // is true.
        if (KizunaManager.Opened) {
            var kizuna = JSON.Parse("{}");
            if (pet1 != null) {
                kizuna[pet1.SerialId] = KizunaManager.PetToJson(pet1);
            }
            if (pet2 != null) {
                kizuna[pet2.SerialId] = KizunaManager.PetToJson(pet2);
            }
            data["kizuna"] = kizuna;
        }

        {
            var guild = JSONNode.Parse("{}");
            // Iterates a copy of the guild building settings and sends only keys "3", "4" and "5",
            // each with its Addition value. Any of these missing from the settings is simply
            // absent from the payload.
            var itemInfos = new Dictionary<string, GuildBuildingItem>(
                ServerSettingManager.Instance.dict_GuildBuildingsInfo);
            foreach (var item in itemInfos) {
                switch (item.Key) {
                    case "3":
                    case "4":
                    case "5":
                        guild[item.Key] = new JSONData(item.Value.Addition.Value);
                        break;
                    default:
                        break;
                }
            }
            data["guild"] = guild;
        }

        {
            // The team payload is nested under my_team in the edit_pet event.
            var message = JSON.Parse("{}");
            message["my_team"] = data;
            GlobalSocket.Socket.Emit("edit_pet", message);
        }
    }

    /// <summary>
    /// NOTE: Action
    /// </summary>
    public static void EnterBattle(List<string> list) {
        // Each id in list becomes one player entry. is_bot is the lowered bool text, so "BOT_2"
        // gives "true" and any other id gives "false".
        var data = JSON.Parse("{}");
        var replys = new JSONArray();
        foreach (var i in list) {
            var player = JSON.Parse("{}");
            player["user_id"] = i;
            player["is_bot"] = i.StartsWith("BOT").ToString().ToLower();
            replys.Add(player);
        }

        // The god is the first element of pet_god_serial from the first room member, in
        // RoomDetailNode key order, whose list is non-empty. After that, later members are not
        // checked.
        var godChosen = false;
        JSONNode godNode = new JSONNode();
        {
            var nodes = new List<JSONNode>();
            foreach (string key in Instance.RoomDetailNode.Keys) {
                nodes.Add(Instance.RoomDetailNode[key]);
                if (!godChosen && Instance.RoomDetailNode[key]["user_info"]["pet_god_serial"].Count > 0) {
                    foreach (JSONNode t in Instance.RoomDetailNode[key]["user_info"]["pet_god_serial"].AsArray) {
                        godChosen = true;
                        godNode = t;
                        break;
                    }
                }
            }
            // Spreads pet serials over the four player slots by member count. With 2 members (A,
            // B) the slots get A0, B0, A1, B1. With 3 they get A0, B0, C0, A1. With 4 each member
            // gives its first pet. Any other count adds no pet_serial. Slots 0 to 3 are indexed
            // directly, so list must hold at least four ids.
            if (nodes.Count == 2) {
                replys[0].Add("pet_serial", nodes[0]["user_info"]["pet_serial"][0]);
                replys[1].Add("pet_serial", nodes[1]["user_info"]["pet_serial"][0]);
                replys[2].Add("pet_serial", nodes[0]["user_info"]["pet_serial"][1]);
                replys[3].Add("pet_serial", nodes[1]["user_info"]["pet_serial"][1]);
            } else if (nodes.Count == 3) {
                replys[0].Add("pet_serial", nodes[0]["user_info"]["pet_serial"][0]);
                replys[1].Add("pet_serial", nodes[1]["user_info"]["pet_serial"][0]);
                replys[2].Add("pet_serial", nodes[2]["user_info"]["pet_serial"][0]);
                replys[3].Add("pet_serial", nodes[0]["user_info"]["pet_serial"][1]);
            } else if (nodes.Count == 4) {
                replys[0].Add("pet_serial", nodes[0]["user_info"]["pet_serial"][0]);
                replys[1].Add("pet_serial", nodes[1]["user_info"]["pet_serial"][0]);
                replys[2].Add("pet_serial", nodes[2]["user_info"]["pet_serial"][0]);
                replys[3].Add("pet_serial", nodes[3]["user_info"]["pet_serial"][0]);
            }

            if (godChosen) {
                // Only the first player entry carries the god.
                replys[0].Add("pet_god_serial", godNode);
            }

            data["player_list"] = replys;

            GlobalSocket.Instance.Emit("battle_enter", data);
        }
    }

    /// <summary>
    /// NOTE: Action
    /// </summary>
    public static void Leave() {
        var data = JSON.Parse("{}");
        Utility.Log("leave_lobby_room: " + data.ToString());
        GlobalSocket.Socket.Emit("leave_lobby_room", data);
    }

    /// <summary>
    /// NOTE: Action
    /// </summary>
    public static void InviteFriends(bool friend, bool guild) {
        var data = JSON.Parse("{}");
        // Flags are sent as the strings "1" and "0".
        data["friends"] = !friend ? "0" : "1";
        data["guild"] = !guild ? "0" : "1";
        var node = Instance.battleNode;
        var dict = JSON.Parse("{}");
        // Copies only battle_id, battle_number and name from battleNode. The result is sent as a
        // serialized JSON string, not as a nested object.
        foreach (var key in new[] { "battle_id", "battle_number", "name" }) {
            dict[key] = node[key];
        }
        data["param"] = dict.ToString();

        GlobalSocket.Socket.Emit("invite_friends", data);
    }


    // -------------------------------------------------------------------------
    // CALLBACK
    // -------------------------------------------------------------------------

    public void OnRoomMessageReponse(SocketIOEvent e) {
        // Does not check the success flag and reads the message path directly.
        Utility.hideHalfLoadingIndicator();
        Utility.Log("[SocketIO] OnRoomMessageReponse received: " + e.name + " " + e.data);

        // only `response.room_detail.message` is needed.
        roomMessage = e.data["response"]["room_detail"]["message"].str;

        if (onRoomMessage != null) {
            onRoomMessage();
        }
    }

    public void OnRoomStatusChangedReponse(SocketIOEvent e) {
        Utility.hideHalfLoadingIndicator();
        Utility.Log("[SocketIO] OnRoomStatusChangedReponse received: " + e.name + " " + e.data);
        // Failed replies leave RoomDetailNode and listeners untouched. On success the node is
        // replaced wholesale, re-parsed from the SocketIO JSONObject text into a SimpleJSON node.
        if (MonoSocket.isSucceedResponse(e.data)) {
            var info = JSON.Parse(e.data.ToString());
            RoomDetailNode = info["response"]["room_detail"];
            if (onRoomStatus != null) {
                onRoomStatus();
            }
        }
    }

    public void OnEnterBattleReponse(SocketIOEvent e) {
        Utility.hideHalfLoadingIndicator();

        // A failed reply returns silently, so BattleLogId, BattleCoopId and randomSeed keep their
        // values from the previous battle.
        if (!MonoSocket.isSucceedResponse(e.data)) {
            return;
        }

        var info = JSON.Parse(e.data.ToString());
        // Missing ids become empty strings, which the fallback seed below relies on when it
        // concatenates them.
        if (info["response"]["battle_log_id"] != null) {
            BattleLogId = info["response"]["battle_log_id"];
        } else {
            BattleLogId = string.Empty;
        }

        if (info["response"]["battle_coop_id"] != null) {
            BattleCoopId = info["response"]["battle_coop_id"];
        } else {
            BattleCoopId = string.Empty;
        }

        // The clock offset is updated only when timestamp parses as an int. Example: server 1000
        // and local 990 give timeOffset 10.
        if (info["response"]["timestamp"] != null) {
            var socket_time = 0;
            if (int.TryParse(info["response"]["timestamp"].Value, out socket_time)) {
                var socket = GlobalSocket.Instance;
                socket.serverTime = socket_time;
                socket.localTime = GameTime.Instance.ServerUnixForCountDown;
                socket.timeOffset = socket.serverTime - socket.localTime;
                socket.timeTune = true;
            }
        }

        // 新增參數
        if (info["response"]["block_seed"] != null) {
            // 改為所有人使用相同的 seed
            randomSeed = (SecretString)info["response"]["block_seed"].Value;
        } else {
            // Without block_seed, the seed is this fixed prefix followed by BattleLogId and
            // BattleCoopId. Clients that received the same ids therefore derive the same seed, and
            // with both ids empty only the prefix remains.
            var secondrandomSeed = (SecretString)("acac5e8051ae309b800ec19fc67cec2c883f4c62" + BattleLogId + BattleCoopId);
            randomSeed = secondrandomSeed;
        }

        if (onEnterBattle != null) {
            // Listeners get the player_list node, or null when the reply has none.
            if (info["response"]["player_list"] != null) {
                onEnterBattle(info["response"]["player_list"]);
            } else {
                onEnterBattle(null);
            }
        }
    }

    public void OnRoomOwnerQuitReponse(SocketIOEvent e) {
        // The lobby is marked as left before the listener runs, so the listener sees isInRoom
        // false. There is no success check here.
        CoopLobbySocket.Instance.isInRoom = false;
        if (onOwnerQuit != null) {
            onOwnerQuit();
        }
    }


    // -------------------------------------------------------------------------
    // Action API
    // -------------------------------------------------------------------------

    /// <summary>
    /// NOTE: Action
    /// </summary>
    internal static void BoardcastBotList(JSONNode[] botList) {
        // Null slots are skipped, so the broadcast list may be shorter than botList. The key tag
        // lets receivers tell broadcast kinds apart in GlobalSocket.onBoardcast.
        var data = JSON.Parse("{}");
        data["key"] = "bcbotlist";
        data["bot_list"] = new JSONArray();
        for (var i = 0; i < botList.Length; i++) {
            if (botList[i] == null) {
                continue;
            }
            data["bot_list"].Add(botList[i]);
        }
        GlobalSocket.Boardcast(data);
    }

    internal static void BoardcastRoomDetail(JSONNode guild, JSONNode buddy) {
        var data = JSON.Parse("{}");
        data["key"] = "bcroomdetail";
        // Sends the current RoomDetailNode. On receipt, GlobalSocket.OnBoardcast sets roomLoaded
        // for the bcroomdetail key.
        data["room_detail"] = Instance.RoomDetailNode;
        data["guild"] = guild;
        data["buddy"] = buddy;
        GlobalSocket.Boardcast(data);
    }

    /// <summary>
    /// who names the sender of the guild data, tagged roomGuild.
    /// </summary>
    internal static void BoardcastRoomGuild(string who, JSONNode guild) {
        var data = JSON.Parse("{}");
        data["key"] = "roomGuild";
        data["who"] = who;
        data["dat"] = guild;
        GlobalSocket.Boardcast(data);
    }

    /// <summary>
    /// pet must be non-null, since its SerialId and kizuna JSON are read directly.
    /// </summary>
    internal static void BoardcastRoomKizuna(PetSerializedData_v2 pet) {
        var data = JSON.Parse("{}");
        data["key"] = "roomKizuna";
        data["pet"] = pet.SerialId;
        data["dat"] = KizunaManager.PetToJson(pet);
        GlobalSocket.Boardcast(data);
    }



    // -------------------------------------------------------------------------
    // Alive Response
    // -------------------------------------------------------------------------

    public void OnAliveResponse(SocketIOEvent e) {
        // Subscribed by GlobalSocket.Start and ClearSocketCallback, not by this class's Start. The
        // raw reply is forwarded as is.
        if (onAlive != null) {
            onAlive(e.data);
        }
    }

    public void Alive(int packageId) {
        var data = JSON.Parse("{}");
        // The ping time is sent as a string of the server-based clock. package_id is sent as a
        // JSON number.
        data["last_ping_time"] = GameTime.Instance.ServerUnixForCountDown.ToString();
        data["package_id"] = new JSONData(packageId);
        GlobalSocket.Socket.Emit("alive_signal", data);
    }
}
