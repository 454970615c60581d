/*
 * Owns the single Socket.IO connection and the object that holds it, kept across scenes and
 * rebuilt on demand. Instance creates a GameObject carrying the socket with lobby, room and guild
 * boss handlers, and the static Lobby, Room, GuildBoss and Socket getters resolve through it. The
 * MonoSocket overrides drive registration: while in the main scene or a running battle, Update
 * lets the base class register. Success leads to OnRegister, logging and a guild boss rejoin
 * coroutine, and disconnection leads to ReBuild, which shows the connecting indicator and quits or
 * downgrades a running co-op battle. Peer broadcasts go out and come back on the test_socket
 * events and are routed to onBoardcast.
 */
using System;
using System.Collections;
using SimpleJSON;
using SocketIO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Static state such as game, Reason and State is shared across instances, so it survives when the
/// socket object is destroyed and recreated.
/// </summary>
public class GlobalSocket : MonoSocket {
    /// <summary>
    /// Hack for connect register process for making sure everything correctly.
    /// </summary>
    public static bool hadLeave;

    public const string ObjectName = "SocketIO";

    /// <summary>
    /// For Debugging.
    /// </summary>
    public static int socketCreate;

    public static bool isConnecting;

    [Header(" - Subs - ")]
    public SocketIOComponent ptrSocket;

    public CoopLobbySocket ptrLobby;
    public CoopRoomSocket ptrRoom;
    public CoopBossSocket ptrBoss;

    public GameObject connectGO;
    public Action<SocketIOEvent> onBoardcast;
    public Action onReBuild;

    /// <summary>
    /// Read by ApiLog, which reports a change only when Reason or State differs from its last
    /// report.
    /// </summary>
    public static SocketReason Reason { get; set; }

    public static SocketState State { get; set; }
    public static Coop_LinkMatch game;

    private static GlobalSocket _instance;

    /// <summary>
    /// Made on first use: the object (kept across scenes) with the socket and its lobby, room and
    /// guild raid parts. A destroyed one is made anew (socketCreate counts them).
    /// </summary>
    public static GlobalSocket Instance {
        get {
            if (_instance == null) {
                var go = new GameObject(ObjectName);
                DontDestroyOnLoad(go);
                socketCreate++;
                var lobby = go.AddComponent<CoopLobbySocket>();
                var room = go.AddComponent<CoopRoomSocket>();
                var boss = go.AddComponent<CoopBossSocket>();
                _instance = go.AddComponent<GlobalSocket>();
                // The parts share the registered socket of the object.
                _instance.ptrSocket = _instance.socket;
                _instance.ptrLobby = lobby;
                _instance.ptrRoom = room;
                _instance.ptrBoss = boss;
            }
            return _instance;
        }
    }

    public static SocketIOComponent Socket {
        // Falls back to adding a SocketIOComponent when no socket reference is stored.
        get { return Instance.ptrSocket ?? (Instance.ptrSocket = NGUITools.AddMissingComponent<SocketIOComponent>(Instance.gameObject)); }
    }

    public static CoopLobbySocket Lobby {
        get { return Instance.ptrLobby ?? (Instance.ptrLobby = Instance.gameObject.GetComponentInChildren<CoopLobbySocket>()); }
    }

    public static CoopRoomSocket Room {
        get { return Instance.ptrRoom ?? (Instance.ptrRoom = Instance.gameObject.GetComponentInChildren<CoopRoomSocket>()); }
    }

    public static CoopBossSocket GuildBoss {
        get { return Instance.ptrBoss ?? (Instance.ptrBoss = Instance.gameObject.GetComponentInChildren<CoopBossSocket>()); }
    }

    private bool inMainGameScene;
    private bool firstConnect;

    public void Start() {
        // Scene changes may destroy this object, so OnDestroy must remove this subscription.
        SceneManager.activeSceneChanged += handleChangeScene;
        inMainGameScene = SceneManager.GetActiveScene().name.Equals("MainGameScene");
        Socket.On("test_socket_response", OnBoardcast);
        Socket.On("alive_signal_response", Room.OnAliveResponse);
    }

    public void handleChangeScene(Scene fromScene, Scene toScene) {
        var sceneName = toScene.name;
        // Cleared first, so any scene other than MainGameScene stops the main-scene registration
        // in Update.
        inMainGameScene = false;

        if (sceneName.Equals("Game_Login") || sceneName.Equals("Intro") || sceneName.Equals("MainGame_UserGuideScene")) {
            // Leaving for login, intro or the user guide destroys the whole socket object. The
            // next Instance access then builds a fresh one.
            Destroy(gameObject);
        } else if (sceneName.Equals("MainGameScene")) {
            inMainGameScene = true;
        }
    }

    /// <summary>
    /// Registers (again) while in the main scene or in a battle that plays over the socket.
    /// </summary>
    protected override void Update() {
        if (inMainGameScene || (game != null && !game._gameEnd)) {
            base.Update();
        }
    }

    public Coroutine coRegister;

    public override void Register() {
        // The indicator appears only for an unregistered, ended-free guild boss battle with no
        // register coroutine pending. Base registration runs in every case.
        if (!isRegistered && coRegister == null && game != null && game.IsGuildBoss && !game._gameEnd) {
            ShowConnect();
        }
        base.Register();
    }

    protected override bool RegisterClient() {
        var suc = base.RegisterClient();
        if (game != null && game.IsGuildBoss && !game._gameEnd) {
            if (suc) {
                ShowConnect(false);
            } else if (!suc && registerFail == 0) {
                ShowConnect(false);
                game.ForceQuitGame(false, true); // 代表無法連線伺服器
            }
        }
        return suc;
    }

    protected override void RegisterFail() {
        if (game != null && game.IsGuildBoss) {
            ShowConnect(false);
        }
        base.RegisterFail();
    }

    protected override void SocketDisconnect() {
        // Any disconnect funnels into ReBuild.
        ReBuild();
    }

    /// <summary>
    /// Rebuild connection in some connection exception occurs.
    /// </summary>
    public void ReBuild() {
        UnityEngine.Debug.Log("Socket Rebuild");
        // Reason is set before the game is touched, so later GameOver and ApiLog calls see
        // NoNetwork.
        Reason = SocketReason.NoNetwork;
        // The half loading indicator is kept while an API call is running.
        if (!APIRequester.Instance.isCalling) {
            Utility.hideHalfLoadingIndicator();
        }
        ShowConnect();
        // In the main scene only the indicator is shown and no game state changes.
        if (MainGameController.CurrentScene == GameSceneLevel.MainGameScene) {
        } else if (game != null && !game._gameEnd) {
            game.mapSocket = false;
            game.hadLeave = true;
            // A running co-op battle not yet in single mode either switches to single play or
            // force-quits, depending on Config.singlePlayIfDisconnected.
            if (game.IsCoopBattle && !game.switchToSingle) {
                if (Config.singlePlayIfDisconnected) {
                    game.SwitchToCoopSingle();
                } else {
                    game.ForceQuitGame(false, false);
                }
            }
        } else if (game != null && game._gameEnd && game.IsCoopBattle && !game.switchToSingle) {
            game.mapSocket = false;
            game.hadLeave = true;
            game.coopWaitEaster = false;
            // For an ended co-op battle, the second ForceQuitGame argument is true only when this
            // client is not the host.
            game.ForceQuitGame(false, !game.isHost);
        }
    }

    void OnDestroy() {
        if (game != null) {
            // Marks any battle as no longer mapped to the socket before the connection closes.
            game.mapSocket = false;
            Reason = SocketReason.NoNetwork;
        }

        SceneManager.activeSceneChanged -= handleChangeScene;
        if (null != ptrSocket) {
            ptrSocket.Close();
        }
    }

    protected IEnumerator GuildReJoin() {
        // Runs only after a successful registration. Otherwise the coroutine ends without hiding
        // the indicator.
        if (isRegistered) {
            if (game != null && game.IsGuildBoss) {
                game.MapSocket();
                // rejoin is decided before waiting. It is true only if the game was not already
                // waiting for a rejoin.
                var rejoin = !game.rejoinWaiting;
                // The wait ends, with a 10f limit passed, once the game is gone or no longer
                // waiting for a rejoin.
                yield return StartCoroutine(Utility.WaitForSomething(10f, () => game == null || !game.rejoinWaiting));

                if (game != null) {
                    if (rejoin) {
                        yield return StartCoroutine(game.GuildReJoin());
                    } else { // 不想顯示連線中的動畫，但需要等顯示"連線中.."的結果
                        // When no rejoin is needed, an ended game is finished as a win or a loss,
                        // and an unfinished game whose rejoin failed is force-quit.
                        if (game._gameEnd) { // 不Rejoin時
                            if (game._gameWin) {
                                game.StartCoroutine(game.GameClear(true));
                            } else {
                                game.StartCoroutine(game.GameOver(Reason, false, true));
                            }
                        } else if (!game.rejoinSuccess) {
                            game.ForceQuitGame();
                        }
                    }
                }
            }
            ShowConnect(false);
            yield break;
        }
    }

    public static IEnumerator WaitSocket() {
        yield break;
    }

    public static void Boardcast(JSONNode node) {
        // Replies arrive on test_socket_response and are handled by OnBoardcast.
        Socket.Emit("test_socket", node);
    }

    public override void OnRegister(SocketIOEvent e) {
        base.OnRegister(e);
        if (isSucceedResponse(e.data)) {
            // A successful registration clears hadLeave before ApiLog runs, so Reason is not
            // overridden to AppPause there.
            hadLeave = false;
            Reason = SocketReason.Registered;
            ApiLog();
            StartCoroutine(GuildReJoin());
        }
    }

    private void OnBoardcast(SocketIOEvent e) {
        var succ = e.data["success"];
        // A reply with a success field is unwrapped to response.test when present, otherwise to
        // response. A reply without one is used as is.
        var rspn = (succ != null) ? e.data["response"]["test"] ?? e.data["response"] : e.data;
        if (rspn.GetString("key").Equals("bcroomdetail")) {
            Room.roomLoaded = true;
        }
        // Chat broadcasts stop here and never reach onBoardcast listeners.
        if (rspn.GetString("key").Equals("chat")) {
            return;
        }
        if (onBoardcast != null) {
            onBoardcast(e);
        }
    }

    private void OnRoomInvite(SocketIOEvent e) {
        if (MainGameController.CurrentScene == GameSceneLevel.MainGameScene) {
            var node = JSON.Parse(e.data.ToString());
            var disGuide = !Config.coopEnable || MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.CoopBattle);
            var pageManager = MainGameController.RunningGame.pageManager;
            var enableTeamButton = false;
            if (node["response"] != null && node["response"]["lobby_id"] != null) {
                var lobby = node["response"]["lobby_id"].Value;
                var param = JSON.Parse(node["response"]["param"].Value);
                if (pageManager._currentDisplayConetentLayer != null) {
                    enableTeamButton |= pageManager._currentDisplayConetentLayer is MainPageController;
                    enableTeamButton |= pageManager._currentDisplayConetentLayer is CharacterMenuControllerPage;
                    enableTeamButton |= pageManager._currentDisplayConetentLayer is SummonPageController
                                        && !((SummonPageController)pageManager._currentDisplayConetentLayer).hadSummon;
                    enableTeamButton |= pageManager._currentDisplayConetentLayer is ShopController;
                    enableTeamButton |= pageManager._currentDisplayConetentLayer is GuildPageCotorller;
                    enableTeamButton |= pageManager._currentDisplayConetentLayer is FriendPagePanel;
                    if (enableTeamButton && Config.Notification_COOP_FD && !disGuide) {
                        var noticeCenter = MainSceneController.Instance.noticeCenter;
                        noticeCenter.PushCoop(lobby, param);
                    }
                }
            }

            enableTeamButton &= !disGuide;
            if (pageManager._currentDisplayConetentLayer is MainPageController) {
                var mainPage = pageManager._currentDisplayConetentLayer as MainPageController;
                mainPage.coopHasRoom.gameObject.SetActive(enableTeamButton);
            }

            var bottomBar = NavBar.Instance.navBottomBar;
            bottomBar.coopHelpMessage.gameObject.SetActive(enableTeamButton);
        }
    }

    /// <summary>
    /// Heartbeat packet.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    public void ImAlive() {
        var pi = MainGameController.RunningGame.playerInfo;
        var t = GameTime.Instance.ServerUnixForCountDown;
        var node = JSON.Parse("{}");
        // Heartbeat sent as a broadcast: key alive, the user id and the server-based time as a
        // string.
        node["key"] = "alive";
        node["u"] = pi.UserID;
        node["t"] = t.ToString();
        Socket.Emit("test_socket", node);
    }

    internal void SelfDestroy()
    {
        // Drops all handlers and sub-part references before the object is destroyed, and reports a
        // disconnect through ApiLog(false).
        Socket.ClearCallback();
        ptrSocket = null;
        ptrLobby = null;
        ptrRoom = null;
        ptrBoss = null;
        ApiLog(false);
        Destroy(gameObject);
    }

    internal static void ClearSocketCallback()
    {
        Socket.ClearCallback();
        // Restores only the broadcast and alive handlers that Start installs.
        Socket.On("test_socket_response", Instance.OnBoardcast);
        Socket.On("alive_signal_response", Room.OnAliveResponse);
    }

    public static SocketReason lastReason;
    public static SocketState lastState;
    public static void ApiLog(bool connect = true) {
        // Repeated calls with an unchanged Reason and State do nothing.
        if (lastReason == Reason && lastState == State) {
            return;
        }
        var pi = MainGameController.RunningGame.playerInfo;
        var uid = string.Empty;
        var prefix = string.Empty;
        if (pi != null) {
            uid = pi.UserID;
            prefix = pi.ServerPrefix;
        }
        // After a leave, the reported reason becomes AppPause whatever it was, and that value is
        // stored in Reason itself.
        if (hadLeave) {
            Reason = SocketReason.AppPause;
        }
        var table = new Hashtable();
        table["platform"] = "android";
        table["user_id"] = uid;
        table["prefix"] = prefix;
        // connect is recorded as 1 or 0.
        table["connect"] = !connect ? 0 : 1;
        table["reason"] = (int)Reason;
        table["state"] = (int)State;
        lastReason = Reason;
        lastState = State;
    }

    public void ShowConnect(bool show = true) {
        // The indicator is forced hidden when slient is set or keepConnect is off.
        show &= !slient;
        show &= keepConnect;
        var root = GameObject.Find("UI Root");

        connectGO = Utility.GetSocketConnectingIndicator();

        if (connectGO != null && root != null) {
            connectGO.transform.localPosition = Vector3.zero;
            // Sized from the UI root. For example, a root scale of 0.002 gives 0.14.
            connectGO.transform.localScale = root.transform.localScale * 70f;
            connectGO.SetActive(show);
            isConnecting = show;
            if (show) {
                Utility.hideHalfLoadingIndicator();
            }

            // 主城畫面斷線，禁用底部導覽列
            if (MainGameController.CurrentScene == GameSceneLevel.MainGameScene
                || MainGameController.CurrentScene == GameSceneLevel.MainGame_UserGuideScene) {
                if (NavBar.Instance != null) {
                    if (show) {
                        NavBar.Instance.EnableBlocker();
                    } else {
                        NavBar.Instance.DisableBlocker();
                    }
                }
            }
        }
    }
}
