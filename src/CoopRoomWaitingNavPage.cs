/*
 * Runs a co-op battle waiting room: InitRoom wires the socket callbacks, and loadList rebuilds the
 * four seat slots from the room detail node each time the room changes. The player can change pets
 * and god, toggle ready, invite, chat or leave. Each frame, Update checks the connection and
 * counts down auto-ready for guests; for the owner of an open room it also adds bot members on
 * timers, built by BotFakeNode from friends' leader pets. When the battle starts, OnEnterBattle
 * detaches the callbacks, fills the shared CoopBattle object with seats, pets, names and bot
 * flags, and hands it to BattleManager. QuitRoom picks a leave path from flags that callers set
 * beforehand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Battle;
using GameEngine_Pet;
using LitJson;
using UnityEngine;
using Random = UnityEngine.Random;

public class CoopRoomWaitingNavPage : PageControllerBase
{
    /// <summary>
    /// Also reused as a plain three-second delay: loadList waits this long before quitting when
    /// room detail is missing, and EnterBattle ignores presses for this long after WillBeBack.
    /// </summary>
    private const int TUTORIAL_BOT_WAIT_TIME = 3;
    /// <summary>
    /// Time.time when InitRoom ran; the bot entry thresholds in botWhenEnterRoom are offsets from
    /// it.
    /// </summary>
    private float timeStartRoom;
    private bool isRegistered;
    /// <summary>
    /// Update runs its connection check and waiting logic only while this is true; it is set false
    /// on the first failed socket check, so the forced quit happens once.
    /// </summary>
    public bool roomConnected;
    private bool waitSocket;

    [NonSerialized]
    public SimpleJSON.JSONNode battleNode;

    /// <summary>
    /// Shared battle object: loadList writes coopGod, coopPets, coopHostId and the kizuna and guild
    /// caches into it, and OnEnterBattle adds members, names and bot flags before passing it to
    /// BattleManager.
    /// </summary>
    public BattleObject CoopBattle;

    /// <summary>
    /// Passed to the room log that quitAction sends when leaving.
    /// </summary>
    [NonSerialized]
    public string LobbyId;

    [SerializeField]
    public UILabel roomPass;

    #region PAGE_MODE

    // pagemode

    protected CoopLobbyPageMode _pageMode;

    /// <summary>
    /// Set in InitRoom to true for every battle that is not a guild boss; it shortens bot waits,
    /// shows the tutorial finger and turns off invites.
    /// </summary>
    private bool isTutor;

    #endregion

    // obj ref
    public UIPanel realPanel;

    public UILabel Namelabel;
    public UIInput InputField;

    public UIButton btnReady;
    public UIButton btnCancel;
    public UIButton btnStart;

    /// <summary>
    /// loadList pads its seat list with nulls up to this count, so joinMember always has at least
    /// this many entries.
    /// </summary>
    public int roomMemberLimit = 4;

    [NonSerialized]
    public List<PlayerData> joinMember = new List<PlayerData>();

    public TeamPetIconController[] petIcons = new TeamPetIconController[4];
    /// <summary>
    /// The bot arrays are indexed by seat 0 to 3; the bot loops only touch seats 1 to 3, since seat
    /// 0 holds the owner.
    /// </summary>
    public bool[] botInRoom = new bool[4];
    /// <summary>
    /// Time.time thresholds after which Update may add a bot; InitRoom fills seats 1 to 3.
    /// </summary>
    public float[] botWhenEnterRoom = new float[4];
    /// <summary>
    /// Marks a timer slot that has already produced a bot, so each timer adds at most one.
    /// </summary>
    public bool[] botUsed = new bool[4];
    /// <summary>
    /// Names given to bots per seat; BotFakeNode rerolls a name until it differs from the other
    /// seats.
    /// </summary>
    public string[] botName = new string[4];

    /// <summary>
    /// Serial ids of friend leader pets already given to a bot; BotFakeNode adds two per bot and
    /// only picks pets not in this list.
    /// </summary>
    private List<string> botUsedPet = new List<string>();

    /// <summary>
    /// Bot display names, used when Localization.language is "zh" or "cn"; fakeNameEn is used for
    /// every other language.
    /// </summary>
    public readonly string[] fakeName = new string[]
    {
        "Tina水救火", "搖滾爺爺", "火上加辣油", "鴛鴦汽水", "20米長跑", "一次性人渣", "吉列臭豆腐", "温摸Time", "十個打一個",
        "二百磅肥牛",
        "飛行飯兜", "無雙自助餐", "360逗奶", "衝力射頭", "忘情LaLa隊", "火炎熊貓", "蕉皮", "射你眼", "炸裂。沙皮狗", "驚悚。芝娃娃",
        "吸脂彊屍", "零秒投降",
        "4樓有4仔", "木馬屠女記", "un粘襪", "心深傷印", "自帶外掛", "Lv1勇者", "Lv1魔王", "Lv99村民", "最強小學雞", "謎之生物",
        "史萊姆A", "特濃嗎啡",
        "豆腐花", "熱唐狗", "熱番狗", "幸運值負6", "喵星皇帝", "喵星奴才", "忍者豬肉丸", "炙熱燒賣", "極速三輪車",
        "傷身酸辣粉", "迷你巨人", "腸仔包", "波蘿包", "叉燒包",
        "生煎包", "小籠包", "豆沙包", "雞包仔", "蝴蝶酥", "炸雞爺爺", "咸魚", "波餅飯", "拖鞋飯", "波菜凍", "炒飯", "餃子",
        "燒賣", "任飲任食",
        "芥末牛仔", "Fight首", "尚夏奇手",
        "石史萊姆", "銅史萊姆", "銀史萊姆", "金史萊姆", "軟體生物", "水底生物", "浮遊生物",
        "MircoHard", "Shake Body", "2046", "大白鯊", "魚人空手道", "飛吧!熊貓", "飛吧!三文魚",
        "大隻佬", "咸魚西施", "笨亞娜", "非典型玩家", "不怕神對手", "小豬隊友", "人生馬拉松", "愛情速遞", "最愛食遠飯", "龍門搬運員", "自走高射炮", "連環輕拳", "YBXA",
        "只求一敗", "只求一勝", "紅戰士", "猩猩相shake", "忘了噯", "鐵血的波兒", "堅系咖哩", "都系有BUG", "狂歡三寶", "熱血佛跳牆", "發芽方丈", "雷霆戰車", "左丘曼安",
        "崖上...", "特黠軟", "力奇仔仔"
    };

    public readonly string[] fakeNameEn = new string[]
    {
        "Ruth Watson", "Michael Stewart", "Lori White", "Earl Taylor", "Jeffrey Adams",
        "Nicole Richardson", "Frank Gonzalez", "Matthew Harris", "Henry Moore", "Norma Morgan", "Ronald Simmons",
        "Paula Barnes", "Diane Garcia", "Larry Perez", "Phyllis Washington",
        "Daniel Edwards", "Donna Hernandez", "Jean Allen", "Jose Diaz", "Adam Davis", "Joseph Wilson", "Sarah Patterson",
        "Lillian Howard", "Roger Baker", "Scott Peterson", "Joe Reed", "Doris Clark", "Thomas Kelly", "Betty Gray",
        "Margaret Brooks", "Louise King", "Diana Rodriguez", "Frances Cooper", "Heather Robinson", "Mark Flores",
        "Willie Coleman", "Virginia Mitchell", "Christine Gonzales", "Fred Thompson", "Shirley Griffin", "Juan Parker",
        "Tammy Jenkins", "Philip Cook", "Randy Smith", "Samuel Jones", "Julia Long", "Andrew Williams", "Ralph Alexander",
        "Stephen Evans", "Brian Campbell"
    };

    /// <summary>
    /// User JSON node per bot seat, either built by BotEnter on the owner or received in the
    /// "bcbotlist" broadcast on guests; OnRoomStatusChanged merges the non-null ones into room
    /// detail.
    /// </summary>
    [NonSerialized]
    public SimpleJSON.JSONNode[] botNode = new SimpleJSON.JSONNode[4];

    /// <summary>
    /// Seat name tags; EnterBattle reads the player ids from their data fields in seat order.
    /// </summary>
    public RoomNameTag[] nameTags = new RoomNameTag[4];

    /// <summary>
    /// Ready and prepare tags show another player's state; loadList always hides both for seat 0.
    /// </summary>
    public GameObject[] readyTags = new GameObject[4];
    public GameObject[] prepareTags = new GameObject[4];
    public GameObject[] waitingGroup = new GameObject[4];
    public UILabel[] waitingLabel = new UILabel[4];

    /// <summary>
    /// Local ready state; while true the back button and EditTeam do nothing, unless the owner has
    /// quit.
    /// </summary>
    private bool _isReady;

    /// <summary>
    /// Set by quitAction; stops auto-ready and bot entry in Update and makes OnEnterBattle return
    /// early.
    /// </summary>
    [NonSerialized]
    private bool isQuit;
    /// <summary>
    /// Seconds left before a guest is readied automatically; it is reset on disable, after
    /// ReadyClient, and on each frame while an explore unit is present, so auto-ready cannot fire
    /// then.
    /// </summary>
    public float autoReadyTime;

    /// <summary>
    /// The quit flags below are read by QuitRoom to pick the dialog: ownerQuit comes from
    /// OnOwnerQuit, silentQuit skips dialogs, failQuit marks missing room detail, and forceQuit
    /// marks a lost connection or app pause.
    /// </summary>
    public bool _isRoomOwner;
    public bool ownerQuit;
    public bool silentQuit;
    public bool failQuit;
    /// <summary>
    /// Countdown in seconds that loadList starts when room detail is missing; Update calls QuitRoom
    /// when it reaches zero.
    /// </summary>
    public float nodeWaiting;
    public bool forceQuit;
    /// <summary>
    /// In the no-dialog branch of QuitRoom, pops to the root page instead of only this page.
    /// </summary>
    public bool quitToRoot;

    // member info
    public int memberCount;

    /// <summary>
    /// Local player's index in the seat list built by loadList.
    /// </summary>
    public int mySeatIndex;

    // object
    public bool isRemoveGod;

    public TeamInfoContainer teaminfo;
    public GodBannerController godBanner;

    public GameObject[] explorePetUI;
    public GameObject exploreGodUI;
    /// <summary>
    /// True when any seated pet or the god is an explore unit; this disables Start and Ready and
    /// holds auto-ready.
    /// </summary>
    public bool hadExploreUnit;

    /// <summary>
    /// Slot indexes (0 to 3) where the local player's first and second pets appear; petIndex2 is -1
    /// when the player has only one slot.
    /// </summary>
    public int petIndex1;
    public int petIndex2;
    public GameEngine_Pet.PetSerializedData_v2 pet1;
    public GameEngine_Pet.PetSerializedData_v2 pet2;
    public GameEngine_Pet.GodSerializedData god;
    public bool couldInvite;
    /// <summary>
    /// True for ten seconds after invites are sent; ShowInvite refuses to open while it is set, and
    /// Update clears it once Time.time passes inviteCooldown.
    /// </summary>
    public bool readyInvite;
    public bool willInviteFriend = true;
    public bool willInviteGuild = true;
    private float inviteCooldown;
    public UIPanel invitePanel;

    public UIButton inviteFriendButton;
    public UISprite inviteFriendSprite;
    public UISprite inviteFriendLight;
    public UISprite inviteFriendHole;
    public UIButton inviteGuildButton;
    public UISprite inviteGuildSprite;
    public UISprite inviteGuildLight;
    public UISprite inviteGuildHole;

    public TweenAlpha readyTween;

    /* Server Data */
    public bool isLoaded;

    /// <summary>
    /// The GlobalSocket session id this room was joined with; Update treats a different sid as a
    /// disconnect.
    /// </summary>
    public string SocketID;

    public override void pageSignature()
    {
        signature = PageSignature.GuildLobbyNavPage;
    }

    /// <summary>
    /// Points the chat icon at the leader pet, or at the first pet when there is no leader, resets
    /// the quit flags and puts the default welcome text in the message field.
    /// </summary>
    public override void Awake()
    {
        var playerData = MainGameController.RunningGame.playerInfo;
        var pet = playerData.LeaderPetData ??
                  playerData.PetList.FirstValue();
        MessagerControllerPanel.iconPetId = pet.pet_id;

        silentQuit = false;
        forceQuit = false;

        InputField.defaultText = InputField.label.text = Localization.Get("coop_welcome");
    }

    /// <summary>
    /// Clears the seat icon when data is null; otherwise shows only the pet, with no god, guild or
    /// kizuna data.
    /// </summary>
    private void MemberCellUpdate(int index, PlayerData data, PetSerializedData_v2 pet)
    {
        var petIcon = petIcons[index];

        // Clear
        if (data == null)
        {
            petIcon.setupIcon(null, null, null, null);
            return;
        }

        petIcon.setupIcon(pet, null, null, null);
    }

    /// <summary>
    /// Reads CoopBattle and _isRoomOwner, so both must be set before this is called; it registers
    /// the socket callbacks that OnEnterBattle later removes.
    /// </summary>
    public void InitRoom()
    {
        var playerData = MainGameController.RunningGame.playerInfo;

        timeStartRoom = Time.time;
        title = Localization.Get("room_waiting");

        if (NavBar.Instance.messageAlert != null)
            NavBar.Instance.messageAlert.gameObject.SetActive(false);
        // Back is ignored while the player is ready, unless the owner has already quit.
        backButtonHandler = delegate
        {
            if (_isReady && !ownerQuit)
                return;
            silentQuit = false;
            QuitRoom();
        };

        GlobalSocket.Instance.onBoardcast = OnBoardcast;
        CoopRoomSocket.Instance.onRoomMessage = OnRoomMessage;
        CoopRoomSocket.Instance.onRoomStatus = OnRoomStatusChanged;
        CoopRoomSocket.Instance.onEnterBattle = OnEnterBattle;
        CoopRoomSocket.Instance.onOwnerQuit = OnOwnerQuit;

        var coopLobbySocket = CoopLobbySocket.Instance;

        // Uses the localized name when the server settings map this battle id; otherwise it falls
        // back to the raw battle name.
        var battleNames = ServerSettingManager.Instance.battleName;
        if (battleNames.ContainsKey(CoopBattle.BattleId))
        {
            Namelabel.text = Localization.Get(battleNames[CoopBattle.BattleId]);
        }
        else
        {
            Namelabel.text = CoopBattle.BattleName;
        }

        isTutor = !CoopBattle.IsGuildBoss;

        // The owner gets a disabled Start button, which loadList enables once everyone is ready,
        // plus an editable room message; guests get a read-only message and a fresh auto-ready
        // timer.
        if (_isRoomOwner)
        {
            btnReady.gameObject.SetActive(false);
            btnCancel.gameObject.SetActive(false);
            btnStart.gameObject.SetActive(true);
            btnStart.isEnabled = false;

            InputField.enabled = true;
            InputField.GetComponent<BoxCollider>().enabled = true;
            EventDelegate.Add(InputField.onSubmit, UpdateMessage);
            if (isTutor)
            {
                MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(
                    btnStart.GetComponent<UIWidget>(),
                    TutorialManager.TutorialMode.Forcibly);
                // The finger is placed on Start but kept inactive; loadList turns it on once Start
                // becomes enabled.
                MainGameController.RunningGame.pageManager.TutorialControl.ActivateFinger = false;
            }
        }
        else
        {
            InputField.enabled = false;
            InputField.GetComponent<BoxCollider>().enabled = false;
            autoReadyTime = Config.coopRoomAutoWait;
        }

        // The panel starts fully transparent; CoopRoomInOut.FadeIn below brings it in.
        realPanel.alpha = 0f;
        realPanel.gameObject.SetActive(true);

        isQuit = false;

        // The owner builds the seat list at once; a guest starts with empty seats and fills them
        // when status or detail events arrive.
        if (_isRoomOwner)
        {
            loadList();
        }
        else
        {
            ClearUI();
        }

        Utility.hideHalfLoadingIndicator();
        GetComponentInChildren<CoopRoomInOut>().FadeIn();

        // Bot entry times for seats 1 to 3. For example, with timeStartRoom 100 outside the
        // tutorial, seat 1 lands between 140 and 144, seat 2 between 142 and 146 and seat 3
        // between 145 and 149, since integer Random.Range excludes its maximum. The tutorial uses
        // 103, 103 and 103.8, and the editor uses 105, 107 and 109.
        if (_isRoomOwner && Config.coopHasBot)
        {
            if (Application.isEditor)
            {
                botWhenEnterRoom[1] = timeStartRoom + 5;
                botWhenEnterRoom[2] = timeStartRoom + 7;
                botWhenEnterRoom[3] = timeStartRoom + 9;
            }
            else
            {
                botWhenEnterRoom[1] = timeStartRoom + (!isTutor
                    ? Random.Range(40, 45)
                    : TUTORIAL_BOT_WAIT_TIME);
                botWhenEnterRoom[2] = timeStartRoom +
                                      (!isTutor ? Random.Range(42, 47) : TUTORIAL_BOT_WAIT_TIME);
                botWhenEnterRoom[3] = timeStartRoom +
                                      (!isTutor ? Random.Range(45, 50) : TUTORIAL_BOT_WAIT_TIME + 0.8f);
            }
        }

        // Invites are offered only to the owner, and only in guild boss battles.
        couldInvite = _isRoomOwner && !isTutor;
        god = CoopBattle.coopGod;
        // Takes pets from the lobby socket selection when none are set yet; updateTeamData then
        // sends them with the god.
        if (pet1 == null && playerData.PetList.ContainsKey(coopLobbySocket.pet1))
            pet1 = playerData.PetList[coopLobbySocket.pet1];
        if (pet2 == null && playerData.PetList.ContainsKey(coopLobbySocket.pet2))
            pet2 = playerData.PetList[coopLobbySocket.pet2];
        updateTeamData();
    }

    /// <summary>
    /// Restarts the auto-ready countdown each time the page is disabled.
    /// </summary>
    private void OnDisable()
    {
        autoReadyTime = Config.coopRoomAutoWait;
    }

    private void Update()
    {
        // Nothing runs until the page has appeared.
        if (!alreadyAppear)
            return;
        if (readyInvite)
            if (inviteCooldown < Time.time)
                readyInvite = false;
        if (roomConnected)
        {
            // Any sign of a lost socket forces one quit, unless the battle is already starting or
            // an alert is open; the method returns in every case so nothing else runs that frame.
            if (GlobalSocket.Socket == null || GlobalSocket.Socket.sid != SocketID ||
                !GlobalSocket.Instance.isRegistered ||
                !GlobalSocket.Socket.IsConnected)
            {
                if (!CoopRoomSocket.Instance.gotoBattle && Utility.lastAlert == null)
                {
                    roomConnected = false;
                    forceQuit = true;
                    QuitRoom();
                }
                return;
            }
            // While the missing-detail countdown runs, everything else waits; when it reaches
            // zero, QuitRoom sees failQuit and shows the enter-failed alert.
            if (nodeWaiting.CompareTo(0) > 0)
            {
                nodeWaiting -= Time.deltaTime;
                if (nodeWaiting.CompareTo(0) <= 0)
                    QuitRoom();
                return;
            }

            // Dots cycle from zero to three, one step per second; at Time.time 6.7 the floor is 6,
            // and 6 % 4 gives two dots.
            var dotStr = Localization.Get("coop_waiting") + new string('.', Mathf.FloorToInt(Time.time) % 4);
            waitingLabel[3].text = dotStr;
            waitingLabel[2].text = dotStr;
            waitingLabel[1].text = dotStr;
            waitingLabel[0].text = dotStr;
            if (!isQuit && !CoopRoomSocket.Instance.gotoBattle)
            {
                // Keeps refilling the auto-ready timer while an explore unit is present, so a
                // guest is never auto-readied into a blocked team.
                if (hadExploreUnit)
                    autoReadyTime = Config.coopRoomAutoWait;
                if (Config.coopRoomAutoReady && !_isRoomOwner && !_isReady)
                {
                    autoReadyTime -= Time.deltaTime;
                    if (autoReadyTime.CompareTo(0) <= 0)
                    {
                        ReadyClient();
                    }
                }

                // Owner BOT Trigger
                if (_isRoomOwner && string.IsNullOrEmpty(CoopRoomSocket.Instance.roomPass) &&
                    !CoopRoomSocket.Instance.roomNear && Config.coopHasBot && memberCount < 4)
                {
                    var ready = false;
                    for (var i = 1; i < 4; i++)
                        if (!botUsed[i])
                            if (Time.time.CompareTo(botWhenEnterRoom[i]) >= 0)
                            {
                                ready = BotEnter(memberCount);
                                if (ready)
                                {
                                    botUsed[i] = true;
                                    break;
                                }
                            }
                    if (ready)
                    {
                        // The owner broadcasts the new bot list so guests can merge it, then
                        // rebuilds its own seats.
                        CoopRoomSocket.BoardcastBotList(botNode);
                        loadList();
                    }
                }
            }
        }
    }

    public override void TitleBarBeforeIn()
    {
        // The right title button becomes the invite button only when inviting is allowed; its old
        // listeners are removed first so ShowInvite is registered once.
        if (couldInvite)
        {
            var titleBar = NavBar.Instance.navTitleBar;
            var titleBtn = titleBar.rightBtn;
            titleBtn.btnLabel.text = Localization.Get("coop_invite");
            titleBtn.onClick.RemoveAllListeners();
            titleBtn.onClick.AddListener(ShowInvite);
            titleBtn.shouldShow = true;
            titleBtn.SetActive(true);
            titleBar.Visible();
        }
        base.TitleBarBeforeIn();
    }

    public override void TitleBarAfterOut()
    {
        // Hides the invite button again when the title bar leaves.
        var titleBar = NavBar.Instance.navTitleBar;
        titleBar.rightBtn.shouldShow = false;
        titleBar.rightBtn.SetActive(false);
        base.TitleBarAfterOut();
    }

    /// <summary>
    /// Shows the tutorial finger again and rebuilds seats each time the page appears.
    /// </summary>
    public override void didAppear()
    {
        base.didAppear();
        if (isTutor)
        {
            MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(
                btnStart.GetComponent<UIWidget>(),
                TutorialManager.TutorialMode.Forcibly);
        }
        NavBar.Instance.ShowChatButton(true);
        loadList();
    }

    /// <summary>
    /// Only the owner can edit the name, and only before the battle starts; the input is selected
    /// one frame later through the coroutine.
    /// </summary>
    [ContextMenu("Edit RoomName")]
    public void EditRoomName()
    {
        if (_isRoomOwner && !CoopRoomSocket.Instance.gotoBattle)
        {
            StartCoroutine(DelayedSelectInput());
        }
    }

    private IEnumerator DelayedSelectInput()
    {
        yield return null;
        InputField.isSelected = true;
    }

    /// <summary>
    /// Applies the pet chosen in the team picker to one of the local player's slots. If the chosen
    /// pet is the player's other pet, the two are swapped: with pet1 A in slot 0 and pet2 B in slot
    /// 2, choosing B for slot 0 gives pet1 B and pet2 A. Otherwise the slot's pet is replaced. The
    /// selection is then cleared, and updateTeamData sends the team at the end in every case.
    /// </summary>
    public void BackFromPagesBackButton()
    {
        var petUpdate = false;
        var playerInfo = MainGameController.RunningGame.playerInfo;
        if (!string.IsNullOrEmpty(teaminfo.selectPet))
        {
            var newSerialId = teaminfo.selectPet;
            var selectIndex = teaminfo.selectIdx;
            if (playerInfo.PetList.ContainsKey(newSerialId))
            {
                var isMePet = teaminfo.coopIsMyPet[selectIndex];
                if (isMePet)
                    if ((selectIndex == petIndex1 && pet2 != null && newSerialId.Equals(pet2.SerialId)) ||
                        (selectIndex == petIndex2 && pet1 != null && newSerialId.Equals(pet1.SerialId)))
                    {
                        var temp = pet1;
                        pet1 = pet2;
                        pet2 = temp;
                        petUpdate = true;
                    }
                    else
                    {
                        var selectedPet = playerInfo.PetList[newSerialId];
                        if (selectIndex == petIndex1)
                        {
                            petUpdate = pet1 == null || pet1.SerialId != selectedPet.SerialId;
                            pet1 = selectedPet;
                        }
                        else if (selectIndex == petIndex2)
                        {
                            petUpdate = pet2 == null || pet2.SerialId != selectedPet.SerialId;
                            pet2 = selectedPet;
                        }
                    }
            }
            teaminfo.selectPet = string.Empty;
        }
        // For the owner only, the god is cleared when god editing is blocked; otherwise it takes
        // the picked god if that god is still owned and removal was not requested. The chosen
        // god's pet id is saved to PlayerPrefs under "CoopGod".
        if (_isRoomOwner)
        {
            var lastGodPetId = string.Empty;
            if (god != null)
                lastGodPetId = god.pet_id;
            if (_isRoomOwner && MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(
                    GameSystemBlocker.BlockedSystemType.TeamGodEdit))
            {
                CoopBattle.coopGod = null;
            }
            else if (!isRemoveGod && !string.IsNullOrEmpty(teaminfo.selectGod) &&
                     playerInfo.GodPetList.ContainsKey(teaminfo.selectGod))
            {
                CoopBattle.coopGod = playerInfo.GodPetList[teaminfo.selectGod];
            }
            god = CoopBattle.coopGod;
            petUpdate |= god != null && !lastGodPetId.Equals(god.pet_id);

            if (god != null)
            {
                PlayerPrefs.SetString("CoopGod", god.pet_id);
                PlayerPrefs.Save();
            }
        }
        updateTeamData();
    }

    public override bool HandleHwBack()
    {
        return base.HandleHwBack();
    }

    /// <summary>
    /// backTime makes EnterBattle ignore presses for three seconds after returning here. For the
    /// owner, the god is synced from GodsPackPage.selectedGod when the reference differs, and
    /// isRemoveGod records whether the result is empty.
    /// </summary>
    public override void WillBeBack()
    {
        IsRootPage = false;
        backTime = Time.time;
        if (NavBar.Instance.messageAlert != null)
            NavBar.Instance.messageAlert.gameObject.SetActive(false);
        base.WillBeBack();
        if (_isRoomOwner)
        {
            var lobbyMgrGO = MainSceneController.Instance.GetGodList();
            var godPack = lobbyMgrGO.GetComponent<GodsPackPage>();
            if (!ReferenceEquals(CoopBattle.coopGod, GodsPackPage.selectedGod))
            {
                if (_isRoomOwner && MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(
                        GameSystemBlocker.BlockedSystemType.TeamGodEdit))
                    CoopBattle.coopGod = null;
                else
                    CoopBattle.coopGod = GodsPackPage.selectedGod;
                isRemoveGod = CoopBattle.coopGod == null;
                godBanner.inCoopPage = true;
                godBanner.coopIsMyGod = _isRoomOwner;
                // Prefers the god picked in the gods page and falls back to the battle's god.
                god = GodsPackPage.selectedGod ?? CoopBattle.coopGod;
            }
        }

        // An owner quit that arrived while another page was on top is acted on now.
        if (ownerQuit)
            OnOwnerQuit();
    }

    /// <summary>
    /// Empties all four seats and resets the god banner, locked when god editing is blocked for the
    /// owner.
    /// </summary>
    private void ClearUI()
    {
        for (var i = 0; i < 4; i++)
        {
            petIcons[i].setupIcon(null, null, null, null);
            nameTags[i].Set(i, null);
            readyTags[i].SetActive(false);
            prepareTags[i].SetActive(false);
            waitingGroup[i].SetActive(false);
        }

        if (_isRoomOwner && MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(
                GameSystemBlocker.BlockedSystemType.TeamGodEdit))
        {
            godBanner.importGodData(null, GodBannerController.DisplayMode.TeamArrange_Locked);
        }
        else
        {
            godBanner.importGodData(null, GodBannerController.DisplayMode.Coop);
        }

        godBanner.inCoopPage = true;
        godBanner.coopIsMyGod = _isRoomOwner;
    }

    /// <summary>
    /// Rebuilds the whole room view from CoopRoomSocket.Instance.RoomDetailNode: parses members,
    /// caches their kizuna and guild data, lays out pets and tags by member count, refreshes icons
    /// and the god banner, and sets the Start or Ready buttons. It is called on every status,
    /// detail, kizuna and guild event.
    /// </summary>
    private void loadList()
    {
        if (forceQuit) return;
        var playerInfo = MainGameController.RunningGame.playerInfo;
        var roomData = new List<PlayerData>();
        var hasMySelf = false;
        hadExploreUnit = false;
        var coopLobbySocket = CoopLobbySocket.Instance;
        // Leaves the view unchanged when the lobby socket is not in a joined room.
        if (!coopLobbySocket.isInRoom || !coopLobbySocket.IsJoined) return;

        var roomDetail = CoopRoomSocket.Instance.RoomDetailNode;
        // With no detail yet, this starts a three-second countdown; Update then quits through the
        // failQuit alert unless detail arrives first and resets nodeWaiting to zero.
        if (roomDetail == null)
        {
            failQuit = true;
            nodeWaiting = TUTORIAL_BOT_WAIT_TIME;
            return;
        }
        failQuit = false;
        nodeWaiting = 0;

        var allReady = true;

        roomPass.text = CoopRoomSocket.Instance.roomPass;
        // The password label is shown only when the room has a password.
        roomPass.gameObject.SetActive(!string.IsNullOrEmpty(roomPass.text));

        // Key order becomes seat order, and keys added under "BOT" plus a seat number by
        // OnRoomStatusChanged or BotEnter count as members.
        var memberKeys = new List<string>(roomDetail.Keys);
        memberCount = memberKeys.Count;
        foreach (var key in memberKeys)
        {
            var d = roomDetail[key]["user_info"];

            var newMember = new PlayerData();
            newMember.SetPlayerInfo(d);

            newMember.SetPetList(d["pet_serial"].AsArray);
            newMember.SetGodPetList(d["pet_god_serial"].AsArray);

            // Kizuna data is cached by pet serial and guild data by user id; the icons below and
            // BoardcastRoomDetail read these caches.
            if (d["kizuna"] != null)
            {
                var k = d["kizuna"];
                foreach (var petSerial in new List<string>(k.Keys))
                {
                    var kizuna = k[petSerial];
                    if (kizuna != null)
                    {
                        CoopBattle.coopKizuna[petSerial] = kizuna;
                    }
                }
            }

            if (d["guild"] != null)
            {
                CoopBattle.coopGuild[newMember.UserID] = d["guild"];
            }

            // For the local player, an empty server pet list is filled from the lobby socket's two
            // picks, and pet1 and pet2 are taken from the first two entries.
            if (newMember.UserID == playerInfo.UserID)
            {
                mySeatIndex = roomData.Count;
                if (newMember.PetList == null)
                    newMember.PetList = new Dictionary<string, PetSerializedData_v2>();
                if (newMember.PetList.Count <= 0)
                {
                    if (playerInfo.PetList.ContainsKey(coopLobbySocket.pet1))
                        newMember.PetList[coopLobbySocket.pet1] = playerInfo.PetList[coopLobbySocket.pet1];
                    if (playerInfo.PetList.ContainsKey(coopLobbySocket.pet2))
                        newMember.PetList[coopLobbySocket.pet2] = playerInfo.PetList[coopLobbySocket.pet2];
                }
                pet1 = newMember.PetList.At(0);
                pet2 = newMember.PetList.At(1);
                hasMySelf = true;
            }
            roomData.Add(newMember);
            // allReady includes every member, seat 0 as well, and bot nodes are built with ready
            // set to true.
            allReady &= newMember.CoopRoomWaitingReady;
        }
        for (var i = memberCount; i < roomMemberLimit; i++)
            roomData.Add(null);

        // The god comes from seat 0's first god, unless it was removed or god editing is blocked
        // for the owner.
        if (isRemoveGod || (_isRoomOwner && MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(
                                GameSystemBlocker.BlockedSystemType.TeamGodEdit)))
        {
            CoopBattle.coopGod = null;
        }
        else
        {
            CoopBattle.coopGod = roomData[0] != null ? roomData[0].GodPetList.FirstValue() : null;
            if (CoopBattle.coopGod != null)
            {
                var lobbyMgrGO = MainSceneController.Instance.GetGodList();
                var godPack = lobbyMgrGO.GetComponent<GodsPackPage>();
                GodsPackPage.selectedGod = CoopBattle.coopGod;
            }
        }

        teaminfo.coopIsMyGod = _isRoomOwner;

        // Alone in the room, the owner's first pet takes slot 0 and slots 0 and 2 are marked as
        // the owner's; slots 1 to 3 show the waiting animation.
        if (memberCount <= 1)
        {
            CoopBattle.coopPets[0] = roomData[0].PetList.At(0);
            CoopBattle.coopPets[1] = CoopBattle.coopPets[2] = CoopBattle.coopPets[3] = null;
            teaminfo.coopIsMyPet[0] =
                teaminfo.coopIsMyPet[2] = true;
            teaminfo.coopIsMyPet[1] =
                teaminfo.coopIsMyPet[3] = false;
            petIndex1 = 0;
            petIndex2 = 2;

            nameTags[0].Set(0, roomData[0]);
            nameTags[1].Set(1, null);
            nameTags[2].Set(2, null);
            nameTags[3].Set(3, null);

            readyTags[0].SetActive(false);
            readyTags[1].SetActive(false);
            readyTags[2].SetActive(false);
            readyTags[3].SetActive(false);
            prepareTags[0].SetActive(false);
            prepareTags[1].SetActive(false);
            prepareTags[2].SetActive(false);
            prepareTags[3].SetActive(false);
            waitingGroup[0].SetActive(false);
            waitingGroup[1].SetActive(true);
            waitingGroup[2].SetActive(true);
            waitingGroup[3].SetActive(true);
        }
        else if (memberCount == 2)
        {
            CoopBattle.coopPets[0] = roomData[0] != null ? roomData[0].PetList.At(0) : null;
            CoopBattle.coopPets[1] = roomData[1] != null ? roomData[1].PetList.At(0) : null;
            CoopBattle.coopPets[2] = roomData[0] != null ? roomData[0].PetList.At(1) : null;
            CoopBattle.coopPets[3] =
                roomData[1] != null ? roomData[1].PetList.At(1) : null;

            teaminfo.coopIsMyPet[0] = mySeatIndex == 0;
            teaminfo.coopIsMyPet[1] = mySeatIndex == 1;
            teaminfo.coopIsMyPet[2] = mySeatIndex == 0;
            teaminfo.coopIsMyPet[3] = mySeatIndex == 1;

            switch (mySeatIndex)
            {
                case 0:
                    petIndex1 = 0;
                    petIndex2 = 2;
                    break;
                case 1:
                    petIndex1 = 1;
                    petIndex2 = 3;
                    break;
            }

            nameTags[0].Set(0, roomData[0]);
            nameTags[1].Set(1, roomData[1]);
            nameTags[2].Set(0, roomData[0]);
            nameTags[3].Set(1, roomData[1]);

            readyTags[0].SetActive(false);
            readyTags[1].SetActive(roomData[1] != null && roomData[1].CoopRoomWaitingReady);
            readyTags[2].SetActive(false);
            readyTags[3].SetActive(roomData[1] != null && roomData[1].CoopRoomWaitingReady);
            prepareTags[0].SetActive(false);
            prepareTags[1].SetActive(!readyTags[1].activeSelf);
            prepareTags[2].SetActive(!readyTags[2].activeSelf);
            prepareTags[3].SetActive(!readyTags[3].activeSelf);
            waitingGroup[0].SetActive(false);
            waitingGroup[1].SetActive(false);
            waitingGroup[2].SetActive(true);
            waitingGroup[3].SetActive(true);
        }
        else if (memberCount == 3)
        {
            CoopBattle.coopPets[0] = roomData[0] != null ? roomData[0].PetList.At(0) : null;
            CoopBattle.coopPets[1] = roomData[1] != null ? roomData[1].PetList.At(0) : null;
            CoopBattle.coopPets[2] = roomData[2] != null ? roomData[2].PetList.At(0) : null;
            CoopBattle.coopPets[3] = roomData[0] != null ? roomData[0].PetList.At(1) : null;

            teaminfo.coopIsMyPet[0] = mySeatIndex == 0;
            teaminfo.coopIsMyPet[1] = mySeatIndex == 1;
            teaminfo.coopIsMyPet[2] = mySeatIndex == 2;
            teaminfo.coopIsMyPet[3] = mySeatIndex == 0;

            switch (mySeatIndex)
            {
                case 0:
                    petIndex1 = 0;
                    petIndex2 = 3;
                    break;
                case 1:
                    petIndex1 = 1;
                    petIndex2 = -1;
                    break;
                case 2:
                    petIndex1 = 2;
                    petIndex2 = -1;
                    break;
            }

            nameTags[0].Set(0, roomData[0]);
            nameTags[1].Set(1, roomData[1]);
            nameTags[2].Set(2, roomData[2]);
            nameTags[3].Set(0, roomData[0]);

            readyTags[0].SetActive(false);
            readyTags[1].SetActive(roomData[1] != null && roomData[1].CoopRoomWaitingReady);
            readyTags[2].SetActive(roomData[2] != null && roomData[2].CoopRoomWaitingReady);
            readyTags[3].SetActive(false);
            prepareTags[0].SetActive(false);
            prepareTags[1].SetActive(!readyTags[1].activeSelf);
            prepareTags[2].SetActive(!readyTags[2].activeSelf);
            prepareTags[3].SetActive(!readyTags[3].activeSelf);
            waitingGroup[0].SetActive(false);
            waitingGroup[1].SetActive(false);
            waitingGroup[2].SetActive(false);
            waitingGroup[3].SetActive(true);
        }
        else if (memberCount >= 4)
        {
            CoopBattle.coopPets[0] = roomData[0] != null ? roomData[0].PetList.At(0) : null;
            CoopBattle.coopPets[1] = roomData[1] != null ? roomData[1].PetList.At(0) : null;
            CoopBattle.coopPets[2] = roomData[2] != null ? roomData[2].PetList.At(0) : null;
            CoopBattle.coopPets[3] = roomData[3] != null ? roomData[3].PetList.At(0) : null;

            teaminfo.coopIsMyPet[0] = mySeatIndex == 0;
            teaminfo.coopIsMyPet[1] = mySeatIndex == 1;
            teaminfo.coopIsMyPet[2] = mySeatIndex == 2;
            teaminfo.coopIsMyPet[3] = mySeatIndex == 3;

            switch (mySeatIndex)
            {
                case 0:
                    petIndex1 = 0;
                    petIndex2 = -1;
                    break;
                case 1:
                    petIndex1 = 1;
                    petIndex2 = -1;
                    break;
                case 2:
                    petIndex1 = 2;
                    petIndex2 = -1;
                    break;
                case 3:
                    petIndex1 = 3;
                    petIndex2 = -1;
                    break;
            }

            nameTags[0].Set(0, roomData[0]);
            nameTags[1].Set(1, roomData[1]);
            nameTags[2].Set(2, roomData[2]);
            nameTags[3].Set(3, roomData[3]);

            readyTags[0].SetActive(false);
            readyTags[1].SetActive(roomData[1] != null && roomData[1].CoopRoomWaitingReady);
            readyTags[2].SetActive(roomData[2] != null && roomData[2].CoopRoomWaitingReady);
            readyTags[3].SetActive(roomData[3] != null && roomData[3].CoopRoomWaitingReady);
            prepareTags[0].SetActive(false);
            prepareTags[1].SetActive(!readyTags[1].activeSelf);
            prepareTags[2].SetActive(!readyTags[2].activeSelf);
            prepareTags[3].SetActive(!readyTags[3].activeSelf);
            waitingGroup[0].SetActive(false);
            waitingGroup[1].SetActive(false);
            waitingGroup[2].SetActive(false);
            waitingGroup[3].SetActive(false);
        }

        // teaminfo.coopPets lists the local player's own pet serials for the team picker.
        teaminfo.coopPets.Clear();
        if (pet1 != null)
            teaminfo.coopPets.Add(pet1.SerialId);
        if (pet2 != null)
            teaminfo.coopPets.Add(pet2.SerialId);

        // Each filled slot gets its owner's guild data, looked up by the pet's user id, and its
        // kizuna data, looked up by the pet serial; any explore pet sets hadExploreUnit.
        for (var i = 0; i < 4; i++)
        {
            var petData = CoopBattle.coopPets[i];
            if (petData != null)
            {
                SimpleJSON.JSONNode lobbyGuildData = null;
                SimpleJSON.JSONNode lobbyKizunaData = null;
                if (CoopBattle.coopGuild.ContainsKey(petData.UserID))
                    lobbyGuildData = CoopBattle.coopGuild[petData.UserID];
                if (CoopBattle.coopKizuna.ContainsKey(petData.SerialId))
                    lobbyKizunaData = CoopBattle.coopKizuna[petData.SerialId];

                var isExPet = petData.IsExplorePet;
                explorePetUI[i].SetActive(isExPet);
                hadExploreUnit |= isExPet;

                petIcons[i].setupIcon(petData, CoopBattle.coopGod, lobbyGuildData,
                    lobbyKizunaData);
            }
            else
            {
                petIcons[i].setupIcon(null, null, null, null);

                explorePetUI[i].SetActive(false);
            }
        }

        if (_isRoomOwner && MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(
                GameSystemBlocker.BlockedSystemType.TeamGodEdit))
        {
            godBanner.importGodData(null, GodBannerController.DisplayMode.TeamArrange_Locked);
        }
        else
        {
            godBanner.importGodData(CoopBattle.coopGod, GodBannerController.DisplayMode.Coop);
        }

        godBanner.inCoopPage = true;
        godBanner.coopIsMyGod = _isRoomOwner;

        // The god banner can be inspected or changed only by the owner: with a god the magnifier
        // and collider are owner-only, and without one the add icon is.
        if (CoopBattle.coopGod != null)
        {
            godBanner.magnifier.gameObject.SetActive(_isRoomOwner);
            godBanner.GetComponent<BoxCollider>().enabled = _isRoomOwner;
            var isExGod = CoopBattle.coopGod.IsExploreGod;
            exploreGodUI.SetActive(isExGod);
            hadExploreUnit |= isExGod;
        }
        else
        {
            godBanner.addIcon.gameObject.SetActive(_isRoomOwner);
            exploreGodUI.SetActive(false);
        }

        ChatSocket.Instance.mySeat = mySeatIndex;
        // Seat 0 is taken as the host.
        CoopBattle.coopHostId = roomData[0].UserID;
        joinMember.Clear();
        joinMember.AddRange(roomData);

        // Start is enabled only with at least two members, everyone ready, the button active and
        // no explore unit; for example, the owner plus one ready guest with no explore units
        // enables it.
        if (_isRoomOwner)
        {
            btnStart.isEnabled = memberCount >= 2 && allReady && btnStart.gameObject.activeSelf
                                 && !hadExploreUnit;
            if (btnStart.isEnabled)
                if (isTutor)
                    MainGameController.RunningGame.pageManager.TutorialControl.ActivateFinger = true;
        }
        else
        {
            if (roomData[mySeatIndex].CoopRoomWaitingReady)
            {
                _isReady = true;
                btnReady.gameObject.SetActive(false);
                btnCancel.gameObject.SetActive(true);
            }
            else
            {
                _isReady = false;
                btnReady.gameObject.SetActive(true);
                btnReady.isEnabled = !hadExploreUnit;
                btnCancel.gameObject.SetActive(false);
            }
            teaminfo.coopIsReady = _isReady;
        }
        CoopRoomSocket.Instance.roomLoaded = true;
    }

    /// <summary>
    /// Does nothing while ready; otherwise opens team arrangement, and its confirm action sends the
    /// selected battle team's first two pets through updateTeamData.
    /// </summary>
    public void EditTeam()
    {
        if (_isReady)
            return;

        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        var editPageObj = Instantiate(Resources.Load("Prefabs/Pages UI/TeamArrangement/TeamArrangementPage") as GameObject);
        var page = TeamArrangementPage.PushPage(TeamArrangementPage.TeamPageMode.BattleWithoutTeamate);

        page.StartupUIMode = NavBar.NavBarMode._1HiddenBottomBar;
        page.ConfirmBtnLabel.text = Localization.Get("coop_confirmTeam");
        page.ShouldOverrideConfirmAction = delegate (int teamID)
        {
            var playerInfo = MainGameController.RunningGame.playerInfo;
            var battleTeam = playerInfo.battleTeams[playerInfo.SelectedTeamIndex];
            updateTeamData(battleTeam);

            return true;
        };
    }

    /// <summary>
    /// During the switch to battle a pause only marks single play. A new day, or a real pause on
    /// device while not typing and outside the chat room, forces a quit back to the root page.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (CoopRoomSocket.Instance.gotoBattle)
        {
            CoopRoomSocket.Instance.singlePlay = true;
            return;
        }

        if (MainSceneController.Instance.CheckNewDayRelogin(false))
        {
            silentQuit = false;
            quitToRoot = true;
            forceQuit = true;
            QuitRoom();
        }
        if (pause && !Application.isEditor && !InputField.isSelected &&
            ChatRoomPage.instance == null)
        {
            silentQuit = false;
            quitToRoot = true;
            forceQuit = true;
            QuitRoom();
        }
    }

    /// <summary>
    /// Emits get_room_status with an empty JSON object behind a loading indicator.
    /// </summary>
    public void GetRoomStatus()
    {
        Utility.showLoadingIndicator(false);
        var data = SimpleJSON.JSON.Parse("{}");
        Utility.Log("get_room_status: " + data);
        GlobalSocket.Instance.Emit("get_room_status", data);
    }

    /// <summary>
    /// Only acts while in a room: it flips the ready state, sends it, shows Cancel and restarts the
    /// auto-ready timer; loadList later sets the buttons from the server's flag.
    /// </summary>
    public void ReadyClient()
    {
        if (CoopLobbySocket.Instance.isInRoom)
        {
            Utility.showLoadingIndicator(false);
            Utility.CloseLastAlert();
            _isReady = !_isReady;
            teaminfo.coopIsReady = _isReady;
            CoopRoomSocket.Ready(_isReady);

            btnReady.gameObject.SetActive(false);
            btnCancel.gameObject.SetActive(true);
            autoReadyTime = Config.coopRoomAutoWait;
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        }
    }

    private float backTime;
    /// <summary>
    /// Ignores presses within three seconds of WillBeBack; for example, with backTime 50 a press at
    /// 52 returns, while a press at 53.5 clears backTime and proceeds.
    /// </summary>
    public void EnterBattle()
    {
        if (backTime.CompareTo(0) > 0)
        {
            var lostTime = Time.time - backTime;
            if (lostTime.CompareTo(TUTORIAL_BOT_WAIT_TIME) < 0)
                return;
            backTime = 0;
        }

        // Seat order comes from the name tags, which repeat players when there are fewer than
        // four; with two players the list is player 0, player 1, player 0, player 1.
        var key = new List<string>
        {
            nameTags[0].data.UserID,
            nameTags[1].data.UserID,
            nameTags[2].data.UserID,
            nameTags[3].data.UserID
        };

        Utility.showLoadingIndicator(false);
        CoopRoomSocket.EnterBattle(key);
        // gotoBattle set here stops Update from forcing a quit on socket loss and blocks room-name
        // editing.
        CoopRoomSocket.Instance.gotoBattle = true;
        NavBar.Instance.EnableBlocker();
    }

    public void QuitRoom()
    {
        var top = NavBar.Instance.navTopBar;
        var leave = false;
        pageManager = MainGameController.RunningGame.pageManager;
        // quitAction leaves at most once, guarded by the leave flag, and logs the room type as "1"
        // with a password, "2" for a nearby room and "3" otherwise. It pops the page only if a
        // waiting page is still on top, then clears lobby chat.
        var quitAction = new Action(() =>
        {
            isQuit = true;
            if (!leave)
            {
                var sendResult = "3";
                if (!string.IsNullOrEmpty(CoopRoomSocket.Instance.roomPass))
                    sendResult = "1";
                else if (CoopRoomSocket.Instance.roomNear)
                    sendResult = "2";
                MainGameController.SendCoopRoomLog(_isRoomOwner, false, sendResult, CoopBattle.BattleId, LobbyId);
                CoopRoomSocket.Leave();
                leave = true;
            }
            if (pageManager._currentDisplayConetentLayer == this ||
                pageManager._currentDisplayConetentLayer is CoopRoomWaitingNavPage)
                pageManager.PopCurrentLayer();
            ChatSocket.Instance[ChatSocket.ChatType.LobbyChat].Clear();
            NavBar.Instance.ShowChatButton(true, true);
            if (top != null)
                top.disableClick = false;
        });
        // Branches are checked in order: silent or no-confirm leaves at once without the log;
        // failQuit leaves first and runs quitAction when the alert is confirmed, skipping a second
        // leave; forceQuit and ownerQuit run quitAction at once and then show a notice; otherwise
        // the player must confirm.
        if (silentQuit || !Config.coopRoomConfirmWhenLeave)
        {
            CoopRoomSocket.Leave();
            if (quitToRoot)
                pageManager.PopAllToRoot();
            else
                pageManager.PopCurrentLayer();

            if (top != null)
                top.disableClick = false;
        }
        else if (failQuit)
        {
            CoopRoomSocket.Leave();
            leave = true;
            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("coop_enterFail"),
                Localization.Get("confirm"), quitAction, NGUIText.Alignment.Center);
            Utility.hideHalfLoadingIndicator();
        }
        else if (forceQuit)
        {
            quitAction();
            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("coop_disconnect"),
                Localization.Get("confirm"),
                null, NGUIText.Alignment.Center);
            Utility.hideHalfLoadingIndicator();
        }
        else if (ownerQuit)
        {
            quitAction();
            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("owner_quit"), string.Empty,
                null, NGUIText.Alignment.Center);
            Utility.hideHalfLoadingIndicator();
        }
        else
        {
            Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get("confirm_quite_room"),
                quitAction, null);
            Utility.hideHalfLoadingIndicator();
        }
    }

    public void CheckMessage()
    {
        // Applies Config.MessageRule with a limit of 150 to the typed message in place.
        InputField.value = Config.MessageRule(InputField.value, 150);
    }

    public void UpdateMessage()
    {
        // An empty message after the rule falls back to the default welcome text before it is
        // sent.
        var msg = Config.MessageRule(InputField.value, 150);
        if (string.IsNullOrEmpty(msg))
            msg = InputField.defaultText;
        CoopRoomSocket.UpdateRoom(msg);
        MainSceneController.Instance.lostFouseTime = GameTime.Instance.ServerUnixForCountDown;
    }

    /// <summary>
    /// A given battle team overrides pet1 and pet2 with its first two pets; only the owner sends a
    /// god, and guests send null.
    /// </summary>
    public void updateTeamData(PlayerBattleTeam teamData = null)
    {
        if (teamData != null)
        {
            pet1 = teamData.PetList.At(0);
            pet2 = teamData.PetList.At(1);
        }
        CoopRoomSocket.UpdateTeam(pet1, pet2, !_isRoomOwner ? null : god);
    }

    private void OnBoardcast(SocketIO.SocketIOEvent e)
    {
        // Events without "success" carry the payload directly and reset gotoBattle; events with it
        // carry the payload under response.test.
        var success = e.data["success"];

        var data = success == null ? SimpleJSON.JSON.Parse(e.data.ToString()) :
            SimpleJSON.JSON.Parse(e.data["response"]["test"].ToString());
        var key = data["key"].Value;

        if (success == null)
            CoopRoomSocket.Instance.gotoBattle = false;
        switch (key)
        {
            // Up to three bot entries map to seats 1 to 3, and missing entries clear that seat's
            // node and in-room flag; guests then merge them through OnRoomStatusChanged.
            case "bcbotlist":
                var botList = data["bot_list"];
                for (var i = 0; i < 3; i++)
                    if (botList[i] != null)
                        botNode[i + 1] = botList[i];
                    else
                    {
                        botNode[i + 1] = null;
                        botInRoom[i + 1] = false;
                    }
                if (!_isRoomOwner)
                    OnRoomStatusChanged();
                break;
            // New room detail replaces the stored node, and any exception from loadList is
            // discarded.
            case "bcroomdetail":
                CoopRoomSocket.Instance.RoomDetailNode = data["room_detail"];
                CoopRoomSocket.Instance.roomLoaded = true;
                try
                {
                    loadList();
                }
                catch
                {
                }
                break;
            // Kizuna and guild updates are stored only when their key is non-empty, and each one
            // triggers a rebuild.
            case "roomKizuna":
                var pid = data["pet"].Value;
                if (!string.IsNullOrEmpty(pid))
                {
                    CoopBattle.coopKizuna[pid] = data["dat"].AsArray;
                    loadList();
                }
                break;
            case "roomGuild":
                var uid = data["who"].Value;
                if (!string.IsNullOrEmpty(uid))
                {
                    CoopBattle.coopGuild[uid] = data["dat"];
                    loadList();
                }
                break;
        }
    }

    /// <summary>
    /// Ignored after quitting. It first detaches every room callback so no later room event touches
    /// this page, then builds CoopBattle from joinMember and starts the battle.
    /// </summary>
    public void OnEnterBattle(SimpleJSON.JSONNode petTeamNode)
    {
        if (isQuit || forceQuit)
            return;

        Utility.CloseLastAlert();

        GlobalSocket.ClearSocketCallback();
        GlobalSocket.Instance.onBoardcast = null;
        CoopRoomSocket.Instance.onRoomMessage = null;
        CoopRoomSocket.Instance.onRoomStatus = null;
        CoopRoomSocket.Instance.onEnterBattle = null;
        CoopRoomSocket.Instance.onOwnerQuit = null;
        MainSceneController.Instance.TalkCallBack = null;
        ChatSocket.Instance[ChatSocket.ChatType.LobbyChat].Clear();
        NavBar.Instance.EnableBlocker();

        CoopRoomSocket.Instance.gotoBattle = true;
        CoopBattle.Meta.BattleLogId = CoopRoomSocket.Instance.BattleLogId;
        CoopBattle.Meta.BattleCoopId = CoopRoomSocket.Instance.BattleCoopId;
        var playerInfo = MainGameController.RunningGame.playerInfo;

        memberCount = 0;
        // Recounts members, records their names and finds the local seat from the last seat list.
        for (var i = 0; i < joinMember.Count; i++)
            if (joinMember[i] != null)
            {
                var key = joinMember[i].UserID;
                CoopBattle.coopNames[key] = joinMember[i].PlayerName;
                if (key.Equals(playerInfo.UserID))
                    mySeatIndex = i;
                memberCount++;
            }

        // When the server sends the picked team, its pets replace coopPets in order, and the last
        // entry with a non-empty god serial sets the god.
        if (petTeamNode != null)
        {
            var selectPets = new List<PetSerializedData_v2>();

            foreach (SimpleJSON.JSONNode selectedPet in petTeamNode.AsArray)
            {
                selectPets.Add(new PetSerializedData_v2(selectedPet["pet_serial"]));
                if (selectedPet["pet_god_serial"] != null && selectedPet["pet_god_serial"].Count > 0)
                    CoopBattle.coopGod = new GameEngine_Pet.GodSerializedData(selectedPet["pet_god_serial"]);
            }

            for (var i = 0; i < selectPets.Count; i++)
            {
                CoopBattle.coopPets[i] = null;
                CoopBattle.coopPets[i] = selectPets[i];
            }
        }

        // coopMembers always ends up with four user ids, repeating players as the seat layout
        // does; with two players it is A, B, A, B, and botInRoom[3] copies botInRoom[1] to match.
        CoopBattle.coopMembers.Clear();
        if (memberCount == 1)
        {
            CoopBattle.coopMembers.Add(joinMember[0].UserID);
            CoopBattle.coopMembers.Add(joinMember[0].UserID);
            CoopBattle.coopMembers.Add(joinMember[0].UserID);
            CoopBattle.coopMembers.Add(joinMember[0].UserID);
        }
        else if (memberCount == 2)
        {
            CoopBattle.coopMembers.Add(joinMember[0].UserID);
            CoopBattle.coopMembers.Add(joinMember[1].UserID);
            CoopBattle.coopMembers.Add(joinMember[0].UserID);
            CoopBattle.coopMembers.Add(joinMember[1].UserID);

            botInRoom[3] = botInRoom[1];
        }
        else if (memberCount == 3)
        {
            CoopBattle.coopMembers.Add(joinMember[0].UserID);
            CoopBattle.coopMembers.Add(joinMember[1].UserID);
            CoopBattle.coopMembers.Add(joinMember[2].UserID);
            CoopBattle.coopMembers.Add(joinMember[0].UserID);

            botInRoom[3] = false;
        }
        else if (memberCount >= 4)
        {
            CoopBattle.coopMembers.Add(joinMember[0].UserID);
            CoopBattle.coopMembers.Add(joinMember[1].UserID);
            CoopBattle.coopMembers.Add(joinMember[2].UserID);
            CoopBattle.coopMembers.Add(joinMember[3].UserID);
        }

        // A member counts as a bot when its id starts with "BOT", which matches the keys that
        // BotEnter and OnRoomStatusChanged give bots.
        for (var i = 0; i < 4; i++)
            CoopBattle.coopBot[i] = CoopBattle.coopMembers[i].StartsWith("BOT");
        ChatSocket.Instance.mySeat = mySeatIndex;
        BoardcastRoomDetail();
        BattleManager.PrepareBattle(CoopBattle);
        BattleManager.StartBattle();
        MainGameController.StartBattle();
    }

    /// <summary>
    /// Sets the flag and triggers the back button, whose handler then calls QuitRoom on the
    /// owner-quit path even when the player is ready.
    /// </summary>
    public void OnOwnerQuit()
    {
        ownerQuit = true;
        pageManager.OnBackButtonTapped();
    }

    /// <summary>
    /// Applies MessageRule with a limit of 150 to the room message and shows it in the input field.
    /// </summary>
    public void OnRoomMessage()
    {
        InputField.value = Config.MessageRule(CoopRoomSocket.Instance.roomMessage, 150);
    }

    /// <summary>
    /// The owner re-broadcasts its bots. Bot nodes for seats from the current member count up to 3
    /// are merged into room detail under "BOT" plus the seat, and then loadList runs. For example,
    /// with two players and nodes for seats 2 and 3, keys BOT2 and BOT3 are added, and loadList
    /// sees four members.
    /// </summary>
    public void OnRoomStatusChanged()
    {
        if (_isRoomOwner)
            CoopRoomSocket.BoardcastBotList(botNode);

        CoopRoomSocket.Instance.gotoBattle = false;
        var memberCount = CoopRoomSocket.Instance.RoomDetailNode.Count;
        for (var i = 0; i < 4; i++)
            botInRoom[i] = false;
        if (memberCount < 4)
        {
            var n = CoopRoomSocket.Instance.RoomDetailNode;
            for (var i = memberCount; i < 4; i++)
                if (botNode[i] != null)
                {
                    var botKey = "BOT" + i;
                    n[botKey] = botNode[i];
                    botInRoom[i] = true;
                }
        }
        loadList();
        NavBar.Instance.DisableBlocker();
    }

    /// <summary>
    /// Copies the cached guild and kizuna dictionaries into two JSON objects and broadcasts them to
    /// the room.
    /// </summary>
    private void BoardcastRoomDetail()
    {
        var lobbyMemberNode = SimpleJSON.JSONNode.Parse("{}");
        var lobbyKizunaNode = SimpleJSON.JSONNode.Parse("{}");
        foreach (var p in CoopBattle.coopGuild)
            lobbyMemberNode[p.Key] = p.Value;
        foreach (var k in CoopBattle.coopKizuna)
            lobbyKizunaNode[k.Key] = k.Value;

        CoopRoomSocket.BoardcastRoomDetail(lobbyMemberNode, lobbyKizunaNode);
    }

    /// <summary>
    /// Builds a bot for seat i using the room's level, or 0 when it has none, and adds it to room
    /// detail under "BOT" plus the seat; any exception returns false.
    /// </summary>
    private bool BotEnter(int i)
    {
        try
        {
            var roomDetail = CoopRoomSocket.Instance.RoomDetailNode;
            var botKey = "BOT" + i;

            botNode[i] = BotFakeNode(i, botKey, roomDetail["lv"] == null ? 0 : roomDetail["lv"].AsInt);
            var ret = botInRoom[i] = botNode[i] != null;
            if (ret)
                roomDetail[botKey] = botNode[i];
            return ret;
        }
        catch
        {
        }

        return false;
    }

    /// <summary>
    /// Builds a room member node from two friend leader pets with a random name and level, marked
    /// ready, with the seat key as its user id.
    /// </summary>
    private SimpleJSON.JSONNode BotFakeNode(int i, string key, int lv = 0)
    {
        var friends = APIBattleFriends.Share.friendList;
        // Counts friends whose leader pet has not been given to a bot yet.
        var unusedPets = 0;
        for (var f = 0; f < friends.Count; f++)
            if (!botUsedPet.Contains(friends[f]["leader_pet"]["pet_serial_id"]))
                unusedPets++;
        // A bot is built only when there are more friends than the seat index and at least two
        // friends' leader pets are not used by a bot yet. For example, seat 2 needs at least 3
        // friends. Otherwise it returns null and no bot enters.
        if (friends.Count > i && unusedPets >= 2)
        {
            SimpleJSON.JSONNode targetFriend;
            SimpleJSON.JSONNode leaderPet;
            // This retries until it finds a leader pet not already used by a bot. At least two
            // unused pets exist here, so the loop ends.
            do
            {
                targetFriend = friends[Random.Range(0, friends.Count)];
                leaderPet = targetFriend["leader_pet"];
            } while (botUsedPet.Contains(leaderPet["pet_serial_id"]));
            botUsedPet.Add(leaderPet["pet_serial_id"]);

            SimpleJSON.JSONNode targetFriend2;
            SimpleJSON.JSONNode owenPet;
            do
            {
                targetFriend2 = friends[Random.Range(0, friends.Count)];
                owenPet = targetFriend2["leader_pet"];
            } while (botUsedPet.Contains(owenPet["pet_serial_id"]));
            botUsedPet.Add(owenPet["pet_serial_id"]);

            // Name roll: for example, Time.time 12.5 times a random 7 floors to 87, and for a list
            // of 50 names that gives index 37. The roll repeats until the name differs from every
            // other bot seat from 1 to 3.
            var isUsed = true;
            var useNameList = Localization.language == "zh" || Localization.language == "cn" ?
                fakeName : fakeNameEn;
            int r;
            do
            {
                r = Mathf.FloorToInt(Time.time * Random.Range(1, 1000)) % useNameList.Length;
                botName[i] = useNameList[r];
                isUsed = false;
                for (var t = 1; t < 4; t++)
                    if (t != i)
                        isUsed |= botName[i] == botName[t];
            } while (isUsed);

            // The level starts from the first friend's level. With a room level, it is instead
            // random from lv-8 to lv+11, and anything below 1 is clamped; for example, lv 5 can
            // roll -3, which becomes 1.
            var level = new TeamateData(targetFriend).Level;

            if (lv > 0)
                level = Random.Range(lv - 8, lv + 12);
            if (level < 1)
                level = 1;
            var JsonObject = new SimpleJSON.JSONClass();
            SimpleJSON.JSONNode u;
            JsonObject["user_info"] = u = new SimpleJSON.JSONClass();
            u["display_name"] = new SimpleJSON.JSONData(botName[i]);
            u["lv"] = new SimpleJSON.JSONData(level);
            u["pet_serial"] = new SimpleJSON.JSONArray();
            u["pet_serial"].Add(leaderPet);
            u["pet_serial"].Add(owenPet);
            u["ready"] = new SimpleJSON.JSONData(true);
            u["user_id"] = new SimpleJSON.JSONData(key);
            return JsonObject;
        }
        return null;
    }

    [ContextMenu("Show Invite")]
    public void ShowInvite()
    {
        // While the invite cooldown runs, it shows a tip instead of opening the panel.
        if (readyInvite)
        {
            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("coop_invite_tips"), string.Empty,
                null, NGUIText.Alignment.Center);
            return;
        }
        invitePanel.sortingOrder = 120;
        invitePanel.gameObject.SetActive(true);
    }

    public void CloseInvite()
    {
        invitePanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sending starts a ten-second cooldown only if at least one target is selected; the invite
    /// call and the panel close happen either way.
    /// </summary>
    public void OnClick_Invite()
    {
        if (willInviteFriend || willInviteGuild)
        {
            readyInvite = true;
            inviteCooldown = Time.time + 10;
        }
        CoopRoomSocket.InviteFriends(willInviteFriend, willInviteGuild);
        CloseInvite();
    }

    /// <summary>
    /// Flips the friend target and swaps the button and checkbox sprites to match.
    /// </summary>
    public void OnClick_InviteFriend()
    {
        willInviteFriend = !willInviteFriend;
        var normalSpriteStr = !willInviteFriend ? "Common Button_Circle3" : "Common Button_Circle2";
        var holeSpriteStr = !willInviteFriend ? "CheckBox_Off" : "CheckBox_On";
        inviteFriendButton.normalSprite = normalSpriteStr;
        inviteFriendSprite.spriteName = inviteFriendLight.spriteName = normalSpriteStr;
        inviteFriendHole.spriteName = holeSpriteStr;
    }

    /// <summary>
    /// Flips the guild target and swaps the button and checkbox sprites to match.
    /// </summary>
    public void OnClick_InviteGuild()
    {
        willInviteGuild = !willInviteGuild;
        var normalSpriteStr = !willInviteGuild ? "Common Button_Circle3" : "Common Button_Circle2";
        var holeSpriteStr = !willInviteGuild ? "CheckBox_Off" : "CheckBox_On";
        inviteGuildButton.normalSprite = normalSpriteStr;
        inviteGuildSprite.spriteName = inviteGuildLight.spriteName = normalSpriteStr;
        inviteGuildHole.spriteName = holeSpriteStr;
    }

    public void ShowInstruction()
    {
        Utility.ShowScrollAlertMessageBox(Localization.Get("coopPlayRule"),
            Localization.Get("coopPlayInstruction"), string.Empty,
            null, NGUIText.Alignment.Left, false);
    }

    /// <summary>
    /// Name tag for one seat slot; it keeps the player data, even when null, for EnterBattle to
    /// read.
    /// </summary>
    [Serializable]
    public class RoomNameTag
    {
        public PlayerData data;
        public UIWidget group;
        public UISprite back;
        public UISprite circle;
        public UILabel idx;
        public UILabel name;

        /// <summary>
        /// The seat argument picks the 1P to 4P label and can differ from the tag's own slot; in
        /// the two-player layout, tag 2 shows 1P.
        /// </summary>
        public void Set(int seat, PlayerData data)
        {
            this.data = data;
            if (data == null)
            {
                group.gameObject.SetActive(false);
            }
            else
            {
                group.gameObject.SetActive(true);
                switch (seat)
                {
                    case 0: circle.spriteName = idx.text = "1P"; break;
                    case 1: circle.spriteName = idx.text = "2P"; break;
                    case 2: circle.spriteName = idx.text = "3P"; break;
                    case 3: circle.spriteName = idx.text = "4P"; break;
                }
                name.text = data.PlayerName;
            }
        }
    }
}
