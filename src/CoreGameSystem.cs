/*
 * Holds the shared state of a block-board battle scene and runs several parts of it: move
 * counting, battle-type checks, pause and quit handling, mode selection and background loading.
 * SetGameMode reads the battle type from _currentBattle and sets currentMode, and every Move
 * method reads or writes its counters through Mode, so a mode must be chosen before any move call.
 * OnPauseTapped saves the game state and play flag before pausing, and onPauseResume restores
 * them. ManualQuit picks an exit path by battle type. Awake registers HandleException for log
 * messages and gives the block balancer the shared random table; OnDestroy unregisters the handler
 * and unloads the assets the battle loaded.
 */
using UnityEngine;
using GameEngine_Battle;
using GameEngine_Pet;
using GameEngine_Pet.Skill;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;

public partial class CoreGameSystem : MonoBehaviour {
    #region Constants
    private const int PET_HOLDER_LAYER = 27;
    #endregion

    #region Constructors
    #endregion

    #region Fields

    #region Private Fields
    private GameObject nextWaveBlock;
    #endregion

    #region Protected Fields
    #endregion

    #region Static Fields
    protected static int EnemyBlock_Death_PlayAnimationTrackIndex;
    #endregion

    #region Public Fields
    #region GameSaver Fields
    public GameSaver saver;
    protected PlayerData me;
    #endregion
    #region UI Fields
    public BattleUI ui;

    public UILabel _stageLabel;												/// <summary>
    /// The stage label, show format like n-0 or chapter-0. Used on battle scene. 
    /// </summary>
    /// <remarks>
    /// 用來顯示現在正在打的關卡，也使用在戰鬥場景中。
    /// 格式為n-0 或 章關號-0 。
    /// </remarks>

    public GameObject _panel;
    public GameObject _drawAfter;
    public GameObject _top_UI;
    public GameObject _PetHoldPanel;
    public GameObject _PetHoldPlayers;
    public GameObject _PetHoldEnemys;
    public Transform SummonPositionPlayer;                  // Where effects on the player's side are placed
    public BattlePanel _battlePanel;                        // Takes the board touches; turned off once the battle is decided

    public GameObject _board;
    public GameObject _boardSprite;
    public UITexture _boardMask;
    public GameObject[] _blocksPrefab;

    public bool[] petStand = new bool[32];
    public Dictionary<int, Queue<GameObject>> poolBlocks = new Dictionary<int, Queue<GameObject>>();
    protected readonly Vector3 petScale = Vector3.one * 0.85f;

    public CountHits _hitCombo_UI;
    public CountCombo _combo;
    public bool isTriggerCombo = false;

    // Contains block and buttons.
    public UIWidget groupBlocks;

    public Coroutine coRefillBlocks;

    public Transform transBlocks;

    public GameObject prefabTargetMarker;
    public GameObject _bombDestroyEffectPrefab;
    public GameObject _bombDestroyEffectPrefab_lv2;
    public GameObject _bombDestroyEffectPrefab_lv3;
    public GameObject _lineDestroyEffectPrefab;

    public AnimatedProgressBar _UI_PlayerHP;                /// <summary>								/// Our party hp bar.  /// 		/// <remarks> /// 我方血量條。  /// </remarks>
    public AnimatedProgressBar _UI_EnemyHP;                 // Enemy hp bar
    public GameObject DamageDoneGroup;
    public AnimatedNumberText UI_playerDamageDeal;
    public AnimatedNumberText UI_enemyDamageDeal;
    public Animator _top_field;                             // Top field 							
                                                            /// <remarks> /// 頂端畫面。  /// </remarks>
    public Camera _camera;
    public SpeedUpMode speed_mode;
    private int _playerRebornCount;

    private bool _playerQuit;
    #endregion
    #region BattleMode Intstances
    /// <summary>
    /// SetGameMode also points this at the coop, tutorial or normal mode when one of those is
    /// chosen; for death match and the PvP modes it keeps whatever was assigned before, and
    /// OnPauseTapped reads its gameExplain outside PvP.
    /// </summary>
    public BattleMode_LinkGame modeLinkGame = null;
    public BattleMode_Normal modeNormal = null;
    public BattleMode_Guide modeTutorialGuide = null;
    public BattleMode_Coop modeCoop = null;
    public BattleMode_GuildBoss modeGuildBoss = null;
    public BattleMode_PVP modePVP = null;
    public BattleMode_PVPTower modePVPTower = null;
    #endregion
    #region BattleMode Reflections
    /// <summary>
    /// Chosen by SetGameMode; Mode and all Move methods dereference it, so calling them before a
    /// mode is set throws a null reference.
    /// </summary>
    public BattleMode currentMode = null;
    public BattleMode Mode {
        get {
            return currentMode;
        }
    }
    #endregion
    public BattleMode_DeathMatch modeDeathMatch;
    public GameObject battleNameLabel;
    public UILabel battleName_Label;

    public SimpleJSON.JSONNode _actionSheet;                                /// <summary>
                                                                            /// The action sheet, can be used to export animation sheet on run.
                                                                            /// 										/// </summary>
                                                                            /// <remarks>
                                                                            /// 動畫表。用於匯出動畫產生動畫表。 							/// </remarks>
    #region JSON Log
    protected SimpleJSON.JSONArray targetLog;
    protected SimpleJSON.JSONArray damageLog;
    protected SimpleJSON.JSONArray reflexLog;
    protected SimpleJSON.JSONArray absorbLogP;
    protected SimpleJSON.JSONArray absorbLogE;
    protected SimpleJSON.JSONArray affectLog;
    protected SimpleJSON.JSONArray healsPLog;
    protected SimpleJSON.JSONArray healsELog;
    #endregion
    #region Guild
    protected Dictionary<string, GuildBuildingItem> playerGuild;
    protected Dictionary<string, GuildBuildingItem> enemyGuild;
    #endregion

    #region Deadline Warning
    public UIWidget deadWarning;
    #endregion

    public UIWidget playerDamageDisplay;
    public UIWidget enemyDamageDisplay;

    public Block[,] _tiles;
    public BlockSystem blocks;
    public bool firstDrop;
    public bool isRandomTarget;
    #endregion

    #region Protected Fields
    /// <summary>
    /// Starts as an empty JSON object so later code can add keys without a null check.
    /// </summary>
    protected SimpleJSON.JSONNode gameLog = SimpleJSON.JSON.Parse("{}");
    protected SimpleJSON.JSONNode waveEnyLog = SimpleJSON.JSON.Parse("{}");
    protected SimpleJSON.JSONArray battleLog = new SimpleJSON.JSONArray();

    protected bool _petCanCastSkill = true;

    public bool canCastGodSkill = true;

    public List<BlockDestroyTrigger> blockDestroyPassive = new List<BlockDestroyTrigger>();
    public List<BlockDestroyTrigger> blockDestroyActives = new List<BlockDestroyTrigger>();

    protected float _fShakeRange = 24;
    protected float _pShakeRange = 24;

    public GameState stateBeforeDead = GameState.GAME_PLAYING;

    protected List<Block> _stackBlock = new List<Block>();
    protected List<Block> _triggerredSpecialBlocks = new List<Block>();

    #region Player
    public List<Pet> _playerPets = new List<Pet>();
    #endregion

    #region Enemy

    public List<Pet> _enemyPets = new List<Pet>();

    public Dictionary<int, int> enemyMaxHP = new Dictionary<int, int>();

    #endregion
    #region Blocks

    protected BlockType selectedBlockType = BlockType.ANY_COLOR;
    protected List<Pet> targetedPets = new List<Pet>();                                  // 被指定攻擊的目標

    #endregion

    #region Skills

    public SecretFloat _healingPoint = (SecretFloat)0;

    #endregion

    #region Targeting System
    /// <summary>
    /// Speed multiplier that onPauseResume writes back to Time.timeScale after a PvP pause outside
    /// quick mode, because OnPauseTapped sets the time scale to zero for that case.
    /// </summary>
    protected float _current_game_speed = 1;				                       

    public List<GameEngine_Pet.Skill.Status_Move> moveStatus = new List<GameEngine_Pet.Skill.Status_Move>();
    public Dictionary<string, int> limitedSkillRecord = new Dictionary<string, int>();

    // checker for finished missions.
    protected Dictionary<string, int> _newCompletionMissions = new Dictionary<string, int>();

    /// <summary>
    /// The last name of the animation. 
    /// </summary>
    /// <remarks>
    /// 最後一個動畫的名稱。
    /// </remarks>
    protected string _lastAnimationName = string.Empty;

    protected List<BlockType> _pushingNewSpeialBlocks = new List<BlockType>();			// 									/// <summary> 									/// The pushing new speial blocks. 									/// </summary>
    protected bool _isSwitchingFromPlayerToEnemyAttack = true;

    /// <summary>
    /// Pet avatar controller to show avatar on their card at battle. 
    /// </summary>
    /// <remarks>
    /// 用來在戰鬥中 設定寵物卡片上頭像的控制器。
    /// </remarks>
    public Dictionary<string, PetIconController_v2> _petIconControllers = new Dictionary<string, PetIconController_v2>();

    protected int purifyTarget1 = -1;				        // 									/// <summary>
                                                            /// The 1st purify target (pet index).
                                                            /// 									/// </summary>
                                                            /// <remarks>
                                                            /// 第一個欲淨化寵物之位置索引。						
                                                            /// </remarks> 
    protected int purifyTarget2 = -1;                       // 									/// <summary>
                                                            /// The 2nd purify target (pet index). 									/// </summary>
                                                            /// <remarks>
                                                            /// 第二個欲淨化寵物之位置索引。						
                                                            /// </remarks> 
    protected BlockType swapToBlockType = BlockType.NONE;						/// <summary> 									/// Swap to block type. 									/// </summary> 
    /// <summary>
    /// Built from a fresh GUID string, so each battle instance gets its own table; Awake gives the
    /// block balancer this same instance, so board generation and this component share one random
    /// source.
    /// </summary>
    public RandomTable _arcR = new RandomTable(Guid.NewGuid().ToString());
    public bool canSelectTarget = true;

    protected SecretInt skill_114 = (SecretInt)0;

    #endregion

    #region Coop
    public string hostId = string.Empty;					// 		/// <summary>
                                                            /// The host identifier.
                                                            /// 		/// </summary>
                                                            /// <remarks>
                                                            /// 主機ID。
                                                            ///</remarks> 	
    public int coopRound = -1;
    public string coopNextUid = string.Empty;

    public Dictionary<string, BattleUserState> coopMembers = new Dictionary<string, BattleUserState>();// 		/// <summary>
                                                                                                       /// Members in team.
                                                                                                       /// 		/// </summary>
                                                                                                       /// <remarks>
                                                                                                       /// 隊伍中的成員。
                                                                                                       ///</remarks> 
    public List<string> coopQueue = new List<string>();                                                // 		/// <summary> /// Battle order. /// </summary> 		/// <remarks> /// 戰鬥次序。 /// </remarks>
    public List<string> coopOwnedPet = new List<string>();                                             // 		/// <summary> /// The coop owned pet. /// </summary>
    public bool[] coopIsBot = new bool[4];
    public bool[] coopBotSkill = new bool[4];

    protected SecretString coopCipher = new SecretString();             // 		/// <summary>							/// The coop cipher.
                                                                        /// 		/// </summary>
                                                                        /// <remarks>
                                                                        /// 本組的驗證代碼。
                                                                        ///</remarks> 
    #endregion

    #region Blocks

    #region Skill 114

    public SecretInt totalBasic = (SecretInt)0, totalSpecial = (SecretInt)0;

    #endregion

    #endregion

    public bool m_PlaySndPVPMode = true;
    #region Private Fields

    protected bool isInitBattle = true;

    [SerializeField]    /// <summary>
    /// The pause page object. Show pause page when tap the button.
    /// </summary>
    /// <remarks>
    /// 暫停面板物件。點擊時，顯示暫停面板。
    /// </remarks>
    protected GameObject _pausePageObj;

    /// <summary>
    /// Running damage totals for each side; UpdateDamageDealPercent turns them into the two
    /// percentages shown in the damage display.
    /// </summary>
    private ReactiveProperty<int> playerDamageDeal = new ReactiveProperty<int>(0);
    private ReactiveProperty<int> enemyDamageDeal = new ReactiveProperty<int>(0);
    public Subject<PVPMatchResult> PVPResult = new Subject<PVPMatchResult>();

    private object coReassignLock = new object();

    protected List<JSONObject> bossDamageCache = new List<JSONObject>();
    public CompositeDisposable bossDamageToSent = new CompositeDisposable();
    #endregion

    #region Public Fields
    public StrategyBall godball;

    #region Socket
    // 如果有開啟socket做聯線 (如BOSS QUEST等) 
    protected bool _isCoopMode = false;

    protected bool hasSocket = false;

    protected SimpleJSON.JSONNode _damageLogProtectionData;
    public bool hadLeave;
    protected int socketCreate;
    protected bool socketInit;
    protected bool isSwapBlock;
    protected int swapCount;
    protected bool isPurify;
    protected GameObject swapTips;
    #endregion

    #region Coop Parameters
    public bool isOwner;
    public bool isHost;
    public bool isJoined = false;
    public bool isKickedMe = false;

    public int coopLastPly;
    public int coopNextPly;

    public bool coopIsMyTurn = false;
    public bool coopIsBotTurn = false;
    public bool coopIsNoMove = false;

    public bool shouldShareGameBoard = false;

    public bool coopWaitSkill;
    public bool coopIsMySwap;

    public int coopEnter = 0;

    public bool coopBotIsThinking = false;
    public Coroutine coopBotThink;

    private Coroutine autoSkillCastWaitCorountine = null;

    public bool coopAllEntered = false;

    public bool coopReceiveRandom = false;
    public bool coopWaitEaster = false;

    public bool coopShouldReborn;
    public JSONObject rebornIOEvent;

    public bool switchToSingle;
    #endregion

    public bool destroyWaiting;
    public bool attackWaiting;
    public bool alreadyEntry = false;
    public MessagerControllerPanel chatMessager;
    #endregion

    #region Protected Fields
    protected CoreGameDrawHelper m_DrawHelper;

    protected bool _skillOnBoard = false;
    public SkillAlert _skillAlert;
    public PetBattleDetailPopup _petBattleDetailPopup;

    protected float _fShakingScreen = 0;
    protected float _pShakingScreen = 0;

    protected ShakeDirection _pShakeDirection;
    public bool m_IsPvPSimulation = false;
    public bool m_IsQuickPVPMode = false;

    private bool _forfeitPvP = false;

    public bool allMissionDone;
    public JSONObject signalLogSent;
    public JSONObject signalEndSent;
    public string[] missionBefore;

    #endregion

    #region Public Fields

    public bool _gameEnd = false;
    public bool _gameWin = false;

    protected bool isRevive = false;
    public Pet _godPet = null;

    public Pet _enemyGodPet = null;

    protected bool _onFinishedBlocksDropDown;			        // 
                                                                /// <summary>
                                                                /// Use to decide whether continue battle.
                                                                /// </summary>
                                                                /// <remarks>
                                                                /// 用來決定戰鬥是否可以繼續的旗標。
                                                                /// </remarks>

    protected Block _lastDropDownBlock = null;                  // 
                                                                /// <summary>
                                                                /// Last block that drop down
                                                                /// </summary>
                                                                /// <remarks>
                                                                /// 最後一個寶石掉落下來的座標
                                                                /// </remarks>
    protected bool shouldStart;
    public bool isAutoBattleMode;
    public bool hasAutoBattleFlag;			        		   // 
                                                               /// <summary>
                                                               /// Indicate this battle should apply and execute the auto battle.
                                                               /// </summary>
                                                               /// <remarks>
                                                               /// 標記此次戰鬥開始會自動戰鬥
                                                               /// </remarks>
    protected bool isAutoCalculating = false;

    /// <summary>
    /// Use to indecate what kind of block mode, for current control block. 
    /// </summary>
    /// <remarks>
    /// 決定使用者目前所控制方塊的模式。
    /// </remarks>
    protected BlockAvailableMode selectedBlockMode;

    protected BlockItemGroup _currentSpecialBlockGroup;

    protected int chainAttackTargetIndex;       // 							/// <summary> /// The target index when attack sequential. /// </summary> /// <remarks> /// 當連續攻擊時，第幾個目標。 /// </remarks>
    #endregion


    #region Blocks
    public BlockBalancer blockBalancer;

    public UILabel _moveCountLabel;

    public GameObject healPlyPartSys;
    public GameObject healEnyPartSys;
    #endregion

    #region Battle Core

    public GameState _gameState;
    /// <summary>
    /// Together with _beforePauseCanPlay, this holds what OnPauseTapped saw just before pausing;
    /// onPauseResume copies both back outside coop play, so they must be written before _canPlay is
    /// cleared.
    /// </summary>
    protected GameState _beforePauseGameState;
    protected bool _beforePauseCanPlay;
    protected internal BattleObject _currentBattle;				// 							/// <summary> 							/// Current battle data. 							/// </summary> 							/// <remarks> 							/// 目前的戰鬥資料。 							/// </remarks>
    public ZoomToPet petZoom;

    public PlayerBattleTeam _myTeam;
    public List<BattleWave> _waves;

    /// <summary>
    /// Story node that was played before entering this battle.
    /// </summary>
    /// <remarks>
    /// 進入此場戰鬥前被播放的劇情節點。
    /// </remarks>
    public SimpleJSON.JSONNode preStoryNode = null;

    /// <summary>
    /// Story node that was played before entering boss battle.
    /// </summary>
    /// <remarks>
    /// 進入此場關主戰鬥前被播放的劇情節點。
    /// </remarks>
    public SimpleJSON.JSONNode preBossStory = null;

    /// <summary>
    /// Story node that was played after this battle.
    /// </summary>
    /// <remarks>
    /// 當此場戰鬥結束後被播放的劇情節點。
    /// </remarks>
    public SimpleJSON.JSONNode postStoryNode = null;

    /// <summary>
    /// Story signal node that was played after this battle.
    /// </summary>
    /// <remarks>
    /// 當此場戰鬥結束後被播放的劇情Signal節點。
    /// </remarks>
    public SimpleJSON.JSONNode postBattleStory = null;
    public bool _canPlay;

    #endregion

    #region Battle static method parameters??

    public UIAlert showMsgBox;

    #endregion

    #region Guild Boss battle system

    public GameObject prefabDamageLabel;
    public GameObject prefabPassivefEffect;

    public GameObject prefabBuffTextAttackup;		// 						/// <summary>
                                                    /// The prefab buff text. That show when attackup. 						/// </summary> 						/// <remarks> 												/// 攻擊力上升時顯示的 屬性效果 訊息。 					/// </remarks>
    public GameObject prefabBuffTextDamagedown;		//                                                  /// <summary> 						/// The prefab buff text that show when damagedown. ///</summary> /// <remarks> 							/// 受到傷害下降時顯示的 屬性效果 訊息。 						/// </remarks>
    public GameObject prefabBuffTextBurning;		// 						/// <summary>
                                                    /// The prefab buff text that show when get burning effects. 						/// </summary> 						/// <remarks> 						/// 受到燃燒影響時顯示的 屬性效果 訊息。 						/// </remarks>
    public GameObject prefabBuffTextRecovering;     // 						/// <summary>
                                                    /// The prefab buff text that show when recovering. 						/// </summary> 						/// <remarks> 						/// 恢復中時顯示的 屬性效果 訊息。 						/// </remarks>
    public GameObject prefabBuffTextPoisoning;		// 						/// <summary>
                                                    /// The prefab buff text that show when poisoning. 						/// </summary> 						/// <remarks> 						/// 中毒時顯示的 屬性效果 訊息。 						/// </remarks>

    public bool isGuide;                            // 						/// <summary>
                                                    /// Represents should or not apply tutorial. 						/// </summary> 						/// <remarks> 						/// 標記是不是教學關。 						/// </remarks>
    public bool isBossEntry;                        // 						/// <summary>
                                                    /// The is boss entry. 						/// </summary> 						/// <remarks> 						/// 是否點擊 戰鬥開始。 						/// </remarks>
    public bool _isBossWave;                        // 						/// <summary>
                                                    /// Indicate is boss wave. 						/// </summary> 						/// <remarks>
                                                    /// 標記是不是關主戰。 						/// </remarks>
    public GameObject prefabCoins;
    public GameObject prefabTreasureBox;
    public GameObject prefabWin;
    public GameObject prefabLose;
    public GameObject prefabResultPage;
    public GameObject prefabBattleTransition;
    public GameObject prefabTapEffect;
    public GameObject prefabStoryPageRootPanel;
    public GameObject prefabGrimReaper;
    public GameObject prefabCutScene;
    public DeathMatchResultPage prefabDeathMatchResultPage;

    protected bool couldskip = false;

    public bool IsGenPVPResult;

    public bool waitRoundEndPassToServer;
    public bool waitBattleEndPassToServer;

    #endregion

    public bool playingSkill = false;
    public bool waitDMGBuff = false;
    #region pet holder panel
    public UIGrid _playerPetsGrid;
    public GameObject _petIconPrefab;
    #endregion pet holder panel
    #endregion

    #region Protected Fields
    protected bool pauseQuit = false;
    #region Battle core parameters
    protected bool alreadyInitBattle;
    protected bool isBattleStarted = false;
    #endregion

    protected Coroutine coAttack = null;
    protected bool waitAttackNormal = false;
    protected bool waitAttackSkill = false;
    #endregion

    #region Pet godskill
    public Pet godSkill = null;

    public bool godAttack = false;
    public bool godCutScene = false;
    #endregion

    #region Private Fields
    private GameObject healPrefab = null;
    private bool reviving;
    private SkillConditionUnit currentSkillCondition;
    #endregion

    #region Testing Profile
    public bool debugKill = false;
    bool checkAllEnemyDead = false;
    bool allEnemyDead = false;
    public bool showAlertDisconnect = false;

    public bool deathMatchEndStarted = false;
    #endregion

    #region Battle process block reassigned
    private Coroutine coReassignTiles;
    #endregion

    #region Drop Down Settings
    protected float lastDropFinish = 0f;

    protected bool refillingBlocks = false;
    protected float refillTime = 0f;

    protected Coroutine coNextWave;

    private bool skipCutScene;
    #endregion

    #region Document Order #2 Text on Enemy's HP
    public GameObject prefabMiniDamage;
    #endregion

    #region Blocks

    protected Coroutine coSwapSim;
    public bool blockReloadedOnce;

    #endregion
    #endregion
    #region Private Methods

    #region Battle Core
    /// <summary>
    /// Lazily yields the active block-destroy triggers, walking the list from the last entry to the
    /// first. A trigger is dropped when any target of its source lists it in its replaceBuff, so a
    /// replacement buff hides the one it replaces. A trigger that is valid and has no source is
    /// yielded right away without the replacement check.
    /// </summary>
    protected IEnumerable<BlockDestroyTrigger> GetAllBlockDestroyBuffs()
    {
        for (int i = blockDestroyActives.Count - 1; i >= 0; i--)
        {
            BlockDestroyTrigger bdt = blockDestroyActives[i];
            // Source-less triggers must leave here, because the replacement check below reads
            // bdt.source._targets.
            if(bdt.isValid && bdt.source == null)
            {
                yield return bdt;
                continue;
            }
            bool replaced = false;
            // Stops at the first target that lists this trigger as replaced; later targets are not
            // checked.
            foreach(BlockDestroyTrigger r in bdt.source._targets)
            {
                if(r.replaceBuff != null)
                {
                    if(r.replaceBuff.Contains(bdt))
                    {
                        replaced = true;
                        break;
                    }
                }
            }
            if(replaced)
            {
                continue;
            }

            yield return bdt;
        }
    }
    #endregion

    #region Battle core Move Parameters

    /// <summary>
    /// Returns the base move limit stored on the mode plus the extra moves from every Status_Move
    /// buff on every pet returned by GetTeam. For example, a base of 20 with two buffs giving +2
    /// and +3 returns 25. Buffs can lower the limit if GetExtraMove returns a negative value.
    /// </summary>
    public int MoveGetLimit(bool withBuff = true) {
        int r = (int)Mode.moveLimit;

        foreach(Pet p in GetTeam()) {
            List<GameEngine_Pet.Skill.Status_Move> lm = p.GetAllBuffs<GameEngine_Pet.Skill.Status_Move>();
            foreach(GameEngine_Pet.Skill.Status_Move m in lm) {
                // Buff totals are summed in plain int arithmetic; the stored base limit itself is
                // never changed here.
                r = r + m.GetExtraMove();
            }
        }

        return r;
    }
    
    /// <summary>
    /// Sets the base limit, not the buffed one. Unless couldOver is set, a remaining count above
    /// the new base is cut down to it: with 15 moves left, setting the limit to 10 leaves 10.
    /// </summary>
    public void MoveSetLimit(int step, bool couldOver = false) {
        Mode.moveLimit.Value = step;
        // The comparison uses the raw step, not MoveGetLimit, so buff bonuses do not protect
        // remaining moves from being cut.
        if (step < MoveGetRemain() && !couldOver)
            MoveSetRemain(step, false);
    }

    public int MoveGetRemain() {
        return (int)Mode.moveRemain;
    }

    /// <summary>
    /// Refills remaining moves to the buffed limit and starts a new round count. Without force, a
    /// remaining count already at or above the limit stays as it is, so bonus moves granted with
    /// couldOver survive. With force, the count is set to the limit even if that lowers it.
    /// </summary>
    public void MoveReset(bool force = false) {
        int limit = MoveGetLimit();
        if((int)Mode.moveRemain < limit || force) {
            Mode.moveRemain.Value = limit;
        }
        // Only the per-round counter resets; moveTotal keeps counting across resets so
        // MoveGetCount(true) reports the whole battle.
        Mode.moveRound.Value = 0;
    }

    /// <summary>
    /// Spends step moves and returns the new remaining count. Any positive step counts as one
    /// action for the round and total counters, whatever its size: with 5 left, MoveUsed(2) adds
    /// one to each counter and leaves 3. Zero or negative steps leave the counters alone. A
    /// negative step gives moves back, capped at the buffed limit by MoveSetRemain.
    /// </summary>
    public int MoveUsed(int step = 1) {
        if(step > 0) {
            Mode.moveRound.Value++;
            Mode.moveTotal.Value = Mode.moveTotal + 1;
        }
        // Goes through MoveSetRemain so the label, the clamping and the change animation all run
        // here too.
        return MoveSetRemain(MoveGetRemain() - step);
    }

    /// <summary>
    /// Writes the remaining move count, updates the label and returns the value actually stored.
    /// Negative requests become 0. An increase is capped at the buffed limit unless couldOver is
    /// set; a decrease is never capped. With 3 left and a limit of 10, a request of 12 stores 10,
    /// or 12 when couldOver is true.
    /// </summary>
    public int MoveSetRemain(int step, bool couldOver = false) {
        var oldRemain = MoveGetRemain();
        if(step < 0) {
            step = 0;
        }
        // Only increases are capped, so taking moves away never snaps the count up to the limit.
        if (!couldOver && step > oldRemain) {
            step = Mathf.Min(step, MoveGetLimit());
        }
        Mode.moveRemain.Value = step;
        _moveCountLabel.text = step.ToString();
        if(step <= 0) {
            _moveCountLabel.text = "0";
        }
        if(step != oldRemain && step >= 0) {
            // A TextUpdater component is added for every real change and is given the old and new
            // values for the label; unchanged values add no component.
            var ut = this.gameObject.AddComponent<TextUpdater>();
            ut.Set(_moveCountLabel, oldRemain, step);
        }
        return step;
    }

    /// <summary>
    /// Returns the actions taken this round by default, or the count for the whole battle when
    /// getTotal is true; both are advanced only by MoveUsed with a positive step.
    /// </summary>
    public int MoveGetCount(bool getTotal = false) {
        if(getTotal)
            return (int)Mode.moveTotal;
        return (int)Mode.moveRound;
    }

    #endregion

    #region GameStart UI Setup

    /// <summary>
    /// Each battle-type property returns false while _currentBattle is null, so they can be read
    /// before a battle is loaded.
    /// </summary>
    public bool IsNormalBattle {
        get {
            return _currentBattle != null && _currentBattle.IsNormalBattle;
        }
    }

    public bool IsCoopBattle {
        get {
            return _currentBattle != null && _currentBattle.IsCoopBattle;
        }
    }

    public bool IsPVPBattle {
        get {
            return _currentBattle != null && _currentBattle.IsPVPBattle;
        }
    }

    public bool IsPVPTower {
        get {
            return _currentBattle != null && _currentBattle.IsPVPTower;
        }
    }

    public bool IsDeathMatch {
        get {
            return _currentBattle != null && _currentBattle.IsDeathMatch;
        }
    }


    /// <summary>
    /// Checks IsPVPBattle first, so Meta is only read when a battle exists and it is a PvP battle.
    /// </summary>
    public bool IsPVPReplay {
        get {
            return IsPVPBattle && _currentBattle.Meta.IsReplay;
        }
    }

    /// <summary>
    /// A replay already requires IsPVPBattle, so this is true exactly when IsPVPBattle is.
    /// </summary>
    public bool IsPVP {
        get {
            return IsPVPBattle || IsPVPReplay;
        }
    }

    public bool IsGuildBoss {
        get {
            return _currentBattle != null && _currentBattle.IsGuildBoss;
        }
    }

    public bool IsSubspaceBoss {
        get {
            return _currentBattle != null && _currentBattle.IsSubspaceBoss;
        }
    }

    public bool IsSubspaceStage {
        get {
            return _currentBattle != null && _currentBattle.IsSubspaceStage;
        }
    }

    #endregion

    protected SocketIO.SocketIOComponent _socket {
        get {
            return null;
        }
    }

    protected bool IsSocketDisconnected {
        get {
            return _socket == null || _socket.IsConnected == false;
        }
    }
    /// <summary>
    /// Undoes what Awake set up: it unloads the battle assets and removes the log handler from the
    /// static Application event, which would otherwise keep calling this destroyed component.
    /// </summary>
    protected void OnDestroy() {
        unloadCaches();
        Application.logMessageReceived -= HandleException;
    }

    /// <summary>
    /// Returns true only when the state actually changes. OnPauseTapped relies on this, so a second
    /// pause tap while already paused does nothing.
    /// </summary>
    internal virtual bool changeGameState(GameState state) {
        if(_gameState != state) {
            _gameState = state;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unloads the everything about battle. 
    /// </summary>
    /// <remarks>
    /// 卸載所有戰鬥相關物件。
    /// </remarks>
    protected void unloadCaches() {
        // Background, god, pet and unused assets are kept when IsGenPVPResult is set;
        // UnloadBackground makes the same check.
        if(!IsGenPVPResult) {
            UnloadBackground();
            AssetsManager.UnloadGods();
            AssetsManager.UnloadPets();
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Reverses OnPauseTapped: it restores the PvP time scale, wakes the three paused panels and,
    /// outside coop play, restores the saved game state and play flag and shows the available
    /// blocks again.
    /// </summary>
    protected virtual void onPauseResume() {
        if(IsPVP && !m_IsQuickPVPMode)
        {
            Time.timeScale = _current_game_speed;
        }

        pauseAllChildrenOnGameObject(_PetHoldPanel, false);
        pauseAllChildrenOnGameObject(_panel, false);
        pauseAllChildrenOnGameObject(_drawAfter, false);

        // In coop play the state is not restored here unless the battle has switched to single
        // play, so a coop pause does not overwrite turn state managed elsewhere.
        if(!IsCoopBattle || switchToSingle) {
            changeGameState(_beforePauseGameState);
            _canPlay = _beforePauseCanPlay;
            displayAvailableBlocks();
        }
        
    }

    protected virtual bool NeedDisablePause() {
        return false;
    }

    /// <summary>
    /// Opens the pause page only after a chain of guards; any guard that matches returns without
    /// changing state. Outside PvP, the first tap closes a shown game explanation instead of
    /// pausing.
    /// </summary>
    public void OnPauseTapped() {
        if(StoryPlayer.isShow) {
            return;
        }

        // PvP battles skip the CanPauseGame check, so they can be paused in game states where
        // other battles cannot.
        if(!IsPVPBattle && !CoreGameHelper.CanPauseGame(_gameState))
            return;

        if(isBossEntry)
            return;

        if(IsCoopBattle && (coopWaitSkill)) {
            return;
        }
        if(IsCoopBattle && destroyWaiting)
            return;
        if(isRevive)
            return;
        if(NeedDisablePause())
            return;

        if(!IsPVPBattle && modeLinkGame.gameExplain != null) {
            modeLinkGame.HideGameExplain();
            return;
        }

        if(IsPVPBattle) {
            if(_gameEnd) {
                return;
            }
        }

        // The current state is copied before changeGameState, because that call overwrites
        // _gameState with GAME_PAUSED and onPauseResume needs the state from before.
        GameState state = _gameState;
        // Saving the state and freezing the panels happen only when the pause page exists and the
        // state actually changed to paused.
        if(_pausePageObj != null && changeGameState(GameState.GAME_PAUSED)) {
            var pause = _pausePageObj.GetComponent<PausePage>();
            pause.Show(this, _currentBattle);

            _beforePauseGameState = state;
            _beforePauseCanPlay = _canPlay;
            _canPlay = false;

            pauseAllChildrenOnGameObject(_PetHoldPanel, true);
            pauseAllChildrenOnGameObject(_panel, true);
            pauseAllChildrenOnGameObject(_drawAfter, true);

            // PvP outside quick mode freezes time completely while paused, and onPauseResume restores it.
            if(IsPVP && !m_IsQuickPVPMode) {
                Time.timeScale = 0;
            }
        }
    }

    protected void onPlayerQuit() {
        ManualQuit();
    }

    /// <summary>
    /// Ends the battle at the player's request and picks the exit by battle type. Death match goes
    /// back to the main scene, or resumes when no challenge result exists yet. Subspace boss and
    /// replays show the result page. Verified PvP settles from the server result, and all other
    /// battles run GameOver with the pause-quit reason.
    /// </summary>
    protected void ManualQuit(bool couldReborn = false) {
        // Any PvP slow-down or pause freeze is undone first, so the exit screens and timers below
        // run at normal speed.
        if(IsPVP && Time.timeScale != 1f && !m_IsQuickPVPMode)
        {
            Time.timeScale = 1f;
        }
        pauseQuit = true;

        pauseAllChildrenOnGameObject(_PetHoldPanel, false);
        pauseAllChildrenOnGameObject(_panel, false);
        pauseAllChildrenOnGameObject(_drawAfter, false);

        // Death match never reaches GameOver from here; every path below returns.
        if (IsDeathMatch)
        {
            DeathMatchGameInfo sm = _currentBattle.deathMatchInfo;
            if(IsPVPReplay)
            {
                SetupRestorePageID();
                Utility.showHalfLoadingIndicatorNow(withFairy: false);
                // Waits 1.5 seconds behind a loading indicator before leaving the scene;
                // AddTo(this) disposes the timer if this component is destroyed first.
                Observable.Timer(System.TimeSpan.FromSeconds(1.5))
                .Subscribe(x => {
                    Utility.hideHalfLoadingIndicator();
                    initMainSceneAndUnloadCaches();
                }).AddTo(this);
                return;
            }

            // With no challenge result recorded, quitting only resumes the match instead of
            // leaving it.
            if(sm.challengeResult.Count < 1)
            {
                onPauseResume();
                return;
            } 
            else
            {
                SetupRestorePageID();
                Utility.showHalfLoadingIndicatorNow(withFairy: false);
                Observable.Timer(System.TimeSpan.FromSeconds(1.5))
                .Subscribe(x => {
                    Utility.hideHalfLoadingIndicator();
                    initMainSceneAndUnloadCaches();
                }).AddTo(this);
                return;
            }
        }
        // IsSubspaceBoss is checked before the replay test, so a subspace boss battle always goes
        // to the result page.
        if(IsSubspaceBoss) {
            StartCoroutine(showResultPageAfterDelay(null, null));
        } 
        else if(!IsPVPReplay) {
            // With PvP verification on, a PvP battle's outcome comes from the server's end result. It
            // counts as a win only when the new score is above the previous elo score. Missing or
            // unparsable fields leave success false, which is treated as a loss.
            if(ServerSettingManager.Instance.usePVPVerify && IsPVPBattle && !IsPVPTower) {
                if(_currentBattle.Meta.battleEndResult != null) {
                    var data = SimpleJSON.JSON.Parse(_currentBattle.Meta.battleEndResult.ToString());
                    float my_new_score = 0f;
                    bool success = false;
                    try {
                        my_new_score = data["my_new_score"].AsFloat;
                        float my_pvp_elo_score = data["my_pvp_detail"]["elo_score"].AsFloat;

                        success = (my_new_score - my_pvp_elo_score) > 0;
                    } catch {

                    }

                    if(success) {
                        afterBattleWin(data);
                    } else {
                        afterGameLost(data);
                    }
                } else {
                    StartCoroutine(showResultPageAfterDelay(null, null));
                }
            } else {
                // Records whether this quit gives up a PvP battle before GameOver runs.
                _forfeitPvP = IsPVPBattle;
                StartCoroutine(GameOver(SocketReason.PauseQuit, couldReborn, false));
            }
        }
        else {            
            // A replay stops its running attack coroutine before the result page so attacks do not
            // keep playing behind it.
            if(coAttack != null) {
                StopCoroutine(coAttack);
                coAttack = null;
            }
            StartCoroutine(showResultPageAfterDelay(null, null));
        }

    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    /// <remarks>
    /// 在物件配置初期被呼叫的函式。
    /// </remarks>
    protected void Awake() {
        // On tablets the UI root is scaled to fit the screen height instead of the width.
        if(Utility.isIpadOrTablet()) {
            var root = GameObject.Find("UI Root");
            var uiRoot = root.GetComponent<UIRoot>();
            uiRoot.fitWidth = false;
            uiRoot.fitHeight = true;
        }
        _healingPoint.Value = 0;
        // The balancer gets a back reference to this component and the same random table the core
        // uses.
        if(blockBalancer != null) {
            blockBalancer.core = this;
            blockBalancer.rand = _arcR;
        }
        // Paired with the removal in OnDestroy; without it this component would stay subscribed to
        // the global log event.
        Application.logMessageReceived += HandleException;
    }

    /// <summary>
    /// Picks currentMode from the battle type. Coop is tested first, then death match, PvP tower
    /// and PvP, so a battle flagged as more than one type takes the earliest match. Battle ids 990
    /// to 993 use the tutorial mode found under the Mode object, and any other id uses the normal
    /// mode.
    /// </summary>
    protected virtual void SetGameMode() {
        string battleId = _currentBattle.BattleId;

        if(_currentBattle.IsCoopBattle)
        {
            currentMode = modeLinkGame = modeCoop;
        }
        else if(_currentBattle.IsDeathMatch)
        {
            currentMode = modeDeathMatch;
        }
        else if(_currentBattle.IsPVPTower)
        {
            currentMode = modePVPTower;
        }
        else if(_currentBattle.IsPVPBattle)
        {
            currentMode = modePVP;
        }
        else if(battleId.Equals("990") || battleId.Equals("991") || battleId.Equals("992") || battleId.Equals("993"))
        {
            // The tutorial mode is looked up at run time on each call rather than taken from
            // modeTutorialGuide, and the result is stored in all three fields.
            currentMode = modeLinkGame = modeTutorialGuide = transform.FindHiddenComponent<BattleMode_Guide>("Mode", "Mode - Tutorial", battleId);
        }
        else 
        {
            currentMode = modeLinkGame = modeNormal;
        }
    }
    /// <summary>
    /// Splits the damage dealt into two percentages that always add up to 100. The player share is
    /// floored and the enemy gets the remainder: 300 player and 100 enemy damage give 75 and 25,
    /// and 2 and 1 give 66 and 34.
    /// </summary>
    private void UpdateDamageDealPercent()
    {
        int totalDmg = playerDamageDeal.Value + enemyDamageDeal.Value;
        // With no damage yet, both sides show 0 and the division by a zero total is skipped.
        if(totalDmg > 0) 
        {
            int ply = Mathf.FloorToInt((100 * playerDamageDeal.Value) / (float)totalDmg);
            int eny = 100 - ply;
            if(UI_playerDamageDeal != null) {
                UI_playerDamageDeal.SetPercent(ply);
            }
            if(UI_enemyDamageDeal != null) {
                UI_enemyDamageDeal.SetPercent(eny, true);
            }
        } 
        else 
        {
            if(UI_playerDamageDeal != null) {
                UI_playerDamageDeal.SetPercent(0);
            }
            if(UI_enemyDamageDeal != null) {
                UI_enemyDamageDeal.SetPercent(0, true);
            }
        }
    }

    /// <summary>
    /// Loads the field background texture into the front renderer. PvP uses the PvP background;
    /// other battles use the one for the given id. If that texture cannot be created, the method
    /// tries numbered backgrounds from 0 to 19 and keeps the first that loads, and the three field
    /// renderers are turned on.
    /// </summary>
    protected internal void LoadBackground(string id) {
        var field = _top_field.GetComponent<Field>();
        // Moves the whole field hierarchy to the Pets layer before drawing.
        NGUITools.SetChildLayer(field.transform, LayerMask.NameToLayer("Pets"));
        Texture2D text = null;

        if(IsPVP) {
            text = AssetsManager.CreateTextureFromDocumentPath(
                string.Format("/battle/bg/Main_PVP.png", id),
                TextureWrapMode.Clamp,
                FilterMode.Bilinear,
                4);

        } else {
            text = AssetsManager.CreateTextureFromDocumentPath(
                string.Format("/battle/bg/Main_{0}.png", id),
                TextureWrapMode.Clamp,
                FilterMode.Bilinear,
                4);
        }

        // The fallback search runs only while text is still null, so a loaded background needs no
        // further tries.
        for(int i = 0; i < 20; i++) {
            if(text == null) {
                text = AssetsManager.CreateTextureFromDocumentPath(
                    string.Format("/battle/bg/Main_{0}.png", i),
                    TextureWrapMode.Clamp,
                    FilterMode.Bilinear,
                    4);
            }
            if(text != null) {
                break;
            }
        }
        if(text != null) {
            // Repeat wrapping is set after loading; the texture is first created with clamp
            // wrapping.
            text.wrapMode = TextureWrapMode.Repeat;
        }
        // The texture is assigned even when all tries failed, which leaves the front material with
        // no texture.
        field._frontRenderer.sharedMaterial.mainTexture = text;
        field._middleRenderer.enabled = field._backRenderer.enabled
            = field._frontRenderer.enabled = true;

        ChapterMap_UserGuide.RemoveBlackTutorialMask();
    }

    /// <summary>
    /// Destroys the runtime textures on the front and middle renderers and clears all three field
    /// materials. Any exception is swallowed, so teardown in unloadCaches goes on even when the
    /// field or its renderers are already gone.
    /// </summary>
    protected internal void UnloadBackground() {
        try {
            if(IsGenPVPResult)
                return;
            var field = _top_field.GetComponent<Field>();
            // Only textures that exist are destroyed; the back renderer's texture is cleared but
            // not destroyed.
            if(field._frontRenderer.sharedMaterial.mainTexture != null) {
                Destroy(field._frontRenderer.sharedMaterial.mainTexture);
            }
            if(field._middleRenderer.sharedMaterial.mainTexture != null) {
                Destroy(field._middleRenderer.sharedMaterial.mainTexture);
            }
            field._frontRenderer.sharedMaterial.mainTexture = null;
            field._middleRenderer.sharedMaterial.mainTexture = null;
            field._backRenderer.sharedMaterial.mainTexture = null;
        } catch {
        }
    }
    #endregion
}
