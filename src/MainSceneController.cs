/*
 * Runs the main menu scene: Awake publishes this component as the static Instance and applies the
 * bottom-bar locks, and Start sets up layout, push notifications and the nav bar. Start then, when
 * the container is empty, mounts the first page chosen from RestorePageAction, and sends
 * background requests for guild buildings and friend ids. The bottom-bar handler and the
 * OnClick_Page* methods share currentPage, isShowingSetting, _selectedBtnObj and the lock* fields.
 * Each one checks story playback, the daily relogin, an open setting page and the locks before it
 * mounts a page into _controllerContainer through addControllerToContainer. Get* methods lazily
 * build sub-pages parked under pageStore. Update polls mail on a static counter, watches for the
 * daily reset and routes Escape through a fixed priority chain, while loadMapByGroupId chooses and
 * builds the chapter map.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Beebyte.Obfuscator;

public class MainSceneController : MonoBehaviour {

	/// <summary>
	/// Seconds between mail polls: Update adds Time.deltaTime to REFRESH_MAIL_COUNTER and sends a
	/// GetNewMails request once the counter reaches this value.
	/// </summary>
	private const int REFRESH_MAIL_LIST_PERIOD = 180;
	/// <summary>
	/// Static, so elapsed time is kept across instances of this scene and can be moved by the
	/// static GetMails; the setter methods below all position it relative to
	/// REFRESH_MAIL_LIST_PERIOD.
	/// </summary>
	private static float REFRESH_MAIL_COUNTER = 0;

	/// <summary>
	/// Underlying values follow declaration order starting at None = 0, so inserting or reordering
	/// members shifts the value of every later member.
	/// </summary>
	public enum EventCode
	{
		None, //0
		Daily_Quest_Complete, //1
		Connection_Move, //2
		Disconncetion_Move, //3
		Level_Up, //4

		Gacha_Event, //5
		Tutorial_Event, //6
		Pet_Level_Up, //7 對應unity端特殊狀態finger, 無法透過event restore

		Pet_Evolution, //9
		Guild_Boss_Clear, //10
		Guild_Boss_Apply, //11
		Guild_Building_Skill_Upgrade, //12
		VIP_FREE_LEADER_SKILL_REFRESH, //13 vip.can_free_leader_skill_refresh == 1來觸發
		None_1 //14 避免策劃又弄錯
	}

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; the static helpers LoadGroupMap,
    /// CheckTutorialFingerBottomBar and ActivateMainScene test Instance for null and do nothing
    /// when no scene controller is live.
    /// </summary>
    private static MainSceneController _instance;
	public static MainSceneController Instance { get { return _instance; } }

	public AnchorNine ScreenAnchor;
	public GameObject _controllerContainer;
	public GameObject _navBarObject;

	public UIRoot uiRoot;
	[SerializeField] GameObject _settingPagePrefab;

	[SerializeField] UIButton _mainBtn;
	[SerializeField] UIButton _characterBtn;
	[SerializeField] UIButton _summonBtn;
	[SerializeField] UIButton _storeBtn;
	[SerializeField] UIButton _GuildBtn;
	[SerializeField] UIButton _FriendBtn;
    public UISprite NewUnlockGuildIcon;
	public UISprite NewUnlockFriendIcon;

	public UIButton MainBtn { get { return _mainBtn; } }
	public UIButton CharacterBtn { get { return _characterBtn; } }
	public UIButton SummonBtn { get { return _summonBtn; } }
	public UIButton StoreBtn { get { return _storeBtn; } }
	public UIButton GuildBtn { get { return _GuildBtn; } }
	public UIButton FriendBtn { get { return _FriendBtn; } }

	[SerializeField] GameObject _tapFinger;
	[SerializeField] public GameObject _GuideMask;
	[SerializeField] protected GameObject _DailySigninPrefab;

	public long lostFouseTime = 0;
	/// <summary>
	/// Time.time of the last once-per-second daily-reset check in Update; the gap to the current
	/// Time.time decides when the next check runs.
	/// </summary>
	public float timer = 0f;
	private bool _storyDidShow = false;
	/// <summary>
	/// Set as the last step of Start; before that, OnBottomBarItemClicked skips its lock rejection
	/// entirely.
	/// </summary>
	private bool _inited = false;

	/* UI Anchors*/

	// Current uped page
	private GameObject _currentDisaplyController;

	// User tabbed bottom bar
	private GameObject _selectedBtnObj;

	/// <summary>
	/// The first bottom-bar selection lights its glow at once with no sound or bounce; every later
	/// selection plays the footer sound and runs startMenuBtnAnimate instead.
	/// </summary>
	private bool firstTab = true;
	/// <summary>
	/// True while a setting page pushed by ShowSettingPage is up; CloseSetting and
	/// checkStartMenuBtnAnimation pop that page instead of switching tabs while it is set.
	/// </summary>
	public bool isShowingSetting = false;
	/// <summary>
	/// When true, Update ignores the Escape key completely.
	/// </summary>
	public bool blockBackButton;
	/// <summary>
	/// Static flags: goRelogin is held while the relogin alert is showing and goBattle marks a
	/// battle transition; either one stops Update from testing for the daily reset, and goBattle
	/// also makes CheckNewDayRelogin return false.
	/// </summary>
	public static bool goRelogin = false;
	public static bool goBattle = false;

	/* 系統鎖定的物件*/
	public BlockSysGuide lockSummon;
	/// <summary>
	/// Each lock* field is non-null while its system is blocked and null once it is open;
	/// isFunctionLocked only tests for null, and checkSystemLock swaps the field between the guide
	/// object and null.
	/// </summary>
	public BlockSysGuide lockGuild;
	public BlockSysGuide lockFriend;
	public BlockSysGuide lockShop;
	public BlockSysGuide lockTeamEdit;

	// Debug Panel
	public UILabel lb_debug;

	// 目前所在頁
	public MenuPageEnum currentPage;

	// 各章節MapIcon
	public AssetBundle bundleTower;
	/// <summary>
	/// Indexed by chapter group id in loadMapByGroupId, after the index is clamped to the array
	/// length and to ServerSettingManager's finalGroupId.
	/// </summary>
	public GameObject[] prefabChapter;
	public Dictionary<string, Texture> dict_ChapterMaps = new Dictionary<string, Texture>();

	// Summon Prompt RootView
	public PromptRoot summonPromptRoot;
	// Char Prompt RootView
	public PromptRoot charPromptRoot;

	// 目前選中的章節
	public ChapterMap curMap;

	/* 顯示各個page用的Instance */
	public NoticeCenter noticeCenter;

	[UnityEngine.Header(" - Prefabs - ")]
	public GameObject prefabTeamEditor;
	public GameObject prefabExploreTeamEditor;
	public GameObject prefabDeathMatchTeamEditor;
	public GameObject prefabBackPack;
	public GameObject prefabBossBackPack;
	public GameObject prefabPetBackPack;
	public GameObject prefabFriends;
	public GameObject prefabGodDetail;
	public GameObject prefabBossDetail;
	public GameObject prefabEventAlbumPanel;
	public GameObject prefabPetDetail;
	public GameObject prefabProfile;
	public GameObject prefabGuild;
	public GameObject prefabCreateGuild;
	public GameObject prefabItemPack;
	public GameObject prefabMultiSummonResult;

	/// <summary>
	/// pageStore parks inactive pages; CheckPageInStore treats a cached page as reusable only while
	/// its parent is still pageStore, so pages mounted elsewhere get a throwaway copy instead.
	/// </summary>
	[UnityEngine.Header(" - 各個頁面GameObject - ")]
	[UnityEngine.Tooltip("Inactive page storage")]
	public Transform pageStore;

	public GameObject pageMain;
	public GameObject pageTeam;
	public GameObject pageSummon;
	public GameObject pageShop;
	public GameObject pageGuild;
	public GameObject pageCreateGuild;
	public GameObject pageFriend;
	public GameObject pageProfile;

	[UnityEngine.Header(" - 副頁 - ")]
	public GameObject teamEditor;
	public GameObject exploreTeamEditor;
	public GameObject deathMatchTeamEditor;

	public GameObject godList;
	public GameObject bossList;
	public GameObject summonedList;
	public GameObject nonSummonList;
	public GameObject friendList;
	public GameObject godDetail;
	public GameObject bossDetail;
	public GameObject petEventAlbumPanel;
	public GameObject petDetail;
	public GameObject multiSummonResult;

	public StoryPlayer storyPlayer;

	public System.Action ReceviceCallBack;
	public System.Action<string,string> ReceviceFriendChatCallBack;
	public System.Action TalkCallBack;

	private UI2DSprite debugBase;

	/// <summary>
	/// Set by ShowProfile and cleared when Escape closes the profile, so the back key reaches the
	/// profile before any page navigation.
	/// </summary>
	bool isProfileShowed = false;
	bool isQuitGameShowed = false;

	/// <summary>
	/// Subscribed in Start to the UTNotifications registration event; posts the platform name and
	/// device token to UpdatePushNotification with a 10-second timeout, and both callbacks ignore
	/// the outcome.
	/// </summary>
	private void OnSendRegistrationIdHandler(string providerName, string registrationId)
	{
		Utility.Log("providerName: " + providerName + "; registrationId: " + registrationId);

		System.Collections.Hashtable parameters = new System.Collections.Hashtable();
		parameters.Add("device_token", registrationId);
		parameters.Add("platform", providerName);

		APIRequest request = new APIRequest(APIPath.UpdatePushNotification, NetworkHandler.HTTP_METHOD_POST, parameters);

		APIRequester.Instance.SendAPIRequestWithResponse(request,
			(responseJSONNode) =>
			{
				//請求UpdateDevRegID 成功回來

			},
			(www, apiError) =>
			{
				//請求UpdateDevRegID 失敗
			},
			null, 10f, false);
	}
        
	/// <summary>
	/// Instance is assigned before any other work, and lock colours are applied here so the bottom
	/// buttons are already greyed before Start runs; DeathMatchManager state is cleared on each
	/// entry into this scene.
	/// </summary>
	void Awake()
	{
		_instance = this;
		UpdateBottomButton();
		DeathMatchManager.instance.Clear();
    }
	public IEnumerator GetIABProduect()
	{

		yield break;
	}

	/// <summary>
	/// Rebuilds dict_blockSysGuide from the player's data, then refreshes the Summon, Shop,
	/// TeamPetEdit and Friend locks against it; lockGuild is not touched here.
	/// </summary>
	public void UpdateBottomButton()
	{
		MainGameController.RunningGame.dict_blockSysGuide = GameSystemBlocker.checkSystemIsBlock (MainGameController.RunningGame.playerInfo);

		checkSystemLock (SummonBtn, GameSystemBlocker.BlockedSystemType.Summon, ref lockSummon);
		checkSystemLock (StoreBtn, GameSystemBlocker.BlockedSystemType.Shop, ref lockShop);
		checkSystemLock (CharacterBtn, GameSystemBlocker.BlockedSystemType.TeamPetEdit, ref lockTeamEdit);
		checkSystemLock (FriendBtn, GameSystemBlocker.BlockedSystemType.Friend, ref lockFriend);
	}

	/// <summary>
	/// Clearing the singleton turns the static helpers into no-ops once this scene is gone.
	/// </summary>
	void OnDestroy()
	{
		_instance = null;
	}

	void Start () 
	{
		// Tablets fit the UI root to screen height instead of width.
		if (Utility.isIpadOrTablet())
		{
			uiRoot.fitWidth = false;
			uiRoot.fitHeight = true;
		}

		// 直接進入指定地圖時打開全黑loading界面
		if (MainGameController.RunningGame.RestorePageAction.PageId != RestorePageId.None)
		{
			// A pending restore covers the scene with the black loading screen; the Close further
			// down runs only when no restore is pending, so this method leaves that screen open.
			SceneLoading.Show ();
		}

		#region PushNotification
		UTNotifications.Manager.Instance.SetNotificationsEnabled(true);

		// Attaching the handler before Initialize means a registration id raised during
		// initialization still reaches OnSendRegistrationIdHandler.
		UTNotifications.Manager.Instance.OnSendRegistrationId += OnSendRegistrationIdHandler;

		UTNotifications.Manager.Instance.Initialize(true, 0, false);
		#endregion

		BundleManager.GetInstance ().Remapping ();

		// The login_complete call is sent once, and the static flag is cleared so entering this
		// scene again does not resend it.
		if (MainGameController.shouldAPI_LoginComplete) {
			Debug.Log ("[API] Login_Complete");
			APIRequest.APICall ("user/login_complete", NetworkHandler.HTTP_METHOD_GET, new System.Collections.Hashtable ());
			MainGameController.shouldAPI_LoginComplete = false;
		}

		///開啟進入遊戲時的背景音樂
		SoundManger.Instance.ResetVolumn();
		SoundManger.PlayBackgroundMusic(SoundManger.MainSceneBackgroundMusicName);
		// 顯示底部功能列
		NavBar nav = NavBar.Instance;
		// Top and bottom bars are shown, while the title bar, back button and chat button are
		// hidden for the root menu.
		nav.navTopBar.Visible(true, false);
		nav.navBottomBar.Visible(true, false);
		nav.navTitleBar.Visible(false, false);
		nav.navBackButton.Visible(false, false);
		nav.navChatButton.Visible(false, false);
		// 顯示MainPage
		if (_controllerContainer.transform.childCount == 0)
		{
			// Only runs while the container is empty: guild restore ids open the guild tab, the
			// pet and god restore ids open the team tab, Summon opens summon, and any other id,
			// ItemBackpack included, falls back to the main page.
			if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.GuildBoss ||
				MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.GuildBuilding)
			{
				OnClick_PageGuild();
			}
			else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.GodLevelUp ||
					 MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PetMenu ||
					 MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.GodDetail ||
					 MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PetDetail_Summoned ||
					 MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PetDetail_nonSummoned ||
					 MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp ||
					 MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp_RedirectPopup)
			{
				OnClick_PageTeam();

				// For PetMenu the team page itself is the target, so the restore is ended right
				// away; the other team ids stay pending for later handling.
				if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PetMenu)
				{
					MainGameController.RunningGame.RestorePageActionEnd();
				}
			}
			else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Summon)
			{
				OnClick_PageSummon ();
			}
			else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.ItemBackpack)
			{
				OnClick_PageMain ();
			}
			else //場景重繪了，所以會跳回到主場景
			{
				OnClick_PageMain ();
			}
		}

		// 跳過直接進去各地圖的檢查
		if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.None && TutorialManager.CurrentTutorial.CurrentTutorialStep () != TutorialStepID.None)
		{
			// With no restore pending and a tutorial step active, the loading screen is closed
			// here.
			SceneLoading.Close ();
		}

		// Registers with the chat socket before the background requests go out.
		ConnectNodeServer();

		PlayerData me = MainGameController.RunningGame.playerInfo;

		// Load guild building data
		if (me.guildData != null && !string.IsNullOrEmpty(me.guildData.GuildId))
		{
			// For each building id in meta_value that ServerSettingManager already knows, the
			// metadata is updated and Addition is set to (Level - 1) * _additionPerLv; for
			// example, level 3 with 5 per level gives 10, and unknown ids are skipped.
			APIRequest.APICall(APIPath.GuildBuildingDetail, NetworkHandler.HTTP_METHOD_GET, new System.Collections.Hashtable(), (jsonNode) =>
			{
				if (jsonNode["meta_value"] != null)
				{
					foreach (string buildingId in jsonNode["meta_value"].Keys)
					{
						if (ServerSettingManager.Instance.dict_GuildBuildingsInfo.ContainsKey(buildingId))
						{
							GuildBuildingItem building = ServerSettingManager.Instance.dict_GuildBuildingsInfo[buildingId];
							building.UpdateMeta(jsonNode["meta_value"][buildingId]);
							building.Addition.Value = (building.Level - 1) * building._additionPerLv;
						}
					}
				}
			}, null, 10, false, false, false, null);
		}

		// Load battle friend data
		APIBattleFriends.Share.RequestList();

        // Get friend ids
		APIRequest.APICall(APIPath.AddedFdList, NetworkHandler.HTTP_METHOD_GET, new System.Collections.Hashtable(), (jsonNode) =>
		{
			// Runs when the response arrives, after Start has returned; each fd_list entry's
			// user_id is appended to the player's FriendIDList.
			if (jsonNode["fd_list"] != null)
			{
				foreach (SimpleJSON.JSONNode friendInfoNode in jsonNode["fd_list"].AsArray)
				{
					me.FriendIDList.Add(friendInfoNode["user_id"].Value);
				}
			}
		}, null, 10, false, false, false, null);

		// Pending restores go through restorePageCheck, which then queues the tutorial finger and
		// lock refresh.
		if (MainGameController.RunningGame.RestorePageAction.PageId != RestorePageId.None)
		{
			restorePageCheck ();
		}

		_inited = true;
	}

	/// <summary>
	/// Hides the summon prompt first, and leaves it hidden while summoning is locked. Otherwise it
	/// shows the prompt when a free draw is available, or schedules EnableDrawPrompt for the
	/// remaining seconds. For example, NextFreeDraw 1000 with server time 940 re-enables it after
	/// 60 seconds.
	/// </summary>
	public void CountDownFreeDraw()
	{
		this.summonPromptRoot.gameObject.SetActive (false);

		if (isFunctionLocked (SummonBtn.gameObject))
		{
			return;
		}

		if (MainGameController.RunningGame.playerInfo.CanFreeDraw)
		{
			this.summonPromptRoot.gameObject.SetActive (true);
		}
		else 
		{
			this.summonPromptRoot.gameObject.SetActive (false);
			Invoke ("EnableDrawPrompt", MainGameController.RunningGame.playerInfo.NextFreeDraw - GameTime.Instance.ServerUnixForCountDown);
		}
	}

	/// <summary>
	/// CountDownFreeDraw calls this by name through Invoke, so its name must stay in step with that
	/// string.
	/// </summary>
	[SkipRename]
	public void EnableDrawPrompt()
	{
		this.summonPromptRoot.gameObject.SetActive (true);
	}

	void OnApplicationPause(bool pause){
	}
	#region 切換子頁時的read-only資料
	/// <summary>
	/// forceNew is derived from whether the cached editor has left pageStore. If it is in use
	/// elsewhere, a fresh editor marked destroyWhenPop is returned and the cache is left as is. A
	/// null cache counts as in store, so the first call builds and caches the shared editor.
	/// </summary>
	public GameObject GetTeamEditor()
	{
		bool forceNew = !CheckPageInStore(teamEditor);

		if (teamEditor == null || forceNew)
		{
			GameObject go = GameObject.Instantiate(prefabTeamEditor) as GameObject;
			go.transform.parent = pageStore;
			go.transform.Reset ();
			TeamArrangementPage page = go.GetComponent<TeamArrangementPage>();
			page.destroyWhenPop = forceNew;

			// A forced instance is handed back without being cached, so the shared editor stays
			// the one in pageStore.
			if(forceNew)
				return go;

			teamEditor = go;
		}
		return teamEditor;
	}

	/// <summary>
	/// Same build-or-reuse pattern as GetTeamEditor, except the caller decides whether a throwaway
	/// copy is needed instead of the store check.
	/// </summary>
	public GameObject GetExploreTeamEditor(bool forceNew = false)
	{
		if (exploreTeamEditor == null || forceNew)
		{
			GameObject go = GameObject.Instantiate(prefabExploreTeamEditor) as GameObject;
			go.transform.parent = pageStore;
			go.transform.Reset ();

			ExploreTeamArrangementPage page = go.GetComponent<ExploreTeamArrangementPage>();
			page.destroyWhenPop = forceNew;

			if(forceNew)
				return go;
			
			exploreTeamEditor = go;
		}
		return exploreTeamEditor;
	}

	public GameObject GetDeathMatchTeamEditor(bool forceNew = false)
	{
		if (deathMatchTeamEditor == null || forceNew)
		{
			GameObject go = GameObject.Instantiate(prefabDeathMatchTeamEditor) as GameObject;
			go.transform.parent = pageStore;
			go.transform.Reset ();

			DeathMatchTeamArrangementPage page = go.GetComponent<DeathMatchTeamArrangementPage>();
			page.destroyWhenPop = forceNew;

			if(forceNew)
				return go;
			
			deathMatchTeamEditor = go;
		}
		return deathMatchTeamEditor;
	}

	public GameObject GetGodList(bool forceNew = false)
	{
		if (godList == null || forceNew)
		{
			GameObject go = GameObject.Instantiate(prefabBackPack) as GameObject;
			go.transform.parent = pageStore;
			go.transform.Reset ();
			CharacterBackpackPage page = go.GetComponent<CharacterBackpackPage>();
			// The backpack prefab is switched into the all-god listing mode before first use.
			page.Mode = CharacterBackpackPage.CharacterBackpackMode.AllGodBackpack;
			page.destroyWhenPop = forceNew;

			if(forceNew)
				return go;

			godList = go;
		}
		return godList;
	}

	public GameObject GetBossList(bool forceNew = false)
	{
		if (bossList == null || forceNew)
		{
			GameObject go = GameObject.Instantiate(prefabBossBackPack) as GameObject;
			go.transform.parent = pageStore;
			go.transform.Reset ();
			CharacterBackpackPage page = go.GetComponent<CharacterBackpackPage>();
			// Built from the boss backpack prefab but set to the same AllGodBackpack mode as the
			// god list.
			page.Mode = CharacterBackpackPage.CharacterBackpackMode.AllGodBackpack;
			page.destroyWhenPop = forceNew;

			if(forceNew)
				return go;
			
			bossList = go;
		}
		return bossList;
	}

	public GameObject GetSummonList(bool forceNew = false)
	{
		if (summonedList == null || forceNew)
		{
			GameObject go = GameObject.Instantiate(prefabPetBackPack) as GameObject;
			go.transform.parent = pageStore;
			go.transform.Reset ();
			CharacterBackpackPage page = go.GetComponent<CharacterBackpackPage>();
			// true selects the summoned-pet listing; GetNonSummonList passes false on the plain
			// backpack prefab.
			page.setupPetListOutMode(true);
			page.destroyWhenPop = forceNew;

			if(forceNew)
				return go;
			
			summonedList = go;
		}
		return summonedList;
	}

	/// <summary>
	/// Has no forced-copy path: every call returns the single cached instance, built on first use.
	/// </summary>
	public GameObject GetNonSummonList()
	{
		if (nonSummonList == null)
		{
			nonSummonList = GameObject.Instantiate(prefabBackPack) as GameObject;
			nonSummonList.transform.parent = pageStore;
			nonSummonList.transform.Reset ();
			CharacterBackpackPage page = nonSummonList.GetComponent<CharacterBackpackPage>();
			page.setupPetListOutMode(false);
		}
		return nonSummonList;
	}

	public GameObject GetFriendList()
	{
		if (friendList == null)
		{
			friendList = GameObject.Instantiate(prefabFriends) as GameObject;
			friendList.transform.parent = pageStore;
			friendList.transform.Reset ();
		}
		return friendList;
	}

	/// <summary>
	/// Uses the same pageStore test as GetTeamEditor, so an open detail page causes a disposable
	/// second copy instead of being moved.
	/// </summary>
	public GameObject GetGodDetail()
	{
		bool forceNew = !CheckPageInStore(godDetail);

		if (godDetail == null || forceNew)
		{
			GameObject go = GameObject.Instantiate(prefabGodDetail) as GameObject;
			go.transform.parent = pageStore;
			go.transform.Reset ();
			GodDetailPage_v2 page = go.GetComponent<GodDetailPage_v2>();
			page.destroyWhenPop = forceNew;

			if(forceNew)
				return go;
			
			godDetail = go;
		}
		return godDetail;
	}
		

	public GameObject GeEventAlbumPanel()
	{
		bool forceNew = !CheckPageInStore(petEventAlbumPanel);

		if (petEventAlbumPanel == null || forceNew)
		{
			GameObject go = GameObject.Instantiate(prefabEventAlbumPanel) as GameObject;
			go.transform.parent = pageStore;
			go.transform.Reset ();
			EventAlbumPanel page = go.GetComponent<EventAlbumPanel>();
			page.destroyWhenPop = forceNew;

			if(forceNew)
				return go;
			
			petEventAlbumPanel = go;
		}
		return petEventAlbumPanel;
	}

	public GameObject GetBossDetail()
	{
		bool forceNew = !CheckPageInStore(bossDetail);
		if (bossDetail == null || forceNew)
		{
			GameObject go = GameObject.Instantiate(prefabBossDetail) as GameObject;
			go.transform.parent = pageStore;
			go.transform.Reset ();
			BossDetailPage page = go.GetComponent<BossDetailPage>();
			page.destroyWhenPop = forceNew;
			if(forceNew)
				return go;
			
			bossDetail = go;
		}
		return bossDetail;
	}

	public GameObject GetPetDetail(bool forceNew = false)
	{
		if (petDetail == null || forceNew)
		{
			GameObject go = GameObject.Instantiate(prefabPetDetail) as GameObject;
			go.transform.parent = pageStore;
			go.transform.Reset ();
			PetDetailPage_v2 page = go.GetComponent<PetDetailPage_v2>();
			page.destroyWhenPop = forceNew;

			if(forceNew)
				return go;
			
			petDetail = go;
		}
		return petDetail;
	}

	/// <summary>
	/// Built once and reused; no forced-copy path exists.
	/// </summary>
	public GameObject GetMultiSummonPage()
	{
		if (multiSummonResult == null)
		{
			multiSummonResult = GameObject.Instantiate(prefabMultiSummonResult) as GameObject;
			multiSummonResult.transform.parent = pageStore;
			multiSummonResult.transform.Reset ();
		}
		return multiSummonResult;
	}
	#endregion

	// public function forece resotre page check
	public void RestorePageCheck()
	{
		// Public entry that reruns the same restore checks Start performs when a restore is
		// pending.
		restorePageCheck ();
	}

	/// <summary>
	/// Decides whether to queue CheckTutorialFinger, which also refreshes locks and the free-draw
	/// prompt, so an early return here skips all of that.
	/// </summary>
	private void restorePageCheck()
	{
		bool needTutorialFinger = true;

		TutorialStepID nowStep = TutorialManager.CurrentTutorial.CurrentTutorialStep ();
		if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.None)
		{
			// Only without a pending restore and with daily sign-in unblocked: if the sign-in
			// record says the player can sign and HasSignInToday is true, the whole check stops
			// here.
			if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.DailySignin))
			{
				SignInRecord signinRecord = MainGameController.RunningGame.playerInfo.playerDailySignInRecord;
				if (signinRecord != null)
				{
					if (signinRecord.canSign (GameTime.Instance.ServerTime) && MainGameController.RunningGame.playerInfo.HasSignInToday() )
					{
						return;
					}
				}
			}

		}

		// A story restore during the DrawPet or PetLevelUp steps suppresses the finger.
		if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Story)
		{
			if (nowStep == TutorialStepID.DrawPet || nowStep == TutorialStepID.PetLevelUp)
			{
				needTutorialFinger = false;
			}
		}

// Delayed by 0.01 s through Invoke by name, so the finger is placed after this frame's page setup;
// it is skipped entirely while a post-battle story is pending.
if (needTutorialFinger && MainGameController.postBattleStory == null)
		Invoke ("CheckTutorialFinger", 0.01f);
	}

	/// <summary>
	/// Invoked by name from restorePageCheck. For the current tutorial step it points a forced
	/// finger at the bottom button leading to the step's page, unless that page is already current.
	/// The target is a clone from CloneForClone that is destroyed when the finger finishes.
	/// Afterwards it refreshes the locks and the free-draw prompt.
	/// </summary>
	[SkipRename]
	private void CheckTutorialFinger()
	{
		PagesManager pagesManager = MainGameController.RunningGame.pageManager;
		TutorialStepID tutorialStep = TutorialManager.CurrentTutorial.CurrentTutorialStep ();
		switch (tutorialStep)
		{
			// Steps that lead back to Main only act when the player is on another page.
			case TutorialStepID.SetRepresent:
			if(currentPage != MenuPageEnum.Main)
			{
				GameObject cloneFinger = CloneForClone(MainBtn.gameObject, NavBar.Instance.navBottomBar.iconMain.gameObject);

				pagesManager.TutorialControl.ShowFingerOnTarget(cloneFinger.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () => {
					cloneFinger.SetActive(false);
					Object.Destroy(cloneFinger);
				});
			}
			break;

			// All three steps target the team button. PetLevelUp and PetQualityUp first show a
			// guide text and create the clone only after it is dismissed. A FingerScale of (1, -1,
			// 1) mirrors the finger vertically.
			case TutorialStepID.PetLevelUp:
			case TutorialStepID.PetQualityUp:
			case TutorialStepID.GodPetSummon:
			if (currentPage != MenuPageEnum.Team)
			{
				if (TutorialManager.CurrentTutorial.CurrentTutorialStep () == TutorialStepID.PetLevelUp)
				{
					GuideDialog.ShowGuideText(Localization.Get("guide_msg_5.04.0"), GuideDialogPosition.Bottom, delegate() {

						GuideDialog.DismissGuideText();

						GameObject cloneFinger = CloneForClone(CharacterBtn.gameObject, NavBar.Instance.navBottomBar.iconTeam.gameObject);

						pagesManager.TutorialControl.ShowFingerOnTarget(cloneFinger.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () => {
							cloneFinger.SetActive(false);
							Object.Destroy(cloneFinger);
						});
						pagesManager.TutorialControl.FingerScale = new Vector3(1f, -1f, 1f);

					});
				}
				else if (TutorialManager.CurrentTutorial.CurrentTutorialStep () == TutorialStepID.PetQualityUp)
				{
					GuideDialog.ShowGuideText(Localization.Get("guide_msg_5.06.0"), GuideDialogPosition.Center, delegate() {

						GuideDialog.DismissGuideText();

						GameObject cloneFinger = CloneForClone(CharacterBtn.gameObject, NavBar.Instance.navBottomBar.iconTeam.gameObject);

						pagesManager.TutorialControl.ShowFingerOnTarget(cloneFinger.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () => {
							cloneFinger.SetActive(false);
							Object.Destroy(cloneFinger);
						});
						pagesManager.TutorialControl.FingerScale = new Vector3(1f, -1f, 1f);

					});

				}
				else
				{
					GameObject cloneFinger = CloneForClone(CharacterBtn.gameObject, NavBar.Instance.navBottomBar.iconTeam.gameObject);

					pagesManager.TutorialControl.ShowFingerOnTarget(cloneFinger.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () => {
						cloneFinger.SetActive(false);
						Object.Destroy(cloneFinger);
					});
					pagesManager.TutorialControl.FingerScale = new Vector3(1f, -1f, 1f);
				}
			}
			break;

			// Unlike SetRepresent, this step ends the restore action even when the player is
			// already on Main.
			case TutorialStepID.AchievementReard:
			if(currentPage != MenuPageEnum.Main)
			{
				GameObject cloneFinger = CloneForClone(MainBtn.gameObject, NavBar.Instance.navBottomBar.iconMain.gameObject);

				pagesManager.TutorialControl.ShowFingerOnTarget(cloneFinger.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () => {
					cloneFinger.SetActive(false);
					Object.Destroy(cloneFinger);
				});
				pagesManager.TutorialControl.FingerScale = new Vector3(1f, -1f, 1f);
			}
			MainGameController.RunningGame.RestorePageActionEnd ();
			break;

			case TutorialStepID.CoopIntro:
			if(currentPage != MenuPageEnum.Main)
			{
				GameObject cloneFinger = CloneForClone(MainBtn.gameObject, NavBar.Instance.navBottomBar.iconMain.gameObject);

				pagesManager.TutorialControl.ShowFingerOnTarget(cloneFinger.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () => {
					cloneFinger.SetActive(false);
					Object.Destroy(cloneFinger);
				});
				pagesManager.TutorialControl.FingerScale = new Vector3(1f, -1f, 1f);
			}
			MainGameController.RunningGame.RestorePageActionEnd ();
			break;

			// The clone is made before the dialog and the finger is shown only after dismissal, so
			// the clone exists while the guide text is up.
			case TutorialStepID.DrawPet:
			if (currentPage != MenuPageEnum.Summon)
			{
				GameObject cloneFingerCharacters = CloneForClone(SummonBtn.gameObject, NavBar.Instance.navBottomBar.iconSummon.gameObject);

				GuideDialog.ShowGuideText(Localization.Get("guide_msg_5.01.0"), GuideDialogPosition.Bottom, delegate() {

					GuideDialog.DismissGuideText();

					pagesManager.TutorialControl.ShowFingerOnTarget(cloneFingerCharacters.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () => {
						cloneFingerCharacters.SetActive(false);
						Object.Destroy(cloneFingerCharacters);
					});
					pagesManager.TutorialControl.FingerScale = new Vector3(1f, -1f, 1f);

				});
			}
			break;
			// Counts a god in any non-null team. If one is present the tutorial is advanced to the
			// next step id (GodPetAddTeam + 1) behind a loading indicator; otherwise two chained
			// guide texts lead to a finger on the team button.
			case TutorialStepID.GodPetAddTeam:
			bool teamHasGod = false;
			foreach (PlayerBattleTeam team in MainGameController.RunningGame.playerInfo.battleTeams)
			{
				if (team == null)
					continue;
				teamHasGod |= (team.GodList != null) && team.GodList.Count > 0;
			}

			if (teamHasGod)
			{
				Utility.showLoadingIndicator (false, 0.5f);
				TutorialManager.CurrentTutorial.SetTutorialStep (TutorialStepID.GodPetAddTeam + 1, true.ToString (), (bool success) => 
				{ Utility.hideHalfLoadingIndicator(); });

			}
			else
			{
				GuideDialog.ShowGuideText (Localization.Get("guide_msg_ConfirmPetGod.1"), GuideDialogPosition.Bottom, delegate {

					GuideDialog.ShowGuideText (Localization.Get("guide_msg_ConfirmPetGod.2"), GuideDialogPosition.Bottom, delegate {

						GuideDialog.DismissGuideText ();

						GameObject cloneFinger = CloneForClone (CharacterBtn.gameObject, NavBar.Instance.navBottomBar.iconTeam.gameObject);

						pagesManager.TutorialControl.ShowFingerOnTarget (cloneFinger.GetComponent<UIWidget> (), TutorialManager.TutorialMode.Forcibly, () => {
							cloneFinger.SetActive (false);
							Object.Destroy (cloneFinger);
						});
					});
				});
			}
			break;

			// The step is saved first, and the finger to Main is shown inside the save callback
			// whatever its success value.
			case TutorialStepID.LeavePetLevelUp:
			Utility.showLoadingIndicator (false, 0.5f);
			TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.LeavePetLevelUp, true.ToString (), (bool success) => {
				Utility.hideHalfLoadingIndicator ();
				if(currentPage != MenuPageEnum.Main)
				{
					GameObject cloneFinger = CloneForClone(MainBtn.gameObject, NavBar.Instance.navBottomBar.iconMain.gameObject);
					pagesManager.TutorialControl.ShowFingerOnTarget(cloneFinger.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () => {
						cloneFinger.SetActive(false);
						Object.Destroy(cloneFinger);
					});
				}
			});

			break;

			// Points to Main without checking currentPage.
			case TutorialStepID.LeaveGodPetAddTeam:
			{
				GameObject cloneFinger = CloneForClone(MainBtn.gameObject, NavBar.Instance.navBottomBar.iconMain.gameObject);
				pagesManager.TutorialControl.ShowFingerOnTarget(cloneFinger.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () => {
					cloneFinger.SetActive(false);
					Object.Destroy(cloneFinger);
				});
			}
			break;
		}

		// update locks for new GameSystemBlocker system
		if (MainGameController.RunningGame != null && MainGameController.RunningGame.dict_blockSysGuide != null)
		{
			// Runs after the tutorial handling so locks reflect any step change made above.
			checkSystemLock (SummonBtn, GameSystemBlocker.BlockedSystemType.Summon, ref lockSummon);

			// 有先後順序，召喚打開隊伍鎖才會消失
			if (lockSummon == null)
				checkSystemLock (CharacterBtn, GameSystemBlocker.BlockedSystemType.TeamPetEdit, ref lockTeamEdit);

			// The new-guild badge is lit when the guild unlock has just completed and the player
			// has not yet opened the guild page; the guild lock itself is not refreshed here.
			if (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey (GameSystemBlocker.BlockedSystemType.Guild) && MainGameController.RunningGame.dict_oriBlockSysGuide [GameSystemBlocker.BlockedSystemType.Guild].JustCompleted && !MainGameController.RunningGame.dict_oriBlockSysGuide [GameSystemBlocker.BlockedSystemType.Guild].UserCheckedOut)
			{
				NewUnlockGuildIcon.gameObject.SetActive (true);
			}

			checkSystemLock (FriendBtn, GameSystemBlocker.BlockedSystemType.Friend, ref lockFriend);
			if (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey (GameSystemBlocker.BlockedSystemType.Friend) && MainGameController.RunningGame.dict_oriBlockSysGuide [GameSystemBlocker.BlockedSystemType.Friend].JustCompleted && !MainGameController.RunningGame.dict_oriBlockSysGuide [GameSystemBlocker.BlockedSystemType.Friend].UserCheckedOut)
			{
				NewUnlockFriendIcon.gameObject.SetActive (true);
			}

			checkSystemLock (StoreBtn, GameSystemBlocker.BlockedSystemType.Shop, ref lockShop);
		}

		// Called last so the prompt sees the freshly updated lockSummon.
		CountDownFreeDraw ();
	}

	// 產生一個功能手指跟Mask混為一體的物件
	public GameObject CloneForClone(GameObject fingerObj, GameObject maskObj)
	{
		// Copies the bottom button under the same parent, reapplies its local position after
		// Reset, then nests a copy of the icon under it, so the finger target shows both as one
		// object.
		GameObject fingerClone = Object.Instantiate(fingerObj) as GameObject;
		fingerClone.transform.parent = fingerObj.transform.parent;
		fingerClone.transform.Reset ();
		fingerClone.transform.localPosition = fingerObj.transform.localPosition;

		GameObject copiedMask = Object.Instantiate(maskObj) as GameObject;
		copiedMask.transform.parent = fingerClone.transform;
		copiedMask.transform.Reset ();

		return fingerClone;
	}
		

	// 解鎖系統的星星動畫
	private void playUnlockNewSystemAnimation(BlockSysGuide blockGuide, Transform target)
	{
		// JustCompleted makes the star animation play at most once per guide object, even though
		// checkSystemLock calls this on every refresh.
		if(blockGuide.JustCompleted == false)
		{
			blockGuide.JustCompleted = true;
			StartCoroutine (AnimationManager.PlayLevelUpAnimation (target, 1f, Vector3.one, 2000));
		}
	}

	// 更換系統鎖定圖示
	private void checkSystemLock(UIButton btn, GameSystemBlocker.BlockedSystemType blockType, ref BlockSysGuide blockGuide)
	{
		// Three cases: still blocked, so the button is greyed and the guide stored in the ref
		// field; originally blocked but now open, so the colour turns white and the field is
		// cleared if it was held, then the one-time unlock animation plays; never blocked, so
		// nothing changes. For example, Summon blocked at login shows grey, and after it leaves
		// dict_blockSysGuide it turns white with stars.
		if (MainGameController.RunningGame != null && MainGameController.RunningGame.dict_blockSysGuide != null)
		{
			if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey (blockType))
			{
				btn.defaultColor = ConstValue.defaultBlockSysColor;
				blockGuide = MainGameController.RunningGame.dict_blockSysGuide [blockType];
			}
			else if (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey (blockType))
			{
				if (blockGuide != null)
				{
					btn.defaultColor = Color.white;

					blockGuide = null;
				}

				playUnlockNewSystemAnimation (MainGameController.RunningGame.dict_oriBlockSysGuide [blockType], btn.gameObject.transform);
			}
		}
	}

	// 每日登入獎勵
	public IEnumerator openDailySignin (string signInID, string count, PopupPageContainer.OnCloseDelegate onCloseDelegate = null)
	{
		// Waits 0.3 s, then opens the popup only when signInID is a known sign-in event; an
		// unknown id opens nothing and onCloseDelegate is not called.
		yield return new WaitForSeconds (0.3f);

		Dictionary<string, SignInEventData> signinEventList = ServerSettingManager.Instance.dict_AllSignInEventInfo;
		if (signinEventList.ContainsKey (signInID)) {
			// 開啟每日登入介面
			GameObject popupPage = CommonMethod.ShowPopUpPage (_DailySigninPrefab, false);

			if (popupPage.GetComponent<DailySignInPopup> () != null) {
				DailySignInPopup dialog = popupPage.GetComponent<DailySignInPopup> ();

				dialog.onCloseDelegate = onCloseDelegate;

				dialog.importSigninData (signinEventList [signInID], count);
			}
		}
	}

	/// <summary>
	/// Filling the counter to the period makes the next Update send a mail poll.
	/// </summary>
	public void ForeceSetRefreshMailCounter()
	{
		MainSceneController.REFRESH_MAIL_COUNTER = REFRESH_MAIL_LIST_PERIOD;
	}

	/// <summary>
	/// time is the number of seconds until the next poll; for example, 30 sets the counter to 150,
	/// so the poll fires 30 seconds later.
	/// </summary>
	public void SEtRefreshMailBeforeTime(float time)
	{
		MainSceneController.REFRESH_MAIL_COUNTER = REFRESH_MAIL_LIST_PERIOD - time;
	}

	/// <summary>
	/// Restarts the full 180-second wait.
	/// </summary>
	public void ResetMailRefreshTime()
	{
		MainSceneController.REFRESH_MAIL_COUNTER = 0;
	}

	void Update()
	{
		/**Refresh New Mails from Server*/
		REFRESH_MAIL_COUNTER += Time.deltaTime;
		// The counter is reset before the request is sent, so a slow or failed response waits a
		// full period before the next attempt.
		if (REFRESH_MAIL_COUNTER >= REFRESH_MAIL_LIST_PERIOD )
		{
			REFRESH_MAIL_COUNTER = 0;

			APIRequest.APICall(APIPath.GetNewMails, NetworkHandler.HTTP_METHOD_GET, null,
				(response) =>
				{
					GetNewMailsCallback(response);
				},
				null /* fail */,
				10 /*time out 10*/,
				true, /*show_alert*/
				false, /*show_overlay*/
				false, /*need_cache*/
				null
			);
		}

		// The daily reset is not tested while a relogin alert is pending, during a battle
		// transition, or while an API call is running.
		if(!goRelogin
			&& !goBattle
			&& !APIRequester.Instance.isCalling)
		{
			GameTime gameTime = GameTime.Instance;

			// Tested every frame; when it is false, the branch below repeats the test once a
			// second with the extra condition that no alert is open, and then stamps timer.
			if (gameTime.needDailyReset())
			{
				ShowRelogin();
			}
			else
			{
				float diffTime = Time.time - timer;

				// 每隔1秒遊戲檢查一次時間
				if(diffTime.CompareTo(1f) > 0)
				{
					// 在1秒同時再次判斷
	                if (Utility.lastAlert == null 
						&& gameTime.needDailyReset())
	                {
	                    ShowRelogin();
	                }

					timer = Time.time;
				}
			}
		}

		// Check Back Button
		PagesManager pagesManager = MainGameController.RunningGame.pageManager;
        // Escape is handled only when nothing is blocking input, nothing is loading or calling the
        // API, no tutorial or battle entry is running and no restore is pending.
        if (!blockBackButton 
			&& Input.GetKeyDown(KeyCode.Escape) 
			&& !pagesManager._touchBlocker.activeInHierarchy 
			&& !APIRequester.Instance.isCalling 
			&& !Utility.IsLoading 
			&& !MainGameController.enterBattle 
			&& !TutorialManager.DoingTutorial 
			&& MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.None)
        {        	
        	// Priority order: skip a playing story; do nothing while an alert is open; close the
        	// profile; go back on a non-root page; on another tab's root, use its
        	// backButtonHandler or switch to Main; close the newest popup; otherwise ask whether
        	// to quit.
        	if(StoryPlayer.isShow)
        	{
				if(storyPlayer != null)
					storyPlayer.OnClick_Skip ();
        	}
        	else if(Utility.lastAlert != null)
        	{
        		// do nothing
			}
        	else if(isProfileShowed)
        	{
				pageProfile.GetComponent<PlayerProfile>().info.OnClick_Close();
        		isProfileShowed = false;
        	}
        	else if(!pagesManager._currentDisplayConetentLayer.IsRootPage)
        	{
	        	pagesManager.OnBackButtonTapped();
        	}
			else if(!(pagesManager._currentDisplayConetentLayer is MainPageController))
			{
				// 若在主頁面的子頁面, 按escape會回主頁面
				if (pagesManager._currentDisplayConetentLayer.backButtonHandler != null)
				{
					pagesManager._currentDisplayConetentLayer.backButtonHandler ();
				}
				else
				{
					// 切到任何功能等同於點OnClick_PageMain(包含切換頁籤)
					OnBottomBarItemClicked (_mainBtn.gameObject);
				}
			}
			else if(pagesManager.popUpPageList.Count != 0)
			{
				pagesManager.popUpPageList.Last ().OnClose ();
			}
			else if (!isQuitGameShowed)
			{
				Utility.ShowAlertWithCancel(Localization.Get("quitgame"), Localization.Get("quitgame_alert"),
					delegate {
					isQuitGameShowed = false;
					Application.Quit();
				},
					delegate {
					isQuitGameShowed = false;
				});
			}
        }
	}


	/// <summary>
	/// Adds each mail whose id is not yet in MailList. Attachments are recorded only for mails
	/// added from this response (tracked in mailIDs), so a mail the server sends again does not
	/// duplicate its rewards. m_HasNewMail is only ever set to true here.
	/// </summary>
	public void GetNewMailsCallback(SimpleJSON.JSONNode response)
	{
		List<int> mailIDs = new List<int> ();

		// 取得新郵件
		if (response["new_mail_list"] != null)
		{
			bool isOpenNotice = false;

			PlayerData playerInfo = MainGameController.RunningGame.playerInfo;

			foreach (SimpleJSON.JSONNode mail in response["new_mail_list"].AsArray)
			{
				MailData mailData = new MailData(mail);

				if (!MainGameController.RunningGame.playerInfo.MailList.ContainsKey(mailData.MailID))
				{
					playerInfo.MailList.Add (mailData.MailID, mailData);

					// 有新郵件
					isOpenNotice = true;
					mailIDs.Add (mailData.MailID);
				}

				// 郵件的附件
				if (mail["attachment_list"] != null)
				{
					// IndexOf against this response's new ids is what filters out attachments of
					// mails already known.
					foreach (SimpleJSON.JSONNode attachment in mail["attachment_list"].AsArray)
					{
						RewardData reward = new RewardData(attachment);
						int mailID = mailData.MailID;
						int index = mailIDs.IndexOf (mailID);

						if (index != -1)
						{
							if (!playerInfo.MailAttachments.ContainsKey (mailID))
							{
								playerInfo.MailAttachments.Add(mailID, new List<RewardData>());
							}
							playerInfo.MailAttachments[mailID].Add(reward);
						}
					}
				}
			}

			// 有新郵件
			if (isOpenNotice)
			{
				MainGameController.RunningGame.m_HasNewMail = true;

			}
		}

	}

	/// <summary>
	/// Adds a full period, so the next Update sends a mail poll whatever the counter held.
	/// </summary>
	public static void GetMails()
	{
		MainSceneController.REFRESH_MAIL_COUNTER += REFRESH_MAIL_LIST_PERIOD;
	}

	/// <summary>
	/// Optionally clones go, then reparents it into the container at zero position and unit scale,
	/// activates it and pushes it as a nav layer when it has a PageControllerBase. With clone false
	/// the stored page object itself is moved; a null go returns null with no effect.
	/// </summary>
	private GameObject addControllerToContainer(GameObject go, bool clone = true)
	{
		if (go != null)
		{
			if(clone)
				go = GameObject.Instantiate(go) as GameObject;
			
			go.transform.parent = _controllerContainer.transform;
			
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			
			go.SetActive(true);

			// setting up pageController
			PageControllerBase pageController = go.GetComponent<PageControllerBase>();
			if (pageController != null) 
			{
				MainGameController.RunningGame.pageManager.PushNewNavPageLayer (pageController, _controllerContainer.transform);
			}
		}

		return go;
	}

	// 顯示設定頁
	public void ShowSettingPage()
	{
		// Refuses while loading, while a chat page is the current layer, or while the top bar has
		// clicks disabled.
		if (Utility.IsLoading)
			return;

		PagesManager pagesManager = MainGameController.RunningGame.pageManager;
		if(pagesManager._currentDisplayConetentLayer is ChatTemplatePage)
			return;

		// If nav bar is blocking, do nothing.
		NavTopBar topBar = NavBar.Instance.navTopBar;
		if (topBar != null && topBar.disableClick)
			return;
		
		// At most one setting page at a time; the flag is cleared by CloseSetting and by switching
		// tabs from the bottom bar.
		if(!isShowingSetting)
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
			
			GameObject settingPageObj = (GameObject)GameObject.Instantiate (_settingPagePrefab);
			
			// hide finger when push setting page
			PagesManager.RecycleFinger ();

            pagesManager.PushNewNavPageLayer(settingPageObj.GetComponent<SettingPage>(), _controllerContainer.transform);

            isShowingSetting = true;
		}
	}

	// call to change controller of the _controllerContainer, while controller will be cloned
	public GameObject ReplaceController(GameObject controllerPrefab)
	{
		return addControllerToContainer(controllerPrefab);
    }

	/// <summary>
	/// Squashes the selected button to 0.9 over 0.08 s, overshoots to 1.05 over 0.05 s and settles
	/// to 1 over 0.03 s, about 0.16 s in all, then lights its glow. Each step reads _selectedBtnObj
	/// afresh, so a selection change mid-animation moves the later steps to the new button.
	/// </summary>
	protected IEnumerator startMenuBtnAnimate()
	{
		float animDuration = 0.08f ;

		CommonMethod.scaleTo (this._selectedBtnObj, new  Vector3 (0.9f, 0.9f, 0.9f), animDuration);

		yield return new WaitForSeconds (animDuration);
		animDuration = 0.05f ;
		CommonMethod.scaleTo (this._selectedBtnObj, new  Vector3 (1.05f, 1.05f, 1.05f), animDuration);

		yield return new WaitForSeconds (animDuration);
		animDuration = 0.03f ;

		CommonMethod.scaleTo (this._selectedBtnObj, Vector3.one , animDuration);

		yield return new WaitForSeconds (animDuration);
		this.BottomIconParticle (this._selectedBtnObj, true);
	}

	// 底下Bar粒子效果
	private void BottomIconParticle(GameObject go, bool turnOn)
	{
		// Objects without a MenuButton are left unchanged.
		MenuButton btn = go.GetComponent<MenuButton>();

		if (btn != null)
		{
			btn.SetGlowEffect (turnOn);
		}
	}

	// 是否Block功能
	private bool isFunctionLocked(GameObject sender)
	{
		// The main button counts as locked whenever the tutorial step is None; team, summon,
		// friend and shop buttons are locked while their lock field is non-null, and any other
		// sender, the guild button included, is not locked.
		bool functionLocked = false;

		if (sender == _mainBtn.gameObject && TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.None)
		{
			return true;	
		}
		else if (sender == _characterBtn.gameObject)
		{
			functionLocked = lockTeamEdit != null;
		}
		else if (sender == _summonBtn.gameObject)
		{
			functionLocked = lockSummon != null;
		}
		else if(sender == _FriendBtn.gameObject)
		{
			functionLocked = lockFriend != null;
		}
		else if(sender == _storeBtn.gameObject)
		{
			functionLocked = lockShop != null;
		}

		return functionLocked;
	}

	// 是否Block功能
	private bool isFunctionLocked(MenuPageEnum page)
	{
		// Same rule as the button version, but keyed by page and also covering Guild through
		// lockGuild.
		if (page == MenuPageEnum.Main && TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.None)
		{
			return true;
		}

		switch (page)
		{
		case MenuPageEnum.Team:
			return lockTeamEdit != null;

		case MenuPageEnum.Summon:
			return lockSummon != null;

		case MenuPageEnum.Shop:
			return lockShop != null;

		case MenuPageEnum.Guild:
			return lockGuild != null;

		case MenuPageEnum.Friend:
			return lockFriend != null;
		}

		return false;
	}

	// 判斷是否點了關不掉的頁面
	private bool checkStartMenuBtnAnimation(MenuButton menuBtn)
	{
		// Returns false when the tapped tab is already current and should not remount. An open
		// setting page is popped, and Main at its top page pops a Mail, PVP or Reward sub-page;
		// both cases only bounce the button. true lets the caller mount the page.
		bool status = true;

		if (menuBtn != null && (menuBtn.pageFlag == currentPage))
		{
			// 是否有打開設定頁
			if (isShowingSetting)
			{
				PagesManager.TapBackButton ();
				StartCoroutine(startMenuBtnAnimate());
				status = false;
			}
			else if (currentPage == MenuPageEnum.Main)
			{
				var mainPageController = _controllerContainer.GetComponentInChildren<MainPageController>();
				if (mainPageController != null && mainPageController.atTopPage)
				{
					if (mainPageController.atWhichPage == MainPageController.whichPage.Mail ||
					    mainPageController.atWhichPage == MainPageController.whichPage.PVP ||
					    mainPageController.atWhichPage == MainPageController.whichPage.Reward)
					{
						PagesManager.TapBackButton ();
					}
					StartCoroutine(startMenuBtnAnimate());
					status = false;
				}
			}
		}
		return status;
	}

	/// <summary>
	/// A locked button plays the blocked sound and shows its tips for two seconds. Only summon,
	/// friend and team supply tips, so other locked buttons show an empty alert. Otherwise it
	/// clears the finger, mounts the button's page unless checkStartMenuBtnAnimation refuses,
	/// updates the glow and sets currentPage.
	/// </summary>
	public void OnBottomBarItemClicked(GameObject sender)
	{
		if (_inited && isFunctionLocked(sender))
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);

			string tips = string.Empty;
			if (sender == _summonBtn.gameObject)
			{
				tips = lockSummon.Tips;
			}
			else if(sender == _FriendBtn.gameObject)
			{
				tips = lockFriend.Tips;
			}
			else if (sender == CharacterBtn.gameObject)
			{
				tips = lockTeamEdit.Tips;
			}

			PopupAlert.ShowAlertMessage(tips, 2.0f, "eb3b1e");
			return;
		}

		PagesManager.RecycleFinger ();
		NavBar.Instance._titleNextMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;

		MenuButton menuBtn = sender.GetComponent<MenuButton> ();

		if (checkStartMenuBtnAnimation(menuBtn) == true)
		{
			isShowingSetting = false;
			if (menuBtn != null)
			{
				// The connected page prefab is cloned on every mount.
				addControllerToContainer (menuBtn.connectPagePrefab);
			}

			_selectedBtnObj = sender;
			BottomIconParticle (_mainBtn.gameObject, false);
			BottomIconParticle (_characterBtn.gameObject, false);
			BottomIconParticle (_summonBtn.gameObject, false);
			BottomIconParticle (_storeBtn.gameObject, false);
			BottomIconParticle (_GuildBtn.gameObject, false);
			BottomIconParticle (_FriendBtn.gameObject, false);

			if (firstTab)
			{
				firstTab = false;
				// 點第一頁的時候，把Selected Btn設為第一頁
				BottomIconParticle (_selectedBtnObj, true);
			}
			else
			{
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_footer);
				// MenuButton
				StartCoroutine(startMenuBtnAnimate());
			}

			if (menuBtn != null)
			{
				currentPage = menuBtn.pageFlag;
			}
		}
	}

	[ContextMenu ("CheckNewDay")]


	public bool CheckNewDayRelogin( bool force = false)
	{
	
		// Returns true after raising the relogin alert so OnClick_* handlers abort; during a
		// battle transition it reports false without checking.
		GameTime gameTime = GameTime.Instance;

		// 遊戲時間隔日，要回到登入
		if (!goBattle && gameTime.needDailyReset())
		{
			ShowRelogin();

			return true;
		}

		return false;
	}


	/// <summary>
	/// Shows the relogin alert only when no other alert is up, and sets goRelogin so Update stops
	/// re-testing. Confirming clears the flag, relogs the user and resets the limited-event flag on
	/// MainPageController.
	/// </summary>
	[ContextMenu ("ShowRelogin")]

	void ShowRelogin()
	{
		// 如果目前沒有出現Alert才出現
		if (Utility.lastAlert == null)
		{
			goRelogin = true;
			string alert = Localization.Get ("notice");
			string body = Localization.Get ("11025_REQUIRE_RELOGIN");
			string text = string.Empty;

			Utility.ShowAlertMessageBox (alert, body, text,
				delegate 
				{
					goRelogin = false;
					MainGameController.ReloginUser (true);
					MainPageController.isOpenedLimitedEvent = false;
				}, 
				NGUIText.Alignment.Center,
				5
			);
		}
	}

	// 由stage button 直接進其他地圖後，可以點底部按鈕回廣場
	public bool CloseSetting()
	{
		// Returns false after popping the setting page and bouncing the button, telling the caller
		// to stop; returns true when no setting page was open.
		if(isShowingSetting)
		{
			PagesManager.TapBackButton ();
			StartCoroutine(startMenuBtnAnimate());
			isShowingSetting = false;
			return false;
		}

		return true;
	}

	/// <summary>
	/// Same glow, sound and bounce sequence as OnBottomBarItemClicked, used by the OnClick_Page*
	/// methods that switch tabs without a bottom-bar tap.
	/// </summary>
	private void BottomIconParticle(GameObject select)
	{
		// close all button's Particle
		_selectedBtnObj = select;
		BottomIconParticle (_mainBtn.gameObject, false);
		BottomIconParticle (_characterBtn.gameObject, false);
		BottomIconParticle (_summonBtn.gameObject, false);
		BottomIconParticle (_storeBtn.gameObject, false);
		BottomIconParticle (_GuildBtn.gameObject, false);
		BottomIconParticle (_FriendBtn.gameObject, false);

		if (firstTab)
		{
			firstTab = false;
			// 點第一頁的時候，把Selected Btn設為第一頁
			BottomIconParticle (_selectedBtnObj, true);
		}
		else
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_footer);
			// MenuButton
			StartCoroutine(startMenuBtnAnimate ());
		}
	}
	// 顯示功能都已鎖定的Alert
	private void ShowBlockMessage(BlockSysGuide guide)
	{
		// Nothing is shown for a null guide or empty tips.
		if (guide != null && string.IsNullOrEmpty (guide.Tips) == false)
		{

			PopupAlert.ShowAlertMessage(guide.Tips, 2.0f, "eb3b1e");
		}
	}

	// 切換到主頁面
	public void OnClick_PageMain()
	{
		// Ignored while a story is playing, and stops after closing an open setting page.
		if(StoryPlayer.isShow)
		{
			return;
		}

		if(CloseSetting())
		{
			PagesManager pagesManager = MainGameController.RunningGame.pageManager;
			// The lock test is skipped while the root layer is empty, so the first mount from
			// Start succeeds even though Main counts as locked when no tutorial step is active.
			bool rootLayerIsEmpty = (pagesManager.RootContentLayer == null);

			// 功能被 Block 掉
			if( !rootLayerIsEmpty
				&& isFunctionLocked(MenuPageEnum.Main))
			{
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
				return;
			}

			bool jumpAndReset = true;

			// Already on Main pops back to the root instead of remounting; the MainPage signature
			// is applied on both paths.
			if (currentPage == MenuPageEnum.Main)
			{
				var pageController = pageMain.GetComponent<MainPageController>();

                jumpAndReset = false;
			}

            if (jumpAndReset)
			{
				PagesManager.RecycleFinger ();
				NavBar.Instance._titleNextMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
				currentPage = MenuPageEnum.Main;

				BottomIconParticle (_mainBtn.gameObject);
				addControllerToContainer(pageMain, false);
				pagesManager._currentDisplayConetentLayer.SetSignature(PageSignature.MainPage);
			}
			else
			{
				pagesManager.PopAllToRoot ();
				pagesManager._currentDisplayConetentLayer.SetSignature(PageSignature.MainPage);
			}
		}
	}

	// 切換到 怪物隊伍
	public void OnClick_PageTeam()
	{
		if(StoryPlayer.isShow)
		{
			return;
		}

		// Unlike OnClick_PageMain, this and the other tab handlers first check the daily relogin.
		if(CheckNewDayRelogin())
		{
			return;
		}

		if(CloseSetting())
		{
			// 功能被 Block 掉
			if(isFunctionLocked(MenuPageEnum.Team))
			{
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
				ShowBlockMessage(lockTeamEdit);
				return;
			}

			// Tapping Team while on Team pops to its root page.
			if (currentPage == MenuPageEnum.Team)
			{
				MainGameController.RunningGame.pageManager.PopAllToRoot ();
			}
			else
			{
				PagesManager.RecycleFinger ();
				NavBar.Instance._titleNextMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;

				currentPage = MenuPageEnum.Team;

				BottomIconParticle (_characterBtn.gameObject);
				addControllerToContainer(pageTeam, false);
			}
		}
	}

	// 切換到召喚
	public void OnClick_PageSummon()
	{
		if(StoryPlayer.isShow)
		{
			return;
		}

		if(CheckNewDayRelogin())
		{
			return;
		}

		if(CloseSetting())
		{
			// 功能被 Block 掉
			if(isFunctionLocked(MenuPageEnum.Summon))
			{
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
				ShowBlockMessage(lockSummon);
				return;
			}

			// Tapping Summon while on Summon does nothing.
			if (currentPage != MenuPageEnum.Summon)
			{
				bool jumpAndReset = true;

				if (jumpAndReset)
				{
					PagesManager.RecycleFinger ();
					NavBar.Instance._titleNextMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
					currentPage = MenuPageEnum.Summon;
					BottomIconParticle (_summonBtn.gameObject);
					addControllerToContainer(pageSummon, false);
				}
			}
		}
	}

	// 切換到 商店
	public void OnClick_PageShop()
    {
		if(StoryPlayer.isShow)
		{
			return;
		}

		if(CheckNewDayRelogin())
		{
			return;
		}
		PagesManager pagesManager = MainGameController.RunningGame.pageManager;
        if(CloseSetting())
        {
			// 功能被 Block 掉
			if(isFunctionLocked(MenuPageEnum.Shop))
			{
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
				ShowBlockMessage(lockShop);
				return;
			}

			// As with Summon, tapping Shop while on Shop does nothing.
			if (currentPage != MenuPageEnum.Shop)
			{
				bool jumpAndReset = true;

				if (jumpAndReset)
				{
					PagesManager.RecycleFinger ();
					NavBar.Instance._titleNextMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
					currentPage = MenuPageEnum.Shop;
					BottomIconParticle (_storeBtn.gameObject);
					addControllerToContainer(pageShop, false);
				}
			}
        }
	}

	// 切換到新手用頁面
	public void SwitchRootView(System.Action didAppearCallBcak)
	{
		// Loads the prefab from Resources on every call. currentPage becomes Unknown, so any later
		// tab tap mounts its page.
		GameObject obj = (GameObject)GameObject.Instantiate (Resources.Load ("Prefabs/PageControllers/MainPage/SwitchPageController"));

		SwitchRootPage htpPage = obj.GetComponent<SwitchRootPage> ();
		htpPage.didAppearCallBack = didAppearCallBcak;

		PagesManager.RecycleFinger ();
		NavBar.Instance._titleNextMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
		currentPage = MenuPageEnum.Unknown;

		addControllerToContainer (htpPage.gameObject, false);
	}


	// 切換到 裝備/道具
	public void OnClick_PageBag()
	{		
		if(StoryPlayer.isShow)
		{
			return;
		}

		if(CheckNewDayRelogin())
		{
			return;
		}

		// Lights the guild button's glow and delegates to MainPageController's item backpack.
		if(CloseSetting() && currentPage != MenuPageEnum.Bag)
		{
			BottomIconParticle (_GuildBtn.gameObject);
			currentPage = MenuPageEnum.Bag;
			MainPageController.instance.OnClick_ItemBackpack ();
		}
	}

	// 切換到 軍團
	public void OnClick_PageGuild(bool forceReload = false)
    {		
		if (StoryPlayer.isShow)
		{
			return;
		}

		if (CheckNewDayRelogin())
		{
			return;
		}

		if (CloseSetting())
		{
			// 功能被 Block 掉
			if(isFunctionLocked(MenuPageEnum.Guild))
			{
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
				ShowBlockMessage(lockGuild);
				return;
			}

			// forceReload remounts even when Guild is current. Opening the page clears the
			// new-guild badge and sets UserCheckedOut, so CheckTutorialFinger will not light it
			// again.
			if (forceReload || currentPage != MenuPageEnum.Guild)
			{
				NewUnlockGuildIcon.gameObject.SetActive (false);
				if(MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Guild))
				{
					MainGameController.RunningGame.dict_oriBlockSysGuide [GameSystemBlocker.BlockedSystemType.Guild].UserCheckedOut = true;
				}

				bool jumpAndReset = true;

				if (jumpAndReset)
				{
					PagesManager.RecycleFinger ();
					NavBar.Instance._titleNextMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
					currentPage = MenuPageEnum.Guild;
					BottomIconParticle (_GuildBtn.gameObject);	

					// Players without a guild id get the create-guild page, others the guild page;
					// each is built once under pageStore, and the view event is logged only when
					// the guild page is first built.
					if (MainGameController.RunningGame.playerInfo.GuildId == null || 
					    MainGameController.RunningGame.playerInfo.GuildId == string.Empty)
					{
						if (pageCreateGuild == null)
						{
                        	pageCreateGuild = GameObject.Instantiate(prefabCreateGuild) as GameObject;
							pageCreateGuild.transform.parent = pageStore;
							pageCreateGuild.transform.Reset ();
						}
						addControllerToContainer(pageCreateGuild, false);
					}
					else 
					{
						if (pageGuild == null)
						{
							pageGuild = GameObject.Instantiate(prefabGuild) as GameObject;
							pageGuild.transform.parent = pageStore;
							pageGuild.transform.Reset ();

                            UserActivityStream.Instance.ViewPage("Guild_View");
						}
						addControllerToContainer(pageGuild, false);
					}
				}
			}
			else
			{
				MainGameController.RunningGame.pageManager.PopAllToRoot ();
			}
		}
	}

    public void setGuildAlert(bool isON)
    {
    }

	// 切換到 交友
	public void OnClick_PageFriend()
    {
        if (StoryPlayer.isShow)
		{
			return;
		}

		if (CheckNewDayRelogin())
		{
			return;
		}

		if (CloseSetting())
		{
			// 功能被 Block 掉
			if(isFunctionLocked(MenuPageEnum.Friend))
			{
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
				ShowBlockMessage(lockFriend);
				return;
			}

			if (currentPage != MenuPageEnum.Friend)
			{
				NewUnlockFriendIcon.gameObject.SetActive (false);
				if(MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Friend))
				{
					MainGameController.RunningGame.dict_oriBlockSysGuide [GameSystemBlocker.BlockedSystemType.Friend].UserCheckedOut = true;
				}

				bool jumpAndReset = true;

				if (jumpAndReset)
				{
					PagesManager.RecycleFinger ();
					NavBar.Instance._titleNextMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
					currentPage = MenuPageEnum.Friend;
					BottomIconParticle (_FriendBtn.gameObject);


					// Unlike the other tabs, the friend page is cloned on each mount rather than
					// reused.
					addControllerToContainer(pageFriend, true);
				}
			}
		}
	}

	// 讓手指顯示或是不顯示 
	private void setTapFingerHidden(bool flag)
	{
		// Changes only the finger's alpha, leaving its active state alone; nothing happens when
		// the finger is missing or inactive.
		if (_tapFinger != null && _tapFinger.activeSelf)
		{
			var color = _tapFinger.GetComponentInChildren<SkeletonAnimation>().skeleton.GetColor();

			if (flag)
			{
				color.a = 0f;
			}
			else
			{
				color.a = 1f;
			}

			_tapFinger.GetComponentInChildren<SkeletonAnimation>().skeleton.SetColor(color);
		}
	}

	/// <summary>
	/// Runs as a coroutine on the live instance and does nothing when no scene controller exists.
	/// </summary>
	public static void LoadGroupMap( string groupId,ChapterDifficulty difficulty , PagesManagerLayerMaskColor maskColor = PagesManagerLayerMaskColor.Black)
	{
		if (Instance != null)
			Instance.StartCoroutine (Instance.loadMapByGroupId (groupId, difficulty, maskColor));
	}

	// 進到選地圖 介面
	IEnumerator loadMapByGroupId(string groupId,ChapterDifficulty difficulty , PagesManagerLayerMaskColor maskColor)
	{
		//  塔跳關須用
		yield return new WaitForEndOfFrame ();

		// 當地圖存在時進到之前存的selectedMap, Battle Result後使用的功能
		if (UnityEngine.PlayerPrefs.HasKey ("LastBattleChapter") && UnityEngine.PlayerPrefs.HasKey ("LastBattleDifficulty"))
		{
			// After a battle the saved chapter wins over groupId. Normal advances to the next
			// group when it exists, the saved one is normal-complete and IsFirstCompleted is 1;
			// for example, chapter 3 with finalGroupId 10 becomes 4. Hard advances when the next
			// group's hard mode is unlocked, and 2 keeps the group on Expert.
			string groupId_prefs = UnityEngine.PlayerPrefs.GetString ("LastBattleChapter", "1");
			int difficulty_prefs = UnityEngine.PlayerPrefs.GetInt ("LastBattleDifficulty", 0);

			switch (difficulty_prefs)
			{
			case 0:
				if (int.Parse (groupId_prefs) + 1 <= ServerSettingManager.Instance.finalGroupId 
					&& MainGameController.RunningGame.playerInfo.IsCompleteNormal(int.Parse(groupId_prefs))
					&&UnityEngine.PlayerPrefs.GetInt("IsFirstCompleted",0)==1)
				{
					groupId_prefs = (int.Parse (groupId_prefs) + 1).ToString ();
				}
				difficulty = ChapterDifficulty.Normal;

				break;
			case 1:
				if (int.Parse (groupId_prefs) + 1 <= ServerSettingManager.Instance.finalGroupId 
					&& MainGameController.RunningGame.playerInfo.IsUnlockedHard(int.Parse(groupId_prefs) + 1)
					&&UnityEngine.PlayerPrefs.GetInt("IsFirstCompleted",0)==1) 
				{
					groupId_prefs = (int.Parse (groupId_prefs) + 1).ToString ();
				}
				difficulty = ChapterDifficulty.Hard;

				break;
			case 2:
				difficulty = ChapterDifficulty.Expert;
				break;
			}
			groupId = groupId_prefs;
		}
		else if (MainGameController.RunningGame.playerInfo.MetaNode.ContainsKey("completed_chapter"))
		{
			// Without saved battle data, the requested group is capped at one past the completed
			// chapter; for example, a request for 7 with completed_chapter 4 becomes 5.
			JToken result;
			if (MainGameController.RunningGame.playerInfo.MetaNode.TryGetValue ("completed_chapter", out result))
			{
				if (int.Parse(groupId) > result.ToObject<int> () + 1) {
					groupId = (result.ToObject<int>() + 1).ToString ();
				}
			}
		}

		// The saved keys are removed so the post-battle redirect applies only once.
		UnityEngine.PlayerPrefs.DeleteKey ("LastBattleChapter");
		UnityEngine.PlayerPrefs.DeleteKey ("LastBattleDifficulty");

		// A group id that does not parse falls back to index 0.
		int mapIndex = 0;
		int parsedNum = 0;
		if (int.TryParse(groupId, out parsedNum))
		{
			mapIndex = parsedNum;
		}

        // With 12 prefabs and finalGroupId 10 the index is capped at 10; with 8 prefabs it is
        // capped at 7, the last valid slot.
        if (prefabChapter.Length > ServerSettingManager.Instance.finalGroupId)
        {
            mapIndex = System.Math.Min(mapIndex, ServerSettingManager.Instance.finalGroupId);
        }
        else
        {
            mapIndex = System.Math.Min(mapIndex, prefabChapter.Length - 1);
        }

		GameObject map = GameObject.Instantiate(prefabChapter[mapIndex]) as GameObject;

		map.SetActive (false);

		curMap = map.GetComponent<ChapterMap> ();
		curMap.currentDifficulty = difficulty;

        curMap.TransitionMaskColor = maskColor;

		// The template stage icons are recorded as positions plus their parent and then destroyed,
		// leaving the map to rebuild icons from those lists.
		curMap._stageIcons.Clear ();

		if (curMap._stageSelectionPanel != null)
		{
			var iconArray = curMap._stageSelectionPanel.GetComponentsInChildren<StageSelectionIcon> (true);
			curMap.iconPosition.AddRange (iconArray.Select (icon => icon.transform.position));
			curMap.iconParent = iconArray [0].transform.parent;

			if (iconArray != null)
			{
				foreach (var icon in iconArray)
				{
					Destroy (icon.gameObject);
				}
			}
		}

		if (curMap._stageSelectionPanelHard != null)
		{
			var iconArray = curMap._stageSelectionPanelHard.GetComponentsInChildren<StageSelectionIcon> (true);
			curMap.iconPositionHard.AddRange (iconArray.Select (icon => icon.transform.position));
			curMap.iconParentHard = iconArray [0].transform.parent;

			if (iconArray != null)
			{
				foreach (var icon in iconArray)
				{
					Destroy (icon.gameObject);
				}
			}
		}

		curMap.backButtonHandler = OnClick_PageMain;
		currentPage = MenuPageEnum.ChapterMap;

		EventDelegate.Add (NavBar.Instance.navBackButton.eventTrigger.onClick, MainGameController.RunningGame.pageManager.OnBackButtonTapped);

		// Saves the clamped map index, not groupId.
		UnityEngine.PlayerPrefs.SetString ("last_visited_map", mapIndex.ToString ());
		UnityEngine.PlayerPrefs.Save ();

		// Cached group data for this difficulty is applied directly, one frame before the push;
		// otherwise AskGroupData runs to completion first. Both paths force the panel and black
		// mask to full alpha with sorting order 20.
		if (MainGameController.RunningGame.dict_MapGroup.ContainsKey(groupId)
			&& MainGameController.RunningGame.dict_MapGroup[groupId].ContainsKey(difficulty))
		{	//有到進度的話，groupId會不為空
			curMap.ChapterId = groupId;
			curMap.currentDifficulty = difficulty;
			curMap.updateMapContent ();

			yield return new WaitForEndOfFrame ();

				MainGameController.RunningGame.pageManager.PushNewNavPageLayer (curMap, null, false);

				curMap.GetComponent<UIPanel> ().alpha = 1f;

				curMap.blackMask.alpha = 1f;

				curMap.blackMask.sortingOrder = 20;
				curMap.blackMask.Refresh ();
		}
		else // 沒有的話就重新請求新的資料
		{
			curMap.ChapterId = groupId;
			yield return StartCoroutine (curMap.AskGroupData (difficulty));

				MainGameController.RunningGame.pageManager.PushNewNavPageLayer (curMap, null, false);

				curMap.GetComponent<UIPanel> ().alpha = 1f;

				curMap.blackMask.alpha = 1f;

				curMap.blackMask.sortingOrder = 20;
				curMap.blackMask.Refresh ();
		}
	}

	/// <summary>
	/// Static wrapper so other pages can request the bottom-bar tutorial finger without a reference
	/// to this controller.
	/// </summary>
	public static void CheckTutorialFingerBottomBar()
	{
		if (Instance != null)
		{
			Instance.CheckTutorialFinger ();
		}
	}

	/// <summary>
	/// Hides or shows the page container and nav bar together.
	/// </summary>
	public static void ActivateMainScene(bool Activate = true)
	{
		if (Instance != null)
		{
			Instance._controllerContainer.SetActive (Activate);
			Instance._navBarObject.SetActive (Activate);
		}
	}

	/// <summary>
	/// Built once and parented beside the nav bar rather than under pageStore; the flag lets Escape
	/// close it.
	/// </summary>
	public void ShowProfile()
	{
		if (pageProfile == null)
		{
            pageProfile = GameObject.Instantiate(prefabProfile) as GameObject;
			pageProfile.transform.parent = this._navBarObject.transform.parent;
			pageProfile.transform.Reset ();
		}
		PlayerProfile profile = pageProfile.GetComponent<PlayerProfile>();
		profile.Show ();
		isProfileShowed = true;
	}

	// 如果Parent是頁面儲存場的話，就為True
	public bool CheckPageInStore(GameObject page)
	{
		// A null page counts as in store, so a Get* call with an empty cache builds and caches a
		// page instead of a throwaway.
		return (page == null || page.transform.parent == pageStore);
	}



	/// <summary>
	/// When petID is given, both inspectors check only that id and the two flags are ignored;
	/// otherwise each checks all prompts only if its flag is set. The character prompt root is
	/// refreshed in every case.
	/// </summary>
	public void CheckCharactorPrompts( bool godneedcheck = false, bool petneedcheck = true, string petID = null)
	{
		if (petID != null )
		{
			MainGameController.RunningGame.godInspector.checkSpecifyPrompt(petID.ToString());
		}
		else if (godneedcheck)
		{
			MainGameController.RunningGame.godInspector.checkPrompts();
		}

		if (petID != null )
		{
			MainGameController.RunningGame.petInspector.checkSpecifyPrompt(petID.ToString());
		}
		else if (petneedcheck)
		{
			MainGameController.RunningGame.petInspector.checkPrompts();
		}

		charPromptRoot.checkPrompt(true);
	}

	/// <summary>
	/// Maps a quest's GameSystem to the screen that fulfils it; several systems are no-ops. For
	/// Chapter, param 1 with param2 1 opens Hard, and anything else opens Normal.
	/// </summary>
	public void QuestRediect( GameSystem system, int param=0 , int param2 = 0,int param3 = 0)
	{
		switch(system)
		{
		case GameSystem.SYSTEM:
			break;
		case GameSystem.BATTLE:
		case GameSystem.Story:
			MainPageController.instance.OnChapterClicked(null,ChapterDifficulty.Normal);
			break;
		case GameSystem.Chapter:
			// 打進困難地圖任務
			if(param == 1 && param2 == 1)
			{
				MainPageController.instance.OnChapterClicked(null,ChapterDifficulty.Hard);
				break;
			}
			MainPageController.instance.OnChapterClicked(null,ChapterDifficulty.Normal);
			break;
		case GameSystem.GM:
			break;
		case GameSystem.GUILD:
			OnClick_PageGuild();
			break;
		case GameSystem.MAIL:
			MainPageController.instance.onMailClick(null);
			break;
		case GameSystem.PvP:
			// PvP is reachable only after the PVPIntro tutorial step is recorded as done;
			// otherwise an unlock hint is shown.
			if (TutorialManager.CurrentTutorial.GetTutorialStep (TutorialStepID.PVPIntro).AsBool ())
			{
				MainPageController.instance.OnPVPClicked (null);
			}
			else
			{
				PopupAlert.ShowAlertMessage (Localization.Get("unlockPvpCriteria"), 2.0f, ConstValue.TEXT_RED_COLOR);
			}
			break;
		case GameSystem.Friend:
			OnClick_PageFriend();
			break;
		case GameSystem.SignInReward:
			MainPageController.instance.onDailySigninClicked();
			break;
		case GameSystem.Summon:
			OnClick_PageSummon ();
			break;
		case GameSystem.CMS:
			break;
		case GameSystem.Auth:
			break;
		case GameSystem.Mall:
			OnClick_PageShop ();
			break;
		case GameSystem.Pet:
			// The pet page opens only when pet level-up is not blocked.
			if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey (GameSystemBlocker.BlockedSystemType.PetLevelUp))
			{
				pageTeam.GetComponent<CharacterMenuControllerPage> ().OnClick_Summon ();
			}
			else
			{
				PopupAlert.ShowAlertMessage (Localization.Get ("unlock_require_3"), 2f);
			}
			break;
		case GameSystem.God:
			pageTeam.GetComponent<CharacterMenuControllerPage> ().OnClick_God ();
			break;
		case GameSystem.PushNotification:
			break;
		case GameSystem.Achievement:
			MainPageController.instance.OnRewardClick (null);
			break;
		case GameSystem.Coop:
			MainPageController.instance.coopBattleClicked (null);
			break;
		case GameSystem.User:
			break;
		case GameSystem.VIP:
			OnClick_PageShop ();
			break;
		case GameSystem.Stage:
		case GameSystem.ClockTower:
			if (!TutorialManager.CurrentTutorial.GetTutorialStep (TutorialStepID.PortalIntro).AsBool ())
			{
				// Requires the PortalIntro step, then an unblocked ClockTower, before building the
				// panel from Resources; param 2 opens its daily tab.
				PopupAlert.ShowAlertMessage (Localization.Get("unlockPortalCriteria"), 2.0f, ConstValue.TEXT_RED_COLOR);
				break;
			}

			var blockList = MainGameController.RunningGame.dict_blockSysGuide;

			if (blockList.ContainsKey (GameSystemBlocker.BlockedSystemType.ClockTower))
			{
				PopupAlert.ShowAlertMessage (blockList [GameSystemBlocker.BlockedSystemType.ClockTower].Tips, 2.0f, ConstValue.TEXT_RED_COLOR);
				break;
			}

			Transform parentObj = _controllerContainer.transform;

            UserActivityStream.Instance.ViewPage("ClockTower_View");

			GameObject clockTowerPage = (GameObject)GameObject.Instantiate (Resources.Load ("Prefabs/Pages UI/StageSelection/ClockTowerPagePanel"));
			ClockTowerChapter page = clockTowerPage.GetComponent<ClockTowerChapter> ();
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer (page, parentObj, true);

			if (param == 2)
			{
				page.OnClick_TabDaily ();
			}

			break;


		case GameSystem.Explore:

			if (TutorialManager.CurrentTutorial.GetTutorialStep (TutorialStepID.ExploreIntro).AsBool ())
			{
				MainPageController.instance.onMaterialStageClicked(null);
			}
			else
			{
				PopupAlert.ShowAlertMessage (Localization.Format ("tipsStringFormat_rank", ServerSettingManager.Instance.exploreUnlockRank.ToString()), 2.0f, ConstValue.TEXT_RED_COLOR);
			}
			break;	
		case GameSystem.Store:
			// Uses the first store setting with a positive expireTime, and opens it only while
			// server time is before that expiry.
			var secretShop = ServerSettingManager.Instance.dict_StoreSetting.FindValue (x => x.Value.expireTime > 0);
			if ((secretShop != null) && (GameTime.Instance.ServerUnixForCountDown < secretShop.expireTime))
			{
				MainPageController.instance.OnClick_SecretShopBtn();
			}
			else
			{
				PopupAlert.ShowAlertMessage (Localization.Get("SecretShopNotOpen"), 2.0f, ConstValue.TEXT_RED_COLOR);
			}
			break;
        case GameSystem.GameItem:
            // param is read as a RewardType and param2 as the item id string.
            Utility.ShowAssetRedirect((RewardType)param, param2.ToString());
            break;
        case GameSystem.COMPANION:
            MainPageController.instance.OnClick_PlayRoom();
			break;
		}
	}

	/// <summary>
	/// Registers the chat socket; called from Start.
	/// </summary>
	public void ConnectNodeServer()
    {
		ChatSocket.Instance.Register ();
    }

    /// <summary>
    /// Leaves a coop waiting room alone and returns to Main only from the coop lobby; any other
    /// page is left unchanged.
    /// </summary>
    public IEnumerator BackPageMain()
    {
        PagesManager pagesManager = MainGameController.RunningGame.pageManager;
        if (pagesManager._currentDisplayConetentLayer is CoopRoomWaitingNavPage)
        {
            yield break;
        }

        if (pagesManager._currentDisplayConetentLayer is CoopLobbyNavPage)
        {
            OnClick_PageMain();
        }
    }

    /// <summary>
    /// Yields one frame and does nothing else.
    /// </summary>
    public IEnumerator ReconnectNodeJs()
    {
        yield return null;
    }

    /// <summary>
    /// The signed-in account as the web (community) side knows it, read from the saved login data.
    /// </summary>
    public WebUserInfoData GetUserInfo()
    {
        return new WebUserInfoData(Config.CurrentUserData);
    }
}
