using System;
using System.Collections.Generic;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using GameEngine_Battle;
using GameEngine_Pet;
using Newtonsoft.Json.Linq;

using System.Linq;
using UniRx;


/// <summary>
/// Instance members live on the one object returned by RunningGame, and the static methods reach
/// that same object through RunningGame, so ResetRunningGame or ReloginUser drop every instance
/// field at once while the static fields declared here keep their values.
/// </summary>
public class MainGameController {
    
    
    /// <summary>
    /// Backing field of RunningGame; when null, the next RunningGame access builds a fresh
    /// controller and runs init. ReloginUser sets it to null on purpose so the next access starts
    /// from clean state.
    /// </summary>
    private static MainGameController myMainGameController = null;

    /// <summary>
    /// Written by SwitchToLevelAsyncly before the asynchronous load begins, so during a load it
    /// names the requested scene rather than the one currently on screen.
    /// </summary>
    public static GameSceneLevel CurrentScene = GameSceneLevel.Game_Login;
    public static bool shouldAPI_LoginComplete = false;
    /// <summary>
    /// Re-entry guard for initMainGameScene: set true when initialisation starts and cleared by
    /// getInitSetting's success or failure handler, or by the failure handler of a setting request,
    /// so a repeated call made in between returns at once.
    /// </summary>
    public static bool _isInitingMainGameScene = false;

    /// <summary>
    /// Set true by the failure handlers of the init and setting requests together with the code and
    /// message below; nothing in this class sets it back to false, so callers that poll it must
    /// clear it themselves.
    /// </summary>
    public static bool apiIsFail = false;
    public static APIErrorCode apiErrorCode;
    public static string apiErrorMessage = string.Empty;

    /// <summary>
    /// True from the moment initBattleScene passes its battle check until an error path clears it
    /// or GoBattle clears it one second after switching scenes.
    /// </summary>
    public static bool enterBattle = false;

    public static SimpleJSON.JSONNode postBattleStory;

    /// <summary>
    /// Shared by every controller instance because it is static; GetUserGlyphData uses it to
    /// refresh the glyphs the player owns.
    /// </summary>
    public static GlyphService glyphService = new GlyphService();

    public bool m_HasNewMail = true;

    /// <summary>
    /// Created anew by init, so each controller instance from RunningGame or ResetRunningGame has
    /// its own pool manager.
    /// </summary>
    public ObjectPoolManager m_PoolManager;

    /// <summary>
    /// Created on first use by the QuestManager property rather than in init.
    /// </summary>
    ManagerQuest m_MQuest;

    /// <summary>
    /// Keeps initMainGameScene's changeSceneAfterApi argument across the asynchronous chain of
    /// setting requests until getInitSetting's success handler decides whether to call
    /// NextMenuScene.
    /// </summary>
    private static bool _changeSceneAfterAPI = false;



    //Navigation Bar
    public PagesManager pageManager;




    /// <summary>
    /// RunningGame fills this with a PetInspector whenever it finds it null, so readers of
    /// RunningGame never see it unset.
    /// </summary>
    public PromptInspector petInspector;
    /// <summary>
    /// RunningGame fills this with a GodInspector whenever it finds it null, in the same way as
    /// petInspector.
    /// </summary>
    public PromptInspector godInspector;

    public UILabel debugLabel;
    /// <summary>
    /// Replaced with an empty list by init; printLog joins its entries for tracing.
    /// </summary>
    public List<string> debugLog;

    /// <summary>
    /// Replaced by init with a PlayerData built from null whose meta is then reset; the login and
    /// init requests fill it later.
    /// </summary>
    public PlayerData playerInfo;
    public GuildData playerGuildData;

    /// <summary>
    /// Null until the UpdatePlayerChapterRewardStatus response arrives, after which it holds the
    /// claimed reward entries as integers.
    /// </summary>
    public List<int> claimChapterRewardStatus;

    public bool quick_test_mode;


    #region Event Shop
    public const string CommonEventShopId = "0";
    /// <summary>
    /// Replaced wholesale by GetUserEventShopDataCallback each time the user's event shop data is
    /// fetched.
    /// </summary>
    public UserEventShopData userEventShopData = new UserEventShopData();
    #endregion




    /// <summary>
    /// Filled by GetPlayerLastPvpData; the server's score is a double and is truncated to an int
    /// when stored.
    /// </summary>
    public int pvpLastSeasonScore = 0;
    public int pvpLastSeasonRank= 0;

    public string LoginedCookiesStr;
    /// <summary>
    /// RestorePageActionEnd resets its PageId to None and its Info to null once the restore
    /// finishes.
    /// </summary>
    public RestorePageAction RestorePageAction;

    //Entiy resource settings
    public SimpleJSON.JSONNode SkillSetting;
    public Dictionary<string, SimpleJSON.JSONNode> ChaptersData = new Dictionary<string, SimpleJSON.JSONNode>();

    /// <summary>
    /// init appends six fixed values in order; readers index this list by position, so the order of
    /// those Add calls matters.
    /// </summary>
    public List<int> DroppingProbs = new List<int>();

    /// <summary>
    /// Recomputed from playerInfo by getInitSetting's success handler and by GetUserMeta, so it
    /// reflects the player state at the latest of those calls.
    /// </summary>
    public Dictionary<GameSystemBlocker.BlockedSystemType, BlockSysGuide> dict_blockSysGuide;
    public Dictionary<GameSystemBlocker.BlockedSystemType, BlockSysGuide> dict_oriBlockSysGuide;
    #region Battle Page Info
    /// <summary>
    /// Cache of battle lists keyed by stage id; GetStageBattleList refills entries when they look
    /// stale and evicts one when it holds more than five stages.
    /// </summary>
    public Dictionary<string, List<BattleObject>> dict_StageBattleList = new Dictionary<string, List<BattleObject>>();

    /// <summary>
    /// Rebuilt by GetBattleBannerSetting only when the response carries a banner node; otherwise
    /// the previous list is kept.
    /// </summary>
    public List<BattleBannerSetting> battleBannerSettingList;
    #endregion

    #region Map/Explore Info

    /// <summary>
    /// Group id string, then difficulty, then chapter. GetLastStageData stores the normal
    /// difficulty of one group here, InitChapterData resets it, and FindChapter, FindStage and
    /// FindNextStage search through it.
    /// </summary>
    public Dictionary<string, Dictionary<ChapterDifficulty, ChapterData>> dict_MapGroup = new Dictionary<string, Dictionary<ChapterDifficulty, ChapterData>>();
    /// <summary>
    /// Same shape as dict_MapGroup; FindStageByChapter searches it.
    /// </summary>
    public Dictionary<string, Dictionary<ChapterDifficulty, ChapterData>> dict_Chapter = new Dictionary<string, Dictionary<ChapterDifficulty, ChapterData>>();
    /// <summary>
    /// Updated by GetPlayerExploreData only when the response includes guaranteed_count, so the old
    /// value survives a response without it.
    /// </summary>
    public int exploreGuaranteedCount = 0;
    /// <summary>
    /// GetBattleParams sends this team's pets when the battle is an explore battle, so it must be
    /// set before such a battle starts.
    /// </summary>
    public PlayerBattleTeam exploreTeam = null;
    public DailyQuestActivityData dailyQuestActivityData;
    #endregion

    #region GUILD RAID Info
    public Dictionary<string, int> userGuildRaidMissionDict = new Dictionary<string, int>();

    /// <summary>
    /// Replaced with a new dictionary on every successful GetPlayerExploreData response.
    /// </summary>
    public Dictionary<string, ExploreQuestData> dict_PlayerExploreQuest = new Dictionary<string, ExploreQuestData>();

    #endregion
    #region MALL INFO

    /// <summary>
    /// Holds the user_package_growth_record node from GetUserPackageGrowthRecord's response as is.
    /// </summary>
    public SimpleJSON.JSONNode userPackageGrowthRecord;

    /// <summary>
    /// The daily, normal, weekly and monthly records are cleared and refilled by
    /// ReadPackagePurchaseRecords from the matching node of the package record response.
    /// </summary>
    public Dictionary<string, PurchasedPackage> packageDaily = new Dictionary<string, PurchasedPackage>();
    public Dictionary<string, PurchasedPackage> packageNormal = new Dictionary<string, PurchasedPackage>();
    public Dictionary<string, PurchasedPackage> packageWeekly = new Dictionary<string, PurchasedPackage>();
    public Dictionary<string, PurchasedPackage> packageMonthly = new Dictionary<string, PurchasedPackage>();
    /// <summary>
    /// Cleared and refilled by GetUserPeriodPackageRecordCallBack, which stores only purchase
    /// counts here.
    /// </summary>
    public Dictionary<string, PurchasedPackage> packagePeriod = new Dictionary<string, PurchasedPackage>();

    #region Event
    /// <summary>
    /// The four ids below select the active entry of the matching dictionary; each is set by its
    /// Update...EventID method and read by the current... properties.
    /// </summary>
    public string topupEventId;
    public string spendingEventId;
    public string singleConsumerEventId;
    public string collectAndExchangeItemEventId;

    /// <summary>
    /// Each of these dictionaries is replaced with an empty one at the start of its
    /// Get...EventRecord call, before the request answers, so it reads as empty while the fetch is
    /// in flight.
    /// </summary>
    public Dictionary<string, WelfareEventData> userTopupEventDictionary = new Dictionary<string, WelfareEventData>();
    public Dictionary<string, WelfareEventData> userSpendingEventDictionary = new Dictionary<string, WelfareEventData>();
    public Dictionary<string, WelfareEventData> userSingleConsumerEventDictionary = new Dictionary<string, WelfareEventData>();
    public Dictionary<string, WelfareEventData> userCollectAndExchangeItemEventDictionary = new Dictionary<string, WelfareEventData>();
    #endregion
    #endregion

    public bool gameplayBackToMenu;
    /// <summary>
    /// Replaced wholesale by GetUserSubscriptionRecordCallBack, keyed by the record's JSON key.
    /// </summary>
    public Dictionary<string, SubscribeRecord> subscribeRecord = new Dictionary<string, SubscribeRecord>();
    /// <summary>
    /// Returns the shared controller, creating it and running init on first use; every access also
    /// rebuilds the page manager and inspectors when they are missing. Because Unity's == treats a
    /// destroyed component as null, a PagesManager lost with its scene is rebuilt on the next
    /// access.
    /// </summary>
    public static MainGameController RunningGame
    {
        get
        {
            if (myMainGameController == null)
            {

                myMainGameController = new MainGameController();
                myMainGameController.init();

            }
            //All of the UI lives under the UI Root
            if (myMainGameController.pageManager == null)
            {
                // Loads the PagesManager prefab from Resources and makes a new copy each time this
                // branch runs.
                GameObject page_manager = GameObject.Instantiate(Resources.Load("Prefabs/Pages UI/Navigation/PagesManager")) as GameObject;
                // Unity appends "(Clone)" to instantiated copies; renaming restores the plain
                // name.
                page_manager.name = "PagesManager";
                // The new manager is put under the UI camera when that object exists; otherwise it
                // stays at the scene root.
                GameObject camera = GameObject.Find("/UI Root/Camera");
                if (camera != null)
                {
                    page_manager.transform.parent = camera.transform;
                }

                // Setting transform.parent keeps the world position, so the local scale and
                // position are reset afterwards to sit the manager exactly at the camera's origin
                // at unit scale.
                if (page_manager)
                {
                    page_manager.transform.localScale = Vector3.one;
                    page_manager.transform.localPosition = Vector3.zero;
                }

                // If the prefab lacks a PagesManager component this stays null, and the next
                // RunningGame access instantiates the prefab again.
                myMainGameController.pageManager = page_manager.GetComponent<PagesManager>() as PagesManager;
            }


            // The inspectors are plain objects, not components, so they are created with new and
            // survive scene changes unlike pageManager.
            if (myMainGameController.petInspector == null)
            {
                myMainGameController.petInspector = new PetInspector();
            }

            if (myMainGameController.godInspector == null)
            {
                myMainGameController.godInspector = new GodInspector();
            }

            return myMainGameController;

        }
    }

    /// <summary>
    /// Returns the stored topup event when topupEventId is set and found; otherwise a brand-new
    /// empty WelfareEventData on every call, so callers never get null but changes made to the
    /// fallback are lost. For example, if GetUserTopupEventRecord has just replaced the dictionary
    /// with an empty one, an old topupEventId finds nothing and the fallback is returned.
    /// </summary>
    public WelfareEventData currentTopupEvent {
        get {
            if (!string.IsNullOrEmpty (topupEventId) && userTopupEventDictionary.ContainsKey (topupEventId)) {
                return userTopupEventDictionary [topupEventId];
            } else {
                return new WelfareEventData ();
            }
        }
    }

    /// <summary>
    /// Same lookup as currentTopupEvent over the spending event dictionary; a missing or empty
    /// spendingEventId yields a new, unstored WelfareEventData.
    /// </summary>
    public WelfareEventData currentSpendingEvent {
        get {
            if (!string.IsNullOrEmpty (spendingEventId) && userSpendingEventDictionary.ContainsKey (spendingEventId)) {
                return userSpendingEventDictionary [spendingEventId];
            } else {
                return new WelfareEventData ();
            }
        }
    }

    /// <summary>
    /// Same lookup for the single consumer event; UpdateSingleSingleConsumerEventRecord reads
    /// through this, so with no matching id its changes go to a throwaway object.
    /// </summary>
    public WelfareEventData currentSingleConsumerEvent {
        get {
            if (!string.IsNullOrEmpty (singleConsumerEventId) && userSingleConsumerEventDictionary.ContainsKey (singleConsumerEventId)) {
                return userSingleConsumerEventDictionary [singleConsumerEventId];
            } else {
                return new WelfareEventData ();
            }
        }
    }

    /// <summary>
    /// Same lookup for the collect-and-exchange event dictionary, keyed by
    /// collectAndExchangeItemEventId.
    /// </summary>
    public WelfareEventData currentCollectAndExchangeEvent {
        get {
            if (!string.IsNullOrEmpty (collectAndExchangeItemEventId) && userCollectAndExchangeItemEventDictionary.ContainsKey (collectAndExchangeItemEventId)) {
                return userCollectAndExchangeItemEventDictionary [collectAndExchangeItemEventId];
            } else {
                return new WelfareEventData ();
            }
        }
    }

    /// <summary>
    /// Replaces the shared controller with a fresh, initialised one; the page manager and
    /// inspectors are recreated lazily on the next RunningGame access, and static fields such as
    /// the loading flags and error state are left to init and the callers.
    /// </summary>
    public static void ResetRunningGame()
    {
        myMainGameController = new MainGameController();
        myMainGameController.init();
    }

    /// <summary>
    /// Resets per-instance state and the shared loading flags. Because _loadingSettingList is
    /// static, marking seven settings unloaded here means the next initMainGameScene after a reset
    /// reloads all settings instead of going straight to the init request.
    /// </summary>
    protected void init()
    {
        this.playerInfo = new PlayerData(null);
        playerInfo.ResetMeta();
        this.debugLog = new List<string>();

        // The chained assignment sets seven flags to false, adding any key that is not yet in the
        // dictionary; the Glyph flag is not touched here.
        _loadingSettingList[ESetting.Setting_Pet] =
        _loadingSettingList[ESetting.Setting_PetGod] =
        _loadingSettingList[ESetting.Setting_Item] =
        _loadingSettingList[ESetting.Setting_Gacha] =
        _loadingSettingList[ESetting.Setting_Skills] =
        _loadingSettingList[ESetting.Setting_Companion] =
        _loadingSettingList[ESetting.Setting_Event] = false;

        // Six values are appended in this order to the fresh list of the new instance; their
        // positions are what callers read.
        DroppingProbs.Add(24);
        DroppingProbs.Add(24);
        DroppingProbs.Add(24);
        DroppingProbs.Add(24);
        DroppingProbs.Add(0);
        DroppingProbs.Add(2);


        // Falls back to the configured default language when no language has been chosen.
        if (string.IsNullOrEmpty(Config.Language))
        {
            Localization.language = Config.LangDefault;
        }
        else
        {
            Localization.language = Config.Language;
        }

        //初始化管理器
        m_PoolManager = new ObjectPoolManager();

    }

    /// <summary>
    /// Ends a page restore by clearing the shared RunningGame's restore action (which must already
    /// exist) and then closing both the full loading indicator and the scene loading overlay.
    /// </summary>
    public void RestorePageActionEnd()
    {
        RunningGame.RestorePageAction.PageId = RestorePageId.None;
        RunningGame.RestorePageAction.Info = null;
        Utility.hideFullLoadingIndicator();
        SceneLoading.Close();

    }
    
    /// <summary>
    /// Joins every debug entry with a newline after each, including the last, and traces the
    /// result; for entries "a" and "b" the traced text is "a\nb\n", and an empty log traces an
    /// empty string.
    /// </summary>
    public void printLog()
    {
        string allLog = string.Empty;
        foreach (string i in debugLog)
        {
            allLog += (i + "\n");
        }
        Utility.Trace(allLog);
    }

    /// <summary>
    /// Counts the user as logged in only when both the token and the user id are neither null nor
    /// empty; either one missing returns false.
    /// </summary>
    public bool isUserLogined()
    {
        if (this.playerInfo.UserToken == null || this.playerInfo.UserToken == string.Empty || this.playerInfo.UserID == null || this.playerInfo.UserID == string.Empty)
            return false;
        else
            return true;
    }

    #region LOGIN NETWORK


    /// <summary>
    /// Records the target scene first, then creates a new helper GameObject hosting MainGameMono to
    /// run the asynchronous load, since this class is not a component and cannot run coroutines
    /// itself; each call creates another such object.
    /// </summary>
    public void SwitchToLevelAsyncly(GameSceneLevel level)
    {
        CurrentScene = level;
        GameObject go = new GameObject("SwitchToLevelAsyncly");
        MainGameMono ti = go.AddComponent<MainGameMono>();
        ti.SwitchToLevelAsyncly(level);
    }
    public MainSceneController GetMainScene()
    {
        return MainSceneController.Instance;
    }


    /// <summary>
    /// Creates the quest manager on first access and returns the same one afterwards for this
    /// controller instance.
    /// </summary>
    public ManagerQuest QuestManager
    {
        get
        {
            if (this.m_MQuest == null)
            {
                this.m_MQuest = new ManagerQuest();
            }
            return this.m_MQuest;
        }
    }



    /// <summary>
    /// Tears down the session before reloading the login scene: guide text is dismissed, the
    /// requester's queued setting calls and current request are dropped, the singleton is nulled so
    /// the next RunningGame access starts fresh, and the chat socket is destroyed.
    /// SceneManager.LoadScene finishes in a later frame, so the two flags set after it are in place
    /// before the reloaded scene runs.
    /// </summary>
    public static void ReloginUser(bool auto = false)
    {
        GuideDialog.DismissGuideText();
        APIRequester.Instance.apiSettingList = new List<APICallSetting>();
        APIRequester.Instance.currentAPIRequest = null;
        MainGameController.myMainGameController = null;
        ChatSocket.Instance.SelfDestroy();
        UnityEngine.SceneManagement.SceneManager.LoadScene(1);
        DLM.CheckedAssets = false;
        LoginManager.AUTO_LOGIN = auto;
    }

    /// <summary>
    /// Starts building the main scene: fires several record requests, shows the loading overlay,
    /// unloads cached art, then either sends the init request directly or first loads every setting
    /// table; changeSceneAfterApi decides whether NextMenuScene runs when the init request
    /// succeeds.
    /// </summary>
    public static void initMainGameScene(bool changeSceneAfterApi = true)
    {
        // A second call while initialisation is pending returns here; the flag is only cleared by
        // the init or setting response handlers.
        if (_isInitingMainGameScene) return;
        _isInitingMainGameScene = true;

        // Clears any pending battle entry so the main scene does not start in battle mode.
        MainSceneController.goBattle = false;

        // Completed-battle ids are reset to an empty map for this session.
        RunningGame.playerInfo.completeBattleID = new Dictionary<string, bool>();
        // These requests run in the background and their results arrive in any order; none of them
        // gates getInitSetting or the scene change.
        UpdatePlayerChapterRewardStatus();
        GetPlayerLastPvpData();
        GetUserEventShopData();
        CarnivalManager.instance.GetPurchaseRecord();
        GetUserSubscriptionRecord();
        GetUserTopupEventRecord();
        GetUserSpendingEventRecord();
        GetUserSingleConsumerEventRecord();

        //生成main scene
        _changeSceneAfterAPI = changeSceneAfterApi;
        // Shown before the unloads below so the player sees the overlay while art is dropped and
        // settings load.
        SceneLoading.Show();

        // 清掉不用的cache
        AssetsManager.UnloadPets();
        AssetsManager.UnloadGods();
        AssetsManager.UnloadTeamIcon();
        AssetsManager.UnloadBigIcon();
        AssetsManager.UnloadSmallIcon();

        // When every loading flag is already true (settings loaded earlier in this process and not
        // reset), only the init request is sent; otherwise loadAllSettings runs and the last
        // completing setting callback sends it.
        if (allSettingsReady) getInitSetting();
        else loadAllSettings();

        // A local FPS setting of 1 selects 60 frames per second; any other value, or no cached
        // settings at all, selects 30.
        if (Config.CurrentSetting != null && Config.CurrentSetting[ConfigKey.kLocalSettingFPS].AsInt == 1)
            Application.targetFrameRate = 60;
        else
            Application.targetFrameRate = 30;

        RedirectSetting redirectInstance = RedirectSetting.Instance;

        // The purchase settings are fetched alongside and do not gate the init request or the
        // scene change.
        AP_Purchase_Setting.getSettingFromServer();
        getPurchaseGoldSetting();
    }
    /// <summary>
    /// Coroutine that reloads the battle-related setting tables and waits until the pet, pet god,
    /// skill and item flags are true. Because their completion callbacks still check
    /// allSettingsReady, finishing this reload also sends the init request when every other flag is
    /// already true.
    /// </summary>
    public static IEnumerator LoadBattleSetting ()
    {
        // Marks six settings unloaded before their requests are sent, so the wait below cannot
        // pass on stale true flags; the Glyph key is added here if it did not exist yet.
        _loadingSettingList[ESetting.Setting_Pet] =
        _loadingSettingList[ESetting.Setting_PetGod] =
        _loadingSettingList[ESetting.Setting_Item] =
        _loadingSettingList[ESetting.Setting_Skills] =
        _loadingSettingList[ESetting.Setting_Glyph] =
        _loadingSettingList[ESetting.Setting_Companion] = false;
        getPetSettings();
        getPetGodSettings();
        getSkillSettings();
        getItemSettings();
        getGlyphSettings();
        getCompanionSettings();
        // Glyph and companion are requested but not waited on, so the coroutine can finish before
        // those two arrive.
        while (!_loadingSettingList[ESetting.Setting_Pet] || !_loadingSettingList[ESetting.Setting_PetGod]
            || !_loadingSettingList[ESetting.Setting_Skills] || !_loadingSettingList[ESetting.Setting_Item])
        {
            // Polls once a second, so the coroutine ends up to a second after the last awaited
            // flag turns true; a failed request leaves its flag false and the loop keeps waiting.
            yield return new WaitForSeconds(1f);
        }
        Debug.Log ("BattleSetting loaded");
    }
    /// <summary>
    /// Marks every setting unloaded and requests them all. Only the pet, pet god, item, gacha,
    /// skill, companion and pet event requests flip flags; the remaining requests run on their own
    /// and do not gate getInitSetting.
    /// </summary>
    private static void loadAllSettings()
    {
        // Enumerating the enum makes sure every ESetting key exists in the dictionary, including
        // Glyph, which init never adds.
        foreach (ESetting current in Enum.GetValues(typeof(ESetting)).Cast<ESetting>())
        {
            _loadingSettingList[current] = false;
        }
        getPetSettings();
        getPetGodSettings();
        getItemSettings();
        getGachaSettings();
        getSkillSettings();
        getCompanionSettings();
        getPetEventSettings();
        GetWhatSexSetting();
        GetSubspaceSettings();
        GetEventQuestSettings();
        GetEventShopSettings();
        GetGuilldRaidSkillSetting();
        getPurchaseItem();
        GetBattleBannerSetting();
        _loadingSettingList[ESetting.Setting_Glyph] = true; // dosent' need to login glyph settings on login phase
    }

    /// <summary>
    /// Sends the InitGame request with the cached system config version (or "1.0" when none is
    /// cached) and a 60-second timeout, then fills mail, growth, store, profile and blocker data
    /// from the response and fires the follow-up user data requests.
    /// </summary>
    private static void getInitSetting()
    {
        System.Collections.Hashtable hashTable = new System.Collections.Hashtable();
        // The server is told which config version the client holds; with nothing cached the
        // literal "1.0" is sent instead.
        if (Config.CurrentSetting[ConfigKey.kSysConfigVersion] != null)
        {
            hashTable.Add("sver", Config.CurrentSetting[ConfigKey.kSysConfigVersion].Value);
        }
        else
        {
            hashTable.Add("sver", "1.0");
        }

        APIRequest request = new APIRequest(APIPath.InitGame, NetworkHandler.HTTP_METHOD_GET, hashTable);
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode responseJSONNode)
        {
            //Result form response

            PlayerData playerInfo = RunningGame.playerInfo;

            // Clears any helper chosen earlier, so GetBattleParams sends no helper until the
            // player picks one again.
            playerInfo.selectedTeamateData = null;
            // SkillSetting is only replaced when the cached system config contains skill_setting;
            // otherwise the previous value stays.
            if (Config.CurrentSetting[ConfigKey.kSysConfig]["skill_setting"] != null)
                RunningGame.SkillSetting = Config.CurrentSetting[ConfigKey.kSysConfig]["skill_setting"];

            #region 成長計劃
            // Only the first element of growth_data is read; each reward status string is parsed
            // as an unsigned 32-bit value, and uint.Parse throws if the text is not a number.
            if (responseJSONNode["growth_data"] != null)
            {
                if (responseJSONNode["growth_data"][0]["reward_data_1"] != null)
                    playerInfo.allLevelMissionStatus1 = uint.Parse(responseJSONNode["growth_data"][0]["reward_data_1"].Value);
                if (responseJSONNode["growth_data"][0]["reward_data_2"] != null)
                    playerInfo.allLevelMissionStatus2 = uint.Parse(responseJSONNode["growth_data"][0]["reward_data_2"].Value);
            }
            #endregion

            #region 郵件
            // Mail and attachments are cleared together and rebuilt, keeping the two collections
            // in step; attachments are grouped under their mail id, so a mail with id 5 carrying
            // two attachments ends with a two-item list under 5.
            if (responseJSONNode["mail_list"] != null)
            {
                playerInfo.MailList.Clear();
                playerInfo.MailAttachments.Clear();
                foreach (SimpleJSON.JSONNode mailList in responseJSONNode["mail_list"].AsArray)
                {
                    MailData md = new MailData(mailList);
                    playerInfo.MailList.Add(md.MailID, md);

                    if (mailList["attachment_list"] != null)
                    {
                        foreach (SimpleJSON.JSONNode attachItem in mailList["attachment_list"].AsArray)
                        {
                            RewardData rd = new RewardData(attachItem);
                            int mailId = md.MailID;
                            if (!playerInfo.MailAttachments.ContainsKey(mailId))
                                playerInfo.MailAttachments.Add(mailId, new List<RewardData>());
                            playerInfo.MailAttachments[mailId].Add(rd);
                        }
                    }
                }
            }
            #endregion

            #region 商店
            // The secret store's expiry is applied only to a store id that already exists in the
            // store settings; an unknown id is ignored.
            if(responseJSONNode["secret_store_record"] != null)
            {
                string storeId = (string)responseJSONNode["secret_store_record"]["store_id"];
                long expireTime = responseJSONNode["secret_store_record"]["expire_time"].AsLong;

                if (ServerSettingManager.Instance.dict_StoreSetting.ContainsKey(storeId))
                    ServerSettingManager.Instance.dict_StoreSetting[storeId].expireTime = expireTime;
            }
            #endregion


            #region BAN詞系統
            // The prohibited word list is handed over as is, even when the response has no such
            // node.
            Config.BanRule(responseJSONNode["prohibited_wordings"]);
            #endregion
            #region 社交
            playerInfo.SetUserProfile(responseJSONNode["me"]);
            #endregion


            // The guard is cleared before the follow-up requests so initMainGameScene may run
            // again even while they are still pending.
            _isInitingMainGameScene = false;

            // Computed after SetUserProfile so the blocker check sees the profile just loaded from
            // the response.
            RunningGame.dict_blockSysGuide = GameSystemBlocker.checkSystemIsBlock(playerInfo);
            GetUserCompanionList();
            GetUserEventData();
            GetExpeditionData();
            // The scene change happens only when initMainGameScene asked for it; the follow-up
            // requests above are already in flight either way.
            if (_changeSceneAfterAPI)
            {
                MainGameController.NextMenuScene();
            }

        }, delegate(UnityEngine.WWW www, APIError apiError)
        {
            _isInitingMainGameScene = false;

            apiIsFail = true;
            MainGameController.apiErrorCode = apiError.code;
            MainGameController.apiErrorMessage = apiError.message;
        }, null, 60f, false);
        return;
    }

    /// <summary>
    /// Shared fetch for versioned setting tables: sends the cached version under versionKey (or
    /// "1.0" when none is cached). The success handler ignores the response node and only runs
    /// callback, so storing the table happens outside this method; on failure the callback is
    /// skipped, leaving that setting's flag false.
    /// </summary>
    private static void getSetting(string configKey, string versionKey, string apiPath, Action callback = null, bool isBackground = false)
    {
        System.Collections.Hashtable hashTable = new System.Collections.Hashtable();
		if (Config.CurrentSetting[configKey] != null)
			hashTable.Add(versionKey, Config.CurrentSetting[configKey].Value);
		else
			hashTable.Add(versionKey, "1.0");
		var request = new APIRequest(apiPath, NetworkHandler.HTTP_METHOD_GET, hashTable);
        request.isBackground = isBackground;
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode responseJSONNode)
        {
            if (callback != null)
                callback();
        }, delegate(UnityEngine.WWW www, APIError apiError)
        {
            _isInitingMainGameScene = false;
            MainGameController.apiIsFail = true;
            MainGameController.apiErrorCode = apiError.code;
            MainGameController.apiErrorMessage = apiError.message;
        });
    }
    /// <summary>
    /// Requests the pet table; success sets the pet flag through petSettingsLoaded.
    /// </summary>
    private static void getPetSettings()
    {
        string configKey = ConfigKey.kPetSettingVersion;
        string versionKey = "pet_ver";
        string apiPath = APIPath.GetPetSettings;
        getSetting(configKey, versionKey, apiPath, delegate() { petSettingsLoaded (); });
	}

    /// <summary>
    /// Marks the pet table loaded and, when this makes every flag true, sends the init request;
    /// each ...Loaded method below follows this pattern for its own flag.
    /// </summary>
    private static
    void petSettingsLoaded ()
    {
        _loadingSettingList [ESetting.Setting_Pet] = true;
        if (allSettingsReady)
            getInitSetting();
    }
    /// <summary>
    /// Requests the pet god table; success sets its flag through petGodSettingsLoaded.
    /// </summary>
    private static void getPetGodSettings()
    {
        string configKey = ConfigKey.kPetGodSettingVersion;
        string versionKey = "pet_god_ver";
        string apiPath = APIPath.GetPetGodSettings;
        getSetting(configKey, versionKey, apiPath, delegate() { petGodSettingsLoaded (); });
	}

    /// <summary>
    /// Fetches gold purchase options in the background and replaces the whole array, sorted by
    /// ascending id; a failure only traces a message and keeps the previous array. It does not
    /// affect any loading flag.
    /// </summary>
    private static void getPurchaseGoldSetting() {
        var request = new APIRequest (APIPath.GetPurchaseGoldSetting, NetworkHandler.HTTP_METHOD_GET);
        request.isBackground = true;
        APIRequester.Instance.SendAPIRequestWithResponse (request, delegate (SimpleJSON.JSONNode responseJSONNode) {
            var _serverSetting = ServerSettingManager.Instance;
            _serverSetting.purchaseGoldSetting = responseJSONNode ["purchase_gold_setting"].JSONDict.Select (x => new GoldPurchaseSetting (x.Value)).OrderBy (x => x.id).ToArray ();
        }, delegate (UnityEngine.WWW www, APIError apiError) {
            Utility.Trace ("Get Gold Purchase Setting fail!!!!!");
        });
    }
    /// <summary>
    /// Fetches the companion tables with the cached version (or "1.0") and merges each sub-table
    /// into CompanionManager or InfoManagerOf stores. Entries are added or replaced by key and
    /// never removed, so ids the server stops sending stay cached.
    /// </summary>
    private static void getCompanionSettings()
    {
        string configKey = ConfigKey.kCompanionSettingVersion;

        string versionKey = "companion_ver";
        string apiPath = APIPath.GetCompanionSettings;

        System.Collections.Hashtable hashTable = new System.Collections.Hashtable();
        if (Config.CurrentSetting[configKey] != null)
            hashTable.Add(versionKey, Config.CurrentSetting[configKey].Value);
        else
            hashTable.Add(versionKey, "1.0");

        var request = new APIRequest(apiPath, NetworkHandler.HTTP_METHOD_GET, hashTable);
        request.isBackground = true;
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (SimpleJSON.JSONNode node) {
            // The whole parse and the companion flag depend on this node; a successful response
            // without companion_settings leaves the flag false.
            if (node["companion_settings"] != null)
            {
                // Companion entries are overwritten per key, keeping keys the response does not
                // mention.
                var companion_settings = node["companion_settings"]["companion_settings"];
                if (companion_settings != null)
                {
                    foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair in companion_settings.JSONDict)
                    {
                        var appendData = new CompanionSetting (pair.Value);
                        if (CompanionManager.Instance.CompanionSettings.ContainsKey (pair.Key))
                            CompanionManager.Instance.CompanionSettings [pair.Key] = appendData;
                        else
                            CompanionManager.Instance.CompanionSettings.Add (pair.Key, appendData);
                    }
                }
                // For each companion key a new level list is built in the response's order and
                // replaces the previous list as a whole.
                var companion_level_settings = node["companion_settings"]["companion_level_settings"];
                if (companion_level_settings != null)
                {
                    foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair in companion_level_settings.JSONDict)
                    {
                        var levelList = new List<CompanionLevelSetting> ();
                        foreach (KeyValuePair<string, SimpleJSON.JSONNode> level in pair.Value.JSONDict)
                        {
                            var appendData = new CompanionLevelSetting (level.Value);
                            levelList.Add (appendData);
                        }
                        if (CompanionManager.Instance.CompanionLevelSettings.ContainsKey (pair.Key))
                            CompanionManager.Instance.CompanionLevelSettings [pair.Key] = levelList;
                        else
                            CompanionManager.Instance.CompanionLevelSettings.Add (pair.Key, levelList);
                    }
                }
                // Skill lists are rebuilt per companion key in the same way as the level lists.
                var companion_skill_settings = node["companion_settings"]["companion_skill_settings"];
                if (companion_skill_settings != null)
                {
                    foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair in companion_skill_settings.JSONDict)
                    {
                        var skillList = new List<CompanionSkillSetting> ();
                        foreach (KeyValuePair<string, SimpleJSON.JSONNode> s in pair.Value.JSONDict)
                        {
                            var skillData = new CompanionSkillSetting (s.Value);
                            skillList.Add (skillData);
                        }
                        if (CompanionManager.Instance.CompanionSkillSettings.ContainsKey (pair.Key))
                            CompanionManager.Instance.CompanionSkillSettings [pair.Key] = skillList;
                        else
                            CompanionManager.Instance.CompanionSkillSettings.Add (pair.Key, skillList);
                    }
                }
                // Merges a three-level map: companion key, then level key, then integer value key,
                // creating inner dictionaries on demand and overwriting single entries. A node
                // {"c1":{"2":{"3":...}}} ends up at CompanionSkillValueSetting["c1"]["2"][3];
                // int.Parse throws on a non-numeric innermost key.
                var companion_skillvalue_settings = node["companion_settings"]["companion_skill_value_settings"];
                if (companion_skillvalue_settings != null)
                {
                    {
                        foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair in companion_skillvalue_settings.JSONDict)
                        {
                            if (!CompanionManager.Instance.CompanionSkillValueSetting.ContainsKey (pair.Key))
                                CompanionManager.Instance.CompanionSkillValueSetting.Add (pair.Key, new Dictionary<string, Dictionary<int, CompanionSkillValueSetting>> ());
                            var skill_level_settings = CompanionManager.Instance.CompanionSkillValueSetting [pair.Key];
                            foreach (KeyValuePair<string, SimpleJSON.JSONNode> level in pair.Value.JSONDict)
                            {
                                if (!skill_level_settings.ContainsKey (level.Key))
                                    skill_level_settings.Add (level.Key, new Dictionary<int, CompanionSkillValueSetting> ());
                                var value_settings = skill_level_settings [level.Key];
                                foreach (KeyValuePair<string, SimpleJSON.JSONNode> sv in level.Value.JSONDict)
                                {
                                    value_settings [int.Parse (sv.Key)] = new CompanionSkillValueSetting (sv.Value);
                                }
                            }
                        }
                    }
                }
                // Training costs are stored by type key then training key; a type's inner
                // dictionary is created only when that type has at least one entry, so an empty
                // type adds nothing.
                var companion_skill_training_costs = node["companion_settings"]["companion_training_settings"];
                if (companion_skill_training_costs != null)
                {
                    foreach (KeyValuePair<string, SimpleJSON.JSONNode> type_train in companion_skill_training_costs.JSONDict)
                    {
                        foreach (KeyValuePair<string, SimpleJSON.JSONNode> train in type_train.Value.JSONDict)
                        {
                            if (!CompanionManager.Instance.CompanionTrainSetting.ContainsKey (type_train.Key))
                                CompanionManager.Instance.CompanionTrainSetting [type_train.Key] = new Dictionary<string, CompanionTrainingSetting> ();
                            CompanionManager.Instance.CompanionTrainSetting [type_train.Key] [train.Key] = (new CompanionTrainingSetting (train.Value));
                        }
                    }
                }
                // Story lists are stored per companion key and license id, each list replaced
                // wholesale from the response.
                var companion_story_settings = node["companion_settings"]["companion_story_settings"];
                if (companion_story_settings != null)
                {
                    foreach (KeyValuePair<string, SimpleJSON.JSONNode> companion_story_setting in companion_story_settings.JSONDict)
                    {
                        if (!CompanionManager.Instance.CompanionStorySetting.ContainsKey (companion_story_setting.Key))
                        {
                            CompanionManager.Instance.CompanionStorySetting [companion_story_setting.Key] = new Dictionary<string, List<CompanionStorySetting>> ();
                        }

                        foreach (KeyValuePair<string, SimpleJSON.JSONNode> license in companion_story_setting.Value.JSONDict)
                        {
                            var license_id = license.Key;
                            CompanionManager.Instance.CompanionStorySetting [companion_story_setting.Key][license_id] = license.Value.JSONDict.Select (x => new CompanionStorySetting (x.Value)).ToList ();

                        }
                    }
                }
                // Animation lists are keyed by companion key and then an integer level parsed from
                // the JSON key, replacing the list for each level that appears.
                var companion_animation_setting = node["companion_settings"]["companion_animation_settings"];
                if (companion_animation_setting != null)
                {
                    foreach (KeyValuePair<string, SimpleJSON.JSONNode> companion_animation_setting_pair in companion_animation_setting.JSONDict)
                    {
                        if (!CompanionManager.Instance.CompanionAnimationSetting.ContainsKey (companion_animation_setting_pair.Key))
                        {
                            CompanionManager.Instance.CompanionAnimationSetting [companion_animation_setting_pair.Key] = new Dictionary<int, List<CompanionAnimationSetting>> ();
                        }
                        foreach (KeyValuePair<string, SimpleJSON.JSONNode> sp in companion_animation_setting_pair.Value.JSONDict)
                        {
                            var level_id = int.Parse (sp.Key);
                            CompanionManager.Instance.CompanionAnimationSetting [companion_animation_setting_pair.Key][level_id] = sp.Value.JSONDict.Select (x => new CompanionAnimationSetting (x.Value)).ToList ();
                        }
                    }
                }
                // The award, loyalty and criteria tables go through AddOrUpdate, so they merge
                // with what is already stored rather than replacing it.
                var companion_award_settings = node["companion_settings"]["companion_award_settings"];
                if (companion_award_settings != null)
                {
                    InfoManagerOf<CompanionItemSetting>.instance.AddOrUpdate (
                        companion_award_settings.JSONDict.Select (x => new CompanionItemSetting (x.Value)));
                }
                var companion_loyalty_settings = node["companion_settings"]["companion_loyalty_settings"];
                if (companion_loyalty_settings != null)
                {
                    InfoManagerOf<CompanionLoyaltySetting>.instance.AddOrUpdate (
                        companion_loyalty_settings.JSONDict.Select (x => new CompanionLoyaltySetting (x.Value)));
                }
                var companion_criteria_settings = node["companion_settings"]["companion_criteria_settings"];
                if (companion_criteria_settings != null)
                {
                    InfoManagerOf<CompanionCriteriaSetting>.instance.AddOrUpdate (
                        companion_criteria_settings.JSONDict.Select (x => new CompanionCriteriaSetting (x.Value)));
                }

                // The flag is set only after every sub-table has been merged, so anything
                // triggered by allSettingsReady sees complete companion data.
                companionSettingsLoaded();
            }
        }, delegate(UnityEngine.WWW www, APIError apiError)
        {
            _isInitingMainGameScene = false;
            MainGameController.apiIsFail = true;
            MainGameController.apiErrorCode = apiError.code;
            MainGameController.apiErrorMessage = apiError.message;
        });
    }
    /// <summary>
    /// Fetches purchasable item settings in the background and passes them to PurchaseItemManager
    /// when present; a failure is ignored, and no loading flag depends on it.
    /// </summary>
    static void getPurchaseItem()
    {
        var apiPath = APIPath.purchaseItemSetting;
        var request = new APIRequest(apiPath, NetworkHandler.HTTP_METHOD_GET);
        request.isBackground = true;
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode node)
        {
            if (node["purchase_item_setting"] != null)
            {
                PurchaseItemManager.UpdataItemDic(node["purchase_item_setting"]);
               
            }
        }, delegate(UnityEngine.WWW www, APIError apiError)
        {
        });
    }
    
    /// <summary>
    /// Gets the pet event settings.
    /// </summary>
    private static void getPetEventSettings()
    {
        string configKey = ConfigKey.kPetEventSettingVersion;
        string versionKey = "version";
        string apiPath = APIPath.GetEventSetting;
        
        System.Collections.Hashtable hashTable = new System.Collections.Hashtable();
        if (Config.CurrentSetting[configKey] != null)
            hashTable.Add(versionKey, Config.CurrentSetting[configKey].Value);
        else
            hashTable.Add(versionKey, "0");
        
        var request = new APIRequest(apiPath, NetworkHandler.HTTP_METHOD_GET, hashTable);
        request.isBackground = true;
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode node)
        {
            if (node["pet_event_settings"] != null)
            {
                // Version and settings are written together and saved once, so the cache never
                // holds a version without the settings it names.
                Config.CurrentSetting[configKey] = node["pet_event_version"];
                Config.CurrentSetting[ConfigKey.kPetEventSetting] = node["pet_event_settings"];
                Config.saveCurrentSetting();
                
                EventManager.Instance.UpdateEventSetting(node["pet_event_settings"]);
                EventMoraManager.Instance.UpdateEventSetting(node["pet_event_settings"]);
            }
            else
            {
                EventManager.Instance.UpdateEventSetting(Config.CurrentSetting[ConfigKey.kPetEventSetting]);
                EventMoraManager.Instance.UpdateEventSetting(Config.CurrentSetting[ConfigKey.kPetEventSetting]);
            }
            // Runs on both success branches, so the event flag becomes true even when only the
            // cached copy was used.
            eventSettingsLoaded();
        }, delegate(UnityEngine.WWW www, APIError apiError)
        {
            _isInitingMainGameScene = false;
            MainGameController.apiIsFail = true;
            MainGameController.apiErrorCode = apiError.code;
            MainGameController.apiErrorMessage = apiError.message;
        });
    }
    
    /// <summary>
    /// Gets the subspace settings.
    /// </summary>
    public static void GetSubspaceSettings()
    {
        var request = new APIRequest(APIPath.SubspaceSetting, NetworkHandler.HTTP_METHOD_GET);
        request.dontShowError = true;
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode responseJSONNode)
        {
            SubspaceManager.Instance.UpdateSubspaceSetting(responseJSONNode["sub_space_settings"]);
            GetSubspaceGachaSetting();
        }, 
            delegate(UnityEngine.WWW www, APIError apiError)
            {
                
            });
    }

    /// <summary>
    /// Skips the request when CurrentSubspaceId() returns -1; otherwise sends that id as event_id
    /// and stores both the gacha setting and the user's gacha record from the response.
    /// </summary>
    public static void GetSubspaceGachaSetting()
    {
        if (SubspaceManager.CurrentSubspaceId() == -1)
            return;
        System.Collections.Hashtable hashTable = new System.Collections.Hashtable();
        hashTable.Add("event_id", SubspaceManager.CurrentSubspaceId());
        var request = new APIRequest(APIPath.SubspaceGachaSetting, NetworkHandler.HTTP_METHOD_GET, hashTable);
        request.dontShowError = true;
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode responseJSONNode) {
            SubspaceManager.Instance.gachaSetting = new SubspaceGachaSetting(responseJSONNode["gacha_setting"]);
            SubspaceManager.Instance.userGachaRecord = new UserSubspaceGachaRecord(responseJSONNode["user_info"]);
        }, 
            delegate(UnityEngine.WWW www, APIError apiError) {
                
            });
    }

    /// <summary>
    /// Replaces the settings dictionary with a new one filled from whatsex_settings, then stores
    /// the energy settings. The user record request is sent right after this one without waiting
    /// for it, so the two responses may arrive in either order.
    /// </summary>
    public static void GetWhatSexSetting()
    {
        var request = new APIRequest(APIPath.GetWhatSexSetting, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode node) {
            WhatSexManager.Instance.whatSexSettingDatas = new Dictionary<string, WhatSexSettingData>();
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> pair in node["whatsex_settings"].JSONDict)
            {
                WhatSexManager.Instance.whatSexSettingDatas.Add(pair.Key, new WhatSexSettingData(pair.Value));

            }
            WhatSexManager.Instance.energy_settings = new WhatSexEnergySetting(node["energy_settings"]);
        }, 
            delegate(UnityEngine.WWW www, APIError apiError){
                
            });
        GetWhatSexRecord();
    }

    /// <summary>
    /// Stores the user's record built from the whole response node; failures are ignored.
    /// </summary>
    public static void GetWhatSexRecord()
    {
        var request = new APIRequest(APIPath.WhatSexRecords, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode node) {
            WhatSexManager.Instance.whatSexUserData = new WhatSexUserData(node);
        },
            delegate (UnityEngine.WWW www, APIError apiError)
        {

        });
    }

    /// <summary>
    /// Marks the pet god table loaded and sends the init request when no flag is still false.
    /// </summary>
    private static void petGodSettingsLoaded()
    {
        _loadingSettingList[ESetting.Setting_PetGod] = true;
        if (allSettingsReady)
            getInitSetting();
    }
    /// <summary>
    /// Called from getCompanionSettings only after every companion sub-table has been merged.
    /// </summary>
    private static void companionSettingsLoaded()
    {
        _loadingSettingList[ESetting.Setting_Companion] = true;
        if (allSettingsReady)
            getInitSetting();
    }
    /// <summary>
    /// Called from both success branches of getPetEventSettings.
    /// </summary>
    private static void eventSettingsLoaded()
    {
        _loadingSettingList[ESetting.Setting_Event] = true;
        if (allSettingsReady)
            getInitSetting();
    }

    /// <summary>
    /// Requests the item table as a background request; success sets the item flag.
    /// </summary>
    private static
    void getItemSettings()
    {
        string configKey = ConfigKey.kItemSettingVersion;
        string versionKey = "items_ver";
        string apiPath = APIPath.GetItemSettings;
        getSetting(configKey, versionKey, apiPath, delegate() { itemSettingsLoaded (); }, true);
	}
    static void itemSettingsLoaded ()
    {
        _loadingSettingList [ESetting.Setting_Item] = true;
        if (allSettingsReady)
            getInitSetting();
    }
    /// <summary>
    /// Requests the gacha table as a background request; success sets the gacha flag.
    /// </summary>
    private static
    void getGachaSettings ()
    {
        string configKey = ConfigKey.kGachaSettingVersion;
        string versionKey = "gachapon_ver";
        string apiPath = APIPath.GetGachaSettings;
        getSetting(configKey, versionKey, apiPath, delegate() { gachaSettingsLoaded (); }, true);
	}
    
    static void gachaSettingsLoaded ()
    {
        _loadingSettingList [ESetting.Setting_Gacha] = true;
        if (allSettingsReady)
            getInitSetting();
    }
    /// <summary>
    /// Only LoadBattleSetting requests glyph settings; loadAllSettings marks the glyph flag true
    /// without fetching.
    /// </summary>
    private static void getGlyphSettings()
    {
        string configKey = ConfigKey.kGlyphSettingVersion;
        string versionKey = "glyph_ver";
        string apiPath = APIPath.GetGlyphSettings;
        getSetting(configKey, versionKey, apiPath, delegate() { glyphSettingsLoaded(); });
    }
    private static void glyphSettingsLoaded()
    {
        _loadingSettingList[ESetting.Setting_Glyph] = true;
        if (allSettingsReady)
            getInitSetting();
    }
    /// <summary>
    /// Requests the skill table; success sets the skill flag through petSkillSettingsLoaded.
    /// </summary>
    private static void getSkillSettings()
    {
        string configKey = ConfigKey.kSkillSettingVersion;
        string versionKey = "skill_ver";
        string apiPath = APIPath.GetSkillSettings;
        getSetting(configKey, versionKey, apiPath, delegate() { petSkillSettingsLoaded (); });
	}
    
    static void petSkillSettingsLoaded ()
    {
        _loadingSettingList [ESetting.Setting_Skills] = true;
        if (allSettingsReady)
            getInitSetting();
    }

    /// <summary>
    /// True when every flag present in the dictionary is true. Keys never added count as ready, so
    /// an empty dictionary yields true; init and loadAllSettings add the keys they need before this
    /// is read.
    /// </summary>
    private static bool allSettingsReady
    {
        get
        {
            foreach (KeyValuePair<ESetting, bool> current in _loadingSettingList)
            {
                if (!current.Value) return false;
            }
            return true;
        }
    }

    /// <summary>
    /// One flag per setting table that gates the init request; loadAllSettings adds a key for each
    /// value listed here.
    /// </summary>
    private enum ESetting
    {
        Setting_Pet,
        Setting_PetGod,
        Setting_Item,
        Setting_Gacha,
        Setting_Skills,
        Setting_Glyph,
        Setting_Companion,
        Setting_Event,
    }
    /// <summary>
    /// Static, so loading state survives ResetRunningGame and ReloginUser; only init,
    /// loadAllSettings and LoadBattleSetting reset flags.
    /// </summary>
    private static Dictionary<ESetting, bool> _loadingSettingList = new Dictionary<ESetting, bool>();

    #endregion

    #region BATTLE

    /// <summary>
    /// Does nothing when no MainSceneController exists; otherwise that controller hosts the battle
    /// setup coroutine, since this class cannot run coroutines.
    /// </summary>
    public static void StartBattle()
    {
        if (MainSceneController.Instance != null)
        {
            MainSceneController.Instance.StartCoroutine(initBattleScene());
        }
    }
    /// <summary>
    /// Keeps the subscription created for a socket-started PVP battle.
    /// </summary>
    static IDisposable pvp_start = null;
    /// <summary>
    /// Copies a decoded PVP match into the current battle object, overwriting its seed, log id,
    /// background, opponent profile, waves, round limit, team bonus data, buildings, both companion
    /// skill maps, player profile and own team; BattleManager must already hold a current battle.
    /// </summary>
    public static void ConfigBattleObjectWith(BattleUtility.PVPMatchInfo info)
    {
        BattleObject currentlyBattle = BattleManager.GetCurrentBattle();
        currentlyBattle.Meta.pvpSeed = info.seed;
        currentlyBattle.Meta.BattleLogId = info.battleLogId;
        currentlyBattle.Meta.BattleBgId = info.bg;
        currentlyBattle.Meta.OpponentData = info.BProfile;
        currentlyBattle.Waves = info.BTeam;
        currentlyBattle.Meta.roundLimit = info.roundLimit;
        currentlyBattle.Meta.pvpKizunaPlayer = info.AKizunna;
        currentlyBattle.Meta.pvpKizunaEnemy = info.BKizuna;
        currentlyBattle.Meta.pvpMyBuilding = info.ABuilding;
        currentlyBattle.Meta.pvpEnemyBuilding = info.BBuilding;

        currentlyBattle.Meta.PlayerCompanionSkills = info.PlayerCompanionSkills;
        currentlyBattle.Meta.OpponentCompanionSkills = info.OpponentCompanionSkills;

        currentlyBattle.playerData = info.AProfile;
        currentlyBattle.Meta.MyPVPTeam = info.ATeam;
    }
    /// <summary>
    /// Coroutine that prepares the current battle. It waits for the pet, pet god and skill
    /// settings, then starts the battle either over the chat socket (verified PVP) or by HTTP,
    /// fills the battle object from the decrypted response, and on success unloads cached assets,
    /// stops audio and runs GoBattle.
    /// </summary>
    public static IEnumerator initBattleScene()
    {
        var battleObject = BattleManager.GetCurrentBattle();
        if (battleObject == null)
        {
            // Without a current battle an alert is shown and the coroutine waits until the alert
            // object is gone before ending.
            PopupAlert alert = PopupAlert.ShowAlertMessage("No battle was found.", 2f, "ff0000");
            while (alert != null)
            {
                yield return null;
            }
            yield break;
        }
        NavBar.Instance.EnableBlocker();

        enterBattle = true;
        // A battle whose number equals the configured PVP battle number is marked as PVP here,
        // before the API path and parameters are chosen.
        if (battleObject.BattleNumber == Config.PVPBattleNumber) battleObject.IsPVPBattle = true;
        MainSceneController.goBattle = true;
        // One WaitForEndOfFrame instance is reused for every per-frame wait below.
        WaitForEndOfFrame frame = new WaitForEndOfFrame();
        Utility.showLoadingIndicator(false, 0.5f);
        yield return frame;

        // Starting a battle needs the pet, pet god and skill tables, so this waits frame by frame
        // until those three flags are true.
        while (_loadingSettingList[ESetting.Setting_Pet] == false || _loadingSettingList[ESetting.Setting_PetGod] == false
            || _loadingSettingList[ESetting.Setting_Skills] == false )
        {
            yield return frame;
        }

        // These locals are captured by the HTTP callbacks below: wait releases the polling loop,
        // error selects the failure branch, and dontshowError suppresses the alert.
        bool error = false;
        bool wait = true;
        bool dontshowError = false;
        // GetBattleAPI runs before GetBattleParams because it clears the selected helper for PVP
        // and PVP tower starts, which keeps the helper out of the parameters built next.
        string api = GetBattleAPI(battleObject);
        System.Collections.Hashtable hashTable = GetBattleParams(battleObject);
        APIRequest request = new APIRequest(api, NetworkHandler.HTTP_METHOD_POST, hashTable);
        // Socket start is used only when the server enables PVP verification and the battle is a
        // live PVP match, not a replay, tower or death match; everything else goes through HTTP.
        if (ServerSettingManager.Instance.usePVPVerify && battleObject.IsPVPBattle && !battleObject.Meta.IsReplay && !battleObject.IsPVPTower && !battleObject.IsDeathMatch)
        {
			// Without a registered chat socket the UI state set above is undone and the battle is
			// abandoned.
			if (!ChatSocket.Instance.isRegistered)
			{
				Utility.ShowAlertMessageBox(Localization.Get("error"), Localization.Get("can not connect to server"));
				Utility.hideHalfLoadingIndicator();
				NavBar.Instance.DisableBlocker();
				enterBattle = false;
				MainSceneController.goBattle = false;
				yield break;
			}
            // A new random seed is sent with the encrypted team data and the round limit, and the
            // same seed is used when decoding the start info and in the battle itself.
            var seed = Guid.NewGuid().ToString();
            var data = SimpleJSON.JSON.Parse("{}");
            data["e"] = hashTable["e"].ToString();
            data["battleSeed"] = seed;
            data["roundLimit"] = ServerSettingManager.Instance.pvp_round_limit.ToString();
            // DoOnError restores the UI and shows the exception message as a localized key; the
            // Subscribe handler runs when the socket returns the start and end payloads.
            pvp_start = ChatSocket.Instance.StartPVPBattle(data)
                .DoOnError(exception =>
                {
                    Utility.hideHalfLoadingIndicator();
                    NavBar.Instance.DisableBlocker();
                    enterBattle = false;
                    MainSceneController.goBattle = false;
                    Utility.ShowAlertMessageBox(Localization.Get("error"), Localization.Get(exception.Message));
                })
                .Subscribe(pvpEndResponse =>
                {
                    try
                    {
                        Utility.hideHalfLoadingIndicator();
                        NavBar.Instance.DisableBlocker();
                        var responseObj = pvpEndResponse.responseObj;
                        // After decoding, the seed and round limit are overwritten with the local
                        // values before ConfigBattleObjectWith applies them, so the battle runs
                        // with the seed this client generated.
                        BattleUtility.ConvertEncryptStringToPVPStartAsync(pvpEndResponse.startInfo, seed, ServerSettingManager.Instance.pvp_round_limit).Subscribe(battleInfo =>
                            {
                                battleInfo.seed = seed;
                                battleInfo.roundLimit = ServerSettingManager.Instance.pvp_round_limit;
                                ConfigBattleObjectWith(battleInfo);
                                BattleObject currentlyBattle = BattleManager.GetCurrentBattle();
                                currentlyBattle.Meta.battleEndResult = responseObj;
                                // The loading and scene switch run through MainThreadExecutor
                                // rather than this coroutine, which has already ended at the yield
                                // break below.
                                MainThreadExecutor.instance.StartCoroutine(MainGameController.ShowScreenLoadingAndStartBattle());
                            }
                        );

                    }
                    catch
                    {
                        enterBattle = false;
                        MainSceneController.goBattle = false;
                        Utility.ShowAlertMessageBox(Localization.Get("error"), Localization.Get("Invalide battle format"));
                    }
                });
            // The socket path finishes here; the rest of the work happens in the subscription
            // handlers.
            yield break;
        }
        else
            APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode responseObject2)
            {
                Utility.hideHalfLoadingIndicator();
                NavBar.Instance.DisableBlocker();

                // BattleManager.StartBattle runs before the current battle is read again, and the
                // player's own data is attached to it.
                BattleManager.StartBattle();
                BattleObject currentlyBattle = BattleManager.GetCurrentBattle();
                currentlyBattle.playerData = MainGameController.RunningGame.playerInfo;

                SimpleJSON.JSONNode response = null;
                // A replay response nests everything under "replay", including the recorded own
                // team, the PVP action script and optionally the companion skill levels.
                if (currentlyBattle.Meta.IsReplay)
                {
                    response = responseObject2["replay"];

                    currentlyBattle.Meta.Replay_MyTeam = new PlayerBattleTeam(response["my_team"]);
                    currentlyBattle.Meta.Replay_PVPActionScript = response["pvp_data"];

                    if(response["my_companions"] != null)
                    {
                        currentlyBattle.Meta.PlayerCompanionSkills = response["my_companions"].JSONDict.Select(v => new UserCompanionRecord(v.Value)).ToDictionary(r => r.id, r =>r.skillLevels.Value);
                    }
                }
                else
                {
                    // Live battles return their data encrypted in the "e" field;
                    // ThreadSave.GetValue decodes it, and an empty result leaves response null,
                    // which is reported as an error below.
                    var e = responseObject2["e"].Value;
                    var encryted = ThreadSave.GetValue(e);
                    Utility.Log(encryted);
                    if (!string.IsNullOrEmpty(encryted))
                        response = SimpleJSON.JSON.Parse(encryted);

                    // For a PVP start the client creates a fresh seed, takes the server's round
                    // limit and records which team was sent: the tower team for PVP tower,
                    // otherwise the PVP attack team.
                    if (currentlyBattle.IsPVPBattle)
                    {
                        battleObject.Meta.pvpSeed = Guid.NewGuid().ToString();
                        battleObject.Meta.roundLimit = ServerSettingManager.Instance.pvp_round_limit;
                        battleObject.Meta.MyPVPTeam = battleObject.IsPVPTower ? PVPTowerManager.instance.playerTeam : currentlyBattle.playerData.battleTeams[currentlyBattle.playerData.localSetting.PVP_ATK_TeamID];  // the team the start sent
                    }
                }


                if (response == null)
                    error = true;
                else
                {
                    try
                    {
                        // The battle log id is also saved under "StartedBattle" in PlayerPrefs as
                        // soon as it is known.
                        currentlyBattle.Meta.BattleLogId = response["battle_log_id"].Value;
                        PlayerPrefs.SetString("StartedBattle", currentlyBattle.Meta.BattleLogId);
                        if (response["bg"] != null)
                            currentlyBattle.Meta.BattleBgId = response["bg"].Value;

                        if (response["battle_coop_id"] != null)
                            currentlyBattle.Meta.BattleCoopId = response["battle_coop_id"].Value;

                        // The opponent is built as a minimal PlayerData holding only name, level
                        // and ELO score; during a replay whose user_id differs from the player's
                        // own id, this profile takes the player's own UserID.
                        if (response["opponent_user_detail"] != null)
                        {
                            PlayerData player = new PlayerData(null);
                            player.PlayerName = response["opponent_user_detail"]["display_name"].Value;
                            player.Level = response["opponent_user_detail"]["lv"].AsInt;
                            player.PvPInfo.ELOScore = response["opponent_user_detail"]["elo_score"].AsDouble;
                            string oppoUserId = response["user_id"].Value;
                            if (currentlyBattle.Meta.IsReplay && !oppoUserId.Equals(RunningGame.playerInfo.UserID))
                            {
                                player.UserID = RunningGame.playerInfo.UserID;
                            }
                            currentlyBattle.Meta.OpponentData = player;
                        }

                        List<BattleWave> waves = new List<BattleWave>();

                        // Waves with no enemies are dropped; if none remain the start counts as an
                        // error, except for guild boss battles, which may start with zero waves.
                        foreach (SimpleJSON.JSONNode wave in response["waves"].AsArray)
                        {
                            BattleWave bw = new BattleWave(wave, battleObject.IsPVPBattle);
                            if (bw.Enemies.Count > 0)
                                waves.Add(bw);
                        }
                        if (waves.Count == 0)
                        {
                            if (!battleObject.IsGuildBoss)
                                error = true;
                        }
                        #region 任務
                        // Missions are replaced only when the response includes battle_mission;
                        // otherwise the previous list stays on the battle object.
                        if (response["battle_mission"] != null)
                        {
                            currentlyBattle.Meta.Missions.Clear();
                            foreach (SimpleJSON.JSONNode battle_mission in response["battle_mission"].AsArray)
                            {
                                currentlyBattle.Meta.Missions.Add(new BattleMission(battle_mission));
                            }
                        }
                        #endregion
                        // Guild building bonuses update only buildings already known in the server
                        // settings; unknown keys are ignored.
                        if (response["guild_addition"] != null)
                        {
                            foreach (string key in response["guild_addition"].Keys)
                            {
                                var dict = ServerSettingManager.Instance.dict_GuildBuildingsInfo;
                                if (dict.ContainsKey(key))
                                {
                                    dict[key].Addition.Value = response["guild_addition"][key].AsFloat;
                                }
                            }
                        }
                        if (response["max_coin_reward"] != null)
                        {
                            currentlyBattle.Meta.maxCoinReward = response["max_coin_reward"].AsInt;
                        }
                        if (response["roundLimit"] != null)
                        {
                            currentlyBattle.Meta.roundLimit = response["roundLimit"].AsInt;
                        }
                        // Team bonus data is cleared for every battle and refilled only for PVP,
                        // so a non-PVP battle does not keep a previous match's values.
                        currentlyBattle.Meta.pvpKizunaPlayer = null;
                        currentlyBattle.Meta.pvpKizunaEnemy = null;
                        if (currentlyBattle.IsPVPBattle)
                        {
                            currentlyBattle.Meta.pvpKizunaPlayer = response["my_team_skill_complement_meta"];
                            currentlyBattle.Meta.pvpKizunaEnemy = response["opponent_team_skill_complement_meta"];
                            currentlyBattle.Meta.pvpMyBuilding = response["my_team_guild_building"];
                            currentlyBattle.Meta.pvpEnemyBuilding = response["opponent_team_guild_building"];
                        }
                        if (response["opponent_companions"] != null)
                        {
                            currentlyBattle.Meta.OpponentCompanionSkills = response["opponent_companions"].JSONDict.Select(v => new UserCompanionRecord(v.Value)).ToDictionary(r => r.id, r => r.skillLevels.Value);
                        }
                        // Waves are assigned only after everything above parsed without throwing.
                        currentlyBattle.Waves = waves;

                        PlayerData playerData = RunningGame.playerInfo;
                        // Story fields start empty so each start decides its stories from this
                        // response alone.
                        currentlyBattle.preStoryNode = null;
                        currentlyBattle.preBossStory = null;
                        currentlyBattle.postStoryNode = null;
                        currentlyBattle.postBattleStory = null;

                        // When no companion skills were set (for instance by a replay), the
                        // player's owned companions and their current skill levels are used.
                        if (currentlyBattle.Meta.PlayerCompanionSkills == null)
                            currentlyBattle.Meta.PlayerCompanionSkills = CompanionManager.Instance.UserCompanions.Select (x => x.Key).ToDictionary(x => x, x => CompanionManager.Instance.UserCompanions[x].skillLevels.Value);

                        // Stories are skipped only when story notifications are enabled in Config
                        // and the battle is already completed; otherwise both inline stories and
                        // id lookups are applied.
                        if (Config.Notification_PLAY_STORY && playerData.IsCompleteBattle(currentlyBattle.BattleId)) //檢查是否已經看過劇情
                        { //只有已完成關卡 再重復游玩才這麼做
                            //不做事情
                        }
                        else
                        { //沒有看過會有劇情資料

                            //Pre-Battle Story
                            if (currentlyBattle.preStoryNode == null && response["pre_story"] != null)
                            {
                                // Inline story nodes are set first; the id-based lookups below run
                                // afterwards and win when both are present, so with pre_story and
                                // pre_story_id the result of FindStory is kept.
                                currentlyBattle.preStoryNode = response["pre_story"];
                            }
                            if (currentlyBattle.preBossStory == null && response["pre_boss_story"] != null)
                            {
                                currentlyBattle.preBossStory = response["pre_boss_story"];
                            }

                            //Post-Battle Story
                            if (currentlyBattle.postStoryNode == null && response["post_story"] != null)
                            {
                                currentlyBattle.postStoryNode = response["post_story"];
                            }
                            if (currentlyBattle.postBattleStory == null && response["post_settlement_story"] != null)
                            {
                                currentlyBattle.postBattleStory = response["post_settlement_story"];
                            }


                            if (response["pre_story_id"] != null)
                            {
                                currentlyBattle.preStoryNode = BattleManager.FindStory(response["pre_story_id"].AsInt);
                            }
                            if (response["pre_boss_story_id"] != null)
                            {
                                currentlyBattle.preBossStory = BattleManager.FindStory(response["pre_boss_story_id"].AsInt);
                            }
                            if (response["post_story_id"] != null)
                            {
                                currentlyBattle.postStoryNode = BattleManager.FindStory(response["post_story_id"].AsInt);
                            }
                            if (response["post_settlement_story_id"] != null)
                            {
                                currentlyBattle.postBattleStory = BattleManager.FindStory(response["post_settlement_story_id"].AsInt);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        error = true;
                    }
                }
                // Releases the polling loop only after all battle data has been written.
                wait = false;
            }, delegate(UnityEngine.WWW www, APIError apiError)
            {
                wait = false;
                error = true;
                if (apiError.code == APIErrorCode._DEBUG_USE_ERROR)
                {
                    dontshowError = true;
                }
            }, delegate(SimpleJSON.JSONNode ModifiedNode)
            {
                if (battleObject.IsGuildBoss)
                {
                    wait = false;
                    error = true;
                    GuildBossStagePage.instance.raidDataRefresh = true;
                    MainGameController.RunningGame.pageManager.OnBackButtonTapped();
                }
            }, 30f, true);

        // Waits frame by frame until one of the handlers clears wait; with no answer this relies
        // on the request timeout firing the failure handler.
        while (wait)
        {
            yield return frame;
        }
        Utility.hideFullLoadingIndicator();

        // On failure the "cannot enter battle" alert is shown only when no other alert is up and
        // the error was not the debug code, then the blocker is removed.
        if (error)
        {
            //battle time
            MainSceneController.goBattle = true;
            if (Utility.lastAlert == null && !dontshowError)
            {
                Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("popup_cannotEnterBattle"));
            }
            enterBattle = false;
            NavBar.Instance.DisableBlocker();
        }
        else
        {
            // The blocker is raised again because the callbacks removed it, and it stays up until
            // GoBattle has switched scenes.
            NavBar.Instance.EnableBlocker();
            // For PVP tower battles the action bars on the team page are reduced and the coroutine
            // waits a second for that effect before loading.
            if (battleObject.IsPVPTower)
            {
                var teamArrangementPage = RunningGame.pageManager._currentDisplayConetentLayer as TeamArrangementPage;
                if (teamArrangementPage != null)
                {
                    foreach (TeamPetIconController target in teamArrangementPage.teamController.CurrentTeamInfoContainer.PetIconList)
                    {
                        if (target.pvpTowerActionBar != null)
                            target.pvpTowerActionBar.Reduce();
                    }
                    foreach (GodBannerController target in teamArrangementPage.teamController.CurrentTeamInfoContainer.GodBannerList)
                    {
                        if (target.pvpTowerActionBar != null)
                            target.pvpTowerActionBar.Reduce();
                    }

                    yield return new WaitForSeconds(1f); //wait for reduce faint action effect
                }
            }
            
            // The loading overlay is shown and one frame passes so it is drawn before assets are
            // unloaded.
            SceneLoading.Show();
            yield return frame;

            // 清掉不用的cache
            AssetsManager.UnloadPets();
            AssetsManager.UnloadGods();
            AssetsManager.UnloadTeamIcon();
            AssetsManager.UnloadBigIcon();
            AssetsManager.UnloadSmallIcon();

            // The map is unloaded here as well as the icon caches, since the battle scene is about
            // to replace the menu.
            AssetsManager.UnloadMap();

            SoundManger.Instance.StopCurrentBackgroundMusic();

            SoundManger.Instance.StopSource();
            SoundManger.Instance.StopVoice();

            SoundManger.Instance.UnloadSFX();

            // The battle frame rate comes from Config.targetFPS60, not from the local FPS setting
            // used in initMainGameScene.
            if (Config.targetFPS60)
                Application.targetFrameRate = 60;
            else
                Application.targetFrameRate = 30;

            yield return new WaitForSeconds(0.3f);		//異步讀取需要的時間

            // The battle log id is saved under "BattleLogId" unless the battle is at once guild
            // boss, PVP and PVP tower.
            if (battleObject.IsGuildBoss && battleObject.IsPVPBattle && battleObject.IsPVPTower)
            {

            }
            else
            {
                PlayerPrefs.SetString("BattleLogId", BattleManager.GetCurrentBattle().Meta.BattleLogId);
                PlayerPrefs.Save();
            }
            MainSceneController.Instance.StartCoroutine(GoBattle());
        }
    }
    /// <summary>
    /// Tail of the battle start used by the socket PVP path: it shows loading, unloads caches,
    /// stops audio, sets the frame rate, waits 0.3 seconds and runs GoBattle, without writing the
    /// battle log id to PlayerPrefs.
    /// </summary>
    public static IEnumerator ShowScreenLoadingAndStartBattle()
    {
        SceneLoading.Show();
        yield return new WaitForEndOfFrame();
        // 清掉不用的cache
        AssetsManager.UnloadPets();
        AssetsManager.UnloadGods();
        AssetsManager.UnloadTeamIcon();
        AssetsManager.UnloadBigIcon();
        AssetsManager.UnloadSmallIcon();

        AssetsManager.UnloadMap();

        SoundManger.Instance.StopCurrentBackgroundMusic();

        SoundManger.Instance.StopSource();
        SoundManger.Instance.StopVoice();

        SoundManger.Instance.UnloadSFX();

        if (Config.targetFPS60)
            Application.targetFrameRate = 60;
        else
            Application.targetFrameRate = 30;

        yield return new WaitForSeconds(0.3f);		//異步讀取需要的時間
        MainSceneController.Instance.StartCoroutine(GoBattle());
    }
    /// <returns>The battle parameters.</returns>
    private static System.Collections.Hashtable GetBattleParams(BattleObject battleObject)
    {
        Hashtable hashTable = new Hashtable();
        if (battleObject.Meta.IsReplay)
        {
            hashTable["battle_log_id"] = battleObject.Meta.BattleLogId;
        }
        else if (battleObject.IsSubspaceBoss || battleObject.IsSubspaceStage)
        {
            PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
            // The team comes from the PVP tower manager, the PVP attack team, the explore team or
            // the normal team, checked in that order, so a PVP tower battle uses the tower team
            // even though it is also PVP.
            PlayerBattleTeam team;
            if (battleObject.IsPVPTower)
                team = PVPTowerManager.instance.playerTeam;
            else if (battleObject.IsPVPBattle)
                team = playerInfo.battleTeams[playerInfo.localSetting.PVP_ATK_TeamID];
            else if (battleObject.IsExplore)
                team = MainGameController.RunningGame.exploreTeam;
            else
                team = playerInfo.battleTeams[playerInfo.localSetting.NormalTeamID];
            var body = SimpleJSON.JSON.Parse("{}");
            var petSerialList = SimpleJSON.JSON.Parse("[]");
            foreach (PetSerializedData_v2 pet in team.PetList)
            {
                petSerialList.Add(pet.SerialId);
            }
            body.Add("pet_serial_id_list", petSerialList);
            // The subspace body always carries helper fields, set to empty strings when no helper
            // is selected.
            body.Add("event_id", SubspaceManager.CurrentSubspaceId().ToString());
            body.Add("battle_id", battleObject.BattleId);
            if (playerInfo.selectedTeamateData != null)
            {
                TeamateData teamate = playerInfo.selectedTeamateData;
                body.Add("helper_id", teamate.UserID);
                body.Add("helper_serial_id", teamate.LeaderPetData != null ? teamate.LeaderPetData.SerialId : string.Empty);
            }
            else
            {
                body.Add("helper_id", string.Empty);
                body.Add("helper_serial_id", string.Empty);
            }
            // The plain body is logged before encryption, then encrypted by ThreadSave.SetValue
            // and placed under "e".
            Debug.Log("Before encryption: " + body.ToString());
            
            hashTable["e"] = ThreadSave.SetValue(body.ToString());
        }
        else
        {
            PlayerData playerInfo = RunningGame.playerInfo;
            PlayerBattleTeam team;
            if (battleObject.IsPVPTower)
                team = PVPTowerManager.instance.playerTeam;
            else if (battleObject.IsPVPBattle)
                team = playerInfo.battleTeams[playerInfo.localSetting.PVP_ATK_TeamID];
            else if (battleObject.IsExplore)
                team = RunningGame.exploreTeam;
            else
                team = playerInfo.battleTeams[playerInfo.localSetting.NormalTeamID];
            var body = SimpleJSON.JSON.Parse("{}");
            var petSerialList = SimpleJSON.JSON.Parse("[]");
            foreach (PetSerializedData_v2 pet in team.PetList)
            {
                petSerialList.Add(pet.SerialId);
            }
            // The general body uses pet_serial_ids and helper names different from the subspace
            // body, and adds a helper only when one is selected.
            body.Add("pet_serial_ids", petSerialList);
            // Only the first god of the team is sent, and none when the team has no god.
            if (team.GodList.Count > 0)
                body.Add("pet_god_id", team.GodList[0].pet_id);
            if (battleObject.IsPVPBattle)
            {
                body.Add("opponent_user_id", battleObject.OpponentUserId);
            }
            if (playerInfo.selectedTeamateData != null)
            {
                TeamateData teamate = playerInfo.selectedTeamateData;
                body.Add("helper", teamate.UserID);
                body.Add("helper_serial", teamate.LeaderPetData != null ? teamate.LeaderPetData.SerialId : string.Empty);
            }
            
            // Team bonus data computed from the chosen team goes with every non-subspace start,
            // PVP or not.
            body.Add("my_team_skill_complement_meta", KizunaManager.TeamToJson(team));

            // The guild flag is sent as "1" or "0" and the server's PVP round limit is sent for
            // every battle type in this branch.
            body.Add("is_guild_battle", (battleObject.IsGuildBoss ? "1" : "0"));
            body.Add("round_limit", ServerSettingManager.Instance.pvp_round_limit.ToString());

            // PVP tower starts add the difficulty as its integer value, the current tower level
            // and the opponent id.
            if (battleObject.IsPVPTower)
            {
                body.Add("difficulty", ((int)(PVPTowerManager.instance.difficulty)).ToString());
                body.Add("tower_level", PVPTowerManager.instance.currentLevel.ToString());
                body.Add("opponent_id", battleObject.OpponentUserId);
            }

            // team_id carries NormalTeamID for every battle type in this branch.
            body.Add("team_id", playerInfo.localSetting.NormalTeamID.ToString());
            Debug.Log("Before encryption: " + body.ToString());

            hashTable["e"] = ThreadSave.SetValue(body.ToString());
        }
        return hashTable;
    }

    /// <summary>
    /// Picks the start endpoint from the battle's type flags, checked in a fixed order so a PVP
    /// tower battle never reaches the plain PVP branch; PVP tower and live PVP starts also clear
    /// the selected helper.
    /// </summary>
    private static string GetBattleAPI(BattleObject battleObject)
    {
        string returnValue;
        if (battleObject.IsPVPTower)
        {
            RunningGame.playerInfo.selectedTeamateData = null;
            returnValue = APIPath.PVPTower_BattleStart;
        }
        else if (battleObject.IsPVPBattle)
        {
            if (battleObject.Meta.IsReplay)
            {
                returnValue = APIPath.PVP_Replay;
            }
            else
            {
                RunningGame.playerInfo.selectedTeamateData = null;
                returnValue = APIPath.PVP_BattleStart.Replace("%BATTLE_ID%", battleObject.BattleId);
            }
        }
        else if (battleObject.IsCoopBattle || battleObject.IsGuildBoss)
        {
            // A coop or guild boss battle with a non-empty log id joins that existing battle; an
            // empty id creates a new one from the battle id.
            if (battleObject.Meta.BattleLogId.Length > 0)
            {
                returnValue = APIPath.CoopBattleJoin.Replace("%BATTLE_LOG_ID%", battleObject.Meta.BattleLogId);
            }
            else
            {
                returnValue = APIPath.CoopBattleCreate.Replace("%BATTLE_ID%", battleObject.BattleId);
            }
        }
        else if (battleObject.IsSubspaceBoss || battleObject.IsSubspaceStage)
        {
            // Subspace battles use one fixed endpoint; the battle id travels in the encrypted body
            // instead of the path.
            returnValue = APIPath.SubspaceBossBattleStart;
        }
        else
        {
            returnValue = APIPath.BattleStart.Replace("%BATTLE_ID%", battleObject.BattleId);
        }
        return returnValue;
    }
    /// <summary>
    /// A finished user guide leads to the main scene; otherwise the tutorial stage count is read
    /// from the cached user data (0 when absent, and int.Parse throws on non-numeric text) and the
    /// intro scene loads.
    /// </summary>
    public static void NextMenuScene()
    {
        if (MainGameController.RunningGame.playerInfo.IsUserGuideFinished())
        {
            TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.IntroConversation);
            MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.MainGameScene);	//異步讀取主場景
        }
        else
        {
            if (Config.CurrentUserData[ConfigKey.kTutorialStoryStage] != null)
                UserGuideManager.CurrentGuideManager.FinishedBattleCount = int.Parse((string)Config.CurrentUserData[ConfigKey.kTutorialStoryStage]);
            else
                UserGuideManager.CurrentGuideManager.FinishedBattleCount = 0;
            
            TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.Stage1Battle1);
            MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.Intro);  //異步讀取自己寫的簡易新手教程
        }
    }
    /// <summary>
    /// Switches to the battle scene matching the current battle. Guild boss battles first loop
    /// until the global socket is registered and the raid is joined; the blocker is removed
    /// afterwards and enterBattle is cleared one second later.
    /// </summary>
    static IEnumerator GoBattle()
    {
        BattleObject battleObject = BattleManager.GetCurrentBattle();
        if (battleObject != null)
        {
            if (battleObject.IsGuildBoss)
            {
                GlobalSocket.Instance.keepConnect = true;
                bool isLoaded;

                // Each attempt waits for the socket, joins the raid only when registration
                // succeeded, and repeats until both checks pass, with no limit on attempts.
                do
                {
                    isLoaded = true;
                    GlobalSocket socket = GlobalSocket.Instance;
                    yield return socket.StartCoroutine(GlobalSocket.WaitSocket());
                    isLoaded &= GlobalSocket.Instance.isRegistered;
                    if (isLoaded)
                    {
                        yield return socket.StartCoroutine(CoopBossSocket.JoinGuildRaid());
                        isLoaded &= CoopBossSocket.Instance.isJoined;
                    }
                } while (!isLoaded);
            }


            // PVP is checked before guild boss, so a battle flagged as both opens the PVP scene.
            if (battleObject.IsPVPBattle)
            {
                MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.Game_PVP);
            }
            else if (battleObject.IsGuildBoss)
            {
                MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.Game_GuildRaid);
            }
            else
                MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.Game_LinkMatch);
        }

        if (NavBar.Instance != null)
            NavBar.Instance.DisableBlocker();
        // enterBattle stays true for one more second after the scene switch has been requested.
        yield return new WaitForSeconds(1);
        MainGameController.enterBattle = false;
    }
    #endregion

    #region QUEST SETTING
    /// <summary>
    /// Requests reward and quest settings with the cached reward version (or "1.0") and a 10-second
    /// timeout; loadQuestSettingCallback parses the result and the failure action hides the loading
    /// indicator.
    /// </summary>
    public static void initQuestSettings()
    {
        System.Collections.Hashtable hashTable = new System.Collections.Hashtable();
		if (Config.CurrentSetting[ConfigKey.kRewardSettingVersion] != null)
			hashTable.Add("reward_ver", Config.CurrentSetting[ConfigKey.kRewardSettingVersion].Value);
		else
			hashTable.Add("reward_ver", "1.0");
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest.APICall(APIPath.GetRewardSetting, NetworkHandler.HTTP_METHOD_GET, hashTable, loadQuestSettingCallback, Utility.hideHalfLoadingIndicator, 10f
                , false, false, false, null);

    }

    /// <summary>
    /// Applies server start and expiry times to quest events: a setting found in the manager (id
    /// other than 0) is updated there; otherwise, when the key parses to the newbie event's id, the
    /// newbie event on playerInfo is updated.
    /// </summary>
    private static void LoadUserQuestEventList(SimpleJSON.JSONNode responseNode)
    {
        Utility.hideHalfLoadingIndicator();
        if (responseNode["quest_event_list"] != null)
        {
            foreach (var item in responseNode["quest_event_list"].JSONDict)
            {
                var setting = InfoManagerOf<QuestEventSetting>.instance.Get(item.Key);
                if (setting.id != 0)
                {
                    setting.timeSlot.from = Utility.UnixTimeToDateTimeUTC(item.Value["start_time"].AsLong);
                    setting.timeSlot.to = Utility.UnixTimeToDateTimeUTC(item.Value["expiry_time"].AsLong);
                }
                else if (int.Parse(item.Key) == RunningGame.playerInfo.newbieQuestEvent.id)
                {
                    setting = RunningGame.playerInfo.newbieQuestEvent;
                    setting.timeSlot.from = Utility.UnixTimeToDateTimeUTC(item.Value["start_time"].AsLong);
                    setting.timeSlot.to = Utility.UnixTimeToDateTimeUTC(item.Value["expiry_time"].AsLong);
                }
            }
        }
    }

    /// <summary>
    /// Caches reward_setting when present, then, whenever reward_ver is present, rebuilds every
    /// reward-related table from the cached copy. Since forceUpdate is set to true, the rebuild
    /// does not depend on whether the tables already exist.
    /// </summary>
    private static void loadQuestSettingCallback(SimpleJSON.JSONNode responseNode)
    {
        Utility.hideHalfLoadingIndicator();
        bool forceUpdate = true;

        if (responseNode["reward_setting"] != null)
        {
            Config.CurrentSetting[ConfigKey.kRewardSetting] = responseNode["reward_setting"];
            Config.saveCurrentSetting();
        }

        if (responseNode["reward_ver"] != null)
        {
            if (forceUpdate || ServerSettingManager.Instance.dict_AllQuestSettings == null)
            {
                // Quest tables are replaced with new dictionaries rather than cleared, so code
                // holding the old ones keeps the old contents.
                ServerSettingManager.Instance.dict_AllQuestSettings = new Dictionary<int, QuestSetting>();
                ServerSettingManager.Instance.dict_QuestGroupSettings = new Dictionary<int, List<int>>();
                var reward_setting = Config.CurrentSetting[ConfigKey.kRewardSetting]["reward_setting"];

                if (reward_setting != null)
                {
                    foreach (var component in reward_setting.JSONDict)
                    {
                        QuestSetting setting = null;
                        // An entry that fails to parse is logged and skipped instead of aborting
                        // the rebuild.
                        try
                        {
                            setting = new QuestSetting(component.Value);
                        }
                        catch
                        {
                            Debug.LogError(component.Value.ToString());
                            setting = null;
                        }
                        if (setting != null)
                        {
                            // Add throws on a repeated setting.ID, which would end the rebuild at
                            // that entry; group lists keep quest ids in response order.
                            ServerSettingManager.Instance.dict_AllQuestSettings.Add(setting.ID, setting);
                            if (!ServerSettingManager.Instance.dict_QuestGroupSettings.ContainsKey(setting.GroupID))
                                ServerSettingManager.Instance.dict_QuestGroupSettings[setting.GroupID] = new List<int>();
                            ServerSettingManager.Instance.dict_QuestGroupSettings[setting.GroupID].Add(setting.ID);
                        }
                    }
                }
                // Growth settings are keyed by each entry's own ID; the growth reward settings
                // below are keyed by the JSON key parsed as an integer.
                var setting2 = Config.CurrentSetting[ConfigKey.kRewardSetting]["growth_setting"];
                ServerSettingManager.Instance.dict_AllLevelMissionData = new Dictionary<int, LevelMissionData>();
                if (setting2 != null)
                {
                    foreach (var component in setting2.JSONDict)
                    {
                        var append = new LevelMissionData(component.Value);
                        ServerSettingManager.Instance.dict_AllLevelMissionData.Add(append.ID, append);
                    }
                }
                var setting3 = Config.CurrentSetting[ConfigKey.kRewardSetting]["growth_reward_setting"];

                ServerSettingManager.Instance.dict_AllLevelRewardSettings = new Dictionary<int, LevelRewardSetting>();

                if (setting3 != null)
                {
                    foreach (var component in setting3.JSONDict)
                    {
                        var append = new LevelRewardSetting(component.Value);
                        ServerSettingManager.Instance.dict_AllLevelRewardSettings.Add(int.Parse(component.Key), append);
                    }
                }
                // exchange item //
                var setting4 = Config.CurrentSetting[ConfigKey.kRewardSetting]["exchange_settings"];
                // Exchange settings are keyed by the parsed JSON key;
                // AssignItemStatusWithSettingId later searches them.
                ServerSettingManager.Instance.dict_AllExchangeItemSettings = new Dictionary<int, ExchangeItemSetting>();
                if (setting4 != null)
                {
                    foreach (var item in setting4.JSONDict)
                    {
                        var append = new ExchangeItemSetting(item.Value);
                        ServerSettingManager.Instance.dict_AllExchangeItemSettings.Add(int.Parse(item.Key), append);
                    }
                }
                // guild raid raward
                var setting5 = Config.CurrentSetting[ConfigKey.kRewardSetting]["guild_boss_reward_personal_settings"];

                // Personal guild boss rewards and guild missions are keyed by their JSON keys as
                // strings.
                ServerSettingManager.Instance.dict_AllPersonalGuildBossRewardSetting = new Dictionary<string, GuildBossRaidRewardSetting>();

                if (setting5 != null)
                {
                    foreach (var item in setting5.JSONDict)
                    {
                        ServerSettingManager.Instance.dict_AllPersonalGuildBossRewardSetting.Add(item.Key, new GuildBossRaidRewardSetting(item.Value));
                    }
                }
                var setting6 = Config.CurrentSetting[ConfigKey.kRewardSetting]["guild_boss_mission_settings"];
                ServerSettingManager.Instance.dict_AllGuildMissionSetting = new Dictionary<string, GuildMissionSetting>();
                if (setting6 != null)
                {
                    foreach (var item in setting6.JSONDict)
                    {
                        ServerSettingManager.Instance.dict_AllGuildMissionSetting.Add(item.Key, new GuildMissionSetting(item.Value));
                    }
                }
                var setting8 = Config.CurrentSetting[ConfigKey.kRewardSetting]["guild_boss_reward_settings"];
                // Floors are numbered by their position in the array from 0; each floor holds
                // arrays of reward entries grouped by wave_id. For example
                // [[[{"wave_id":1,...},{"wave_id":1,...}]]] yields floor 0 with a two-reward list
                // under wave 1.
                ServerSettingManager.Instance.dict_AllGuildRaidFloorRewards = new Dictionary<int, Dictionary<int, List<RewardData>>>();
                if (setting8 != null)
                {
                    int floorId = 0;
                    var floorList = setting8.AsArray;
                    if (floorList != null)
                    {
                        foreach (var floor in setting8.AsArray)
                        {
                            ServerSettingManager.Instance.dict_AllGuildRaidFloorRewards[floorId] = new Dictionary<int, List<RewardData>>();
                            foreach (var item in floor.AsArray)
                            {
                                foreach (var child in item.AsArray)
                                {
                                    // Null entries in a floor's inner arrays are skipped.
                                    if (child != null)
                                    {
                                        var waveId = child["wave_id"].AsInt;
                                        var append = new RewardData((RewardType)child["asset_type"].AsInt, child["asset_id"], child["value"].AsInt);
                                        if (ServerSettingManager.Instance.dict_AllGuildRaidFloorRewards[floorId].ContainsKey(waveId))
                                            ServerSettingManager.Instance.dict_AllGuildRaidFloorRewards[floorId][waveId].Add(append);
                                        else
                                            ServerSettingManager.Instance.dict_AllGuildRaidFloorRewards[floorId].Add(waveId, new List<RewardData>() { append });
                                    }
                                }
                            }
                            floorId++;
                        }
                    }
                }
                // explore//
                var setting9 = Config.CurrentSetting[ConfigKey.kRewardSetting]["explore_settings"];
                // Explore quest settings are rebuilt from explore_settings, keyed by their JSON
                // keys.
                ServerSettingManager.Instance.dict_AllExploreQuestSetting = new Dictionary<string, ExploreQuestSetting>();

                foreach (var item in setting9.JSONDict)
                {
                    ServerSettingManager.Instance.dict_AllExploreQuestSetting.Add(item.Key, new ExploreQuestSetting(item.Value));
                }

                // The duration table is replaced only when explore_duration_settings exists and is
                // keyed by each entry's difficulties value, so two entries with the same value
                // make Add throw.
                var setting10 = Config.CurrentSetting[ConfigKey.kRewardSetting]["explore_duration_settings"];
                if (setting10 != null)
                {
                    ServerSettingManager.Instance.dict_ExploreQuestDuration = new Dictionary<string, int>();
                    foreach (var item in setting10.JSONDict)
                    {
                        ServerSettingManager.Instance.dict_ExploreQuestDuration.Add(item.Value["difficulties"].Value, item.Value["duration"].AsInt);

                    }
                }

                var setting11 = Config.CurrentSetting[ConfigKey.kRewardSetting]["daily_activity_settings"];
                // Daily activity settings are kept in response order as a list.
                ServerSettingManager.Instance.dailyQuestActivitySettingList = new List<DailyQuestActivitySetting>();

                foreach (var item in setting11.JSONDict)
                {
                    ServerSettingManager.Instance.dailyQuestActivitySettingList.Add(new DailyQuestActivitySetting(item.Value));
                }

                var chapterCrownRewardSettings = Config.CurrentSetting[ConfigKey.kRewardSetting]["chapter_crown_reward_settings"];
                // Chapter crown rewards are grouped by chapter id and keyed by their crown_reward
                // count; two rewards with the same count in one chapter make Add throw.
                ServerSettingManager.Instance.dict_AllChapterRewardSetting = new Dictionary<string, Dictionary<int, ChapterRewardDataSetting>>();
                foreach (var item in chapterCrownRewardSettings.JSONDict)
                {
                    var chapter_id = item.Value["chapter_id"].Value;
                    if (!ServerSettingManager.Instance.dict_AllChapterRewardSetting.ContainsKey(chapter_id))
                        ServerSettingManager.Instance.dict_AllChapterRewardSetting.Add(chapter_id, new Dictionary<int, ChapterRewardDataSetting>());
                    ServerSettingManager.Instance.dict_AllChapterRewardSetting[chapter_id].Add(item.Value["crown_reward"].AsInt, new ChapterRewardDataSetting(item.Key, item.Value));
                }
                var pvpDailyRewardSettings = Config.CurrentSetting[ConfigKey.kRewardSetting]["pvp_daily_reward_settings"];
                ServerSettingManager.Instance.dict_PVPRewardPersonalRewardSetting = new Dictionary<string, PvPPersonalRewardSetting>();
                foreach (var item in pvpDailyRewardSettings.JSONDict)
                {
                    ServerSettingManager.Instance.dict_PVPRewardPersonalRewardSetting.Add(item.Key, new PvPPersonalRewardSetting(item.Value));
                }


                {
                    // Non-newbie quest events are merged into the InfoManagerOf store, while the
                    // newbie event is kept only on playerInfo.
                    var node = Config.CurrentSetting[ConfigKey.kRewardSetting]["quest_event_settings"];
                    InfoManagerOf<QuestEventSetting>.instance.AddOrUpdate(
                        node.JSONDict.Select(kvp => new QuestEventSetting(kvp.Value)).Where(x=>x.eventType != QuestEventType.NewbieQuestEvent));

                    var playerInfo = RunningGame.playerInfo;
                    playerInfo.newbieQuestEvent = node.JSONDict.Select(kvp => new QuestEventSetting(kvp.Value)).Where(x => x.eventType == QuestEventType.NewbieQuestEvent).FirstOrDefault();
                    // The newbie event starts with both times at the 1970 date;
                    // LoadUserQuestEventList sets its real times when the user list response names
                    // it.
                    if (RunningGame.playerInfo.newbieQuestEvent.id != 0)
                    {
                        // consider expired
                        RunningGame.playerInfo.newbieQuestEvent.timeSlot.from = Utility.date1970;
                        RunningGame.playerInfo.newbieQuestEvent.timeSlot.to = Utility.date1970;
                    }

                    // The user's quest event list is fetched only after the settings are in place,
                    // so LoadUserQuestEventList can find them.
                    APIRequest.APICall(
                        APIPath.UserQuestEventList, NetworkHandler.HTTP_METHOD_GET, new System.Collections.Hashtable(),
                        LoadUserQuestEventList, Utility.hideHalfLoadingIndicator, 10f, false, false, false, null);
                }

                CarnivalManager.instance.SetupShopSetting(Config.CurrentSetting[ConfigKey.kRewardSetting]["carnival_store_items"]);

                {
                    var node = Config.CurrentSetting[ConfigKey.kRewardSetting]["online_bonus_settings"];
                    InfoManagerOf<OnlineRewardEventSetting>.instance.AddOrUpdate(
                        node.JSONDict.Select(x => new OnlineRewardEventSetting(x.Value)));
                }

                // consecutive event setting
                {
                    var node = Config.CurrentSetting[ConfigKey.kRewardSetting]["consecutive_event_settings"];
                    InfoManagerOf<ConsecutiveEventSetting>.instance.AddOrUpdate(
                        node.JSONDict.Select(kvp => new ConsecutiveEventSetting(kvp.Value)));
                }
                {
                    var node = Config.CurrentSetting[ConfigKey.kRewardSetting]["consecutive_event_quest_settings"];
                    // Consecutive event quests are nested two levels deep in the JSON and
                    // flattened into one sequence before AddOrUpdate.
                    InfoManagerOf<ConsecutiveEventQuestSetting>.instance.AddOrUpdate(
                        node.JSONDict.SelectMany(kvp => kvp.Value.JSONDict.Select(x => new ConsecutiveEventQuestSetting(x.Value))));
                }

                {
                    var node = Config.CurrentSetting[ConfigKey.kRewardSetting]["wheel_event_settings"];
                    InfoManagerOf<WheelEventSetting>.instance.AddOrUpdate(
                        node.JSONDict.Select(kvp => new WheelEventSetting(kvp.Value)));
                    Debug.Log(InfoManagerOf<WheelEventSetting>.instance.InfoMap.Count);

                    {
                        var node_2 = Config.CurrentSetting[ConfigKey.kRewardSetting]["wheel_reward_settings"];
                        // Wheel rewards are cleared before being added, unlike the other wheel
                        // tables, so rewards dropped by the server disappear; each reward also
                        // keeps its outer JSON key.
                        InfoManagerOf<WheelRewardSetting>.instance.Clear();
                        InfoManagerOf<WheelRewardSetting>.instance.AddOrUpdate(
                            node_2.JSONDict.SelectMany(kvp => kvp.Value.JSONDict.Select(x => new WheelRewardSetting(kvp.Key, x.Value))));
                    }
                    {
                        var node_2 = Config.CurrentSetting[ConfigKey.kRewardSetting]["wheel_settings"];
                        InfoManagerOf<WheelSetting>.instance.AddOrUpdate(
                            node_2.JSONDict.Select(x => new WheelSetting(x.Value)));
                    }
                    {
                        var node_2 = Config.CurrentSetting[ConfigKey.kRewardSetting]["wheel_shop_settings"];
                        // The wheel shop table is optional and merged only when present.
                        if (node_2 != null)
                        {
                            InfoManagerOf<WheelShopItemSetting>.instance.AddOrUpdate(
                                node_2.JSONDict.SelectMany(x => x.Value.JSONDict.Select(r => new WheelShopItemSetting(r.Value))));
                        }
                    }
                }
            }
        }
    }
    #endregion

    #region CHAPTER
    /// <summary>
    /// Replaces the map group dictionary with an empty one, so FindChapter, FindStage and
    /// FindNextStage find nothing until it is filled again.
    /// </summary>
    public static void InitChapterData(Action callBack)
    {
        RunningGame.dict_MapGroup = new Dictionary<string, Dictionary<ChapterDifficulty, ChapterData>>();
    }

    private static void SetChapterData(int index, Action callBack)
    {
    }
    #endregion
    #region STAGE
    /// <summary>
    /// Fetches the normal-difficulty chapter after the last completed one, caches it in
    /// dict_MapGroup and reports the player's wallet and last played stage to UserActivityStream.
    /// The group id is completed_chapter + 1 clamped to the range 1 to finalGroupId: with 3
    /// completed and a final group of 10 it is "4", with 10 completed it stays "10", and with no
    /// completed_chapter in the meta it is "2".
    /// </summary>
    public static void GetLastStageData()
    {
        JToken i = 1;
        string groupID = string.Empty;
        if (!RunningGame.playerInfo.MetaNode.TryGetValue("completed_chapter", out i))
            i = 1;
        groupID = Math.Min(Math.Max(i.ToObject<int>() + 1, 1), ServerSettingManager.Instance.finalGroupId).ToString();

        // The difficulty placeholder is filled with 0 and the result is stored under
        // ChapterDifficulty.Normal.
        var url = APIPath.MapGroup.Replace("%GROUP_ID%", groupID).Replace("%DIFFICULTY%", 0.ToString());
        APIRequest request = new APIRequest(url, NetworkHandler.HTTP_METHOD_GET);
        request.isBackground = true;
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode responseJSONNode)
        {
            ChapterData tempData = new ChapterData(responseJSONNode, int.Parse(groupID), ChapterDifficulty.Normal);

            // The normal entry of the group is added or replaced, keeping any other difficulty
            // already cached for that group.
            if (!RunningGame.dict_MapGroup.ContainsKey(groupID))
            {
                Dictionary<ChapterDifficulty, ChapterData> tempDictionary = new Dictionary<ChapterDifficulty, ChapterData>();
                tempDictionary.Add(ChapterDifficulty.Normal, tempData);
                RunningGame.dict_MapGroup.Add(groupID, tempDictionary);
            }
            else if (RunningGame.dict_MapGroup[groupID].ContainsKey(ChapterDifficulty.Normal))
            {
                RunningGame.dict_MapGroup[groupID][ChapterDifficulty.Normal] = tempData;
            }
            else
                RunningGame.dict_MapGroup[groupID].Add(ChapterDifficulty.Normal, tempData);

            // lastPlayedStage ends as the 1-based position of the last completed stage in list
            // order, not the number of completed stages: with only the third of five completed it
            // is 3.
            int lastPlayedStage = 0;
            int stageIdx;
            for (stageIdx = 0; stageIdx < tempData.StageList.Count; stageIdx++)
            {
                if (tempData.StageList[stageIdx].Completed)
                {
                    lastPlayedStage = stageIdx + 1;
                }
            }

            // With no stage completed in the fetched group, the report moves back one group and
            // uses stage 10; for group "1" it reports group 0 and stage 0.
            if (lastPlayedStage == 0)
            {
                if (groupID != "1")
                {
                    lastPlayedStage = 10;
                }

                groupID = (int.Parse(groupID) - 1).ToString();
            }

            PlayerData playerInfo = RunningGame.playerInfo;
            UserActivityStream.Instance.PlayerLoginWallet(playerInfo.GemsAmount, playerInfo.CoinsAmount, playerInfo.Gold.Value, int.Parse(groupID), "Normal", lastPlayedStage);
        }, delegate(UnityEngine.WWW www, APIError apiError)
        {
        });
    }
    #endregion
    #region BATTLE BANNER
    /// <summary>
    /// Replaces the banner list when the response includes special_event_promote, building one
    /// BattleBannerSetting per array entry in order.
    /// </summary>
    static public void GetBattleBannerSetting()
    {
        Utility.showLoadingIndicator(false, 0.5f);
		var request = new APIRequest(APIPath.GetBattleBanner, NetworkHandler.HTTP_METHOD_GET);
		APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode responseJSONNode)
        {
            var battle_banners = responseJSONNode["special_event_promote"];
            if (battle_banners != null)
            {
                RunningGame.battleBannerSettingList = new List<BattleBannerSetting>();
                foreach (SimpleJSON.JSONNode node in battle_banners.AsArray)
                {
                    RunningGame.battleBannerSettingList.Add(new BattleBannerSetting(node));
                }
            }
        }, 
            delegate(UnityEngine.WWW www, APIError apiError)
            {
            });
    }
    #endregion

    #region GUILD
    /// <summary>
    /// Fetches guild details and imports them through GuildDataManager when the response has a
    /// guild; the indicator is hidden on both success and failure.
    /// </summary>
    public static void GetGuildData()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        var request = new APIRequest(APIPath.GetGuildDetail, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode responseJSONNode)
        {
            Utility.hideHalfLoadingIndicator();
            if (responseJSONNode["guild"] != null)
                RunningGame.playerGuildData = GuildDataManager.Manager.ImportGuildData(responseJSONNode["guild"]);
        }, delegate(UnityEngine.WWW www, APIError apiError)
        {
            Utility.hideHalfLoadingIndicator();
        });
    }
    #endregion

    #region CHAPTER CLAIMED REWARD
    /// <summary>
    /// Stores the claimed chapter reward entries as a list of ints in response order, replacing the
    /// previous list on success.
    /// </summary>
    public static void UpdatePlayerChapterRewardStatus()
    {
        Utility.showLoadingIndicator(false, 0.5f);
		var request = new APIRequest(APIPath.GetChapterRewardStatus, NetworkHandler.HTTP_METHOD_GET);
        request.isBackground = true;
		APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode responseJSONNode)
        {
			RunningGame.claimChapterRewardStatus = responseJSONNode ["user_chapter_reward"] ["claimed_rewards"].AsArray.Childs.Select (x => x.AsInt).ToList ();
        }, delegate(UnityEngine.WWW www, APIError apiError)
        {
        });
    }

    #endregion

    #region PVP
    /// <summary>
    /// Stores last season's ELO score, truncated to an int, and the ranking from the response.
    /// </summary>
    public static void GetPlayerLastPvpData()
    {
        Utility.showLoadingIndicator(false, 0.5f);
		var request = new APIRequest(APIPath.PVP_LastSeasonRecoard, NetworkHandler.HTTP_METHOD_GET);
        request.isBackground = true;
		APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode responseJSONNode)
        {
            
            RunningGame.pvpLastSeasonScore = (int)responseJSONNode["elo_score"].AsDouble;
            RunningGame.pvpLastSeasonRank = responseJSONNode["ranking"].AsInt;
        }, delegate(UnityEngine.WWW www, APIError apiError)
        {
        });
    }
#endregion

    #region EXPLORE
    /// <summary>
    /// Rebuilds the player's explore quests, updates the guaranteed count when present, then calls
    /// callBack before hiding the indicator; on failure callBack is not run.
    /// </summary>
    public static void GetPlayerExploreData(Action callBack = null)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        var request = new APIRequest(APIPath.GetUserExploreQuests, NetworkHandler.HTTP_METHOD_GET);
        request.isBackground = true;
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode responseJSONNode)
        {
            RunningGame.dict_PlayerExploreQuest = new Dictionary<string, ExploreQuestData>();
            foreach (var component in responseJSONNode["user_explore_quest_list"].JSONDict)
            {
                RunningGame.dict_PlayerExploreQuest.Add(component.Key, new ExploreQuestData(component.Value));
            }
            if (responseJSONNode["guaranteed_count"] != null)
            {
                RunningGame.exploreGuaranteedCount = responseJSONNode["guaranteed_count"].AsInt;
            }

            if (callBack != null)
            {
                callBack();
            }
            Utility.hideHalfLoadingIndicator();

        }, delegate (UnityEngine.WWW www, APIError apiError)
        {
            Utility.hideHalfLoadingIndicator();
        });
    }
    #endregion


    #region Pet CG
    /// <summary>
    /// Posts for per-pet-serial CG data and hands each entry to the matching pet base info; the
    /// dictionary indexer expects every key in the response to exist in dict_AllPetBaseInfo.
    /// </summary>
    public static void GetPlayerPetCgData ()
    {
        System.Collections.Hashtable hashTable = new System.Collections.Hashtable ();
        hashTable.Add ("dummy", "test");
        var request = new APIRequest (APIPath.GetPetSerialCg, NetworkHandler.HTTP_METHOD_POST, hashTable);
        Utility.showLoadingIndicator (false, 0.5f);
        APIRequester.Instance.SendAPIRequestWithResponse (request, delegate (SimpleJSON.JSONNode responseJSONNode) {
            if (responseJSONNode ["pet_serial_cgs"] != null) {
                var serialDatas = responseJSONNode ["pet_serial_cgs"].AsArray;
                var dataNodes = responseJSONNode ["pet_serial_cgs"].JSONDict;
                foreach (var serial in dataNodes)
                {
                    var pet_serial_baseinfo = ServerSettingManager.Instance.dict_AllPetBaseInfo [serial.Key];
                    pet_serial_baseinfo.ImportEventCgData (serial.Value);
                }
            }
            Utility.hideHalfLoadingIndicator ();
        }, delegate (UnityEngine.WWW www, APIError apiError) {
            Utility.Trace ("Unable to get pet serial data");
            Utility.hideHalfLoadingIndicator ();
        });
    }
    #endregion

    #region STAGE BATTLE LIST
    /// <summary>
    /// Delivers a stage's battle list through callBack, refetching when the stage is not cached,
    /// when the stage lists more battle ids than the cache holds, or when a cached battle needs
    /// unlocking. The callback runs only while layerObj is not null, so a destroyed layer gets no
    /// callback.
    /// </summary>
    public void GetStageBattleList(StageObject stage, Action<List<BattleObject>> callBack, GameObject layerObj)
    {

        string stageId = stage.StageId;
        bool needupdate = false;
        // Any cached battle still needing unlock forces a refetch so its state comes fresh from
        // the server.
        if (dict_StageBattleList.ContainsKey(stageId))
        {
            foreach (var battle in dict_StageBattleList[stageId])
            {
                if (battle.Meta.NeedUnlock)
                {
                    needupdate = true;
                    break;
                }
            }
        }


        if (!dict_StageBattleList.ContainsKey(stageId) || stage.battleId.Count > dict_StageBattleList[stageId].Count || needupdate)
        {
            Utility.showLoadingIndicator(false, 0.5f);
			string urlPath = APIPath.Stage.Replace("%STAGE_ID%", stageId);
            var request = new APIRequest(urlPath, NetworkHandler.HTTP_METHOD_GET);
			APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode responseJSONNode)
            {
                if (responseJSONNode != null)
                {
                    List<BattleObject> tempBattleList = new List<BattleObject>(0);
                    foreach (var component in responseJSONNode["battles"].AsArray)
                    {
                        tempBattleList.Add(new BattleObject(component));
                    }


                    // The cache grows to at most six stages: when six are held, the first key in
                    // the dictionary's enumeration order is removed before the new stage is added.
                    if (!dict_StageBattleList.ContainsKey(stageId))
                    {
                        if (dict_StageBattleList.Count > 5)
                        {
                            List<string> stageKeyList = dict_StageBattleList.Keys.ToList();
                            dict_StageBattleList.Remove(stageKeyList[0]);
                        }
                        dict_StageBattleList.Add(stageId, tempBattleList);
                    }
                    else
                        dict_StageBattleList[stageId] = tempBattleList;

                    if (layerObj != null)
                    {
                        if (callBack != null)
                            callBack(dict_StageBattleList[stageId]);
                    }

                    Utility.hideHalfLoadingIndicator();
                }

            }, delegate(UnityEngine.WWW www, APIError apiError)
            {
                Utility.hideHalfLoadingIndicator();

                if (layerObj != null)
                {
                    if (callBack != null)
                        callBack(new List<BattleObject>());
                }

            });
        }
        else
        {
            if (dict_StageBattleList.ContainsKey(stageId))
            {
                if (layerObj != null)
                {
                    if (callBack != null)
                        callBack(dict_StageBattleList[stageId]);
                }
            }
            else
            {
                if (layerObj != null)
                {
                    if (callBack != null)
                        callBack(dict_StageBattleList[null]);
                }
            }
        }
    }
    #endregion

    #region Guild Raid
    /// <summary>
    /// Empties the guild raid buff table before the request is sent, so it reads as empty until the
    /// response fills it; a failure leaves it empty.
    /// </summary>
    public static void GetGuilldRaidSkillSetting()
    {
        Utility.showLoadingIndicator(false, 0.5f);

        ServerSettingManager.Instance.dict_AllGuildRaidSkillSetting = new Dictionary<string, GuildRaidSkillSetting>();
		var request = new APIRequest(APIPath.GetGuildRaidSkillSetting, NetworkHandler.HTTP_METHOD_GET);
        request.isBackground = true;
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode responseJSONNode)
        {
            foreach (var item in responseJSONNode["guild_boss_buff_settings"].JSONDict)
            {
                ServerSettingManager.Instance.dict_AllGuildRaidSkillSetting.Add(item.Key, new GuildRaidSkillSetting(item.Value));
            }

        }, delegate(UnityEngine.WWW www, APIError apiError)
        {
        });
    }
    #endregion

    #region Event Shop
    /// <summary>
    /// Requests event shop settings with a 10-second timeout; GetEventShopSettingsCallback stores
    /// them.
    /// </summary>
    public static void GetEventShopSettings()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest.APICall(APIPath.GetEventShopSetting, NetworkHandler.HTTP_METHOD_GET, null, GetEventShopSettingsCallback, Utility.hideHalfLoadingIndicator
                , 10f, true, false, false, null);
    }

    /// <summary>
    /// Rebuilds the event shop table by grouping every item in the response under its eventId, in
    /// response order.
    /// </summary>
    private static void GetEventShopSettingsCallback(SimpleJSON.JSONNode responseNode)
    {
        Utility.hideHalfLoadingIndicator();
        ServerSettingManager.Instance.dict_EventShopContentSetting = new Dictionary<string, List<EventShopItemSetting>>();
        foreach (var component in responseNode.JSONDict)
        {
            var append = new EventShopItemSetting(component.Value);

            if (!ServerSettingManager.Instance.dict_EventShopContentSetting.ContainsKey(append.eventId))
            {
                ServerSettingManager.Instance.dict_EventShopContentSetting.Add(append.eventId, new List<EventShopItemSetting>());
            }
            ServerSettingManager.Instance.dict_EventShopContentSetting[append.eventId].Add(append);
        }
    }
    /// <summary>
    /// Requests the user's event shop data; the callback replaces userEventShopData with an object
    /// built from the whole response.
    /// </summary>
    public static void GetUserEventShopData()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest.APICall(APIPath.GetUserEventShopData, NetworkHandler.HTTP_METHOD_GET, null, GetUserEventShopDataCallback, Utility.hideHalfLoadingIndicator
                , 10f, true, false, false, null);
    }

    public static void GetUserEventShopDataCallback(SimpleJSON.JSONNode responseNode)
    {
        Utility.hideHalfLoadingIndicator();
        RunningGame.userEventShopData = new UserEventShopData((responseNode));

    }
    #endregion

    #region MALL PACKAGE
    /// <summary>
    /// Fetches the user's package records, runs callBack after parsing on success and failCallBack
    /// on failure; the indicator is hidden in both cases.
    /// </summary>
    public static void GetUserPackageRecord(Action callBack = null, Action failCallBack = null)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        var request = new APIRequest(APIPath.GetUserPackageRecord, NetworkHandler.HTTP_METHOD_GET);
        request.isBackground = true;
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode responseJSONNode)
        {
            GetUserPackageRecordCallBack(responseJSONNode);
            if (callBack != null)
            {
                callBack();
            }
            Utility.hideHalfLoadingIndicator();
        }, delegate(UnityEngine.WWW www, APIError apiError)
        {
            if (failCallBack != null)
            {
                failCallBack();
            }
            Utility.hideHalfLoadingIndicator();
        });
    }

    /// <summary>
    /// Checks for a first-purchase record before and after reading the package records. The claim
    /// popup shows only when the response has both daily and normal records, no record existed
    /// before, one exists now, and no loading screen is visible.
    /// </summary>
    public static void GetUserPackageRecordCallBack(SimpleJSON.JSONNode node)
    {

        bool havafirstpurshase_needhava = MainGameController.CheckFirstPurchasePackageRecord();
        bool node_node = (node["package_daily"] != null) && (node["package_normal"] != null);
        // Monthly and weekly records are optional; missing sections leave their dictionaries
        // unchanged.
        if (node["package_daily"] != null)
        {
            ReadPackagePurchaseRecords(RunningGame.packageDaily, node["package_daily"]);
        }
        if (node["package_normal"] != null)
        {
            ReadPackagePurchaseRecords(RunningGame.packageNormal, node["package_normal"]);
        }
        if (node["package_monthly"] != null)
        {
            ReadPackagePurchaseRecords(RunningGame.packageMonthly, node["package_monthly"]);
        }
        if (node["package_weekly"] != null)
        {
            ReadPackagePurchaseRecords(RunningGame.packageWeekly, node["package_weekly"]);
        }
        if (!SceneLoading.isShowLoading)
        {
            if (node_node && !havafirstpurshase_needhava && MainGameController.CheckFirstPurchasePackageRecord())
            {
                PopupAlert.ShowAlertMessage(Localization.Get("firstPurchaseClaim"), 2f, "FFFFFFFF",10002);
            }
        }
    }
    
    #region Mall Period Package
    /// <summary>
    /// Fetches the period package records with the same callback pattern as GetUserPackageRecord.
    /// </summary>
    public static void GetUserPeriodPackageRecord(Action callBack = null, Action failCallBack = null) {
        Utility.showLoadingIndicator (false, 0.5f);
        var request = new APIRequest (APIPath.GetUserPeriodPackageRecord, NetworkHandler.HTTP_METHOD_GET);
        request.isBackground = true;
        APIRequester.Instance.SendAPIRequestWithResponse (request, delegate (SimpleJSON.JSONNode responseJSONNode) {
            GetUserPeriodPackageRecordCallBack (responseJSONNode);
            if (callBack != null) {
                callBack ();
            }
            Utility.hideHalfLoadingIndicator ();
        }, delegate (UnityEngine.WWW www, APIError apiError) {
            if (failCallBack != null) {
                failCallBack ();
            }
            Utility.hideHalfLoadingIndicator ();
        });
    }
    
    /// <summary>
    /// Replaces the period records with purchase counts from user_record, skipping entries that
    /// throw while being read, and shows the first-purchase popup under the same before-and-after
    /// rule as GetUserPackageRecordCallBack.
    /// </summary>
    public static void GetUserPeriodPackageRecordCallBack(SimpleJSON.JSONNode node) {
        Dictionary<string, PurchasedPackage> dict = RunningGame.packagePeriod;
        bool havafirstpurshase_needhava = MainGameController.CheckFirstPurchasePackageRecord ();
        bool node_node = node ["user_record"] != null;
        if (node ["user_record"] != null) {
            dict.Clear();
            foreach(string key in node["user_record"].Keys) {
                try {
                    PurchasedPackage purchasedPackage = new PurchasedPackage {
                        purchaseCount = node["user_record"][key]["count"].AsInt
                    };
                    dict[key] = purchasedPackage;
                } catch (Exception){
                    
                }
            }
        }
        if (!SceneLoading.isShowLoading) {
            if (node_node && !havafirstpurshase_needhava && MainGameController.CheckFirstPurchasePackageRecord()) {
                PopupAlert.ShowAlertMessage(Localization.Get("firstPurchaseClaim"), 2f, "FFFFFFFF",10002);
            }
        }
    }
    #endregion
    
    /// <summary>
    /// Clears the target dictionary and fills it with purchase count and expiry per package key; an
    /// entry that throws is skipped, so a response with only bad entries leaves the dictionary
    /// empty.
    /// </summary>
    public static void ReadPackagePurchaseRecords(Dictionary<string, PurchasedPackage> dict, SimpleJSON.JSONNode node)
    {
        dict.Clear();
        foreach (string key in node.Keys) {
            try
            {
                PurchasedPackage purchasedPackage = new PurchasedPackage {
                    purchaseCount = node[key]["purchase_count"].AsInt,
                    expiryTime = node[key]["expiry_time"].AsLong
                };
                dict[key] = purchasedPackage;
            }
            catch (Exception){
                
            }
        }
    }

    /// <summary>
    /// Lists mall packages that pass every check in turn: CouldBuy, not the package with id "35",
    /// UnlockByPackage, at least one active timeslot for untriggered packages that have timeslots,
    /// and the level requirement unless includingNotMeetLevelRequirement is true.
    /// </summary>
    public static List<MallPackageSetting> GetCanBuyPackage(bool includingNotMeetLevelRequirement = false)
    {
        List<MallPackageSetting> list = new List<MallPackageSetting>();
		foreach (var package in ServerSettingManager.Instance.dict_MallPackageSetting.Values.ToList ()) {
			bool b = package.CouldBuy ();
			if (b && package.id.ToString () == "35") {
				b = false;
			}
			if (b && !package.UnlockByPackage ()) {
				b = false;
			}
			if (b && package.needTrigger == false && package.timeslot.Count > 0) {
				bool activated = false;
				// A package with several timeslots counts as active when any one of them is in
				// time, since the results are OR-ed together.
				foreach (var ts in package.timeslot) {
					activated |= ts.inTime (0, true, false);
				}
				b &= activated;
			}
			if (!includingNotMeetLevelRequirement) {
				if (b && package.levelRequirement > RunningGame.playerInfo.Level) {
					b = false;
				}
			}
			if (b) {
				list.Add (package);
			}
		}
        return list;
    }
    
    #region Mall Period Package
 
    /// <summary>
    /// Lists period packages by the same checks as GetCanBuyPackage, but can filter to one package
    /// type, has no excluded id, and calls inTime with different flags.
    /// </summary>
    public static List<MallPeriodPackageSetting> GetCanBuyPeriodPackage(bool needFilter = false,
        MallPeriodPackageSetting.PackageType type = MallPeriodPackageSetting.PackageType.Daily, 
        bool includingNotMeetLevelRequirement = false) {
        List<MallPeriodPackageSetting> list = new List<MallPeriodPackageSetting>();
        foreach (MallPeriodPackageSetting mallPackageSetting in ServerSettingManager.Instance.dict_MallPeriodPackageSetting.Values.ToList<MallPeriodPackageSetting>())
        {
            bool canBuy = mallPackageSetting.CouldBuy();
            if (needFilter && mallPackageSetting.packageType != type)
            {
                continue;
            }
            // Failing the unlock, type or level checks skips the package at once; a failed
            // CouldBuy or timeslot check leaves canBuy false, which keeps it out of the list at
            // the end.
            if (canBuy && !mallPackageSetting.UnlockByPackage()) {
                continue;
            }
            if (canBuy && mallPackageSetting.needTrigger == false && mallPackageSetting.timeslot.Count > 0) {
                bool activated = false;
                foreach (PlayerData.Timeslot timeslot in mallPackageSetting.timeslot) {
                    activated |= timeslot.inTime(0, false, true);
                }
                canBuy &= activated;
            }
            if (!includingNotMeetLevelRequirement) {
                if (canBuy && mallPackageSetting.levelRequirement > RunningGame.playerInfo.Level) {
                    continue;
                }
            }
            if (canBuy) {
                list.Add(mallPackageSetting);
            }
        }
        return list;
    }
    #endregion
    
    #region Mall Package(same as Mall Period Package)
    /// <summary>
    /// Returns the package with this id only if it passes the same checks as GetCanBuyPackage
    /// except the excluded-id check, with the level requirement always applied; otherwise null.
    /// </summary>
    public static MallPackageSetting GetTargetPackage(int id) {
        MallPackageSetting package = ServerSettingManager.Instance.dict_MallPackageSetting[id];
        if (package == null || !package.CouldBuy()) {
            return null;
        }
		if (!package.UnlockByPackage ()) {
			return null;
		}
        if (package.timeslot.Count > 0 && package.needTrigger == false) {
            bool activated = false;
            foreach (PlayerData.Timeslot ts in package.timeslot) {
                activated |= ts.inTime(0, true, false);
            }
            if (activated == false) {
                return null;
            }
        }
        if (package.levelRequirement > RunningGame.playerInfo.Level) {
            return null;
        }
        return package;
    }
    
    /// <summary>
    /// Uses the first package of the first-purchase type in the dictionary's enumeration order and
    /// applies the same checks as GetTargetPackage, returning null when none exists or a check
    /// fails.
    /// </summary>
    public static MallPackageSetting GetFirstPurchasePackage() {
        // assume to have only one
        MallPackageSetting package = null;
        foreach (KeyValuePair<int, MallPackageSetting> i in ServerSettingManager.Instance.dict_MallPackageSetting) {
            if (i.Value.packageType == MallPackageSetting.PackageType.FristPurchase) {
                package = i.Value as MallPackageSetting;
                break;
            }
        }
        if (package == null || !package.CouldBuy()) {
            return null;
        }
		if (!package.UnlockByPackage ()) {
			return null;
		}
        if (package.timeslot.Count > 0 && package.needTrigger == false) {
            bool activated = false;
            foreach (PlayerData.Timeslot ts in package.timeslot) {
                activated |= ts.inTime(0, true, false);
            }
            if (activated == false) {
                return null;
            }
        }
        if (package.levelRequirement > RunningGame.playerInfo.Level) {
            return null;
        }
        return package;
    }
    
    /// <summary>
    /// True only when a first-purchase package exists and FindPurchaseRecord finds a record for it;
    /// the package callbacks compare this value before and after parsing.
    /// </summary>
    public static bool CheckFirstPurchasePackageRecord() {
        // assume to have only one
        MallPackageSetting package = null;
        foreach (KeyValuePair<int, MallPackageSetting> i in ServerSettingManager.Instance.dict_MallPackageSetting) {
            if (i.Value.packageType == MallPackageSetting.PackageType.FristPurchase) {
                package = i.Value;
                break;
            }
        }
        if (package == null) {
            return false;
        }
        return package.FindPurchaseRecord() != null;
    }
    #endregion

    /// <summary>
    /// Fetches subscription records in the background and runs callBack after they are stored;
    /// failures are ignored.
    /// </summary>
    public static void GetUserSubscriptionRecord(Action callBack = null)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        var request = new APIRequest(APIPath.GetSubscriptionRecord, NetworkHandler.HTTP_METHOD_GET);
        request.isBackground = true;
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (SimpleJSON.JSONNode responseJSONNode)
        {
            GetUserSubscriptionRecordCallBack(responseJSONNode);
            if (callBack != null)
            {
                callBack();
            }
        }, delegate (UnityEngine.WWW www, APIError apiError)
        {
 
        });
    }

    /// <summary>
    /// Replaces the subscription map with one record per key of user_record.
    /// </summary>
    public static void GetUserSubscriptionRecordCallBack(SimpleJSON.JSONNode node)
    {
        RunningGame.subscribeRecord = new Dictionary<string, SubscribeRecord>();
        foreach (var component in node["user_record"].JSONDict)
        {
            RunningGame.subscribeRecord[component.Key] = new SubscribeRecord(component.Value);
        }
    }

    /// <summary>
    /// Fetches the package growth record for event_id "35" and stores the response node on success;
    /// failures are ignored.
    /// </summary>
    public static void GetUserPackageGrowthRecord(Action callBack = null)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        System.Collections.Hashtable hashTable = new System.Collections.Hashtable();
        hashTable["event_id"] = "35";
        APIRequest.APICall("reward/get_user_package_growth_record", NetworkHandler.HTTP_METHOD_GET
                , hashTable
                , response => RunningGame.userPackageGrowthRecord = response["user_package_growth_record"]
                , () =>
                    {
                    }
                , 10f, true, false, false, null
            );
    }

    /// <summary>
    /// Replaces the topup dictionary, then for each event key except "me" stores its setting and,
    /// when the event is in time, posts for the user's record and reward settings. Those replies
    /// arrive later and are written into the entry under the same key; topupEventId is not changed
    /// here.
    /// </summary>
    public static void GetUserTopupEventRecord(Action callBack = null)
    {
        MainGameController.RunningGame.userTopupEventDictionary = new Dictionary<string, WelfareEventData>();
		var request = new APIRequest(APIPath.GetTopupEventSettings, NetworkHandler.HTTP_METHOD_GET);
        request.isBackground = true;

        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode response)
        {
            foreach (var key in response.Keys)
            {
                if (key.Equals("me"))
                    continue;

                System.Collections.Hashtable hashTable = new System.Collections.Hashtable();
                RunningGame.userTopupEventDictionary[key] = new WelfareEventData();
                RunningGame.userTopupEventDictionary[key].eventId = key;
                RunningGame.userTopupEventDictionary[key].setting = response[key];
                if (RunningGame.userTopupEventDictionary[key].InTime())
                {
                    hashTable["event_id"] = key;
                    APIRequest.APICall("event/get_topup_event_record", NetworkHandler.HTTP_METHOD_POST, hashTable, response2 =>
                        {
                            RunningGame.userTopupEventDictionary[key].record = response2;
                        }, () =>
                        {
                        }, 10f, false, false, false, null);
                    APIRequest.APICall("event/get_topup_event_reward_settings", NetworkHandler.HTTP_METHOD_POST, hashTable, response2 =>
                        {
                            RunningGame.userTopupEventDictionary[key].rewardSetting = response2;
                        }, () =>
                        {
                        }, 10f, false, false, false, null);
                }
            }
        }, delegate(UnityEngine.WWW www, APIError apiError)
        {
        });
    }

    /// <summary>
    /// Points topupEventId at the first in-time event in enumeration order; when none is in time
    /// the previous id stays.
    /// </summary>
    public static void UpdateTopupEventID()
    {
        foreach (var topupEvent in MainGameController.RunningGame.userTopupEventDictionary)
        {
            if (topupEvent.Value.InTime())
            {
                MainGameController.RunningGame.topupEventId = topupEvent.Key;
                break;
            }
        }
    }

    /// <summary>
    /// Same flow as the topup fetch but skips empty keys, uses GET, and bumps recordVersion.Value
    /// each time a record arrives so code watching it can tell a new record came in.
    /// </summary>
    public static void GetUserSpendingEventRecord(Action callBack = null)
    {
        MainGameController.RunningGame.userSpendingEventDictionary = new Dictionary<string, WelfareEventData>();
		var request = new APIRequest(APIPath.GetSpendingEventSettings, NetworkHandler.HTTP_METHOD_GET);
        request.isBackground = true;
        
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode response)
        {
            foreach (var key in response.Keys)
            {
                if (string.IsNullOrEmpty(key)) continue;
                if (key.Equals("me"))
                    continue;

                System.Collections.Hashtable hashTable = new System.Collections.Hashtable();
                RunningGame.userSpendingEventDictionary[key] = new WelfareEventData();
                RunningGame.userSpendingEventDictionary[key].eventId = key;
                RunningGame.userSpendingEventDictionary[key].setting = response[key];
                hashTable["event_id"] = key;
                if (RunningGame.userSpendingEventDictionary[key].InTime())
                {
                    APIRequest.APICall(APIPath.GetSpendingEventRecord, NetworkHandler.HTTP_METHOD_GET, hashTable, response2 =>
                        {
                            RunningGame.userSpendingEventDictionary[key].record = response2;
                            RunningGame.userSpendingEventDictionary[key].recordVersion.Value++;
                        }, () =>
                        {
                        }, 10f, false, false, false, null);
                    APIRequest.APICall(APIPath.GetSpendingEventRewardSettings, NetworkHandler.HTTP_METHOD_GET, hashTable, response2 =>
                        {
                            RunningGame.userSpendingEventDictionary[key].rewardSetting = response2;
                        }, () =>
                        {
                        }, 10f, false, false, false, null);
                }
            }
        }, delegate(UnityEngine.WWW www, APIError apiError)
        {
        });
    }

    /// <summary>
    /// Points spendingEventId at the first in-time spending event; with none in time the previous
    /// id stays.
    /// </summary>
    public static void UpdateSpendingEventID()
    {
        foreach (var topupEvent in MainGameController.RunningGame.userSpendingEventDictionary)
        {
            if (topupEvent.Value.InTime())
            {
                MainGameController.RunningGame.spendingEventId = topupEvent.Key;
                break;
            }
        }
    }

    /// <summary>
    /// Same flow as the spending fetch for single consumer events, without the empty-key check or
    /// the version counter.
    /// </summary>
    public static void GetUserSingleConsumerEventRecord(Action callBack = null)
    {
        MainGameController.RunningGame.userSingleConsumerEventDictionary = new Dictionary<string, WelfareEventData>();
		var request = new APIRequest(APIPath.GetSingleConsumerEventSetting, NetworkHandler.HTTP_METHOD_GET);
        request.isBackground = true;

        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode response)
        {
            foreach (var key in response.Keys)
            {
                if (key.Equals("me"))
                    continue;

                System.Collections.Hashtable hashTable = new System.Collections.Hashtable();
                RunningGame.userSingleConsumerEventDictionary[key] = new WelfareEventData();
                RunningGame.userSingleConsumerEventDictionary[key].eventId = key;
                RunningGame.userSingleConsumerEventDictionary[key].setting = response[key];
                hashTable["event_id"] = key;
                if (RunningGame.userSingleConsumerEventDictionary[key].InTime())
                {
                    APIRequest.APICall(APIPath.GetSingleConsumerEventRecord, NetworkHandler.HTTP_METHOD_GET, hashTable, response2 =>
                        {
                            RunningGame.userSingleConsumerEventDictionary[key].record = response2;
                        }, () =>
                        {
                        }, 10f, false, false, false, null);
                    APIRequest.APICall(APIPath.GetSingleConsumerRewardSetting, NetworkHandler.HTTP_METHOD_GET, hashTable, response2 =>
                        {
                            RunningGame.userSingleConsumerEventDictionary[key].rewardSetting = response2;
                        }, () =>
                        {
                        }, 10f, false, false, false, null);
                }
            }
        }, delegate(UnityEngine.WWW www, APIError apiError)
        {
        });
    }

    /// <summary>
    /// Points singleConsumerEventId at the first in-time single consumer event; with none in time
    /// the previous id stays.
    /// </summary>
    public static void UpdateSingleConsumerEventID()
    {
        foreach (var topupEvent in MainGameController.RunningGame.userSingleConsumerEventDictionary)
        {
            if (topupEvent.Value.InTime())
            {
                MainGameController.RunningGame.singleConsumerEventId = topupEvent.Key;
                break;
            }
        }
    }

    /// <summary>
    /// Updates the single consumer event record.
    /// </summary>
    /// <param name="price">Price.</param>
	public static void UpdateSingleSingleConsumerEventRecord(float price) {
        // Works on the current single consumer event only when its reward settings and record are
        // both loaded; only the first reward whose required_score equals price exactly is touched.
        WelfareEventData singleConsumerEvent = MainGameController.RunningGame.currentSingleConsumerEvent;
        if (singleConsumerEvent.rewardSetting != null && singleConsumerEvent.record != null)
        {
            foreach (var component in singleConsumerEvent.rewardSetting.JSONDict)
            {
                if (component.Value["required_score"].AsFloat == price)
                {
                    // A reward with no record entry gets one with both counts at "0", and this
                    // first purchase is not counted; an existing entry's current_score goes up by
                    // one as a string, so price 30 matching a reward at "2" leaves it at "3".
                    if (singleConsumerEvent.record["reward_list"][component.Key] == null)
                    {
                        SimpleJSON.JSONNode dummyRecord = new SimpleJSON.JSONNode();
                        dummyRecord.Add("current_score", "0");
                        dummyRecord.Add("claimed_count", "0");
                        singleConsumerEvent.record["reward_list"].Add(component.Key, dummyRecord);
                    }
                    else
                        singleConsumerEvent.record["reward_list"][component.Key]["current_score"] = (singleConsumerEvent.record["reward_list"][component.Key]["current_score"].AsInt + 1).ToString();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Finds the exchange item whose SettingId matches the record's setting_id, copies the bought
    /// count and status to it, and stops at the first match; no match changes nothing.
    /// </summary>
    static void AssignItemStatusWithSettingId(SimpleJSON.JSONNode userRecordItem)
    {
        foreach (KeyValuePair<int, ExchangeItemSetting> pair in ServerSettingManager.Instance.dict_AllExchangeItemSettings)
        {
            ExchangeItemSetting collection = pair.Value;
            foreach (ExchangeItemData itemData in collection.ExchangeItemDataList)
            {
                if (itemData.SettingId == userRecordItem["setting_id"].AsInt)
                {
                    itemData.BoughtCount = userRecordItem["count"].AsInt;
                    itemData.Status = (ExchangeItemElement.StatusType)userRecordItem["status"].AsInt;
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Posts setting_id 0 for the user's exchange records, then clears and rebuilds
    /// playerInfo.exchangeItemRecord and copies each record's count and status onto the matching
    /// exchange setting item.
    /// </summary>
    public static void GetUseCollectAndExchangeItemEventRecord(Action callBack = null) {
        System.Collections.Hashtable postData = new System.Collections.Hashtable();
        postData.Add ("setting_id", 0);
        APIRequest.APICall ("exchange/getUserRecord", NetworkHandler.HTTP_METHOD_POST, postData, (response) => {
            SimpleJSON.JSONNode records = response ["user_record"];
            if (records != null) {
                SimpleJSON.JSONArray recordArray = records.AsArray;
                RunningGame.playerInfo.exchangeItemRecord.Clear();
                foreach (SimpleJSON.JSONNode exchangeItemRecord in recordArray) {
                    RunningGame.playerInfo.exchangeItemRecord.Add(new ExchangeItemData(exchangeItemRecord));
                    AssignItemStatusWithSettingId (exchangeItemRecord);
                }
            }
        }, null, 10f, true, false, false, null);
    }

    /// <summary>
    /// On success recomputes the system block map from the current playerInfo; the response node
    /// itself is not read here.
    /// </summary>
    public static void GetUserMeta()
    {
        APIRequest.APICall(APIPath.QueryMeta, NetworkHandler.HTTP_METHOD_GET, null, response =>
        {
            RunningGame.dict_blockSysGuide = GameSystemBlocker.checkSystemIsBlock(RunningGame.playerInfo);
        }, null, 10f, true, false, false, null);
    }



    // companion
    public static void GetUserCompanionList()
    {
        // Hands the whole response to CompanionManager to update the user's companions.
        APIRequest.APICall(APIPath.GetUserCompanionList, NetworkHandler.HTTP_METHOD_GET, null, response =>
        {
            CompanionManager.Instance.UpdateUserCompanions(response);
        }, null, 10f, true, false, false, null);
    }

    // pet event
    public static void GetUserEventData()
    {
        // Sends the pet event id chosen by EventManager and stores the pet_event_user node as the
        // user's event data.
        Hashtable hashTable = new Hashtable();
        hashTable.Add("eventId", EventManager.CurrentEventId());

        APIRequest.APICall(APIPath.GetUserEventData, NetworkHandler.HTTP_METHOD_GET, hashTable, response =>
        {
            EventManager.Instance.UserEventData = new UserEventData(response["pet_event_user"]);
        }, null, 10f, true, false, false, null);
    }
    
    /// <summary>
    /// Same request as GetUserEventData, but with EventMoraManager's current event id and its own
    /// update method.
    /// </summary>
    public static void GetUserEventMoraData()
    {
        Hashtable hashTable = new Hashtable();
        hashTable.Add("eventId", EventMoraManager.CurrentEventId());
        
        APIRequest.APICall(APIPath.GetUserEventData, NetworkHandler.HTTP_METHOD_GET, hashTable, response =>
                           {
            EventMoraManager.Instance.UpdateUserEventData(response["pet_event_user"]);
        }, null, 10f, true, false, false, null);
    }

    // gacha
    public static void GetUserGachaGuaranteeRecord()
    {
        // Passes the gacha guarantee record response to GachaManager as is.
        APIRequest.APICall(APIPath.GetGuaranteeRecord, NetworkHandler.HTTP_METHOD_GET, null, response =>
        {
            GachaManager.Instance.UpdateGuaranteeRecord(response);
        }, null, 10f, true, false, false, null);
    }

    // user pvp key setting data
    public static void GetUserBattleKeyMeta()
    {
        APIRequest.APICall(APIPath.GetUserBattleKeyMeta, NetworkHandler.HTTP_METHOD_GET, null, response =>
        {
            // Updates the player's event battle data only when the response has user_profile.
            if (response["user_profile"] != null)
            {
                RunningGame.playerInfo.SetEventBattleData(response["user_profile"]);
            }
        }, null, 10f, true, false, false, null);
    }

    /// <summary>
    /// Points collectAndExchangeItemEventId at the first in-time entry of its dictionary; with none
    /// in time the previous id stays.
    /// </summary>
    public static void UpdateCollectAndExchangeItemEventID()
    {
        foreach (var collectEvent in MainGameController.RunningGame.userCollectAndExchangeItemEventDictionary)
        {
            if (collectEvent.Value.InTime())
            {
                MainGameController.RunningGame.collectAndExchangeItemEventId = collectEvent.Key;
                break;
            }
        }
    }
    #endregion

    /// <summary>
    /// Requests event quest settings with a 10-second timeout; GetEventQuestSettingsCallback stores
    /// them.
    /// </summary>
    public static void GetEventQuestSettings()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest.APICall(APIPath.EventQuestSetting, NetworkHandler.HTTP_METHOD_GET, null, GetEventQuestSettingsCallback, Utility.hideHalfLoadingIndicator
                , 10f, false, false, false, null);
    }
    
    #region GLYPH
    /// <summary>
    /// Refreshes the player's glyphs and, on success, clears the glyph store before adding the new
    /// list, so glyphs no longer owned disappear; on error the store is left as it was.
    /// </summary>
    public static void GetUserGlyphData()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        glyphService.RefreshUserGlyph(list => {
            Utility.hideHalfLoadingIndicator();

            InfoManagerOf<UserGlyph>.instance.Clear();
            InfoManagerOf<UserGlyph>.instance.AddOrUpdate(list);
        }, 
                                 (error => {
            Utility.hideHalfLoadingIndicator();
                              })); 
    }
    #endregion
    
    /// <summary>
    /// Rebuilds event quest settings grouped by category and then by quest id; a repeated id within
    /// one category makes Add throw.
    /// </summary>
    private static void GetEventQuestSettingsCallback(SimpleJSON.JSONNode responseNode)
    {
        Utility.hideHalfLoadingIndicator();
        ServerSettingManager.Instance.dict_EventQuestSettings = new Dictionary<int, Dictionary<int, EventQuestSetting>>();
        foreach (var questNode in responseNode["quest_settings"].JSONDict)
        {
            var append = new EventQuestSetting(questNode.Value);
            if (!ServerSettingManager.Instance.dict_EventQuestSettings.ContainsKey(append.catID))
            {
                ServerSettingManager.Instance.dict_EventQuestSettings[append.catID] = new Dictionary<int, EventQuestSetting>();
            }
            ServerSettingManager.Instance.dict_EventQuestSettings[append.catID].Add(append.id, append);
        }
    }

    #region EXPEDITION
    /// <summary>
    /// Stores the expedition record when the response has one and only then calls callBack, so a
    /// response without a record never runs it.
    /// </summary>
    public static void GetExpeditionData(Action callBack = null)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        var request = new APIRequest(APIPath.GetExpeditionRecord, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(SimpleJSON.JSONNode responseJSONNode)
        {
            Utility.hideHalfLoadingIndicator();
            if (responseJSONNode["expedition_record"] != null)
            {
                SimpleJSON.JSONNode _node = responseJSONNode["expedition_record"];
                RunningGame.playerInfo.ExpeditionRecord = new ExpeditionData(_node);
                if (callBack != null)
                {
                    callBack();
                }
            }
        }, delegate(UnityEngine.WWW www, APIError apiError)
        {
            Utility.hideHalfLoadingIndicator();
        });
    }
    #endregion

    #region Account Analytic Reward
    public static void GetAccountAnalyticDataList(Action callBack = null)
    {
        Utility.showLoadingIndicator(false, 0.5f);
    }

    #endregion
    
    #region GuideLog
    
    /// <summary>
    /// Logs a coop room action: join with owner gives "create", join without owner gives "join",
    /// leaving with owner gives "cancel", and leaving without owner gives "exit"; the room type is
    /// included only for the owner, and no response handler is given.
    /// </summary>
    public static void SendCoopRoomLog(bool owner, bool join, string type, string battleId, string lobbyId)  {
        System.Collections.Hashtable postData = new System.Collections.Hashtable();
        SimpleJSON.JSONNode node = SimpleJSON.JSONNode.Parse("{}");
        SimpleJSON.JSONNode param = SimpleJSON.JSONNode.Parse("{}");
        postData["action"] = "userorbit";
        node.Add("module", "cooperation");
        if (join)
            node.Add("action", owner ? "create" : "join");
        else
            node.Add("action", owner ? "cancel" : "exit" );
        if (owner)
            param.Add ("type", type);
        param.Add("battle_id", battleId);
        param.Add("room_id", lobbyId);
        node.Add("param" , param);
        postData["data"] = node;
        APIRequest.APICall (APIPath.GuideLog, NetworkHandler.HTTP_METHOD_POST, postData, null, null, 10f, true, false, false, null);
    }

    #endregion

    #region SEARCH BY ID
    /// <summary>
    /// Searches every cached group and difficulty in dict_MapGroup linearly and returns the first
    /// chapter with the id, or null.
    /// </summary>
    public ChapterData FindChapter(string chapterId)
    {
        foreach(var dict in dict_MapGroup) {
            foreach(var chapter in dict.Value) {
                if (chapter.Value.chapterId == chapterId) {
                    return chapter.Value;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Searches every stage of every cached chapter in dict_MapGroup and returns the first with the
    /// id, or null.
    /// </summary>
    public StageObject FindStage(string stageId)
    {
        foreach (var dict in dict_MapGroup)
        {
            foreach (var chapter in dict.Value)
            {
                foreach (var stage in chapter.Value.StageList)
                {
                    if (stage.StageId == stageId)
                    {
                        return stage;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first cached stage whose PreStageId is the given id, that is, the stage that
    /// follows it; null when none is cached.
    /// </summary>
    public StageObject FindNextStage(string stageId) {
        foreach (var dict in dict_MapGroup) {
            foreach (var chapter in dict.Value) {
                foreach (var stage in chapter.Value.StageList) {
                    if (stage.PreStageId == stageId) {
                        return stage;
                    }
                }
            }
        }
        return null;
    }

    #endregion
    
    #region SEARCH BY ID Chapter
    /// <summary>
    /// Same stage search as FindStage, but over dict_Chapter instead of dict_MapGroup.
    /// </summary>
    public StageObject FindStageByChapter(string stageId)
    {
        foreach (var dict in dict_Chapter)
        {
            foreach (var chapter in dict.Value)
            {
                foreach (var stage in chapter.Value.StageList)
                {
                    if (stage.StageId == stageId)
                    {
                        return stage;
                    }
                }
            }
        }
        return null;
    }
    #endregion
}
