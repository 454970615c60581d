/*
 * Runs the main hub page: it reacts to the page manager's life-cycle calls (willAppear, didAppear,
 * WillBeBack, willDisappear, didDisappear) to refresh badges, rebuild the top-left event and
 * package buttons and run tutorial prompts. On didAppear it starts a chain of popups
 * (announcement, daily sign-in, limited-event banners, first-purchase package), where each step
 * hands control to the next and the chain ends in CheckStatus, which reapplies system-lock state
 * and rebuilds the button grids. Click handlers test a lock guide through IsBtnOpened, instantiate
 * a page prefab and push it with PushNewNavPageLayer, recording the open page in atWhichPage.
 * Countdowns read GameTime's server clock: some run from Update at most once a second, others are
 * Rx timers added to the button they label, so destroying the button also stops its timer. Awake
 * stores the live page in the static instance for other code to reach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using UniRx;
using UnityEngine;
using Nutaku.Unity;
using Random = UnityEngine.Random;
using SimpleJSON;


public class MainPageController : PageControllerBase
{
	/// <summary>
	/// Base-class hook that sets the page signature; Awake assigns the same value directly as well.
	/// </summary>
	public override void pageSignature ()
	{
		signature = PageSignature.MainPage;
	}
	
	/// <summary>
	/// Records which sub page was last opened from here. Click handlers write it and didAppear
	/// resets it to Main; the episode gallery and boss training pages reuse Reward.
	/// </summary>
	public enum whichPage
	{
		Main = 0,
		Map = 1,
		Event = 2,
		Coop = 3,
		PVP = 4,
		Mail = 5,
		Reward = 6,
		LevelReward = 7,
		Announcement = 8,
		Explore = 9,
		Welfare = 10,
	}
	
	/// <summary>
	/// Set in Awake, so it holds whichever MainPageController woke last; PagesManager's
	/// further_action and OnPVPClicked reach the page through it.
	/// </summary>
	public static MainPageController instance;
	public ImageFromFile bgLoader;
    /// <summary>
    /// loading resets this view's render order to 1 before anything else is shown.
    /// </summary>
    public GameObject _storyMapView;

    /// <summary>
    /// Prefabs instantiated by the click handlers and by PackageButtonSetup; several other pages
    /// are loaded from Resources paths in the methods instead.
    /// </summary>
    [Header("- Prefabs -")]
    public GameObject _cooperationPagePrefab;
    public GameObject _chapterMapPrefab;
    public GameObject _eventPanelPrefab;
    public GameObject _pvpMainPanelPrefab;
    public GameObject _explorePagePrefab;
    public GameObject _mailBoxPagePrefab;
    public GameObject _rewardPagePrefab;
    public GameObject _levelRewardPagePrefab;
    public GameObject announcementPagePrefab;
    public GameObject addonPagePrefab;
    public GameObject episodeGalleryPrefab;
    public GameObject bossTrainingPrefab;
    public GameObject prefabClockTower;
    public GameObject prefabBtnWelfare;
    public GameObject prefabBtnFirstPay;
    public GameObject prefabBtnEventPackage;
    public GameObject prefabBtnQuestEvent;
    public GameObject prefabBtnSecretShop;
    public GameObject prefabBtnNewbieQuestEvent;
    public GameObject prefabFirstPurchasePackage;
    public GameObject prefabOnlineRewardBtn;
    public GameObject prefabBtnLimitedTimeQuest;
    public GameObject prefabWheelPageBtn;
    public GameObject prefabWhatSexBtn;
    /// <summary>
    /// prefabSevenDayQuest and newbieQuestPage are separate prefabs of the same page type; the
    /// limited-time quest page comes from Resources in ShowLimitedQuestPage.
    /// </summary>
    public SevenDayMissionPage prefabSevenDayQuest;
    public SevenDayMissionPage newbieQuestPage;
    public StorePage prefabStorePage;
    public GameObject prefabPageWelfare;
    public GameObject prefabPageCarnival;

    public GameObject packageDetailPrefab;
    public GameObject packageListPagePrefab;
    public GameObject pvpModeSelection;
    /// <summary>
    /// First-purchase package behind the horizontal-grid button. PackageButtonSetup and
    /// ShowFirstPurchasePackage set it; FirstPurchaseCountDown clears it once the remaining time
    /// reaches zero, and while it is non-null Update keeps calling that countdown.
    /// </summary>
    MallPackageSetting firstPurchasePackage;

	public GameObject playroomNotice;

    /// <summary>
    /// One guard against repeated taps, shared by the pet event, carnival, PVP tower, subspace and
    /// what-sex buttons. It is set when a tap is accepted and cleared only in OnEnable and
    /// didDisappear, not when a request returns.
    /// </summary>
    public bool isPetEventClick = false;
    /// <summary>
    /// These three dynamic buttons are built only while the field is null, and didDisappear
    /// destroys them, so each return to the page can recreate them.
    /// </summary>
    public GameObject petEventBtn = null;
    public GameObject carnivalBtn = null;
    public GameObject stepDownGaChaBtn = null;
    public PetEventType petEventType = PetEventType.Null;
	public GameObject prefabPageStepGacha;

    public GameObject subspaceBtn;
    public UILabel subspaceTimeLeft;
    /// <summary>
    /// Non-null while the subspace countdown timer runs; CheckSubspaceButton starts a new timer
    /// only when this is null and disposes and clears it when the event is gone.
    /// </summary>
    IDisposable subspaceTimeCountDown = null;
    float lastRefreshQuestData = 0;
    /// <summary>
    /// Unix end time of the running expedition, copied from ExpeditionRecord.endTime in Awake,
    /// willAppear and WillBeBack and read by ExpeditonCountDown.
    /// </summary>
    long ExpeditonTime;
    /// <summary>
    /// Set when CheckDailySignin opens the sign-in popup; OnShowLimedEvent only offers the
    /// first-purchase package after that has happened.
    /// </summary>
    bool hasShowDailySignIn = false;
    /// <summary>
    /// onDailySigninClicked clears this before opening the sign-in popup and sets it again in the
    /// same call.
    /// </summary>
    bool dailySigninFlag = true;

	/// <summary>
	/// topLeft is the vertical grid of event and package buttons that PackageButtonSetup empties
	/// and refills; topLeftHori is the second grid, moved lower when topLeft holds more than five
	/// children.
	/// </summary>
	public UIGrid topLeft;
	public UIGrid topLeftHori;
    public UISprite btn_mail;
    public UISprite btn_reward;
    public UISprite btn_levelReward;
    public UISprite btn_Announcement;
    public UISprite btn_LeaderBoard;

    [Space(10)]
    public UISprite m_NewMailSign;
    public UISprite m_RewardNotification;
    public UISprite m_AnnouncementNotification;
    public UISprite m_ExploreNotification;
    public UISprite m_CanExploreNotification;

    [Space(10)]
    public UIButton _mapBtn;
    public UIButton _pvpBtn;
    public UIButton _questBtn;
    public UIButton _coopBtn;
    public UIButton _eventBtn;
    public UIButton addonBtn;
    public UIButton portalBtn;
    public UIButton towerBtn;
    public UIButton playRoomBtn;

    public UISprite _pvpBtnLight;
    public UISprite _questBtnLight;
    public UISprite portalBtnLight;
    public UISprite towerBtnLight;

	public UILabel expeditionLabel;
	public GameObject _tapFinger;
    public ImageFromFile leadLoader;
    public MainPageLimitedEvent limitedEvent;
	public static bool isOpenedLimitedEvent = false;
    public MainPageEventMarquee eventMarquee;
    public GameObject inviteButtonGO;

	private GameObject _mapDetailView;
	public bool isAppear = false;

    /// <summary>
    /// Reset to false by CheckBtnBlockers; CheckStatus runs CheckTutorialFinger only while it is
    /// false.
    /// </summary>
    bool hadSystemUnlockPopup = false;
    GameObject welfareButtonGO;
    GameObject firstPackageButtonGO;
    GameObject eventPackageButtonGO;
    GameObject questEventBtnGO;
    GameObject secretShopBtnGO;
    GameObject newbieEventBtnGO;
    GameObject firstPurchasePackageBtnGO;
    GameObject limitedTimeQuestBtnGo;
    GameObject wheelPageBtnGo;
    GameObject whatSexBtnGo;

    /// <summary>
    /// Time slots for the package countdown label; Update shows the first slot that still has time
    /// and drops the expired slots in front of it.
    /// </summary>
    List<PlayerData.Timeslot> packagesRemainTime = new List<PlayerData.Timeslot>();
    MallPackageSetting firstPackage;
    UILabel packageReamainTimeLabel;
    UILabel secretShopRemainTimeLabel;
    UILabel firstPurchasePackageRemainTimeLabel;
    public JSONNode exploreNode;
	/// <summary>
	/// Ends the ExploreFinishedCheck polling loop; didAppear and WillBeBack clear it before a new
	/// loop starts.
	/// </summary>
	private bool exploreCheckEnd = false;
    private WaitForEndOfFrame eof = new WaitForEndOfFrame();
    /// <summary>
    /// Time.time after which Update's once-per-second block may run again.
    /// </summary>
    private float updateTime = 0;
    private bool isInvite = false;

    public bool atTopPage = false;
    /// <summary>
    /// Written by the click handlers that open sub pages, reset to Main in didAppear.
    /// </summary>
    public whichPage atWhichPage = whichPage.Main;

    /// <summary>
    /// A non-null blocker means that system is still locked: IsBtnOpened plays the blocked sound,
    /// shows the blocker's Tips and refuses the click. CheckBtnBlockers assigns and clears them.
    /// </summary>
    public BlockSysGuide PVPBlocker;
    public BlockSysGuide signInBlocker;
    public BlockSysGuide rewardBlocker;
    public BlockSysGuide mailBlocker;
    public BlockSysGuide coopBlocker;
    public BlockSysGuide exploreBlocker;
    public BlockSysGuide levelRewardBlocker;
    public BlockSysGuide announcementBlocker;

    /// <summary>
    /// "New" badges for systems that just unlocked; CheckBtnBlockers shows one when the original
    /// guide is JustCompleted and not yet UserCheckedOut, and the matching click handler hides it
    /// and sets UserCheckedOut.
    /// </summary>
    public UISprite NewUnlockPvP;
    public UISprite NewUnlockMail;
    public UISprite NewUnlockSignIn;
    public UISprite NewUnlockReward;
    public UISprite NewUnlockLevelReward;
    public UISprite NewUnlockAnnouncement;
    public UISprite AnnouncementNotice;
    public BlockSysGuide portalBlocker;

    /// <summary>
    /// The getter reads activeInHierarchy, so it reports false while any parent is hidden even
    /// after true was set; the setter also records the value in _showMailGlowOnAppear.
    /// </summary>
    bool ShowNewMailSign
    {
        get
        {
            return m_NewMailSign.gameObject.activeInHierarchy;
        }
        set
        {
            m_NewMailSign.gameObject.SetActive(value);
            _showMailGlowOnAppear = value;
        }
    }
    bool _showMailGlowOnAppear = false;
    bool _showRewardGlowOnAppear = false;
    bool _showAnnouncementGlowOnAppear = false;
    bool exploreUnlockPopupShow = false;
    /// <summary>
    /// First store setting with a positive expireTime, used for the secret shop button.
    /// SecretShopCountDown sets it to null when it expires and CheckStatus looks it up again while
    /// it is null.
    /// </summary>
    StoreSetting secretShopSetting = null;

    /// <summary>
    /// loading hides the coop room marker; the death-match marker follows DeathMatchManager.IsOpen
    /// in loading and in Update.
    /// </summary>
    public UIWidget coopHasRoom;
    public UIWidget deathMatchOpen;

	void Awake ()
	{
        // The base Awake runs first so its setup is in place before the buttons below are changed.
        base.Awake ();
        
		signature = PageSignature.MainPage;
		instance = this;
        _questBtn.gameObject.SetActive(true);
        inviteButtonGO.SetActive(false);
        _pvpBtn.isEnabled = true;

        // The event button is shown only once FinishedBattleCount is greater than
        // RankUpgradeGuideOnBattleCount, e.g. with a threshold of 3 it appears from the fourth
        // finished battle.
        this._eventBtn.gameObject.SetActive(Config.FinishedBattleCount > Config.RankUpgradeGuideOnBattleCount);

        // In guide mode the event button is disabled and its scale tween stopped; then at most one
        // guide prompt is shown, because the three progress checks are tested in order in an
        // if/else chain.
        if (Config.isGuideMode)
        {
            this._eventBtn.isEnabled = false;

            this._eventBtn.GetComponent<TweenScale>().enabled = false;

            // Coop stage introduced but its reward not yet: the map button is disabled and, once
            // the text is dismissed, the tap finger appears at (150, -90).
            if (Config.NormalCoopIntroduced && !Config.CoopRewardIntroduced)
            {
                this._mapBtn.isEnabled = false;
                GuideDialog.ShowGuideText(
                    Localization.Get("guide_tips_144"),
                    GuideDialogPosition.Center,
                    delegate()
                    {
                        GuideDialog.DismissGuideText();
                        this._tapFinger.SetActive(true);
                        this._tapFinger.transform.localPosition = new Vector3(150, -90, 0);
                    }
                );
            }
            else if (Config.RequiredFinishStageIdForMaterialStage && !Config.MaterialStageIntroduced)
            {
                this._coopBtn.isEnabled = false;
                GuideDialog.ShowGuideText(
                    Localization.Get("guide_tips_150"),
                    GuideDialogPosition.Center,
                    delegate ()
                    {
                        GuideDialog.DismissGuideText();
                        this._tapFinger.SetActive(true);
                    }
                );
            }
            else if (Config.RequiredFinishStageIdForPVP && !Config.PVPIntroduced)
            {
                this._coopBtn.isEnabled = false;
                GuideDialog.ShowGuideText(
                    Localization.Get("guide_tips_160"),
                    GuideDialogPosition.Center,
                    delegate ()
                    {
                        GuideDialog.DismissGuideText();
                        this._tapFinger.SetActive(true);
                        this._tapFinger.transform.localPosition = new Vector3(79, 109, 0);
                    }
                );
            }
        }

        // The expedition label is shown only when a record exists; its end time feeds
        // ExpeditonCountDown, which Update starts while IsExpedition is true.
        if (MainGameController.RunningGame.playerInfo.IsExpedition && MainGameController.RunningGame.playerInfo.ExpeditionRecord != null)
        {
            expeditionLabel.gameObject.SetActive(true);
            ExpeditonTime = MainGameController.RunningGame.playerInfo.ExpeditionRecord.endTime;
        }

        // FindValue returns the first setting with a positive expireTime, or null when none has
        // one; PackageButtonSetup makes the secret shop button only from a non-null value.
        secretShopSetting = ServerSettingManager.Instance.dict_StoreSetting.FindValue(x => x.Value.expireTime > 0);

        // Tells the tutorial manager that the intro conversation step is reached.
        TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.IntroConversation);
	}

    /// <summary>
    /// Opens the companion skill popup and returns it, or returns null without a popup when info.id
    /// is null. When Setup fails, an alert is shown and the popup closed, and the closed popup is
    /// still returned.
    /// </summary>
    internal CompanionUpgradeSkillPopup OpenCompanionSkillPage(CompanionSetting info)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        if (info.id != null)
        {
            GameObject page = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/Companion/CompanionUpgradeSkillPopup") as GameObject, false);
            CompanionUpgradeSkillPopup popup = page.GetComponent<CompanionUpgradeSkillPopup>();
            if (!popup.Setup(info))
            {
                PopupAlert.ShowAlertMessage("No User Companion Record found", 2f, "ff0000");
                popup.OnClose();
            }

            return popup;
        }

        return null;
    }

    /// <summary>
    /// Same flow as OpenCompanionSkillPage with the gift popup: null id gives null; a failed Setup
    /// shows the alert, closes the popup and still returns it.
    /// </summary>
    internal CompanionGiveItemPopup OpenGiveGiftPage(CompanionSetting info)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        if (info.id != null)
        {
            GameObject page = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/Companion/CompanionGiveItemPopup") as GameObject, false);
            CompanionGiveItemPopup popup = page.GetComponent<CompanionGiveItemPopup>();
            if (!popup.Setup(info))
            {
                PopupAlert.ShowAlertMessage("No User Companion Record found", 2f, "ff0000");
                popup.OnClose();
            }
            return popup;
        }

        return null;
    }

    /// <summary>
    /// Sends one unlock request per companion setting without waiting for the others. DoOnError
    /// logs each failure and CatchIgnore swallows it, so a failed unlock only stops its own
    /// subscription; successes log the dictionary key.
    /// </summary>
    public void UnlockAllCompanion()
    {
        foreach (var record in CompanionManager.Instance.CompanionSettings)
        {
            CompanionManager.Instance.UnlockCompanion(record.Value.id)
             .DoOnError(ex =>
             {
                 Debug.LogException(ex);
             })
             .CatchIgnore()
             .Subscribe(x =>
             {
                 Debug.Log("unlock companion: " + record.Key);
             });
        }
    }

    /// <summary>
    /// Loading step of the page: it hooks ManagerQuest's UpdateNotification to
    /// UpdateQuestNotificationSign, sets up banners and markers, and starts the delayed quest
    /// refresh; the coroutine itself finishes after one frame.
    /// </summary>
    protected override IEnumerator loading()
    {
        RefreshLeader();
        Utility.ResetRenderOrder(_storyMapView, 1, true);
        UpdateNewMailSign();
        ManagerQuest.Instance.UpdateNotification = UpdateQuestNotificationSign;
        BattleBannerSetup();
        coopHasRoom.gameObject.SetActive(false);
        deathMatchOpen.gameObject.SetActive(DeathMatchManager.instance.IsOpen);
        StartCoroutine(CheckRewardSign());
        yield return null;
    }

    /// <summary>
    /// Waits half a second, then asks ManagerQuest to refresh quest data; the badge update is left
    /// to the UpdateNotification hook set in loading.
    /// </summary>
    IEnumerator CheckRewardSign()
    {
        yield return new WaitForSeconds(0.5f);
        ManagerQuest.Instance.RefreshQuestData();
    }

    /// <summary>
    /// Writes the label once and waits a second. Update starts a new copy every frame while
    /// IsExpedition is true, so the text follows the clock frame by frame. E.g. 3725 seconds left
    /// gives 1 h, 2 min, 5 s, shown as "01:02:05"; at zero or less the finished text is shown.
    /// </summary>
    IEnumerator ExpeditonCountDown()
    {
        TimeSpan timeCountDown = TimeSpan.FromSeconds(ExpeditonTime - GameTime.Instance.ServerUnixForCountDown);
        if (timeCountDown.TotalSeconds > 0)
        {
            this.expeditionLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeCountDown.Hours, timeCountDown.Minutes, timeCountDown.Seconds);
        }
        else
        {
            this.expeditionLabel.text = Localization.Get("expeditionFinish") + "!";
        }
        yield return new WaitForSeconds(1f);
    }

    /// <summary>
    /// Shows the secret shop's remaining time. Once server time reaches expireTime the setting is
    /// cleared, which also stops Update calling this, and the button is destroyed and topLeft
    /// repositioned.
    /// </summary>
    void SecretShopCountDown()
    {
        if (secretShopRemainTimeLabel != null && secretShopSetting != null)
        {
            secretShopRemainTimeLabel.text = Utility.TimeString(secretShopSetting.expireTime, GameTime.Instance.ServerUnixForCountDown, true);
            if (GameTime.Instance.ServerUnixForCountDown>= secretShopSetting.expireTime)
            {
                secretShopSetting = null;
                Destroy(secretShopBtnGO);
                topLeft.Reposition();
            }
        }
    }

    /// <summary>
    /// Shows the first-purchase label. With no next period, or an ALWAYS_OPEN or TRIGGER period, a
    /// fixed caption is shown; otherwise the remaining time is shown, and at zero or less the
    /// package is cleared and its button removed from topLeftHori.
    /// </summary>
    void FirstPurchaseCountDown()
    {
        if (firstPurchasePackageRemainTimeLabel != null && firstPurchasePackage != null)
        {
            var period = firstPurchasePackage.GetNext();
            if (period == null || (period !=null && (period.type == PlayerData.Timeslot.PeriodType.ALWAYS_OPEN || period.type == PlayerData.Timeslot.PeriodType.TRIGGER)))
            {
                firstPurchasePackageRemainTimeLabel.text = Localization.Get("FirstPurchasePackage");
            }
            else
            {
                long remainTime = (long)firstPurchasePackage.GetRemainTime().TotalSeconds;
                firstPurchasePackageRemainTimeLabel.text = Localization.Format("remainTime", " " + Utility.TimeLeftString(remainTime));
                if (remainTime <= 0)
                {
                    firstPurchasePackage = null;
                    Destroy(firstPurchasePackageBtnGO);
                    topLeftHori.Reposition();
                }
            }
        }
    }

    /// <summary>
    /// Loads the same fixed image path on every call; forceUpdate does not change what is loaded.
    /// </summary>
    public void RefreshLeader(bool forceUpdate = false)
    {
        leadLoader.LoadTex("/menu/main_page.png");
    }

    /// <summary>
    /// Returns false silently while a load is in progress, false with the blocked sound and the
    /// blocker's tips when the system is locked, and true otherwise. A null blocker therefore means
    /// unlocked.
    /// </summary>
    bool IsBtnOpened(BlockSysGuide blocker)
    {
        if (Utility.IsLoading)
        {
            return false;
        }

        if (blocker != null)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
            string tips = blocker.Tips;
            PopupAlert.ShowAlertMessage(tips, 2f, "eb3b1e");
            return false;
        }

        return true;
    }

    void Update()
    {
        base.Update();
        // The new-mail flag is consumed only while mail is unlocked; while mailBlocker is set the
        // flag stays true and is handled after unlock.
        if (MainGameController.RunningGame.m_HasNewMail && mailBlocker == null)
        {
            MainGameController.RunningGame.m_HasNewMail = false;
            UpdateNewMailSign(); 
        }

        // Starts one more ExpeditonCountDown each frame; each copy writes the label once, so the
        // text follows the clock.
        if (MainGameController.RunningGame.playerInfo.IsExpedition)
        {
            StartCoroutine(ExpeditonCountDown());
        }

        // updateTime holds the next due time, so this block runs at most once a second, e.g. at
        // Time.time 10.2 it sets 11.2 and skips frames until then.
        if (Time.time - updateTime > 0)
        {
            updateTime = Time.time + 1f;

            if (secretShopSetting != null)
            {
                SecretShopCountDown();
            }

            if (firstPurchasePackage != null)
            {
                FirstPurchaseCountDown();
            }

			deathMatchOpen.gameObject.SetActive(DeathMatchManager.instance.IsOpen);

            // Walks the slots in order and stops at the first with time left, collecting the
            // expired ones before it. E.g. [expired, 300 s, 50 s] shows 300 s and drops the first;
            // if every slot is expired, remainTime keeps the last non-positive value, "Timeup" is
            // shown and all slots go.
            if (packageReamainTimeLabel != null && packagesRemainTime.Count > 0)
            {
                var toRemove = new List<PlayerData.Timeslot>();
                TimeSpan remainTime = TimeSpan.Zero;
                foreach (var timeslot in packagesRemainTime)
                {
                    remainTime = timeslot.GetRemainTime();
                    if (remainTime.CompareTo(TimeSpan.Zero) > 0)
                    {
                        break;
                    }

                    toRemove.Add(timeslot);
                }
                if (remainTime.CompareTo(TimeSpan.Zero) > 0)
                {
                    // The localized remaining-time text is shown with every space removed.
                    packageReamainTimeLabel.text = Localization.Format("remainTime", Utility.TimeLeftString((long)remainTime.TotalSeconds)).Replace(" ", string.Empty);
                }
                else
                {
                    packageReamainTimeLabel.text = Localization.Get("Timeup");
                }

                // Removal happens after the loop because changing a List while foreach walks it
                // throws.
                foreach (var timeslot in toRemove)
                {
                    packagesRemainTime.Remove(timeslot);
                }
            }
        }
    }

    /// <summary>
    /// Reopens the page recorded in RestorePageAction. Story with pet_id or god_id opens the team
    /// page; chapter 997 or 998 opens the clock tower; other chapters load the map and end the
    /// restore unless both stage and isRetry are present. Coop ends the restore at once; PVP ends
    /// it inside ToPVPArena only on relogin or lock; the other targets are not ended here.
    /// </summary>
    public override void restorePageActionImplementation()
    {
        base.restorePageActionImplementation();

        var restorePageAction = MainGameController.RunningGame.RestorePageAction;

        if (restorePageAction.PageId == RestorePageId.Story)
        {
            if (restorePageAction.Info.ContainsKey("pet_id") || restorePageAction.Info.ContainsKey("god_id"))
            {
                MainSceneController.Instance.OnClick_PageTeam();
            }
            else
            {
                var chapterId = string.Empty;
                if (restorePageAction.Info.ContainsKey("chapter_id"))
                {
                    chapterId = (string)restorePageAction.Info["chapter_id"];
                }

                if (chapterId == "997" || chapterId == "998")
                {
                    ClockTower_OnClick();
                }
                else
                {
                    loadGroupMap();
                    if (!(restorePageAction.Info.ContainsKey("stage") && restorePageAction.Info.ContainsKey("isRetry")))
                    {
                        MainGameController.RunningGame.RestorePageActionEnd();
                    }
                }
            }
        }
        else if (restorePageAction.PageId == RestorePageId.CoopEvent)
        {
            coopBattleClicked(null);
            MainGameController.RunningGame.RestorePageActionEnd();
        }
        else if (restorePageAction.PageId == RestorePageId.PVP || restorePageAction.PageId == RestorePageId.PVP_Shop)
        {
            ToPVPArena(null);
        }
        else if (restorePageAction.PageId == RestorePageId.PVP_Tower)
        {
            ToPVPTowerPage();
        }
        else if (restorePageAction.PageId == RestorePageId.DeathMatch)
        {
            DeathMatchManager.instance.SwtichMainPage();
        }
        else if (restorePageAction.PageId == RestorePageId.Explore)
        {
            onMaterialStageClicked(null);
        }
        else if (restorePageAction.PageId == RestorePageId.ItemBackpack)
        {
            OnClick_ItemBackpack();
        }
        else if (restorePageAction.PageId == RestorePageId.SubspaceBoss || restorePageAction.PageId == RestorePageId.SubspaceStage)
        {
            OnClick_Subspace();
        }

        NavBar.Instance.ShowChatButton(true, true);
    }

    /// <summary>
    /// Each activation shows the content panel, hides the navigation drawer and shows its menu
    /// button, then refreshes the playroom notice and the pet-event and carnival marks; it also
    /// clears the tap guard.
    /// </summary>
    public void OnEnable()
    {
        if (ContentPanel != null)
        {
            ContentPanel.gameObject.SetActive(true);
        }

        if (Nutaku.Unity.NavigationDrawer.Instance.menuButton != null)
        {
            Nutaku.Unity.NavigationDrawer.Instance.HideDrawer();
            Nutaku.Unity.NavigationDrawer.Instance.menuButton.gameObject.SetActive(true);
        }

		if ( playroomNotice != null )
		{
            var characterSettings = CompanionManager.Instance.CompanionSettings;
			// Counts companions that the user does not own yet and whose every unlock criterion is
			// completed; any such companion turns the playroom notice on.
			var unlockCompanion = characterSettings.Where(
                x => !CompanionManager.Instance.UserCompanions.ContainsKey(x.Key) && CompanionSettingHelper.GetCriterias(x.Value).TrueForAll(c => c.IsCompleted()));
			if ( unlockCompanion.Count() > 0 )
			{
				playroomNotice.SetActive(true);
			}
			else
			{
				playroomNotice.SetActive(false);
			}
		}

        isPetEventClick = false;
        // The notification mark is the child carrying TweenRotation, toggled from the manager that
        // matches the current petEventType.
        if (this.petEventBtn != null && petEventBtn.GetComponentInChildren<TweenRotation>() != null)
        {
            switch (petEventType)
            {
                case PetEventType.Click_Event:
                    petEventBtn.GetComponentInChildren<TweenRotation>().gameObject.SetActive(EventManager.HaveNotification());
                    break;
                case PetEventType.Mora_Event:
                    petEventBtn.GetComponentInChildren<TweenRotation>().gameObject.SetActive(EventMoraManager.HaveNotification());
                    break;
                default:
                    break;
            }
        }
        if (this.carnivalBtn != null && carnivalBtn.GetComponentInChildren<TweenRotation>() != null)
        {
            carnivalBtn.GetComponentInChildren<TweenRotation>().gameObject.SetActive(CarnivalHasNotification());
        }
    }

    /// <summary>
    /// Clears isAppear and keeps the drawer's menu button visible only when the next page is a
    /// SettingPage.
    /// </summary>
    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        isAppear = false;
        if (Nutaku.Unity.NavigationDrawer.Instance.menuButton != null)
        {
            Nutaku.Unity.NavigationDrawer.Instance.HideDrawer();
            Nutaku.Unity.NavigationDrawer.Instance.menuButton.gameObject.SetActive(nextPage != null && nextPage is SettingPage);
        }
        base.willDisappear(isPageIn, nextPage);
    }

	/// <summary>
	/// Loads the background, toggles the expedition label by whether a record exists, then waits
	/// for the base willAppear before finishing.
	/// </summary>
	public override IEnumerator willAppear()
	{
		this.bgLoader.LoadTex();

        if (MainGameController.RunningGame.playerInfo.IsExpedition && MainGameController.RunningGame.playerInfo.ExpeditionRecord != null)
        {
            expeditionLabel.gameObject.SetActive(true);
            ExpeditonTime = MainGameController.RunningGame.playerInfo.ExpeditionRecord.endTime;
        }
        else
        {
            expeditionLabel.gameObject.SetActive(false);
        }

        yield return StartCoroutine(base.willAppear());
	}

	/// <summary>
	/// Entry point of the popup chain. It resets page state, compares the stored login day and
	/// month with the last login time, and, when no restore action is pending and the tutorial has
	/// reached UnlockKizuna, shows the announcement or goes straight to the sign-in check; after
	/// that it handles any pending purchase.
	/// </summary>
	public override void didAppear()
	{
		this.isAppear = true;
		atTopPage = true;
		atWhichPage = whichPage.Main;
		exploreCheckEnd = false;

		int lastTimeLoginDay, lastTimeLoginMonth;
		int currentDay, currentMonth;

		lastTimeLoginDay = MainGameController.RunningGame.playerInfo.LastLoginTime.Day;
		lastTimeLoginMonth = MainGameController.RunningGame.playerInfo.LastLoginTime.Month;

		// The stored values are 0 when never saved, so the first run shows the announcement.
		currentDay = PlayerPrefs.GetInt("lastTimeLoginDay");
		currentMonth = PlayerPrefs.GetInt("lastTimeLoginMonth");

        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Off)
        {
            if ((int)TutorialManager.CurrentTutorial.CurrentTutorialStep() >= (int)TutorialStepID.UnlockKizuna)
            {
                if (!TutorialManager.DoingTutorial && !MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Announcement))
                {
                    // A later day or a later month shows the announcement once. E.g. stored 28
                    // March, last login 2 April: 2 > 28 fails but 4 - 3 > 0 passes. Storing the
                    // new day and month afterwards keeps it from showing again that day.
                    if (lastTimeLoginDay > currentDay || lastTimeLoginMonth - currentMonth > 0)
                    {
                        OnAnnouncementShow(CheckDailySignin);
                        // set playerprefs of last time logged in
                        PlayerPrefs.SetInt("lastTimeLoginDay", lastTimeLoginDay);
                        PlayerPrefs.SetInt("lastTimeLoginMonth", lastTimeLoginMonth);
                        PlayerPrefs.Save();
                    }
                    else
                    {
                        CheckDailySignin();
                    }
                }
                else
                {
                    CheckDailySignin();
                }
            }

            // Still inside the no-restore branch, so tutorial prompts never start while a restore
            // action is pending.
            CheckTutorialFinger();
        }
        UpdateQuestNotificationSign();

        // A stored transaction_id means a purchase was left unfinished: PayKit restores it,
        // showing an alert on failure. A restored subscription first reloads the subscription and
        // package records, then every path ends in RestoreUnclaimedTransaction.
        if (PlayerPrefs.HasKey("transaction_id"))
        {
            PayKit.Instance.Restore(() =>
            {
                PopupAlert.ShowAlertMessage("transaction failed", 2f, "ff0000");
            }, () =>
            {
                if (PayKit.Instance.restoreItem is PaySubscribe)
                {
                    MainGameController.GetUserSubscriptionRecord(null);
                    APIRequest info = new APIRequest(APIPath.GetUserPackageRecord, NetworkHandler.HTTP_METHOD_GET);
                    info.isBackground = true;
                    APIRequester.Instance.SendAPIRequestWithResponse(info, (responce) =>
                    {
                        Utility.hideHalfLoadingIndicator();
                        RestoreUnclaimedTransaction();
                    }, (www,error) =>
                    {
                        Utility.hideHalfLoadingIndicator();
                    });
                }
                else
                {
                    RestoreUnclaimedTransaction();
                }
            });
        }
        else
        {
            RestoreUnclaimedTransaction();
        }
	}

    /// <summary>
    /// Asks the server for uncollected purchase records and hands them to OnRestore; on failure
    /// mail and player info are still refreshed.
    /// </summary>
    public void RestoreUnclaimedTransaction()
    {
        APIRequest info = new APIRequest(APIPath.GetUncollectedRecord, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(info, OnRestore, (www, error) =>
        {
            Utility.hideHalfLoadingIndicator();
            MainSceneController.GetMails();
            MainGameController.RunningGame.playerInfo.OnUpdateInfo();
        });
    }

    /// <summary>
    /// Starts one collect coroutine per transaction id, each refreshing mail and player info when
    /// it completes, so three ids give three refreshes; with no ids the refresh happens once.
    /// </summary>
    void OnRestore(JSONNode responce)
    {
        Utility.hideHalfLoadingIndicator();
        if (responce["transactionIdList"]!=null && responce["transactionIdList"].Count>0)
        {
            for(int i =0; i < responce["transactionIdList"].Count; i++)
            {
                StartCoroutine(PayKit.Instance.CollectTransaction(responce["transactionIdList"][i].Value, delegate() 
                {
                    MainSceneController.GetMails();
                    MainGameController.RunningGame.playerInfo.OnUpdateInfo();
                }, false));
            }
        }
        else
        {
            MainSceneController.GetMails();
            MainGameController.RunningGame.playerInfo.OnUpdateInfo();
        }
    }


    /// <summary>
    /// Opens the daily sign-in popup only when sign-in is unlocked, a record exists, canSign
    /// accepts the server time and HasSignInToday returns true; OnShowLimedEvent is passed as the
    /// popup's callback so the chain continues after it. Every other case calls OnShowLimedEvent
    /// directly.
    /// </summary>
    public void CheckDailySignin()
    {
        //判断Signin开没开启
        if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.DailySignin))
        {
            SignInRecord data = MainGameController.RunningGame.playerInfo.playerDailySignInRecord;
            if (data != null)
            {
                DateTime now = GameTime.Instance.ServerTime;

                if (data.canSign(now))
                {
                    // Set Today's Signin
                    if (MainGameController.RunningGame.playerInfo.HasSignInToday())
                    {
                        // Records today's date as the last sign-in and marks that the popup was
                        // shown, which lets OnShowLimedEvent offer the first-purchase package.
                        MainGameController.RunningGame.playerInfo.lastSignIn = now.Date;
                        hasShowDailySignIn = true;
                        StartCoroutine(MainGameController.RunningGame.GetMainScene().openDailySignin(data.signID, data.count, OnShowLimedEvent));
                        return;
                    }
                }
            }
        }

        OnShowLimedEvent();
    }

	/// <summary>
	/// Shows the limited-event banner popups at most once per run, because the static flag stays
	/// set, and only after PetStarUpDone. When they all close it clears their save, runs the status
	/// check and offers the unbought first-purchase package if sign-in was shown.
	/// </summary>
	public void OnShowLimedEvent()
	{
        if (limitedEvent.datalist != null && !isOpenedLimitedEvent && TutorialManager.CurrentTutorial.CurrentTutorialStep() > TutorialStepID.PetStarUpDone)
		{
            limitedEvent.ShowAllPopup(() => {
                limitedEvent.ClearEventSave();
                CheckStatusAndMainSceneTurtoral();
                if (hasShowDailySignIn)
                {
                    if (MainGameController.GetFirstPurchasePackage() != null && !MainGameController.GetFirstPurchasePackage().Bought())
                    {
                        ShowFirstPurchasePackage();
                    }
                }
            });
            isOpenedLimitedEvent = true;
        }
        else
        {
            // Without banners the package is offered under the same conditions;
            // ShowFirstPurchasePackage itself calls CheckStatusAndMainSceneTurtoral, so in that
            // case the status check runs twice.
            if(TutorialManager.CurrentTutorial.CurrentTutorialStep() > TutorialStepID.PetStarUpDone && !isOpenedLimitedEvent && hasShowDailySignIn)
            {
                if (MainGameController.GetFirstPurchasePackage() != null && !MainGameController.GetFirstPurchasePackage().Bought())
                {
                    ShowFirstPurchasePackage();
                }
            }
            CheckStatusAndMainSceneTurtoral();
        }
    }
    
    /// <summary>
    /// Lets the main scene handle a pending restore before the page's own status refresh.
    /// </summary>
    public void CheckStatusAndMainSceneTurtoral()
    {
        MainSceneController.Instance.RestorePageCheck();
        CheckStatus();
    }

    /// <summary>
    /// Reapplies lock state, shows the tutorial finger unless an unlock popup was flagged,
    /// refreshes badges, starts an explore poll (a new coroutine on each call), shows chat, reloads
    /// the secret shop setting when it was cleared and rebuilds all buttons.
    /// </summary>
    public void CheckStatus()
    {
        CheckBtnBlockers();

        if (!hadSystemUnlockPopup)
        {
            CheckTutorialFinger();
        }

        UpdateQuestNotificationSign();
        this.StartCoroutine(this.ExploreFinishedCheck());

        NavBar.Instance.ShowChatButton(true, true);

        if (secretShopSetting == null)
        {
            secretShopSetting = ServerSettingManager.Instance.dict_StoreSetting.FindValue(x => x.Value.expireTime > 0);
        }

        PackageButtonSetup();
    }

    /// <summary>
    /// Rebuilds the top-left grids. It first destroys every child of topLeft, so each call
    /// recreates the welfare, first-pay, event, secret shop, wheel and what-sex buttons; the
    /// first-purchase button lives in topLeftHori and is destroyed separately.
    /// </summary>
    public void PackageButtonSetup()
    {
        Utility.DestroyChildren(this.topLeft.transform);

        welfareButtonGO = GameObject.Instantiate(prefabBtnWelfare) as GameObject;
        welfareButtonGO.name = "1.Welfare";
        welfareButtonGO.transform.parent = topLeft.transform;
        welfareButtonGO.transform.Reset();
        // The welfare icon shows when any welfare section reports something new.
        welfareButtonGO.GetComponent<WelfareNotification>().notifyIcon.SetActive(HadNewWelfare());
        UIEventTrigger welfareEventTrigger = NGUITools.AddMissingComponent<UIEventTrigger>(welfareButtonGO);
        welfareEventTrigger.onClick.Set(OnClick_Welfare);

        // Any exception from GetTargetPackage(11) is treated as no package, so the first-pay
        // button is simply left out.
        try
        {
            firstPackage = MainGameController.GetTargetPackage(11);
        }
        catch
        {
            firstPackage = null;
        }

        if (firstPackage != null)
        {
            firstPackageButtonGO = GameObject.Instantiate(prefabBtnFirstPay) as GameObject;
            firstPackageButtonGO.name = "3.First Pay";
            firstPackageButtonGO.transform.parent = topLeft.transform;
            firstPackageButtonGO.transform.Reset();
            UIEventTrigger key = NGUITools.AddMissingComponent<UIEventTrigger>(firstPackageButtonGO);
            key.onClick.Set(OnClick_FirstPay);
        }

        var sevenDayEvent = EventQuestManager.Next(QuestEventType.SevenDayQuestEvent);
        if (questEventBtnGO != null)
        {
            Destroy(questEventBtnGO);
        }
        // An id of 0 means no seven-day event is running.
        if (sevenDayEvent.id != 0)
        {
            questEventBtnGO = GameObject.Instantiate(prefabBtnQuestEvent) as GameObject;
            questEventBtnGO.name = "4.QuestEvent";
            questEventBtnGO.transform.parent = topLeft.transform;
            questEventBtnGO.transform.Reset();
            UIEventTrigger key4 = NGUITools.AddMissingComponent<UIEventTrigger>(questEventBtnGO);
            key4.onClick.Add(new EventDelegate(OnClick_QuestEventBtn));
        }


        var newbieQuestEvent = MainGameController.RunningGame.playerInfo.newbieQuestEvent;
        if (newbieEventBtnGO != null)
        {
            Destroy(newbieEventBtnGO);
        }
        // The newbie button needs a real event whose end time has not passed; building it also
        // fetches event quest data, after which the newbie and seven-day badges are refreshed.
        if (newbieQuestEvent.id != 0 && !Extensions.IsExpire(newbieQuestEvent.timeSlot.to))
        {
            newbieEventBtnGO = GameObject.Instantiate(prefabBtnNewbieQuestEvent) as GameObject;
            newbieEventBtnGO.name = "5.NewbieQuestEvent";
            newbieEventBtnGO.transform.parent = topLeft.transform;
            newbieEventBtnGO.transform.Reset();
            UIEventTrigger key5 = NGUITools.AddMissingComponent<UIEventTrigger>(newbieEventBtnGO);
            key5.onClick.Add(new EventDelegate(OnClick_NewbieEventBtn));
            ManagerQuest.Instance.UpdateEventQuestData(() => {
                Utility.hideHalfLoadingIndicator();
                CheckNewbieQuestNotify();
                CheckSevenDayQuestEventNotify();
            });
        }

        var limitedTimeQuest = EventQuestManager.Next(QuestEventType.LimitedTime);
        if (limitedTimeQuestBtnGo != null)
        {
            Destroy(limitedTimeQuestBtnGo);
        }
        // The limited-time button is built only while the event's time slot contains the current
        // time; its badge is set right away.
        if (limitedTimeQuest.id != 0 && limitedTimeQuest.timeSlot.inTime())
        {
            limitedTimeQuestBtnGo = GameObject.Instantiate(prefabBtnLimitedTimeQuest, topLeft.transform) as GameObject;
            limitedTimeQuestBtnGo.name = "8.LimitedTimeQuest";
            limitedTimeQuestBtnGo.transform.Reset();
            UIEventTrigger keyLimitedTime = NGUITools.AddMissingComponent<UIEventTrigger>(limitedTimeQuestBtnGo);
            keyLimitedTime.onClick.Add(new EventDelegate(ShowLimitedQuestPage));
            CheckLimitedTimeEventNotify();
        }

        // The label is cached for the countdown and filled at once so the button never shows an
        // empty time.
        if (secretShopSetting != null && GameTime.Instance.ServerUnixForCountDown< secretShopSetting.expireTime)
        {
            secretShopBtnGO = GameObject.Instantiate(prefabBtnSecretShop) as GameObject;
            secretShopBtnGO.name = "6.SecretShop";
            secretShopBtnGO.transform.parent = topLeft.transform;
            secretShopBtnGO.transform.Reset();
            secretShopRemainTimeLabel = secretShopBtnGO.GetComponentInChildren<UILabel>();
            SecretShopCountDown();
            UIEventTrigger key6 = NGUITools.AddMissingComponent<UIEventTrigger>(secretShopBtnGO);
            key6.onClick.Add(new EventDelegate(OnClick_SecretShopBtn));
        }

        // topLeftHori is not emptied by the DestroyChildren call above, so the old first-purchase
        // button is destroyed explicitly before a new one is built.
        if (firstPurchasePackageBtnGO != null)
        {
            Destroy(firstPurchasePackageBtnGO);
        }
        firstPurchasePackage = MainGameController.GetFirstPurchasePackage();
        if (firstPurchasePackage != null)
        {
            firstPurchasePackageBtnGO = GameObject.Instantiate(prefabFirstPurchasePackage ) as GameObject;
            firstPurchasePackageBtnGO.name = "1.FirstPurchasePackage";
            firstPurchasePackageBtnGO.transform.parent = topLeftHori.transform;
            firstPurchasePackageBtnGO.transform.Reset();
            firstPurchasePackageRemainTimeLabel = firstPurchasePackageBtnGO.GetComponentInChildren<UILabel>();
            FirstPurchaseCountDown();
            UIEventTrigger key = NGUITools.AddMissingComponent<UIEventTrigger>(firstPurchasePackageBtnGO);
            key.onClick.Add(new EventDelegate(OnClick_FirstPurchasePackageBtn));
        }

        if (wheelPageBtnGo != null)
        {
            Destroy(wheelPageBtnGo);
        }
        // The wheel button exists only while the wheel event is open; CheckWheelPageNotify then
        // sets its remaining-time label.
        if ((WheelEventManager.Instance.IsOpen()))
        {
            wheelPageBtnGo = GameObject.Instantiate(prefabWheelPageBtn, topLeft.transform) as GameObject;
            wheelPageBtnGo.name = "7.WheelPage";
            UIEventTrigger key = NGUITools.AddMissingComponent<UIEventTrigger>(wheelPageBtnGo);
            key.onClick.Add(new EventDelegate(OnClick_WheelPageBtn));
            CheckWheelPageNotify();
        }
        if (whatSexBtnGo != null)
        {
            Destroy(whatSexBtnGo);
        }
        // The what-sex button is always added, with its notification child set from saved data.
        whatSexBtnGo = GameObject.Instantiate(prefabWhatSexBtn, topLeft.transform) as GameObject;
        whatSexBtnGo.name = "2.WhatSex";
        if (whatSexBtnGo.GetComponent<NotificationObject>().notificationObject != null)
        {
            whatSexBtnGo.GetComponent<NotificationObject>().notificationObject.SetActive(whatSexHasNotification());
        }
        UIEventTrigger key2 = NGUITools.AddMissingComponent<UIEventTrigger>(whatSexBtnGo);
        key2.onClick.Add(new EventDelegate(OnClick_WhatSex));
        topLeft.Reposition();
        topLeft.repositionNow = true;
        // Online reward buttons are rebuilt by a coroutine and only while this page is on top.
        UpdateOnlineRewardBtns();
        // More than five buttons in topLeft push topLeftHori lower: y -295 instead of -175.
        if (topLeft.GetChildList().Count > 5)
        {
            topLeftHori.transform.localPosition = new Vector3(55, -295, 0f);
        }
        else
        {
            topLeftHori.transform.localPosition = new Vector3(55, -175, 0f);
        }
        this.topLeftHori.Reposition();
        this.topLeftHori.repositionNow = true;
        // These event buttons are built only while their fields are null; once built they stay
        // until didDisappear or their own timer destroys them.
        if (stepDownGaChaBtn == null)
        {

            CheckStepDownGachaButton();
        }
        if (petEventBtn == null)
        {
            CheckEventButton();
        }
        if (carnivalBtn == null)
        {
            CheckCarnivalButton();
        }
        // The subspace button object is placed in the scene, so it is only refreshed here, never
        // created.
        if (subspaceBtn != null)
        {
            CheckSubspaceButton();
        }
    }

    /// <summary>
    /// Runs only when this page is the manager's current layer and no spawn coroutine is recorded.
    /// The old buttons are destroyed immediately so no stale button is left beside the new ones.
    /// The field is cleared only by didDisappear and the UpdateOnlineData callbacks, so while it
    /// holds a coroutine later calls do nothing.
    /// </summary>
    public void UpdateOnlineRewardBtns()
    {
        if (pageManager._currentDisplayConetentLayer is MainPageController && coSpawnOnlineRewardBtns==null)
        {
            onlineRewardBtns.ForEach(btn => DestroyImmediate(btn));
            coSpawnOnlineRewardBtns = StartCoroutine(SetupOnlineRewardBtns());
        }
    }

    /// <summary>
    /// Buttons made by SetupOnlineRewardBtns; the list is cleared at the start of each spawn.
    /// </summary>
    public List<GameObject> onlineRewardBtns = new List<GameObject>();
    /// <summary>
    /// Builds the pet event button. A running click event is chosen first and a running mora event
    /// replaces it, so the mora event wins when both run. The button gets a tap handler that loads
    /// user event data and opens the matching page, plus a once-a-second end-time countdown. Any
    /// exception destroys the button.
    /// </summary>
    public void CheckEventButton()
    {
        petEventType = PetEventType.Null;
        try
        {
            int eventId = -1;
            // With neither event running, eventId stays -1 and petEventType still becomes
            // Mora_Event; whether a button is built then depends on the settings lookups below.
            PetEventType eventType = PetEventType.Mora_Event;
            if (EventManager.CurrentEventId() != -1)
            {
                eventId = EventManager.CurrentEventId();
                eventType = PetEventType.Click_Event;
            }
            if (EventMoraManager.CurrentEventId() != -1)
            {
                eventId = EventMoraManager.CurrentEventId();
                eventType = PetEventType.Mora_Event;
            }
            petEventType = eventType;
            
                if (EventManager.Instance.EventSettings.ContainsKey(eventId) || EventMoraManager.Instance.EventSettings.ContainsKey(eventId))
                {
                    if (petEventBtn == null )
                    {
                        GameObject eventButtonSpine = AssetsManager.LoadEventButtonSpine(eventId.ToString());
                        if (eventButtonSpine != null)
                        {
                            // The button is parented next to the PVP button and placed at (320,
                            // 395).
                            petEventBtn = GameObject.Instantiate<GameObject>(eventButtonSpine, this._pvpBtn.transform.parent) as GameObject;
                            petEventBtn.transform.localPosition = new Vector3(320f, 395, 0f);
                            petEventBtn.GetComponent<UIButton>().onClick.Add(new EventDelegate(delegate ()
                            {
                                if (!this.isPetEventClick)
                                {
                                    this.isPetEventClick = true;
                                    SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
                                    bool hadEnter = false;
                                    // hadEnter is true when the stored PetEvent value equals this
                                    // event id; when it is false the page opens its introduction
                                    // (info button or OnFirstInEvent).
                                    hadEnter = PlayerPrefs.HasKey("PetEvent") && PlayerPrefs.GetInt("PetEvent") == eventId;
                                    Hashtable info = new Hashtable();
                                    info.Add("eventId", eventId);
                                    APIRequest.APICall(APIPath.GetUserEventData, NetworkHandler.HTTP_METHOD_GET, info, delegate (JSONNode response)
                                    {
                                        if (eventType == PetEventType.Click_Event)
                                        {
                                            EventManager.Instance.UpdateUserEventData(response["pet_event_user"]);
                                            GameObject eventPage = GameObject.Instantiate(Resources.Load("Prefabs/Event/EventMainPage")) as GameObject;
                                            EventMainPage eventMainPage = eventPage.GetComponent<EventMainPage>();
                                            // SetData returning false means the event is not open;
                                            // the page is not pushed and an alert is shown
                                            // instead.
                                            if (eventMainPage.SetData())
                                            {
                                                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(eventMainPage, this.transform, true);
                                                this.petEventType = PetEventType.Click_Event;
                                                if (!hadEnter)
                                                {
                                                    eventMainPage.OnClickInfoButton();
                                                }
                                            }
                                            else
                                            {
                                                PopupAlert.ShowAlertMessage(Localization.Get("eventNotOpen"), 2f, "ff0000");
                                            }
                                        }
                                        else if (eventType == PetEventType.Mora_Event)
                                        {
                                            EventMoraManager.Instance.UpdateUserEventData(response["pet_event_user"]);
                                            GameObject eventPage = GameObject.Instantiate(Resources.Load("Prefabs/Event/Event_Mora/EventMoraMainPage")) as GameObject;
                                            EventMoraMainPage eventMainPage = eventPage.GetComponent<EventMoraMainPage>();
                                            if (eventMainPage.SetData())
                                            {
                                                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(eventMainPage, this.transform, true);
                                                this.petEventType = PetEventType.Mora_Event;
                                                eventMainPage.Setup();
                                                if (!hadEnter)
                                                {
                                                    eventMainPage.OnFirstInEvent();
                                                }
                                            }
                                            else
                                            {
                                                PopupAlert.ShowAlertMessage(Localization.Get("eventNotOpen"), 2f, "ff0000");
                                            }
                                        }
                                    }, null, 10f, true);
                                }
                            }));
                            if (petEventBtn.GetComponentInChildren<MeshRenderer>() != null)
                            {
                                petEventBtn.GetComponentInChildren<MeshRenderer>().sortingOrder = 3;
                            }
                            if (petEventBtn.GetComponentInChildren<TweenRotation>() != null)
                            {
                                
                                switch (eventType)
                                {
                                    case PetEventType.Click_Event:
                                        petEventBtn.GetComponentInChildren<TweenRotation>().gameObject.SetActive(EventManager.HaveNotification());
                                        break;
                                    case PetEventType.Mora_Event:
                                        petEventBtn.GetComponentInChildren<TweenRotation>().gameObject.SetActive(EventMoraManager.HaveNotification());
                                        break;
                                    default:
                                        break;
                                }
                            }
                            UILabel eventTimeLeft = petEventBtn.GetComponentInChildren<UILabel>();
                            if (eventTimeLeft != null)
                            {
                                var endTime = EventTimeByEventID(eventType);
                                // Fires immediately and then every second. AddTo ties the
                                // subscription to the button, so destroying the button disposes
                                // the timer; at or past the end time the label reads ended and the
                                // button is destroyed.
                                IDisposable subscription = Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1)).Subscribe(s =>
                                {
                                    long timeDiff = endTime - GameTime.Instance.ServerUnixForCountDown;
                                    if (timeDiff > 0)
                                    {
                                        eventTimeLeft.text = Utility.GetLansaviaTimerFormat(timeDiff);
                                    }
                                    else
                                    {
                                        if (eventTimeLeft != null)
                                        {
                                            eventTimeLeft.text = Localization.Get("ended");
                                        }
                                        if (petEventBtn != null)
                                        {
                                            Destroy(petEventBtn);
                                        }
                                    }
                                }).AddTo(petEventBtn);
                            }
                        }
                    }
                }
        }
        catch
        {
            if (this.petEventBtn != null)
            {
                Destroy(this.petEventBtn);
            }
        }
    }

    /// <summary>
    /// Returns the current event's Unix end time for the given type and 0 for any other type; a 0
    /// end time makes the countdown's difference non-positive on its first tick, so the button ends
    /// at once.
    /// </summary>
    public long EventTimeByEventID(PetEventType eventType)
    {
        switch (eventType)
        {
            case PetEventType.Click_Event:
                return EventManager.CurrentEventSetting().endTime;
            case PetEventType.Mora_Event:
                return EventMoraManager.CurrentEventSetting().endTime;
            default:
                return (long)0;
        }
    }

    /// <summary>
    /// Builds the carnival button in topLeftHori while the carnival is open and the field is null.
    /// Its countdown compares DateTime values, unlike the Unix-based timers, and when it ends the
    /// button is destroyed and CheckEventButton runs. Any exception destroys the button.
    /// </summary>
    public void CheckCarnivalButton()
    {
        try
        {           
            if (CarnivalManager.instance.IsOpen())
            {
                if (carnivalBtn == null)
                {
                    int eventId = CarnivalManager.instance.setting.id;
                    GameObject eventButtonSpine = AssetsManager.LoadCarnivalButtonSpine(eventId.ToString());
                    if (eventButtonSpine != null)
                    {
                        carnivalBtn = GameObject.Instantiate<GameObject>(eventButtonSpine, this.topLeftHori.transform) as GameObject;
                        carnivalBtn.name = "5.Carnival";
                        carnivalBtn.transform.localPosition = new Vector3(320f, 395, 0f);
                        if (carnivalBtn.GetComponentInChildren<TweenRotation>() != null)
                        {
                            // The notification mark starts hidden; OnEnable later sets it from
                            // CarnivalHasNotification.
                            carnivalBtn.GetComponentInChildren<TweenRotation>().gameObject.SetActive(false);
                        }
                        carnivalBtn.GetComponent<UIButton>().onClick.Add(new EventDelegate(delegate ()
                        {
                            if (!this.isPetEventClick)
                            {
                                this.isPetEventClick = true;
                                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
                                OnClick_CarnivalBtn();
                            }
                        }));
                        if (carnivalBtn.GetComponentInChildren<MeshRenderer>() != null)
                        {
                            carnivalBtn.GetComponentInChildren<MeshRenderer>().sortingOrder = 3;
                        }

                        UILabel eventTimeLeft = carnivalBtn.GetComponentInChildren<UILabel>();
                        if (eventTimeLeft != null)
                        {
                            DateTime endTime = CarnivalManager.instance.setting.timeSlot.to;
                            IDisposable subscription = Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1)).Subscribe(s =>
                            {
                                long timeDiff = (long)(endTime - GameTime.Instance.ServerTime).TotalSeconds;
                                if (timeDiff > 0)
                                {
                                    eventTimeLeft.text = Utility.GetLansaviaTimerFormat(timeDiff);
                                }
                                else
                                {
                                    if (eventTimeLeft != null)
                                    {
                                        eventTimeLeft.text = Localization.Get("ended");
                                    }
                                    if (carnivalBtn != null)
                                    {
                                        Destroy(carnivalBtn);
                                        CheckEventButton();
                                    }

                                }
                            }).AddTo(carnivalBtn);
                        }
                        ManagerQuest.Instance.UpdateEventQuestData(() => {
                            Utility.hideHalfLoadingIndicator();
                        });
                    }
                }
            }
        }
        catch
        {
            if (carnivalBtn != null)
            {
                Destroy(carnivalBtn);
            }
        }
    }

    /// <summary>
    /// Builds the step-down gacha button in topLeftHori when GachaEventManager.IsOpen returns an
    /// event; IsOpen is called again for the id, the end time and the badge. Any exception destroys
    /// the button.
    /// </summary>
    public void CheckStepDownGachaButton()
    {
        try
        {
            if (GachaEventManager.instance.IsOpen() != null)
            {

                if (stepDownGaChaBtn == null)
                {
                    int eventId = GachaEventManager.instance.IsOpen().eventid;
                    GameObject eventButtonSpine = AssetsManager.LoadGaChaEvenyButtonSpine(eventId.ToString());
                    if (eventButtonSpine != null)
                    {
                        stepDownGaChaBtn = GameObject.Instantiate<GameObject>(eventButtonSpine, this.topLeftHori.transform) as GameObject;
                        stepDownGaChaBtn.name = "4.StepDownGaCha";
                        if (stepDownGaChaBtn.GetComponentInChildren<TweenRotation>() != null)
                        {
                            stepDownGaChaBtn.GetComponentInChildren<TweenRotation>().gameObject.SetActive(false);
                        }
                        stepDownGaChaBtn.GetComponent<UIEventTrigger>().onClick.Add(new EventDelegate(delegate ()
                        {
                            OnClick_StepGaChaBtn();
                        }));
                        if (stepDownGaChaBtn.GetComponentInChildren<MeshRenderer>() != null)
                        {
                            stepDownGaChaBtn.GetComponentInChildren<MeshRenderer>().sortingOrder = 3;
                        }
                        UILabel eventTimeLeft = stepDownGaChaBtn.GetComponentInChildren<UILabel>();
                        if (eventTimeLeft != null)
                        {
                            var endTime = GachaEventManager.instance.IsOpen().endTime;
                            IDisposable subscription = Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1)).Subscribe(s =>
                            {
                                long timeDiff =  endTime - GameTime.Instance.ServerUnixForCountDown;
                                if (timeDiff > 0)
                                {
                                    eventTimeLeft.text = Utility.GetLansaviaTimerFormat(timeDiff);
                                }
                                else
                                {
                                    if (eventTimeLeft != null)
                                    {
                                        eventTimeLeft.text = Localization.Get("ended");
                                    }
                                    if (stepDownGaChaBtn != null)
                                    {
                                        Destroy(stepDownGaChaBtn);
                                        CheckEventButton();
                                    }

                                }
                            }).AddTo(stepDownGaChaBtn);
                        }
                        ManagerQuest.Instance.UpdateEventQuestData(() => {
                            Utility.hideHalfLoadingIndicator();
                            if (stepDownGaChaBtn.GetComponentInChildren<TweenRotation>() != null)
                            {
                                // After the quest data loads, the mark is active only when IsOpen
                                // returns null.
                                stepDownGaChaBtn.GetComponentInChildren<TweenRotation>().gameObject.SetActive(GachaEventManager.instance.IsOpen() == null);
                            }
                        });
                    }
                }
                this.topLeft.Reposition();
                this.topLeft.repositionNow = true;
            }
        }
        catch
        {
            if (stepDownGaChaBtn != null)
            {
                Destroy(stepDownGaChaBtn);
            }
        }
    }

    /// <summary>
    /// Shows the subspace button while SubspaceManager reports an event (id other than -1) and runs
    /// one countdown timer for it. When the time is up, or no event runs, the button is hidden and
    /// the timer disposed and cleared so a later call can start a new one.
    /// </summary>
    public void CheckSubspaceButton()
    {
        if (SubspaceManager.CurrentSubspaceId() != -1)
        {
            subspaceBtn.SetActive(true);
            if (subspaceTimeLeft != null)
            {
                long endTime = SubspaceManager.CurrentSubspaceSetting().endTime;

                if (subspaceTimeCountDown == null)
                {
                    subspaceTimeCountDown = Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1)).Subscribe(s =>
                    {
                        long timeDiff = endTime - GameTime.Instance.ServerUnixForCountDown;
                        if (timeDiff > 0)
                        {
                            subspaceTimeLeft.text = Utility.GetLansaviaTimerFormat(timeDiff);
                        }
                        else
                        {
                            subspaceBtn.SetActive(false);
                            if (subspaceTimeLeft != null)
                            {
                                subspaceTimeLeft.text = Localization.Get("ended");
                            }

                            if (subspaceTimeCountDown != null)
                            {
                                subspaceTimeCountDown.Dispose();
                                subspaceTimeCountDown = null;
                            }
                        }
                    }).AddTo(subspaceBtn);
                }
            }
        }
        else
        {
            subspaceBtn.SetActive(false);

            if (subspaceTimeCountDown != null)
            {
                subspaceTimeCountDown.Dispose();
                subspaceTimeCountDown = null;
            }
        }
    }

    /// <summary>
    /// Handle of the running online-reward spawn; UpdateOnlineRewardBtns uses it to avoid starting
    /// a second spawn.
    /// </summary>
    Coroutine coSpawnOnlineRewardBtns;
    /// <summary>
    /// Builds the online reward button for program 3 (one event at a time). With steps left it
    /// chooses by nextStart: a future start gives a waiting button if within a day, a past start
    /// waits for the chat socket and refreshes, and otherwise a live button redraws itself each
    /// second. With all steps done it shows the finished exchange reward.
    /// </summary>
    IEnumerator SetupOnlineRewardBtns()
    {
        WaitForEndOfFrame eof = new WaitForEndOfFrame();
        onlineRewardBtns.Clear();
        var towerOnline = OnlineRewardManager.instance.GetOnlineRewardByProgramId(3);
        if (towerOnline != null)
        {
            // support absolutely only one-onlinereward in a time.
            var eventSetting = towerOnline;

            var eventStatus = OnlineRewardManager.instance.GetOnlineRewardEventStatuByEventId(eventSetting.event_id);
            // yield new Wait for egoin here is good, prevent the endtime is not correct on gettig.
            yield return eof;

            // A tap claims step completedStep + 1, and only when the next reward time has passed
            // and the chat socket is connected.
            EventDelegate.Callback claimReward = () =>
            {
                if (Extensions.IsExpire(OnlineRewardEventHelper.GetNextRewardTime(eventSetting)) && ChatSocket.Instance.isConnected)
                {
                    OnlineRewardManager.instance.ClaimOnlineReward(eventSetting.event_id, eventStatus.completedStep + 1);
                }
            };

            if (eventStatus.completedStep < eventSetting.customStep)
            {
                // Reward of the next unclaimed step, read at index completedStep; returns null
                // when that step entry is null.
                System.Func<RewardData> nextReward = () =>
                {
                    var step = eventSetting.steps.step[eventStatus.completedStep];
                    if (step == null)
                    {
                        return null;
                    }
                    else
                    {
                        return new RewardData(step.itemCategory, ItemCategory.NormalItemCount, step.rewardDetails, ItemCategory.ItemList);
                    }
                };

                // Computes the current window's end time and, when the status is OPEN, shows the
                // button with the next reward icon and the time left (clamped at 0). E.g.
                // startTime 1000, openTime 60, intervalTime 300 and completedStep 0 give 1000 + 1
                // × 360 + 60 = 1420. Every status returns that end time.
                float UpdateOnlineRewardBtn(GameObject obj, OnlineEventStatus status)
                {
                    float endTime = status.startTime + (status.completedStep + 1) * (status.intervalTime + status.openTime) + status.openTime;
                    var timeCountDown = TimeSpan.FromSeconds(endTime - GameTime.Instance.ServerUnixForCountDown);

                    var btn = obj.GetComponent<OnlineRewardBtn>();
                    switch (status.eventStatus)
                    {
                        case OnlineRewardEventStatus.OPEN: //in open
                            {
                                obj.SetActive(true);
                                var rewardIcon = obj.transform.Find("RewardIcon");
                                var rewardIconController = rewardIcon.GetComponent<RewardIconController>();
                                var rewardData = nextReward();
                                rewardIconController.SetupIconByKind(rewardData.kind, false);
                                rewardIconController.SetupIconByItemId((int)rewardData.Items[0].itemId);

                                float btnTimeCountDown = endTime - GameTime.Instance.ServerUnixForCountDown;
                                if (btnTimeCountDown <= 0)
                                {
                                    btnTimeCountDown = 0;
                                }
                                // Removes a " 0d " segment so times under a day show without a day
                                // count.
                                btn.LabelTime.text = Utility.TimeLeftStringShort((long)btnTimeCountDown).Replace(" 0d ", " ");
                                return endTime;
                            }
                        case OnlineRewardEventStatus.CLOSE: //in close
                        default:
                            {
                                return endTime;
                            }
                    }
                }

                if (eventStatus.nextStart > GameTime.Instance.ServerUnixForCountDown)
                {
                   var onlineRewardBtnOpenRemainTime = TimeSpan.FromSeconds(eventStatus.startTime - GameTime.Instance.ServerUnixForCountDown);
                    // The waiting button is built only when the start is less than 86400 seconds
                    // (one day) away.
                    if (onlineRewardBtnOpenRemainTime.TotalSeconds < 86400)
                    {
                        GameObject towerBtn = null;
                        towerBtn = GameObject.Instantiate<GameObject>(prefabOnlineRewardBtn, topLeftHori.transform);
                        towerBtn.name = prefabOnlineRewardBtn.name;
                        UIEventTrigger towerEvent = NGUITools.AddMissingComponent<UIEventTrigger>(towerBtn);
                        towerEvent.onClick.Add(new EventDelegate(claimReward));
                        IDisposable towerDisposer = Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1)).Subscribe((s) =>
                        {
                            UpdateOnlineRewardBtn(towerBtn, eventStatus);
                        }).AddTo(towerBtn);

                        var rewardIconController = towerBtn.transform.Find("RewardIcon").GetComponent<RewardIconController>();
                        var rewardData = nextReward();
                        rewardIconController.SetupIconByKind(rewardData.kind, false);
                        rewardIconController.SetupIconByItemId((int)rewardData.Items[0].itemId);

                        var btn = towerBtn.GetComponent<OnlineRewardBtn>();
                        btn.openTime = eventStatus.openTime;
                        btn.intervalTime = eventStatus.intervalTime;
                        btn.eventId = eventSetting.event_id;
                        // The remain-time callback hides the button while the start is still more
                        // than a day away.
                        btn.notificationObject.ShowRemainTime(delegate
                        {
                            var countdown = (float)(eventStatus.startTime - GameTime.Instance.ServerUnixForCountDown);
                            if (countdown > 86400)
                            {
                                btn.gameObject.SetActive(false);
                            }
                            btn.notificationObject.ShowRemainTime(Utility.TimeLeftStringShort((long)countdown).Replace(" 0d ", " "));
                        }
                        );

                        btn.updateCallback = UpdateOnlineRewardBtn;
                        onlineRewardBtns.Add(towerBtn);

                        topLeft.Reposition();
                        topLeft.repositionNow = true;
                    }
                }
                else if (eventStatus.nextStart < GameTime.Instance.ServerUnixForCountDown)
                {
                    // no and, should request update for auto reset.
                    while (ChatSocket.Instance.isConnected == false)
                    {
                        yield return new WaitForSeconds(1.0f);
                    }
                    OnlineRewardManager.instance.UpdateOnlineData(() =>
                    {
                        coSpawnOnlineRewardBtns = null;
                        UpdateOnlineRewardBtns();
                    });
                }
                else
                {
                    GameObject towerBtn = null;
                    var rendered = false;
                    towerBtn = GameObject.Instantiate<GameObject>(prefabOnlineRewardBtn, topLeftHori.transform);
                    towerBtn.name = prefabOnlineRewardBtn.name;
                    var btn = towerBtn.GetComponent<OnlineRewardBtn>();

                    UIEventTrigger towerEvent = NGUITools.AddMissingComponent<UIEventTrigger>(towerBtn);
                    towerEvent.onClick.Add(new EventDelegate(claimReward));

                    IDisposable towerDisposer = Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1)).Subscribe((s) =>
                    {
                        // Redraw on the first tick, when the status switches between OPEN and
                        // CLOSE, or when a closed event has used up its steps; other ticks only
                        // record the status.
                        var repost = !rendered ||
                            btn.status == OnlineRewardEventStatus.OPEN && eventStatus.eventStatus == OnlineRewardEventStatus.CLOSE ||
                            btn.status == OnlineRewardEventStatus.CLOSE && eventStatus.eventStatus == OnlineRewardEventStatus.OPEN ||
                            btn.status == OnlineRewardEventStatus.CLOSE && eventStatus.eventStatus == OnlineRewardEventStatus.CLOSE && eventStatus.completedStep >= eventSetting.customStep;

                        btn.status = eventStatus.eventStatus;
                        if (repost)
                        {
                            // The button is hidden before redrawing; if the update throws, the
                            // empty catch leaves it hidden until a later tick redraws it.
                            towerBtn.SetActive(false);
                            try
                            {
                                float nextCountDown = UpdateOnlineRewardBtn(towerBtn, eventStatus);
                                // An end time more than a day ahead hides the button and refreshes
                                // the data, respawning the buttons afterwards.
                                if (nextCountDown - GameTime.Instance.ServerUnixForCountDown > 86400)
                                {
                                    btn.gameObject.SetActive(false);

                                    OnlineRewardManager.instance.UpdateOnlineData(() =>
                                    {
                                        coSpawnOnlineRewardBtns = null;
                                        UpdateOnlineRewardBtns();
                                    });
                                }
                                else
                                {
                                    rendered = true;
                                    // Shown only while the navigation drawer is closed.
                                    towerBtn.SetActive(Nutaku.Unity.NavigationDrawer.Instance.isActive == false);
                                }
                            }
                            catch { }

                            topLeftHori.Reposition();
                            topLeftHori.repositionNow = true;
                        }
                    }).AddTo(towerBtn);

                    btn.openTime = eventStatus.openTime;
                    btn.intervalTime = eventStatus.intervalTime;
                    btn.eventId = eventSetting.event_id;
                    btn.notificationObject.ShowRemainTime(delegate
                    {
                        var countdown = eventStatus.startTime - GameTime.Instance.ServerUnixForCountDown;
                        if (countdown > 86400)
                        {
                            btn.gameObject.SetActive(false);
                        }
                        btn.notificationObject.ShowRemainTime(Utility.TimeLeftStringShort((long)countdown).Replace(" 0d ", " "));
                    }
                    );

                    btn.updateCallback = UpdateOnlineRewardBtn;
                    onlineRewardBtns.Add(towerBtn);
                }
            }
            else
            {
                var exchangeItemNewList = MainGameController.RunningGame.playerInfo.exchangeItemRecord;
                // With every step done, the button appears only when the player has a finished
                // exchange record for this event.
                int index = exchangeItemNewList.FindIndex((item) => { return (item.event_id == eventSetting.event_id && item.status == (int)ExchangeItemStatus.STATUS_FINISH); });
                if (index >= 0)
                {
                    GameObject towerBtn = null;
                    towerBtn = GameObject.Instantiate<GameObject>(prefabOnlineRewardBtn, topLeftHori.transform);
                    towerBtn.name = prefabOnlineRewardBtn.name;
                    var btn = towerBtn.GetComponent<OnlineRewardBtn>();

                    UIEventTrigger towerEvent = NGUITools.AddMissingComponent<UIEventTrigger>(towerBtn);
                    towerEvent.onClick.Add(new EventDelegate(claimReward));
                    var eventData = eventSetting;
                    int rewardStepIndex = -1;
                    // If the event has censored collect items, the reward shown is taken from the
                    // current user's record that has a second-step reward: completed_step_count 2
                    // gives step index 1.
                    if (eventData.censoredCollectItem.Count > 0)
                    {
                        WebUserInfoData info = MainSceneController.Instance.GetUserInfo();
                        foreach (var i in eventData.censoredCollectItem)
                        {
                            ExchangeItemData data = i.record.Find(j => ((j.community_id == info.useId) && j.second_step_has_reward));
                            if (data != null)
                            {
                                rewardStepIndex = data.completed_step_count - 1;
                                break;
                            }
                        }
                    }
                    // Otherwise the last completed step, index completedStep - 1, supplies the
                    // reward icon.
                    var step = eventData.steps.step[eventStatus.completedStep - 1];
                    if (rewardStepIndex != -1)
                    {
                        step = eventData.steps.step[rewardStepIndex];
                    }
                    if (step != null)
                    {
                        var rewardIcon = towerBtn.transform.Find("RewardIcon");
                        var rewardIconController = rewardIcon.GetComponent<RewardIconController>();
                        var rewardData = new RewardData(step.itemCategory, ItemCategory.NormalItemCount, step.rewardDetails, ItemCategory.ItemList);
                        rewardIconController.SetupIconByKind(rewardData.kind, false);
                        rewardIconController.SetupIconByItemId((int)rewardData.Items[0].itemId);
                    }
                    btn.eventId = eventSetting.event_id;
                    btn.gameObject.GetComponent<NotificationObject>().ShowNotification(true);
                    topLeftHori.Reposition();
                    topLeftHori.repositionNow = true;
                }
            }
        }
    }

    /// <summary>
    /// Tears down what the page built on appearing: the dynamic event buttons, the subspace button,
    /// any online-reward spawn, both textures and every child of both grids; the tap guard is
    /// cleared as well.
    /// </summary>
    public override void didDisappear()
	{
        base.didDisappear();
        isPetEventClick = false;
        if ( petEventBtn != null )
        {
            Destroy(petEventBtn);
        }
        if (carnivalBtn != null)
        {
            Destroy(carnivalBtn);
        }
        if (stepDownGaChaBtn != null)
        {
            Destroy(stepDownGaChaBtn);
        }
        if (subspaceBtn != null)
        {
            subspaceBtn.SetActive(false);
        }
        if (coSpawnOnlineRewardBtns != null)
        {
            StopCoroutine(coSpawnOnlineRewardBtns);
            coSpawnOnlineRewardBtns = null;
        }

        leadLoader.Unload();
        bgLoader.Unload();

        Utility.DestroyChildren(topLeft.transform);
        Utility.DestroyChildren(topLeftHori.transform);
	}

    /// <summary>
    /// Plays the unlock animation once per guide, and only while the main menu is showing and no
    /// restore action is pending. Setting JustCompleted here matters: CheckBtnBlockers checks that
    /// flag right after calling this, so the "new" badge appears in the same pass.
    /// </summary>
    void playUnlockNewSystemAnimation(BlockSysGuide blockGuide, Transform target)
    {
        if (MainGameController.RunningGame.GetMainScene().currentPage == MenuPageEnum.Main
            && MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Off && !blockGuide.JustCompleted)
        {
            blockGuide.JustCompleted = true;
            StartCoroutine(AnimationManager.PlayLevelUpAnimation(target, 1, Vector3.one));
        }
    }

    /// <summary>
    /// For each system it checks the active block list first (still locked: grey tint and blocker
    /// set), then the original list (unlocked: white tint, blocker cleared, animation, "new"
    /// badge). A system missing from both lists keeps its current blocker. Sign-in gets no
    /// animation.
    /// </summary>
    public void CheckBtnBlockers()
    {
        hadSystemUnlockPopup = false;

        // sign in...
        if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.DailySignin))
        {
            signInBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.DailySignin];
        }
        else if (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.DailySignin))
        {
            if (signInBlocker != null)
            {
                signInBlocker = null;
            }

            if (MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.DailySignin].JustCompleted
                && !MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.DailySignin].UserCheckedOut)
            {
                NewUnlockSignIn.gameObject.SetActive(true);
            }
        }

        // reward...
		if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey (GameSystemBlocker.BlockedSystemType.RewardSystem))
		{
			btn_reward.GetComponent<UIButton>().defaultColor = ConstValue.defaultBlockSysColor;
			rewardBlocker = MainGameController.RunningGame.dict_blockSysGuide [GameSystemBlocker.BlockedSystemType.RewardSystem];
		}
		else if (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey (GameSystemBlocker.BlockedSystemType.RewardSystem))
		{
			if (rewardBlocker != null)
            {
                btn_reward.GetComponent<UIButton>().defaultColor = Color.white;
				rewardBlocker = null;
			}
            playUnlockNewSystemAnimation(MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.RewardSystem], btn_reward.gameObject.transform);

            if (MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.RewardSystem].JustCompleted
                && !MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.RewardSystem].UserCheckedOut)
            {
                NewUnlockReward.gameObject.SetActive(true);
            }

            UpdateQuestNotificationSign();
        }

        // portal tower and explore...
        if (!TutorialManager.CurrentTutorial.IsPortalUnlock())
        {
            // Lock sprites are set here for portal, quest, tower and arena; the tutorial intro
            // steps in CheckTutorialFinger switch them back to the unlocked sprites.
            portalBtn.normalSprite = "Main_Button_Protal_Lock";
            portalBtnLight.spriteName = "Main_Button_Protal_Lock";
        }

        if (MainGameController.RunningGame.playerInfo.Level < ServerSettingManager.Instance.exploreUnlockRank)
        {
            _questBtn.normalSprite = "Main_Button_Quest_Lock";
            _questBtnLight.spriteName = "Main_Button_Quest_Lock";
        }

        if (MainGameController.RunningGame.playerInfo.Level < ServerSettingManager.Instance.pvpTowerNormalUnlockLevel)
        {
            towerBtn.normalSprite = "Main_Button_Tower_Lock";
            towerBtnLight.spriteName = "Main_Button_Tower_Lock";
        }

        if (!TutorialManager.CurrentTutorial.IsPvpUnlock())
        {
            _pvpBtn.normalSprite = "Main_Button_Arena_Lock";
            _pvpBtnLight.spriteName = "Main_Button_Arena_Lock";
        }

        // mail system...
        if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Mail))
		{
			btn_mail.GetComponent<UIButton>().defaultColor = ConstValue.defaultBlockSysColor;
			mailBlocker = MainGameController.RunningGame.dict_blockSysGuide [GameSystemBlocker.BlockedSystemType.Mail];
		}
		else if (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey (GameSystemBlocker.BlockedSystemType.Mail))
		{
			if (mailBlocker != null)
			{
                btn_mail.GetComponent<UIButton>().defaultColor = Color.white;
				mailBlocker = null;
			}

			playUnlockNewSystemAnimation(MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Mail], btn_mail.gameObject.transform);

            if (MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Mail].JustCompleted
                && !MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Mail].UserCheckedOut)
            {
                NewUnlockMail.gameObject.SetActive(true);
            }

            UpdateNewMailSign();
        }

		// announcement system...
		if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey (GameSystemBlocker.BlockedSystemType.Announcement))
		{
			btn_Announcement.GetComponent<UIButton>().defaultColor = ConstValue.defaultBlockSysColor;
			announcementBlocker = MainGameController.RunningGame.dict_blockSysGuide [GameSystemBlocker.BlockedSystemType.Announcement];
		}
		else if (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey (GameSystemBlocker.BlockedSystemType.Announcement))
		{
		    // The announcement "new" badge also needs wasLocked, so it only appears when this page
		    // saw the system locked earlier and now sees it unlocked.
		    bool wasLocked = false;
			if (announcementBlocker != null)
			{
                wasLocked = true;
				btn_Announcement.GetComponent<UIButton>().defaultColor = Color.white;
				announcementBlocker = null;
			}

            playUnlockNewSystemAnimation(MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Announcement], btn_Announcement.gameObject.transform);

            if (wasLocked && MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Announcement].JustCompleted
                && !MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Announcement].UserCheckedOut)
            {
                NewUnlockAnnouncement.gameObject.SetActive(true);
            }
		}
        // The announcement notice follows the server's update flag while the system is unlocked.
        if (AnnouncementNotice != null && !MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Announcement))
        {
            AnnouncementNotice.gameObject.SetActive(ServerSettingManager.Instance.hasAnnouncementUpdate);
        }

        // friends event...
        _coopBtn.GetComponent<UIButton>().defaultColor = Color.white;
        // Coop is always treated as unlocked, so coopBattleClicked's blocker check never blocks
        // after this runs.
        coopBlocker = null;

        // explore...
        ExploreUnlock();

        // kizuna...
        if (KizunaManager.Opened && !TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.UnlockKizuna).AsBool())
        {
            // Records the Kizuna unlock step the first time the system is open and the step is not
            // yet set.
            TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.UnlockKizuna);
        }
    }

    /// <summary>
    /// Same lock check as in CheckBtnBlockers, for the explore (quest) button: grey tint and
    /// blocker while locked, white tint, cleared blocker and unlock animation once unlocked.
    /// </summary>
    public void ExploreUnlock()
    {
        if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Explore))
        {
            _questBtn.GetComponent<UIButton>().defaultColor = ConstValue.defaultBlockSysColor;
            exploreBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.Explore];
        }
        else if (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Explore))
        {
            if (exploreBlocker != null)
            {
                _questBtn.GetComponent<UIButton>().defaultColor = Color.white;
                exploreBlocker = null;
            }

            playUnlockNewSystemAnimation(MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Explore], _questBtn.gameObject.transform);
        }
    }

    /// <summary>
    /// Shows the guide text and finger for the current tutorial step, and does nothing while a
    /// restore action is pending. Most cases wrap a finger in a guide dialog and record progress
    /// when the target is tapped. The default case hands over to the bottom bar and death-match
    /// result and skips UpdateBottomButton, which every other case runs at the end.
    /// </summary>
    public void CheckTutorialFinger()
    {
        if (MainGameController.RunningGame.RestorePageAction.PageId != RestorePageId.Off)
        {
            return;
        }

        TutorialStepID step = TutorialManager.CurrentTutorial.CurrentTutorialStep();
        PagesManager pagesManager = MainGameController.RunningGame.pageManager;
        bool updateEndMainBottomBar = false;

        switch (step)
        {
            case TutorialStepID.Stage1Battle1:
                {
                    // The first battle step opens the map at once instead of prompting.
                    OnChapterClicked(null);
                    break;
                }
            case TutorialStepID.PetStarUp:
                {
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_20.01.1"), GuideDialogPosition.Bottom, delegate ()
                    {
                        GuideDialog.DismissGuideText();
                        // The finger points at a clone of the team button placed over the bottom
                        // bar's icon; the clone is destroyed once tapped.
                        GameObject petBtn = MainSceneController.Instance.CloneForClone(MainSceneController.Instance.CharacterBtn.gameObject, NavBar.Instance.navBottomBar.iconTeam.gameObject);
                        pagesManager.TutorialControl.ShowFingerOnTarget(petBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate ()
                        { 
                            Destroy(petBtn); 
                        });
                    });
                    break;
                }
            case TutorialStepID.PetStarUping:
            case TutorialStepID.PetStarUpDone:
            case TutorialStepID.BackMainPage:
                {
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_20.02.3"), GuideDialogPosition.Bottom, delegate ()
                    {                       
                        GuideDialog.DismissGuideText();
                        // Finishing the tutorial marks it Ended, then shows the announcement with
                        // the sign-in check as its close callback, and stores the login day and
                        // month so didAppear will not show it again that day.
                        TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.Ended);
                        OnAnnouncementShow(CheckDailySignin);
                        // set playerprefs of last time logged in
                        PlayerPrefs.SetInt("lastTimeLoginDay", MainGameController.RunningGame.playerInfo.LastLoginTime.Day);
                        PlayerPrefs.SetInt("lastTimeLoginMonth", MainGameController.RunningGame.playerInfo.LastLoginTime.Month);
                        PlayerPrefs.Save();
                    });
                    break;
                }
            case TutorialStepID.IntroConversation:
            case TutorialStepID.PetSummon:
                {
                    GuideDialog.ShowGuideText(Localization.Get("tutorial_1"), GuideDialogPosition.Bottom, delegate ()
                    {
                        GuideDialog.DismissGuideText();
                        GameObject summonBtn = MainSceneController.Instance.CloneForClone(MainSceneController.Instance.SummonBtn.gameObject, NavBar.Instance.navBottomBar.iconSummon.gameObject);
                        pagesManager.TutorialControl.ShowFingerOnTarget(summonBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate ()
                        {
                            summonBtn.SetActive(false);
                            Destroy(summonBtn);
                        });
                        // The finger is flipped vertically for this target.
                        pagesManager.TutorialControl.FingerScale = new Vector3(1f, -1f, 1f);
                    });
                    break;
                }
            case TutorialStepID.PetSummon2:
            case TutorialStepID.TeamUp:
            case TutorialStepID.TeamEdit:
                {
                    GuideDialog.ShowGuideText(Localization.Get("tutorial_6"), GuideDialogPosition.Bottom, delegate ()
                    {
                        GuideDialog.DismissGuideText();
                        GameObject petBtn = MainSceneController.Instance.CloneForClone(MainSceneController.Instance.CharacterBtn.gameObject, NavBar.Instance.navBottomBar.iconTeam.gameObject);
                        pagesManager.TutorialControl.ShowFingerOnTarget(petBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate ()
                        {
                            petBtn.SetActive(false);
                            Destroy(petBtn);
                            // Tapping the team button during these steps advances the tutorial to
                            // TeamUp.
                            TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.TeamUp);
                        });
                    });
                    break;
                }
            case TutorialStepID.PreStageBattle1:
                {
                    GuideDialog.ShowGuideText(Localization.Get("tutorial_9"), GuideDialogPosition.Bottom, delegate ()
                    {
                        GuideDialog.DismissGuideText();
                        pagesManager.TutorialControl.ShowFingerOnTarget(_mapBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);      
                    });
                    break;
                }
            case TutorialStepID.TeamArrangement:
                {
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_12.03.3"), GuideDialogPosition.Bottom, delegate ()
                    {
                        SoundManger.Instance.StopVoice();
                        GuideDialog.ShowGuideText(Localization.Get("guide_msg_12.03.4"), GuideDialogPosition.Bottom, delegate ()
                        {
                            SoundManger.Instance.StopVoice();
                            GuideDialog.DismissGuideText();

                            GameObject battleBtn = GameObject.Find("btn_battle");
                            if (battleBtn != null)
                            {
                                pagesManager.TutorialControl.ShowFingerOnTarget(battleBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
                            }
                            // The tutorial is marked Ended right after the finger is placed; if no
                            // btn_battle object exists, no finger is shown.
                            TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.Ended);
                            
                        });
                    });
                    break;
                }
            case TutorialStepID.SetRepresent:
                {
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_6.01.1"), GuideDialogPosition.Bottom, delegate()
                    {
                        GuideDialog.DismissGuideText();
                        pagesManager.TutorialControl.ShowFingerOnTarget(NavBar.Instance.navTopBar.rankWidget.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly,
                        delegate()
                        {
                        });
                    });
                    break;
                }
            case TutorialStepID.LeaveSetRepresent:
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_6.03.1"), GuideDialogPosition.Bottom, delegate()
                    {
                        GuideDialog.DismissGuideText();
                        pagesManager.TutorialControl.ShowFingerOnTarget(_mapBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly,
                        delegate()
                        {
                            // Leaving the represent setting records the step as completed once the
                            // map button is tapped.
                            TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.LeaveSetRepresent, true.ToString(), (done) =>
                            {

                            });
                        });
                    });
                    break;
                }
            case TutorialStepID.LeaveGodPetAddTeam:
                {
                    pagesManager.TutorialControl.ShowFingerOnTarget(_mapBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly,
                    delegate ()
                    {
                        TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.LeaveGodPetAddTeam, true.ToString());  
                    });
                    break;
                }
            case TutorialStepID.AchievementReard:
                {
                    pagesManager.TutorialControl.ShowFingerOnTarget(btn_reward.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
                    break;
                }
            case TutorialStepID.PortalIntro:
                // The unlocked sprite is restored before pointing, because CheckBtnBlockers set
                // the lock sprite.
                portalBtn.normalSprite = "Main_Button_Protal";
                portalBtnLight.spriteName = "Main_Button_Protal";
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_906.1"), GuideDialogPosition.Bottom, delegate ()
                {
                    GuideDialog.DismissGuideText();
                    pagesManager.TutorialControl.ShowFingerOnTarget(portalBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate()
                    {
                        TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.PortalIntro, true.ToString());
                        TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.PortalIntro);
                    });
                });
                GuideDialog.ShowFingerOnTarget(portalBtn.gameObject);
                break;
            case TutorialStepID.ExploreIntro:
                _questBtn.normalSprite ="Main_Button_Quest";
                _questBtnLight.spriteName = "Main_Button_Quest";

                GuideDialog.ShowGuideText(Localization.Get("guide_msg_907.1"), GuideDialogPosition.Bottom, delegate ()
                {
                    GuideDialog.DismissGuideText();
                    pagesManager.TutorialControl.ShowFingerOnTarget(_questBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
                    TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.ExploreIntro);
                });
                GuideDialog.ShowFingerOnTarget(_questBtn.gameObject);                
                break;
            case TutorialStepID.TowerIntro:
                towerBtn.normalSprite = "Main_Button_Tower";
                towerBtnLight.spriteName = "Main_Button_Tower";

                GuideDialog.ShowGuideText(Localization.Get("guide_msg_21.00.0"), GuideDialogPosition.Bottom, delegate ()
                {
                    GuideDialog.DismissGuideText();

                    TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.TowerIntro, true.ToString());
                    TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.TowerIntro);
                    pagesManager.TutorialControl.ShowFingerOnTarget(towerBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate ()
                    {
                        
                    });
                });
                GuideDialog.ShowFingerOnTarget(towerBtn.gameObject);
                break;
            case TutorialStepID.PVPIntro:
                _pvpBtn.normalSprite = "Main_Button_Arena";
                _pvpBtnLight.spriteName = "Main_Button_Arena";
              
                  GuideDialog.ShowGuideText(Localization.Get("guide_msg_904.1"), GuideDialogPosition.Top, delegate ()
                  {
                      GuideDialog.DismissGuideText();
                      pagesManager.TutorialControl.ShowFingerOnTarget(_pvpBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate ()
                      {
                          TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.PVPIntro, true.ToString());
                          TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.PVPIntro);
                      });
                  });
          
                GuideDialog.ShowFingerOnTarget(_pvpBtn.gameObject);
                break;
            case TutorialStepID.ProStageBattle1:
            case TutorialStepID.CompanionStart:
            case TutorialStepID.CompanionUnlocked:
            case TutorialStepID.CompanionAnimationCriteriaView:
            case TutorialStepID.CompanionTrainItemUsed:
            case TutorialStepID.CompanionGiftSent:
            case TutorialStepID.CompanionSkillUp:
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_companion_1.01"), GuideDialogPosition.Bottom, delegate ()
                {
                    GuideDialog.DismissGuideText();
                    pagesManager.TutorialControl.ShowFingerOnTarget(playRoomBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate ()
                    {
                    });
                });
                break;
            case TutorialStepID.CompanionAnimationUnlocked:
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_battle2_1.01"), GuideDialogPosition.Center, delegate ()
                {
                    GuideDialog.DismissGuideText();
                    pageManager.TutorialControl.ShowFingerOnTarget(_mapBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
                });
                break;
            default:
                {
                    // Steps without a prompt let the bottom bar show its own finger and show any
                    // death-match result.
                    MainSceneController.CheckTutorialFingerBottomBar();
                    DeathMatchManager.instance.ShowDeathMatchResult();
                    updateEndMainBottomBar = true;
                    break;
                }
        }

        if (!updateEndMainBottomBar)
        {
            MainSceneController.Instance.UpdateBottomButton();
        }
    }

    /// <summary>
    /// Chooses which chapter group map to load. Normal: completed_chapter + 2 from the player's
    /// metadata (4 gives "6"), else the last visited group, else "0". Hard: scans down from
    /// finalGroupId (5, 4, 3, …) and takes the highest unlocked group. With no group found it falls
    /// back to group "0" on Normal difficulty.
    /// </summary>
    private void loadGroupMap(ChapterDifficulty difficulty = ChapterDifficulty.Normal)
    {
        string group = string.Empty;

        if (difficulty == ChapterDifficulty.Normal)
        {
            JToken value = null;
            if (string.IsNullOrEmpty(group) && (MainGameController.RunningGame.playerInfo.MetaNode.TryGetValue("completed_chapter", out value)))
            {
                group = (value.ToObject<int>() + 2).ToString();
            }
            else if (string.IsNullOrEmpty(group))
            {
                group = PlayerPrefs.GetString("last_visited_group");
            }
            if (string.IsNullOrEmpty(group))
            {
                group = "0";
            }
        }
        else if (difficulty == ChapterDifficulty.Hard)
        {
            int finalGroupId = ServerSettingManager.Instance.finalGroupId;

            for (int i = 0; i < finalGroupId; i++)
            {
                if (MainGameController.RunningGame.playerInfo.IsUnlockedHard(finalGroupId - i))
                {
                    group = (finalGroupId - i).ToString();
                    break;
                }
            }
        }

        if (string.IsNullOrEmpty(group))
        {
            group = "0";
            difficulty = ChapterDifficulty.Normal;
        }

        // The main content is hidden before the scene swaps to the map.
        ContentPanel.gameObject.SetActive(false);

        MainSceneController.LoadGroupMap(group, difficulty);
    }

    public void __testPVPReplay()
    {
    }

    /// <summary>
    /// After the lock check it marks a fresh mail unlock as seen, fetches new mails and opens the
    /// mailbox, then hides the new-mail sign; a failed request only hides the loading indicator.
    /// </summary>
    public void onMailClick(GameObject sender)
    {
        if (IsBtnOpened(mailBlocker))
        {
            if (MainGameController.RunningGame.dict_oriBlockSysGuide != null
                && MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Mail)
                && MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Mail].JustCompleted)
            {
                MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Mail].UserCheckedOut = true;
                NewUnlockMail.gameObject.SetActive(false);
            }

            Utility.showLoadingIndicator(false, 0.5f);
            APIRequest.APICall(APIPath.GetNewMails, NetworkHandler.HTTP_METHOD_GET, null, delegate (JSONNode response)
            {
                MainSceneController.Instance.GetNewMailsCallback(response);
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
                GameObject mailPage = GameObject.Instantiate<GameObject>(_mailBoxPagePrefab);
                MailBoxPage mailBoxPage = mailPage.GetComponent<MailBoxPage>();
                if (mailBoxPage != null)
                {
                    PagesManager.RecycleFinger();
                    MainSceneController.CheckTutorialFingerBottomBar();
                    MainGameController.RunningGame.pageManager.PushNewNavPageLayer(mailBoxPage, this.transform, true);
                    atWhichPage = whichPage.Mail;
                }
                ShowNewMailSign = false;
                Utility.hideHalfLoadingIndicator();
            }, Utility.hideHalfLoadingIndicator, 10f, false);
        }
    }

    /// <summary>
    /// Sets the announcement glow flag from the same new-mail scan used for mail, and shows the
    /// announcement notice from the server flag while announcements are unlocked.
    /// </summary>
    public void UpdateAnnouncementSign()
    {
        bool hasNewMail = false;
        foreach (var mail in MainGameController.RunningGame.playerInfo.MailList)
        {
            if (mail.Value.NewMailCheck())
            {
                hasNewMail = true;
                break;
            }
        }
        _showAnnouncementGlowOnAppear = hasNewMail;

        if (AnnouncementNotice != null && !MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Announcement))
        {
            AnnouncementNotice.gameObject.SetActive(ServerSettingManager.Instance.hasAnnouncementUpdate);
        }
    }

    /// <summary>
    /// The sign stays hidden while mail is locked, and also when mail appears in the original guide
    /// list without JustCompleted. Otherwise it shows if any mail passes NewMailCheck.
    /// </summary>
    public void UpdateNewMailSign()
    {
        bool showSign = false;
        if (MainGameController.RunningGame != null && MainGameController.RunningGame.dict_blockSysGuide != null)
        {
            if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Mail)
                || (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Mail)
                    && !MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Mail].JustCompleted))
            {
                showSign = false;
            }
            else
            {
                foreach (var mail in MainGameController.RunningGame.playerInfo.MailList)
                {
                    if (mail.Value.NewMailCheck())
                    {
                        showSign = true;
                        break;
                    }
                }
            }
        }
        ShowNewMailSign = showSign;
    }

    /// <summary>
    /// Applies the same lock rule as mail to the reward badge, then refreshes the seven-day, newbie
    /// and limited-time event badges.
    /// </summary>
    public void UpdateQuestNotificationSign()
    {
        bool hasNotification = ManagerQuest.Instance.HasNotification();
        if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.RewardSystem)
            || (MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.RewardSystem)
                && !MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.RewardSystem].JustCompleted))
        {
            hasNotification = false;
        }

        if (m_RewardNotification != null)
        {
            m_RewardNotification.gameObject.SetActive(hasNotification);
        }

        CheckSevenDayQuestEventNotify();
        CheckNewbieQuestNotify();
        CheckLimitedTimeEventNotify();
    }

    /// <summary>
    /// The badge shows on the first check of a new day, or while any quest is completed. Only the
    /// day of the month is compared, so a stored 3 March and a current 3 April count as the same
    /// day. The current time is stored on every call, so the new-day reason lasts for one check.
    /// </summary>
    public void CheckLimitedTimeEventNotify()
    {
        QuestEventSetting eventInfo = EventQuestManager.Next(QuestEventType.LimitedTime);
        if (eventInfo.id != 0)
        {
            bool showNotify = false;
            string lastViewString = PlayerPrefs.GetString("viewLimiedQuest");
            DateTime lastView = DateTime.Now.AddDays(-1);
            DateTime now = DateTime.Now;
            if (!string.IsNullOrEmpty(lastViewString))
            {
                DateTime.TryParse(lastViewString, out lastView);
                showNotify = lastView.Day != now.Day;
            }
            else
            {
                showNotify = true;
            }
            PlayerPrefs.SetString("viewLimiedQuest", now.ToString());

            if (limitedTimeQuestBtnGo != null)
            {
                NotificationObject noticeSign = limitedTimeQuestBtnGo.GetComponent<NotificationObject>();
                foreach (EventQuestSetting quest in QuestEventHelper.GetQuestList(eventInfo))
                {
                    if (quest.Status == QuestStatus.Completed)
                    {
                        showNotify = true;
                        break;
                    }
                }

                noticeSign.ShowNotification(showNotify);
                noticeSign.ShowRemainTime(delegate
                {
                    long remainTime = (long)eventInfo.timeSlot.GetRemainTime().TotalSeconds;
                    if (remainTime > 0)
                    {
                        noticeSign.ShowRemainTime(Utility.TimeLeftStringShort(remainTime));
                    }
                    else
                    {
                        noticeSign.ShowRemainTime(Localization.Get("ended"));
                    }
                });
            }
        }
    }

    /// <summary>
    /// Same new-day rule as the limited-time badge. A completed quest counts only after its day
    /// opens: with the event starting on the 10th, eventCat 3 counts after midnight starting the
    /// 12th. Quests with eventCat 0 are skipped.
    /// </summary>
    public void CheckSevenDayQuestEventNotify()
    {
        QuestEventSetting sevenDayEvent = EventQuestManager.Next(QuestEventType.SevenDayQuestEvent);
        if (sevenDayEvent.id != 0)
        {
            bool showNotify = false;
            string lastViewString = PlayerPrefs.GetString("viewSevenDayPanel");
            DateTime lastView = DateTime.Now.AddDays(-1);
            DateTime now = DateTime.Now;
            if (!string.IsNullOrEmpty(lastViewString))
            {
                DateTime.TryParse(lastViewString, out lastView);
                showNotify = lastView.Day != now.Day;
            }
            else
            {
                showNotify = true;
            }
            PlayerPrefs.SetString("viewSevenDayPanel", now.ToString());

            if (sevenDayEvent.id != 0 && questEventBtnGO != null)
            {
                NotificationObject noticeSign = questEventBtnGO.GetComponent<NotificationObject>();
                foreach (EventQuestSetting quest in QuestEventHelper.GetQuestList(sevenDayEvent))
                {
                    if (quest.eventCat == 0)
                    {
                        continue;
                    }
                    if (GameTime.Instance.ServerTime.CompareTo(sevenDayEvent.timeSlot.from.Date.AddDays(quest.eventCat - 1)) > 0 && quest.Status == QuestStatus.Completed)
                    {
                        showNotify = true;
                        break;
                    }
                }

                noticeSign.ShowNotification(showNotify);
                noticeSign.ShowRemainTime(delegate
                {
                    long remainTime = (long)sevenDayEvent.timeSlot.GetRemainTime().TotalSeconds;
                    if (remainTime > 0)
                    {
                        noticeSign.ShowRemainTime(Utility.TimeLeftStringShort(remainTime));
                    }
                    else
                    {
                        noticeSign.ShowRemainTime(Localization.Get("ended"));
                    }
                });
            }
        }
    }

    /// <summary>
    /// Only drives the wheel button's remaining-time label; it has no badge rule, and an empty id
    /// skips it.
    /// </summary>
    public void CheckWheelPageNotify()
    {
        WheelEventSetting eventInfo = WheelEventManager.Instance.GetCurrentEvent();
        if (!string.IsNullOrEmpty(eventInfo.id))
        {
            NotificationObject noticeSign = wheelPageBtnGo.GetComponent<NotificationObject>();
            noticeSign.ShowRemainTime(delegate
            {
                long remainTime = (long)(eventInfo.timeSlot.to - GameTime.Instance.ServerTime).TotalSeconds;
                if (remainTime > 0)
                {
                    noticeSign.ShowRemainTime(Utility.TimeLeftStringShort(remainTime));
                }
                else
                {
                    noticeSign.ShowRemainTime(Localization.Get("ended"));
                }
            });
        }
    }

    /// <summary>
    /// Computes the newbie badge like the seven-day one, but the remaining time is measured against
    /// ServerTimeUTC instead of ServerTime.
    /// </summary>
    public void CheckNewbieQuestNotify()
    {
        QuestEventSetting questEvent = MainGameController.RunningGame.playerInfo.newbieQuestEvent;
        if (questEvent.id != 0 && !Extensions.IsExpire(questEvent.timeSlot.to))
        {
            bool showNotify = false;
            string lastViewString = PlayerPrefs.GetString("viewNewbiePanel");
            DateTime lastView = DateTime.Now.AddDays(-1);
            DateTime now = DateTime.Now;
            if (!string.IsNullOrEmpty(lastViewString))
            {
                DateTime.TryParse(lastViewString, out lastView);
                showNotify = lastView.Day != now.Day;
            }
            else
            {
                showNotify = true;
            }
            PlayerPrefs.SetString("viewNewbiePanel", now.ToString());

            foreach (EventQuestSetting quest in QuestEventHelper.GetQuestList(questEvent))
            {
                if (quest.eventCat == 0)
                {
                    continue;
                }
                if (GameTime.Instance.ServerTime.CompareTo(questEvent.timeSlot.from.Date.AddDays(quest.eventCat - 1)) > 0 && quest.Status == QuestStatus.Completed)
                {
                    showNotify = true;
                    break;
                }
            }

            if (newbieEventBtnGO != null)
            {
                NotificationObject noticeSign = newbieEventBtnGO.GetComponent<NotificationObject>();
                noticeSign.ShowNotification(showNotify);
                noticeSign.ShowRemainTime(delegate
                {
                    long remainTime = (long)(questEvent.timeSlot.to - GameTime.Instance.ServerTimeUTC).TotalSeconds;
                    if (remainTime > 0)
                    {
                        noticeSign.ShowRemainTime(Utility.TimeLeftStringShort(remainTime));
                    }
                    else
                    {
                        noticeSign.ShowRemainTime(Localization.Get("ended"));
                    }
                });
            }
        }
    }

    /// <summary>
    /// True when the running carnival (non-zero id) has any completed quest.
    /// </summary>
    public bool CarnivalHasNotification()
    {
        QuestEventSetting setting = CarnivalManager.instance.setting;
        if (setting.id != 0)
        {
            foreach (EventQuestSetting quest in QuestEventHelper.GetQuestList(setting))
            {
                if (quest.Status == QuestStatus.Completed)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// OnCheck runs first. The saved JSON list is read from PlayerPrefs and the badge shows when it
    /// holds any entry; with no saved key the list is empty.
    /// </summary>
    public bool whatSexHasNotification()
    {
        WhatSexManager.Instance.OnCheck();
        WhatSexPlayerPrefs savedData = new WhatSexPlayerPrefs();
        savedData.list = new List<string>();
        if (PlayerPrefs.HasKey("WhatSex"))
        {
            savedData = JsonUtility.FromJson<WhatSexPlayerPrefs>(PlayerPrefs.GetString("WhatSex"));
        }
        return savedData.list.Count > 0;
    }

    /// <summary>
    /// After the lock check it marks a fresh unlock as seen, closes the reward tutorial, and stops
    /// if a new-day relogin takes over. The page is opened by a coroutine started on pageManager
    /// when there is one, because Unity stops a coroutine when its owner's GameObject is
    /// deactivated.
    /// </summary>
    public void OnRewardClick(GameObject sender)
    {
        if (IsBtnOpened(rewardBlocker))
        {
            if (MainGameController.RunningGame.dict_oriBlockSysGuide != null
                && MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.RewardSystem)
                && MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.RewardSystem].JustCompleted)
            {
                MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.RewardSystem].UserCheckedOut = true;
                NewUnlockReward.gameObject.SetActive(false);
            }

            PagesManager.RecycleFinger();
            if (!MainGameController.RunningGame.playerInfo.localSetting.isSystemTutorialFinished(GameSystemBlocker.BlockedSystemType.RewardSystem))
            {
                MainGameController.RunningGame.playerInfo.localSetting.setTutorialID(GameSystemBlocker.BlockedSystemType.RewardSystem, true);
                MainGameController.RunningGame.pageManager.TutorialControl.Hide();
            }

            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            if (MainSceneController.Instance.CheckNewDayRelogin(false))
            {
                return;
            }

            if (pageManager != null)
            {
                pageManager.StartCoroutine(SwitchRewardPage());
            }
            else
            {
                StartCoroutine(SwitchRewardPage());
            }
        }
    }

    /// <summary>
    /// Waits for the quest refresh to finish before building the mission page, so the page opens
    /// with current data.
    /// </summary>
    public IEnumerator SwitchRewardPage()
    {
        if (pageManager != null)
        {
            yield return pageManager.StartCoroutine(ManagerQuest.Instance.RefreshQuestDataProcess());
        }
        else
        {
            yield return StartCoroutine(ManagerQuest.Instance.RefreshQuestDataProcess());
        }

        GameObject rewardPage = GameObject.Instantiate<GameObject>(_rewardPagePrefab);
        MissionMainPage missionMainPage = rewardPage.GetComponent<MissionMainPage>();
        if (missionMainPage != null)
        {
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(missionMainPage, this.transform, true);
            atWhichPage = whichPage.Reward;
            UserActivityStream.Instance.OnViewPage.OnNext("MissionPage_View");
        }
    }

    /// <summary>
    /// Labels the two episodes with the companion name followed by " EP1" and " EP2" and passes the
    /// companion id to the page.
    /// </summary>
    public void SwitchEpisodeGalleryViewPage(CompanionSetting companionSetting)
    {
        GameObject galleryPage = GameObject.Instantiate<GameObject>(episodeGalleryPrefab);
        EpisodeMainPage episodeMainPage = galleryPage.GetComponent<EpisodeMainPage>();
        if (episodeMainPage != null)
        {
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(episodeMainPage, this.transform, true);
            atWhichPage = whichPage.Reward;
            episodeMainPage.episodeOneLabel.text = companionSetting.name + " EP1";
            episodeMainPage.episodeTwoLabel.text = companionSetting.name + " EP2";
            episodeMainPage.currentCompanionId = companionSetting.id;
            UserActivityStream.Instance.ViewPage("EpisodeGalleryPage_View");
        }
    }

    public void SwitchBossTrainingViewPage()
    {
        GameObject trainingPage = GameObject.Instantiate<GameObject>(bossTrainingPrefab);
        TrainingMainPage trainingMainPage = trainingPage.GetComponent<TrainingMainPage>();
        if (trainingMainPage != null)
        {
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(trainingMainPage, this.transform, true);
            atWhichPage = whichPage.Reward;
            UserActivityStream.Instance.ViewPage("BossTraiingPage_View");
        }
    }

    public void OnLevelRewardClick(GameObject sender)
    {
        if (IsBtnOpened(levelRewardBlocker))
        {
            if (MainGameController.RunningGame.dict_oriBlockSysGuide != null
                && MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.LevelReward)
                && MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.LevelReward].JustCompleted)
            {
                MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.LevelReward].UserCheckedOut = true;
                NewUnlockLevelReward.gameObject.SetActive(false);
            }

            PagesManager.RecycleFinger();
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            GameObject levelRewardPage = GameObject.Instantiate<GameObject>(_levelRewardPagePrefab);
            LevelRewardPage page = levelRewardPage.GetComponent<LevelRewardPage>();
            if (page != null)
            {
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, this.transform, true);
                atWhichPage = whichPage.LevelReward;
                UserActivityStream.Instance.ViewPage("RankUpGift_View");
            }
        }
    }

    /// <summary>
    /// Opens the add-on popup with no lock check.
    /// </summary>
    public void OnAddonClick(GameObject sender)
    {
        PagesManager.RecycleFinger();
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        GameObject page = CommonMethod.ShowPopUpPage(addonPagePrefab, false);
    }

    public void OnAnnouncementClick(GameObject sender)
    {
        if (IsBtnOpened(announcementBlocker))
        {
            if (MainGameController.RunningGame.dict_oriBlockSysGuide != null
                && MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Announcement)
                && MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Announcement].JustCompleted)
            {
                MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Announcement].UserCheckedOut = true;
                NewUnlockAnnouncement.gameObject.SetActive(false);
            }

            PagesManager.RecycleFinger();
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            GameObject page = CommonMethod.ShowPopUpPage(announcementPagePrefab, false);
        }
    }

    /// <summary>
    /// Opens the announcement popup without a lock check and attaches the close delegate; didAppear
    /// and the tutorial end use this to continue into CheckDailySignin.
    /// </summary>
    public void OnAnnouncementShow(PopupPageContainer.OnCloseDelegate onCloseDelegate)
    {
        if (MainGameController.RunningGame.dict_oriBlockSysGuide != null
            && MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Announcement)
            && MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Announcement].JustCompleted)
        {
            MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.Announcement].UserCheckedOut = true;
            NewUnlockAnnouncement.gameObject.SetActive(false);
        }

        PagesManager.RecycleFinger();
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        GameObject page = CommonMethod.ShowPopUpPage(announcementPagePrefab, false);
        page.GetComponent<NewAnnouncementPage>().onCloseDelegate = onCloseDelegate;
    }

    /// <summary>
    /// Clears the saved last-battle chapter and difficulty first. A tap on the map button that is
    /// the tutorial target while CurrentTutorialID is -1 sets it to 1 and hides the tutorial. Guide
    /// mode before the PVP intro, or a new-day relogin, stops here.
    /// </summary>
    public void OnChapterClicked(GameObject sender, ChapterDifficulty difficulty = ChapterDifficulty.Normal)
    {
        PlayerPrefs.DeleteKey("LastBattleChapter");
        PlayerPrefs.DeleteKey("LastBattleDifficulty");
        PagesManager.RecycleFinger();

        BlockPageController tutorialControl = MainGameController.RunningGame.pageManager.TutorialControl;
        if (MainGameController.RunningGame.playerInfo.localSetting.CurrentTutorialID == -1
            && sender == _mapBtn.gameObject
            && tutorialControl.targetObj != null
            && sender == tutorialControl.targetObj.gameObject)
        {
            MainGameController.RunningGame.playerInfo.localSetting.CurrentTutorialID = 1;
            tutorialControl.Hide();
        }

        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (Config.isGuideMode && Config.RequiredFinishStageIdForPVP && !Config.PVPIntroduced)
        {
            return;
        }

        if (MainSceneController.Instance.CheckNewDayRelogin(false))
        {
            return;
        }

        _tapFinger.SetActive(false);
        loadGroupMap(difficulty);
        atTopPage = false;
        atWhichPage = whichPage.Map;
    }

    public void onInfoClicked(GameObject sender)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
    }

    /// <summary>
    /// Polls once a second. A quest with end_time &gt; 1 counts as exploring; if any has ended, the
    /// finished badge shows and polling stops. Otherwise the can-explore badge shows when explores
    /// remain and fewer teams are out than the progression limit, e.g. limit 3 with 2 out. Polling
    /// stops once none are out or none remain, or at once while explore is locked.
    /// </summary>
    public IEnumerator ExploreFinishedCheck()
    {
        WaitForSeconds waitOneSecond = new WaitForSeconds(1f);
        while (!exploreCheckEnd)
        {
            if (exploreBlocker == null && MainGameController.RunningGame.dict_PlayerExploreQuest != null)
            {
                long now = GameTime.Instance.ServerUnixForCountDown;
                int exploringCount = 0;
                foreach (ExploreQuestData quest in MainGameController.RunningGame.dict_PlayerExploreQuest.Values.ToList())
                {
                    if (quest.end_time > 1)
                    {
                        exploringCount++;
                    }

                    if (quest.end_time > 1 && now >= quest.end_time)
                    {
                        m_ExploreNotification.gameObject.SetActive(true);
                        m_CanExploreNotification.gameObject.SetActive(false);
                        exploreCheckEnd = true;
                        yield break;
                    }
                }

                m_CanExploreNotification.gameObject.SetActive(MainGameController.RunningGame.playerInfo.exploreLeft > 0
                    && exploringCount < ServerSettingManager.Instance.dict_ProgressionSetting[MainGameController.RunningGame.playerInfo.progressionLevel].exploreTeam);
                m_ExploreNotification.gameObject.SetActive(false);
                exploreCheckEnd = exploringCount == 0 || MainGameController.RunningGame.playerInfo.exploreLeft == 0;
            }
            else
            {
                m_ExploreNotification.gameObject.SetActive(false);
                m_CanExploreNotification.gameObject.SetActive(false);
                exploreCheckEnd = true;
            }

            yield return waitOneSecond;
        }
    }

    /// <summary>
    /// Checks the lock and the required rank, then loads the player's explore data and opens the
    /// page from the callback.
    /// </summary>
    public void onMaterialStageClicked(GameObject sender)
    {
        if (IsBtnOpened(exploreBlocker))
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            if (MainGameController.RunningGame.playerInfo.Level < ServerSettingManager.Instance.exploreUnlockRank)
            {
                PopupAlert.ShowAlertMessage(Localization.Format("tipsStringFormat_rank", ServerSettingManager.Instance.exploreUnlockRank.ToString()), 2f, "ff0000");
                return;
            }

            MainGameController.GetPlayerExploreData(() =>
            {
                GetExploreQuestCallBack();
            });
        }
    }

    public void GetExploreQuestCallBack()
    {
        GameObject explorePage = GameObject.Instantiate<GameObject>(_explorePagePrefab);
        ExploreMainPage exploreMainPage = explorePage.GetComponent<ExploreMainPage>();
        exploreMainPage.SetData();
        if (exploreMainPage != null)
        {
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(exploreMainPage, this.transform, true);
            atWhichPage = whichPage.Explore;
            UserActivityStream.Instance.ViewPage("Explore_View");
        }
    }

    /// <summary>
    /// After the lock and relogin checks it opens the sign-in popup with no close callback, so no
    /// chain continues from here.
    /// </summary>
    public void onDailySigninClicked()
    {
        if (IsBtnOpened(signInBlocker))
        {
            if (MainGameController.RunningGame.dict_oriBlockSysGuide != null
                && MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.DailySignin)
                && MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.DailySignin].JustCompleted)
            {
                MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.DailySignin].UserCheckedOut = true;
                NewUnlockSignIn.gameObject.SetActive(false);
            }

            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            if (MainSceneController.Instance.CheckNewDayRelogin(false))
            {
                return;
            }

            if (dailySigninFlag)
            {
                PagesManager.RecycleFinger();
                MainSceneController.CheckTutorialFingerBottomBar();
                dailySigninFlag = false;
                SignInRecord data = MainGameController.RunningGame.playerInfo.playerDailySignInRecord;
                if (data != null)
                {
                    StartCoroutine(MainGameController.RunningGame.GetMainScene().openDailySignin(data.signID, data.count, null));
                }
                dailySigninFlag = true;
            }
        }
    }

    /// <summary>
    /// Replaces the scene controller with the event panel instead of pushing a page over this one.
    /// </summary>
    public void OnEventClicked(GameObject sender)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (MainSceneController.Instance.CheckNewDayRelogin(false))
        {
            return;
        }

        if (Config.isGuideMode && Config.RequiredFinishStageIdForPVP && !Config.PVPIntroduced)
        {
            return;
        }

        MainGameController.RunningGame.GetMainScene().ReplaceController(_eventPanelPrefab);
        atTopPage = false;
        atWhichPage = whichPage.Event;
    }

    /// <summary>
    /// Shares the tap guard, so a second tap is ignored until the guard is cleared.
    /// </summary>
    public void ToPVPTowerPage()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (!isPetEventClick)
        {
            isPetEventClick = true;
            PVPTowerManager.instance.SwithcToModeSelectPage();
        }
    }

    /// <summary>
    /// A new-day relogin or a locked arena ends any pending restore action, since this is also the
    /// restore target for PVP. The arena page is pushed into the scene's controller container, not
    /// under this page.
    /// </summary>
    public void ToPVPArena(GameObject sender)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (MainSceneController.Instance.CheckNewDayRelogin(false))
        {
            MainGameController.RunningGame.RestorePageActionEnd();
            return;
        }

        if (IsBtnOpened(PVPBlocker))
        {
            if (MainGameController.RunningGame.dict_oriBlockSysGuide != null
                && MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.PVP)
                && MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.PVP].JustCompleted)
            {
                MainGameController.RunningGame.dict_oriBlockSysGuide[GameSystemBlocker.BlockedSystemType.PVP].UserCheckedOut = true;
                NewUnlockPvP.gameObject.SetActive(false);
            }

            PagesManager.RecycleFinger();
            BlockPageController tutorialControl = MainGameController.RunningGame.pageManager.TutorialControl;
            if (!MainGameController.RunningGame.playerInfo.localSetting.isSystemTutorialFinished(GameSystemBlocker.BlockedSystemType.PVP)
                && tutorialControl.targetObj != null
                && sender == tutorialControl.targetObj.gameObject)
            {
                MainGameController.RunningGame.playerInfo.localSetting.setTutorialID(GameSystemBlocker.BlockedSystemType.PVP, true);
                tutorialControl.Hide();
            }

            _tapFinger.SetActive(false);
            GameObject controllerContainer = MainSceneController.Instance._controllerContainer;
            if (controllerContainer != null)
            {
                GameObject pvpPage = GameObject.Instantiate<GameObject>(_pvpMainPanelPrefab);
                PVPMainNavPage pvpMainNavPage = pvpPage.GetComponent<PVPMainNavPage>();
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(pvpMainNavPage, controllerContainer.transform, true);
                atTopPage = false;
                atWhichPage = whichPage.PVP;
                UserActivityStream.Instance.ViewPage("PVP_View");
            }
        }
        else
        {
            MainGameController.RunningGame.RestorePageActionEnd();
        }
    }

    /// <summary>
    /// Checks the tutorial unlock first, then the lock guide, then opens the arena through the
    /// static instance.
    /// </summary>
    public void OnPVPClicked(GameObject sender)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (!TutorialManager.CurrentTutorial.IsPvpUnlock())
        {
            PopupAlert.ShowAlertMessage(Localization.Get("unlockPvpCriteria"), 2f, "ff0000");
            return;
        }

        if (IsBtnOpened(PVPBlocker))
        {
            instance.ToPVPArena(null);
        }
    }

    public void OnClick_PlayRoom()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        GameObject listPage = GameObject.Instantiate<GameObject>(Resources.Load("Prefabs/Pages UI/Companion/CompanionListPage") as GameObject);
        CompanionBossListPage companionListPage = listPage.GetComponent<CompanionBossListPage>();
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(companionListPage, null, true);
        companionListPage.SetupPage();
    }

    /// <summary>
    /// Stops on a new-day relogin, a coop blocker or guide mode before the PVP intro; otherwise
    /// pushes the coop lobby with no container.
    /// </summary>
    public void coopBattleClicked(GameObject sender)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (MainSceneController.Instance.CheckNewDayRelogin(false))
        {
            return;
        }

        if (coopBlocker != null)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
            string tips = coopBlocker.Tips;
            PopupAlert.ShowAlertMessage(tips, 2f, "eb3b1e");
            return;
        }

        if (Config.isGuideMode && Config.RequiredFinishStageIdForPVP && !Config.PVPIntroduced)
        {
            return;
        }

        _tapFinger.SetActive(false);
        if (MainGameController.RunningGame.GetMainScene() != null)
        {
            GameObject coopPage = GameObject.Instantiate<GameObject>(_cooperationPagePrefab);
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(coopPage.GetComponent<CoopLobbyNavPage>(), null, true);
            atTopPage = false;
            atWhichPage = whichPage.Coop;
            UserActivityStream.Instance.ViewPage("CoopPage_View");
        }
    }

    /// <summary>
    /// Splits the banners: eventTypeId 4 goes to the limited-event popups and every other type to
    /// the marquee. With no marquee entries it is hidden; otherwise its dots are laid out (3 dots
    /// give a width of 10 + 18 × 3 = 64) and it is centred on the first banner.
    /// </summary>
    public void BattleBannerSetup()
    {
        List<BattleBannerSetting> bannerSettings = MainGameController.RunningGame.battleBannerSettingList;
        if (bannerSettings != null && bannerSettings.Count > 0)
        {
            eventMarquee.gameObject.SetActive(true);
            eventMarquee.Clear();
            limitedEvent.datalist.Clear();
            limitedEvent.GetSaveNode();

            foreach (BattleBannerSetting banner in bannerSettings)
            {
                if (banner != null && banner.eventTypeId != 4)
                {
                    eventMarquee.Add(banner);
                }
                if (banner != null && banner.eventTypeId == 4)
                {
                    limitedEvent.Add(banner);
                }
            }

            if (eventMarquee.marquees.Count == 0)
            {
                eventMarquee.gameObject.SetActive(false);
            }
            else
            {
                eventMarquee.pointsGrid.repositionNow = true;
                eventMarquee.pointsBlack.width = 10 + 18 * eventMarquee.points.Count;
                eventMarquee.bannerWrap.SortAlphabetically();
                eventMarquee.bannerScrollView.ResetPosition();
                eventMarquee.bannerScrollView.horizontalScrollBar.value = 0f;
                eventMarquee.wrapUiCenter.CenterOn(eventMarquee.marquees[0].transform);
                eventMarquee.Show(0, false);
            }
        }
        else
        {
            eventMarquee.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Requires the portal lock guide and the tutorial unlock; the page view is logged before the
    /// clock-tower block check, which is computed fresh from the player info.
    /// </summary>
    public void ClockTower_OnClick()
    {
        if (!IsBtnOpened(portalBlocker))
        {
            return;
        }

        if (!TutorialManager.CurrentTutorial.IsPortalUnlock())
        {
            PopupAlert.ShowAlertMessage(Localization.Get("unlockPortalCriteria"), 2f, "ff0000");
            return;
        }

        MainSceneController mainScene = MainSceneController.Instance;
        if (mainScene != null)
        {
            Transform controllerContainer = mainScene._controllerContainer.transform;
            UserActivityStream.Instance.ViewPage("ClockTower_View");
            if (!GameSystemBlocker.checkSystemIsBlock(MainGameController.RunningGame.playerInfo).ContainsKey(GameSystemBlocker.BlockedSystemType.ClockTower))
            {
                GameObject clockTower = GameObject.Instantiate<GameObject>(prefabClockTower);
                ClockTowerChapter clockTowerChapter = clockTower.GetComponent<ClockTowerChapter>();
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(clockTowerChapter, controllerContainer, true);
            }
        }
    }

    /// <summary>
    /// Called when the page manager returns to this page: badges, tutorial finger and buttons are
    /// rebuilt, the explore poll restarts and the expedition time is reloaded.
    /// </summary>
    public override void WillBeBack()
    {
        base.WillBeBack();
        UpdateNewMailSign();
        UpdateQuestNotificationSign();
        CheckTutorialFinger();
        PackageButtonSetup();
        exploreCheckEnd = false;
        StartCoroutine(ExploreFinishedCheck());

        if (MainGameController.RunningGame.playerInfo.IsExpedition && MainGameController.RunningGame.playerInfo.ExpeditionRecord != null)
        {
            expeditionLabel.gameObject.SetActive(true);
            ExpeditonTime = MainGameController.RunningGame.playerInfo.ExpeditionRecord.endTime;
        }
    }

    /// <summary>
    /// Refreshes the top-up, spending and single-consumer event ids before the welfare page opens.
    /// </summary>
    public void OnClick_Welfare()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        GameObject welfarePage = GameObject.Instantiate<GameObject>(prefabPageWelfare);
        WelfarePage page = welfarePage.GetComponent<WelfarePage>();
        if (page != null)
        {
            MainGameController.UpdateTopupEventID();
            MainGameController.UpdateSpendingEventID();
            MainGameController.UpdateSingleConsumerEventID();
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, this.transform, true);
            atWhichPage = whichPage.Welfare;
            UserActivityStream.Instance.ViewPage("Welfare_View");
        }
    }

    public void OnClick_ItemBackpack()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        GameObject backpackPanel = GameObject.Instantiate<GameObject>(Resources.Load("Prefabs/PageControllers/PetTablePage/ItemBackpackPanel") as GameObject);
        ItemBackpackPage backpackPage = backpackPanel.GetComponent<ItemBackpackPage>();
        backpackPage.setupItemBackPack();
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(backpackPage, null, true);
    }

    /// <summary>
    /// Refreshes the same three event ids, then returns true on the first welfare section reporting
    /// something new; later sections are not checked.
    /// </summary>
    public bool HadNewWelfare()
    {
        MainGameController.UpdateTopupEventID();
        MainGameController.UpdateSpendingEventID();
        MainGameController.UpdateSingleConsumerEventID();

        return Welfare_LevelReward.HadNew()
            || Welfare_FirstWeek.HadNew()
            || Welfare_GrowingPack.HadNew()
            || Welfare_PayRush.HadNew()
            || Welfare_SpendingEvent.HadNew()
            || Welfare_SingleConsumer.HadNew()
            || Welfare_ExchangeItem.HadNew()
            || Welfare_MonthlyCard.HadNew()
            || Welfare_Package.HadNew(999);
    }

    /// <summary>
    /// The popup's callback runs after the package is bought: it clears the package and removes its
    /// button.
    /// </summary>
    public void OnClick_FirstPay()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (firstPackage != null)
        {
            GameObject popup = CommonMethod.ShowPopUpPage(packageDetailPrefab, false);
            popup.GetComponent<PackageDetailPopup>().SetData(firstPackage, () =>
            {
                firstPackage = null;
                if (firstPackageButtonGO != null)
                {
                    Destroy(firstPackageButtonGO);
                }
                topLeft.Reposition();
                topLeft.repositionNow = true;
            });
        }
    }

    public void OnClickEventPackage()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        GameObject listPage = GameObject.Instantiate<GameObject>(packageListPagePrefab);
        PackageListPage packageListPage = listPage.GetComponent<PackageListPage>();
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(packageListPage, this.gameObject.transform.parent, true);
    }

    public void OnClick_LeaderBoard()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        GameObject leaderBoardPanel = GameObject.Instantiate<GameObject>(Resources.Load("Prefabs/Pages UI/LeaderBoard/LeaderBoardPanel") as GameObject);
        LeaderBoardPage leaderBoardPage = leaderBoardPanel.GetComponent<LeaderBoardPage>();
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(leaderBoardPage, null, true);
    }

    public void OnClick_Invite()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
    }

    void OnApplicationPause(bool pause)
    {
    }

    public void OnClick_QuestEventBtn()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        QuestEventSetting sevenDayEvent = EventQuestManager.Next(QuestEventType.SevenDayQuestEvent);
        if (sevenDayEvent.id != 0)
        {
            SevenDayMissionPage missionPage = GameObject.Instantiate<SevenDayMissionPage>(prefabSevenDayQuest);
            missionPage.SetUp(sevenDayEvent);
            missionPage.Title = "sevenDayTitle";
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(missionPage, null, true);
        }
    }

    public void ShowLimitedQuestPage()
    {
        QuestEventSetting limitedTimeQuest = EventQuestManager.Next(QuestEventType.LimitedTime);
        if (limitedTimeQuest.id != 0)
        {
            GameObject questPage = GameObject.Instantiate(Resources.Load("Prefabs/Pages UI/Mission/LimitedTime/LimitedTimeQuestPage")) as GameObject;
            SevenDayMissionPage missionPage = questPage.GetComponent<SevenDayMissionPage>();
            missionPage.SetUp(limitedTimeQuest);
            missionPage.SetSignature(PageSignature.LimitedTimeQuest);
            missionPage.Title = "LimitedTimeQuest";
            missionPage.ShowTimeSlot(false);
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(missionPage, null, true);
        }
    }

    public void OnClick_SecretShopBtn()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        StorePage storePage = GameObject.Instantiate<StorePage>(prefabStorePage);
        storePage.isSecretShop = true;
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(storePage, this.gameObject.transform.parent, true);
    }

    public void OnClick_NewbieEventBtn()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (MainGameController.RunningGame.playerInfo.newbieQuestEvent.id != 0)
        {
            SevenDayMissionPage missionPage = GameObject.Instantiate<SevenDayMissionPage>(newbieQuestPage);
            missionPage.SetUp(MainGameController.RunningGame.playerInfo.newbieQuestEvent);
            missionPage.ShowTimeSlot(true);
            missionPage.SetSignature(PageSignature.NewbieQuest);
            missionPage.Title = "newbieQuestEvent";
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(missionPage, null, true);
        }
    }

    /// <summary>
    /// Shows the first-purchase popup when a package exists, then continues the status check
    /// without waiting for the popup to close.
    /// </summary>
    public void ShowFirstPurchasePackage()
    {
        firstPurchasePackage = MainGameController.GetFirstPurchasePackage();
        if (firstPurchasePackage != null)
        {
            GameObject popup = CommonMethod.ShowPopUpPage(packageDetailPrefab, false);
            popup.GetComponent<PackageDetailPopup>().SetData(firstPurchasePackage, () => { });
        }
        CheckStatusAndMainSceneTurtoral();
    }

    public void OnClick_FirstPurchasePackageBtn()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (firstPurchasePackage != null)
        {
            GameObject popup = CommonMethod.ShowPopUpPage(packageDetailPrefab, false);
            popup.GetComponent<PackageDetailPopup>().SetData(firstPurchasePackage, () => { });
        }
    }

    public void OnClick_CarnivalBtn()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        GameObject carnivalPage = GameObject.Instantiate<GameObject>(prefabPageCarnival);
        CarnivalMainPage carnivalMainPage = carnivalPage.GetComponent<CarnivalMainPage>();
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(carnivalMainPage, null, true);
    }

    /// <summary>
    /// Opens the carnival page and then switches it to its shop tab after the push.
    /// </summary>
    public void OnClick_CarnivalShopBtn()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        GameObject carnivalPage = GameObject.Instantiate<GameObject>(prefabPageCarnival);
        CarnivalMainPage carnivalMainPage = carnivalPage.GetComponent<CarnivalMainPage>();
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(carnivalMainPage, null, true);
        carnivalMainPage.SwitchShopPage();
    }

    public void OnClick_WheelPageBtn()
    {
        OpenWheelPage(string.Empty);
    }

    /// <summary>
    /// The open gacha event is handed to the page and set up before the push.
    /// </summary>
    public void OnClick_StepGaChaBtn()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        GameObject gachaPage = GameObject.Instantiate<GameObject>(prefabPageStepGacha);
        GachaEventPage gachaEventPage = gachaPage.GetComponent<GachaEventPage>();
        gachaEventPage.GetGachadata(GachaEventManager.instance.IsOpen());
        gachaEventPage.Setup();
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(gachaEventPage, null, true);
    }

    /// <summary>
    /// Uses the current wheel event for an empty id, otherwise looks the id up. The nav bar blocker
    /// stays on until SetupPage emits; then the page is pushed and switched to its shop.
    /// </summary>
    public void OpenWheelShopPage(string eventId = "")
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        WheelEventSetting wheelEvent;
        if (string.IsNullOrEmpty(eventId))
        {
            wheelEvent = WheelEventManager.Instance.GetCurrentEvent();
        }
        else
        {
            wheelEvent = WheelEventManager.Instance.GetEventByID(eventId);
        }

        if (!string.IsNullOrEmpty(wheelEvent.id) && wheelEvent.timeSlot.inTime())
        {
            NavBar.Instance.EnableBlocker();
            GameObject wheelObject = GameObject.Instantiate(Resources.Load("Prefabs/Pages UI/Spinboard/WheelPage")) as GameObject;
            WheelPage wheelPage = wheelObject.GetComponent<WheelPage>();
            wheelPage.SetupPage(wheelEvent).Subscribe(userData =>
            {
                NavBar.Instance.DisableBlocker();
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(wheelPage, this.transform, true);
                wheelPage.OnShopPageClicked();
            });
        }
    }

    /// <summary>
    /// Same as OpenWheelShopPage but stays on the wheel itself.
    /// </summary>
    public void OpenWheelPage(string eventId = "")
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        WheelEventSetting wheelEvent;
        if (string.IsNullOrEmpty(eventId))
        {
            wheelEvent = WheelEventManager.Instance.GetCurrentEvent();
        }
        else
        {
            wheelEvent = WheelEventManager.Instance.GetEventByID(eventId);
        }

        if (!string.IsNullOrEmpty(wheelEvent.id) && wheelEvent.timeSlot.inTime())
        {
            NavBar.Instance.EnableBlocker();
            GameObject wheelObject = GameObject.Instantiate(Resources.Load("Prefabs/Pages UI/Spinboard/WheelPage")) as GameObject;
            WheelPage wheelPage = wheelObject.GetComponent<WheelPage>();
            wheelPage.SetupPage(wheelEvent).Subscribe(userData =>
            {
                NavBar.Instance.DisableBlocker();
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(wheelPage, this.transform, true);
            });
        }
    }

    /// <summary>
    /// When Setup fails, an unlock request is sent with errors ignored, and an alert is shown if it
    /// succeeds.
    /// </summary>
    public void OpenCompanionTrain(CompanionSetting info)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (info.id != null)
        {
            GameObject trainRoom = GameObject.Instantiate(Resources.Load("Prefabs/Pages UI/Companion/TrainRoomPage")) as GameObject;
            CompanionTrainingPage trainingPage = trainRoom.GetComponent<CompanionTrainingPage>();
            if (trainingPage.Setup(info))
            {
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(trainingPage, this.transform, true);
            }
            else
            {
                CompanionManager.Instance.UnlockCompanion(info.id)
                    .CatchIgnore()
                    .Subscribe(x =>
                    {
                        PopupAlert.ShowAlertMessage("Try Unlock Companion", 2f, "ff0000");
                    });
                Destroy(trainingPage);
            }
        }
    }

    public void OnClick_Album()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        GameObject albumObject = GameObject.Instantiate<GameObject>(Resources.Load("Prefabs/Pages UI/Album/AlbumPage") as GameObject);
        AlbumPage albumPage = albumObject.GetComponent<AlbumPage>();
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(albumPage, this.transform, true);
    }

    /// <summary>
    /// Requires a running subspace event; the guard is set before the request, and a failed request
    /// does nothing further.
    /// </summary>
    public void OnClick_Subspace()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (isPetEventClick)
        {
            return;
        }

        if (SubspaceManager.CurrentSubspaceId() == -1)
        {
            PopupAlert.ShowAlertMessage(Localization.Get("eventNotOpen"), 2f, "ff0000");
            return;
        }

        isPetEventClick = true;
        Hashtable info = new Hashtable();
        info.Add("event_id", SubspaceManager.CurrentSubspaceId().ToString());
        APIRequest request = new APIRequest(APIPath.SubspaceUserBossRecord, NetworkHandler.HTTP_METHOD_GET, info);
        request.dontShowError = true;
        APIRequester.Instance.SendAPIRequestWithResponse(request, (responseJSONNode) =>
        {
            SubspaceManager.Instance.SetUserBossRecord(responseJSONNode["user_records"]);
            GameObject subspacePage = GameObject.Instantiate<GameObject>(Resources.Load("Prefabs/Pages UI/SubspaceEvent/SubspaceMainPage") as GameObject);
            SubspaceMainPage subspaceMainPage = subspacePage.GetComponent<SubspaceMainPage>();
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(subspaceMainPage, this.transform, true);
        }, (www, apiError) =>
        {
        });
    }

    /// <summary>
    /// Loads the user's what-sex records, stores them in the manager and then pushes the page; a
    /// failed request does nothing further.
    /// </summary>
    public void OnClick_WhatSex()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (isPetEventClick)
        {
            return;
        }

        isPetEventClick = true;
        APIRequest request = new APIRequest(APIPath.WhatSexRecords, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(request, (node) =>
        {
            WhatSexManager.Instance.whatSexUserData = new WhatSexUserData(node);
            GameObject whatSexObject = GameObject.Instantiate<GameObject>(Resources.Load("Prefabs/Event/WhatSex/WhatSexPage") as GameObject);
            WhatSexPage whatSexPage = whatSexObject.GetComponent<WhatSexPage>();
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(whatSexPage, this.transform, true);
        }, (www, apiError) =>
        {
        });
    }
}
