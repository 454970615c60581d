/*
 * A notice for a coop room that shows the battle's name and lets the player join the room with a
 * click. OnClick_Join starts JoinRoom unless a summon is being shown, a join is already running,
 * or the notice was already used. JoinRoom makes sure the global socket is registered, leaves any
 * current room, refreshes the room list, and finds the room by roomId along with its pass. It then
 * calls SocketAndEnter, which enters the room and pushes the waiting-room page.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using SimpleJSON;
using SocketIO;

public class NoticeCoop : NoticeBasic {

    [Header("- Room Data -")]
    public string roomId = string.Empty;

    public UILabel title;
    public UILabel stage;
    public UILabel stageType;

    public ImageFromFile iconLoader;

    public GameObject coopRoomPrefab;

    public Coroutine coEntering;

    /// <summary>
    /// The name comes from the name field unless battle_id maps to an entry in the server's battle
    /// names, in which case the localized battle name replaces it. The result then passes through
    /// Localization.Get again. A null battle leaves the stage text untouched.
    /// </summary>
    public void Set(JSONNode battle) {
        if (battle != null) {
            string name = string.Empty;
            if (battle["name"] != null) {
                name = battle["name"].Value;
            }

            if (battle["battle_id"] != null) {
                string battleId = battle["battle_id"].Value;
                var battleNames = ServerSettingManager.Instance.battleName;
                if (battleNames.ContainsKey(battleId)) {
                    name = Localization.Get(battleNames[battleId]);
                }
            }

            this.stage.text = Localization.Get(name);
        }
    }

    public void OnClick_Join() {
        PagesManager pm = MainGameController.RunningGame.pageManager;
        var ccl = pm._currentDisplayConetentLayer;
        // Joining is blocked only while the current content layer is a SummonPageController whose
        // hadSummon is set; any other layer allows it.
        if (!(ccl is SummonPageController) || !((SummonPageController)ccl).hadSummon) {
            // coEntering stops a second JoinRoom from starting while one is running, and used
            // stops a rejoin after a successful entry.
            if (this.coEntering == null && !this.used) {
                this.coEntering  = StartCoroutine(this.JoinRoom());
            }
        }
    }

    IEnumerator JoinRoom() {
        Utility.showLoadingIndicator();

        WaitForEndOfFrame wfe = new WaitForEndOfFrame();

        NavBar.Instance.EnableBlocker();
        GlobalSocket gs = GlobalSocket.Instance;
        SocketIOComponent si = gs.socket;
        // If the global socket is not registered, auto connect is turned on, then Register is
        // retried every frame until it reports registered or the response timeout runs out.
        if (!gs.isRegistered) {
            si.autoConnect = true;
            yield return new WaitForSeconds(0.5f);

            float giveUp = Time.time + CoopLobbySocket.RESPONSE_TIMEOUT;
            while (!GlobalSocket.Instance.isRegistered && Time.time < giveUp) {
                gs.Register();
                yield return wfe;
            }
        }

        Utility.showLoadingIndicator();
        CoopLobbySocket cls = CoopLobbySocket.Instance;
        if (cls.isInRoom) {
            yield return StartCoroutine( cls.QuitRoom() );
        }

        Utility.showLoadingIndicator();
        yield return new WaitForSeconds(1f);

        // 檢查有沒有此房間
        CoopLobbySocket.GetRooms();
        // GetRooms runs asynchronously; callAPI stays true until roomList is refreshed or the
        // response timeout runs out.
        float timeout = Time.time + CoopLobbySocket.RESPONSE_TIMEOUT;
        while (cls.callAPI && Time.time < timeout) {
            yield return wfe;
        }

        // If no lobby matches, room stays null and the failure alert is shown. Pass stays empty
        // when the matching lobby has no pass field.
        JSONNode room = null;
        string pass = string.Empty;
        foreach (JSONNode lobby in cls.roomList) {
            if (lobby != null) {
                if (lobby["lobbyId"] != null) {
                    if (lobby["lobbyId"].Value.Equals(this.roomId)) {
                        room = lobby;
                        if (lobby["pass"] != null) {
                            pass = lobby["pass"].Value;
                        }
                        break;
                    }
                }
            }
        }

        if (room != null) {
            Utility.showLoadingIndicator();
            yield return StartCoroutine( this.SocketAndEnter(room, pass) );

            // Only a confirmed room entry marks the notice as used and fades it out at once, with
            // no delay.
            if (cls.isInRoom) {
                this.used = true;
                this.FadeOut(0f);
            }

        } else {
            Utility.ShowAlertMessageBox(
                Localization.Get("coop_join_title")
                , Localization.Get("coop_join_fail"));
        }

        // Both branches reach this step, which releases the nav blocker and clears coEntering so
        // that another click can start a join.
        NavBar.Instance.DisableBlocker();
        Utility.hideHalfLoadingIndicator();
        this.coEntering = null;
    }

    public IEnumerator SocketAndEnter(JSONNode room, string pass) {

        yield return StartCoroutine(
            CoopLobbySocket.Instance.EnterRoom(room, false, pass, false, false)
        );

        if (CoopLobbySocket.Instance.isInRoom) {
            // 進房
            GameObject objRoom = GameObject.Instantiate(this.coopRoomPrefab) as GameObject;
            CoopRoomWaitingNavPage npRoom = objRoom.GetComponent<CoopRoomWaitingNavPage>();
            // The page is filled from GlobalSocket's room state before InitRoom runs, and the
            // player joins as a non-owner.
            npRoom.battleNode = GlobalSocket.Room.RoomDetailNode;
            npRoom.CoopBattle = new GameEngine_Battle.BattleObject(room);
            npRoom._isRoomOwner = false;
            npRoom.LobbyId = GlobalSocket.Room.lobbyId;
            npRoom.InputField.value = Config.MessageRule(GlobalSocket.Room.roomMessage, 150);
            npRoom.InitRoom();
            npRoom.roomConnected = true;
            npRoom.SocketID = GlobalSocket.Socket.sid;
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(npRoom);

            string joinType = "3"; //0為建立房間、1為密碼房、2為指定附近房、3為一般房
            // A room pass takes priority over the near flag. With neither set, the join is logged
            // as a normal room, type 3.
            if (!string.IsNullOrEmpty(CoopRoomSocket.Instance.roomPass)) { joinType = "1"; } else if (CoopRoomSocket.Instance.roomNear) { joinType = "2"; }
            MainGameController.SendCoopRoomLog(false, true, joinType, npRoom.CoopBattle.BattleId, npRoom.LobbyId);
        } else {
            Utility.ShowAlertMessageBox(
                Localization.Get("coop_join_title")
                , Localization.Get("coop_join_fail"));
        }
    }
}
