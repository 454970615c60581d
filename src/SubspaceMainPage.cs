/*
 * Drives the Subspace event's main screen. Start localizes labels, loads artwork, shows the boss
 * ticket count, starts a once-per-second countdown to the event's end, and builds the boosted-pet
 * grid and boss cells from SubspaceManager's current event setting. willDisappear stops the
 * countdown, and WillBeBack restarts it and refreshes tickets and boss cells, so the two must stay
 * paired. Every button handler first checks SubspaceManager.CurrentSubspaceId for -1 and, if so,
 * shows an event-ended alert with pageManager.OnBackButtonTapped as its callback. Otherwise it
 * opens its popup or pushes its page, and restorePageActionImplementation reuses the story handler
 * to resume into a saved stage.
 */
using System;
using UnityEngine;
using UniRx;

public class SubspaceMainPage : PageControllerBase
{
    public ImageFromFile backgroundLoader;
    public UIPanel infoBtnPanel;
    public UILabel endTimeLabel;
    public UILabel boostedPetTitleLabel;
    public UIGrid boostedPetGrid;
    public AssetIconModule ticketIcon;
    public UILabel ticketQtyLabel;
    public GameObject addTicketBtn;
    public UILabel bossTitleLabel;
    public ImageFromFile normalBossLoader;
    public ImageFromFile hardBossLoader;
    public ImageFromFile infernoBossLoader;
    public SubspaceBossCell normalBossCell;
    public SubspaceBossCell hardBossCell;
    public SubspaceBossCell infernoBossCell;
    public ImageFromFile storyBtnLoader;
    public TabBar tabBar;
    public UILabel questBtnLabel;
    public UILabel exchangeBtnLabel;

    /// <summary>
    /// Handle for the end-time countdown subscription. Start and WillBeBack assign it, and
    /// willDisappear disposes it so the timer stops writing to the label while the page is away.
    /// </summary>
    private IDisposable endTimeCountDown;

    public override void pageSignature()
    {
        signature = PageSignature.SubspaceMainPage;
    }

    public override void TitleBarAfterIn()
    {
        base.TitleBarAfterIn();

        // The info button panel is shown here and hidden again in willDisappear, so it is visible
        // only while this page's title bar is in.
        infoBtnPanel.gameObject.SetActive(true);

        // Turns the navigation bar's left button into a shop button each time the title bar comes
        // in. RemoveAllListeners drops any handler another page left on it, so a click runs only
        // OnClickShopBtn.
        NavBar.Instance.navTitleBar.leftBtn.btnLabel.text = Localization.Get("shop");
        NavBar.Instance.navTitleBar.leftBtn.shouldShow = true;
        NavBar.Instance.navTitleBar.leftBtn.SetActive(true);
        NavBar.Instance.navTitleBar.leftBtn.onClick.RemoveAllListeners();
        NavBar.Instance.navTitleBar.leftBtn.onClick.AddListener(() =>
        {
            OnClickShopBtn();
        });
    }

    // Use this for initialization

    public override void Start()
    {
        base.Start();

        // Fixes the info button panel's sorting order at 101, which sets its draw order against
        // other panels.
        infoBtnPanel.sortingOrder = 101;

        this.Title = Localization.Get("SubspaceTitle");
        backgroundLoader.LoadTex("/subspace/bg/Subspace_main_bg_01");
        boostedPetTitleLabel.text = Localization.Get("SubspaceBoostedPetTitle");
        bossTitleLabel.text = Localization.Get("SubspaceBossTitle");
        normalBossLoader.LoadTex("/subspace/Subspace_BossStage_01");
        hardBossLoader.LoadTex("/subspace/Subspace_BossStage_02");
        infernoBossLoader.LoadTex("/subspace/Subspace_BossStage_03");
        storyBtnLoader.LoadTex("/subspace/Subspace_NorStage_Banner");
        questBtnLabel.text = Localization.Get("SubspaceQuestButton");
        exchangeBtnLabel.text = Localization.Get("SubspaceStoryButton");

        // Both the ticket icon and the quantity label use the current event's bossTicketId; the
        // quantity shows 0 when the player owns none of that item.
        ticketIcon.SetAsset(RewardType.Item, SubspaceManager.CurrentSubspaceSetting().bossTicketId);
        ticketQtyLabel.text = SubspaceManager.UserBossTicketQty().ToString();
        // A zero due time and a one-second period make the timer fire at once and then every
        // second, so the label is filled immediately. Each tick recomputes endTime minus
        // ServerUnixForCountDown; if endTime is 3,600 greater, the formatter receives 3600.
        endTimeCountDown = Observable.Timer(System.TimeSpan.FromSeconds(0), System.TimeSpan.FromSeconds(1)).Subscribe(s =>
        {
            endTimeLabel.text = Localization.Get("battleBeforeEndTime") + Utility.GetLansaviaTimerFormat(SubspaceManager.CurrentSubspaceSetting().endTime - GameTime.Instance.ServerUnixForCountDown);
        });
        // SetData adds new pet icons to the grid on every call. WillBeBack therefore refreshes
        // only the boss cells, since calling SetData again would add a second set of icons.
        SetData();

        var currentEventId = SubspaceManager.CurrentSubspaceId();
        UserActivityStream.Instance.ViewSubspace(currentEventId.ToString());

        // The PlayerPrefs key Subspace holds the id of the last event whose guide was opened, so
        // the guide opens automatically once per event. Example: stored 3, current 4 → save 4 and
        // open the guide; next visit stored 4 → skip.
        if (!PlayerPrefs.HasKey("Subspace") || PlayerPrefs.GetInt("Subspace") != currentEventId)
        {
            PlayerPrefs.SetInt("Subspace", currentEventId);
            PlayerPrefs.Save();
            OnClickInfoBtn();
        }
    }

    /// <summary>
    /// Resumes a saved navigation. SubspaceBoss and unknown ids simply end the restore. The
    /// SubspaceStage branch leaves the restore action in place so OnClickStoryBtn can still read
    /// its PageId and saved difficulty.
    /// </summary>
    public override void restorePageActionImplementation()
    {
        base.restorePageActionImplementation();

        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.SubspaceBoss)
        {
            MainGameController.RunningGame.RestorePageActionEnd();
        }
        else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.SubspaceStage)
        {
            OnClickStoryBtn();
        }
        else
        {
            MainGameController.RunningGame.RestorePageActionEnd();
            return;
        }
    }

    public override void WillBeBack()
    {
        base.WillBeBack();

        // If the event ended while another page was on top, CurrentSubspaceId is -1 and the
        // CurrentSubspaceSetting lookups below would throw, so the end notice is shown and the
        // method returns before reaching them.
        if (SubspaceManager.CurrentSubspaceId() == -1)
        {
            var title = Localization.Get("Notice");
            var body = Localization.Format("EventIsEnd");
            var callback = new System.Action(pageManager.OnBackButtonTapped);
            Utility.ShowAlertMessageBox(title, body, string.Empty, callback);
            return;
        }

        // Calls ButtonDiClick on the first tab button each time the page comes back.
        tabBar.TabBtns[0].ButtonDiClick();
        ticketQtyLabel.text = SubspaceManager.UserBossTicketQty().ToString();
        // Restarts the countdown that willDisappear disposed; it is built the same way as in
        // Start.
        endTimeCountDown = Observable.Timer(System.TimeSpan.FromSeconds(0), System.TimeSpan.FromSeconds(1)).Subscribe(s =>
        {
            endTimeLabel.text = Localization.Get("battleBeforeEndTime") + Utility.GetLansaviaTimerFormat(SubspaceManager.CurrentSubspaceSetting().endTime - GameTime.Instance.ServerUnixForCountDown);
        });

        normalBossCell.SetData(SubspaceDifficulty.Normal);
        hardBossCell.SetData(SubspaceDifficulty.Hard);
        infernoBossCell.SetData(SubspaceDifficulty.Inferno);
    }

    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        base.willDisappear(isPageIn, nextPage);

        infoBtnPanel.gameObject.SetActive(false);
        // The null check covers leaving the page before Start has assigned the subscription.
        if (endTimeCountDown != null)
        {
            endTimeCountDown.Dispose();
        }
    }

    public void SetData()
    {
        // Each entry in the current event's bonusPetSettings becomes one icon, but pets missing
        // from dict_AllPetBaseInfo are skipped, so the grid can hold fewer icons than the event
        // lists.
        foreach (var pet in SubspaceManager.CurrentSubspaceSetting().bonusPetSettings)
        {
            if (ServerSettingManager.Instance.dict_AllPetBaseInfo.ContainsKey(pet.Key))
            {
                var tempObj = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab") as GameObject);
                tempObj.transform.parent = boostedPetGrid.transform;
                tempObj.transform.Reset();
                tempObj.transform.localScale = new Vector3(0.65f, 0.65f, 1f);

                var petIcon = tempObj.GetComponent<PetIconController_v2>();

                petIcon.setupIcon(ServerSettingManager.Instance.dict_AllPetBaseInfo[pet.Key], PetIconController_v2.Mode.IconOnly, false, true);
                // The two arrows show whether the pet has any attack bonus (bonus id 0) and any
                // token bonus (bonus id 1) across its star tiers.
                petIcon.SetArrowOn(SubspaceManager.IsPetHaveBonus(pet.Key, 0), SubspaceManager.IsPetHaveBonus(pet.Key, 1));
                // Tapping an icon runs OnClickBoosterInfoBtn, which opens the boosted-pet popup.
                petIcon._iconClicked = OnClickBoosterInfoBtn;
            }
        }
        // Reposition lays out the grid once all icons have been added.
        boostedPetGrid.Reposition();

        normalBossCell.SetData(SubspaceDifficulty.Normal);
        hardBossCell.SetData(SubspaceDifficulty.Hard);
        infernoBossCell.SetData(SubspaceDifficulty.Inferno);
    }

    public void OnClickShopBtn()
    {
        if (SubspaceManager.CurrentSubspaceId() == -1)
        {
            var title = Localization.Get("Notice");
            var body = Localization.Format("EventIsEnd");
            var callback = new System.Action(pageManager.OnBackButtonTapped);
            Utility.ShowAlertMessageBox(title, body, string.Empty, callback);
            return;
        }
        var popupPage = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/SubspaceEvent/SubspaceShopPopup") as GameObject);
        var controller = popupPage.GetComponent<SubspaceShopPopup>();
        // The popup receives the event id, the ticket item it sells, and the gem-priced and
        // real-money package lists, each sorted by package id.
        controller.eventId = SubspaceManager.CurrentSubspaceId();
        controller.eventItemType = RewardType.Item;
        controller.eventItemId = SubspaceManager.CurrentSubspaceSetting().bossTicketId;
        controller.gemPackages = SubspaceManager.GetGemPackage();
        controller.goldPackages = SubspaceManager.GetNutakuGoldPackage();
        // When the shop closes, RefreshTicketQty re-reads the ticket count so any purchase shows
        // on the label.
        controller.onCloseDelegate = RefreshTicketQty;
    }

    public void OnClickInfoBtn()
    {
        if (SubspaceManager.CurrentSubspaceId() == -1)
        {
            var title = Localization.Get("Notice");
            var body = Localization.Format("EventIsEnd");
            var callback = new System.Action(pageManager.OnBackButtonTapped);
            Utility.ShowAlertMessageBox(title, body, string.Empty, callback);
            return;
        }
        // Opens the guide popup; Start also calls this once per new event.
        var popupPage = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/SubspaceEvent/SubspaceGuidePopup") as GameObject);
    }

    public void OnClickBoosterInfoBtn(PetIconController_v2 petIcon)
    {
        if (SubspaceManager.CurrentSubspaceId() == -1)
        {
            var title = Localization.Get("Notice");
            var body = Localization.Format("EventIsEnd");
            var callback = new System.Action(pageManager.OnBackButtonTapped);
            Utility.ShowAlertMessageBox(title, body, string.Empty, callback);
            return;
        }
        // Every boosted-pet icon opens the same popup.
        var popupPage = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/SubspaceEvent/SubspaceBoostedPetPopup") as GameObject);
    }

    public void OnClickStoryBtn()
    {
        if (SubspaceManager.CurrentSubspaceId() == -1)
        {
            var title = Localization.Get("Notice");
            var body = Localization.Format("EventIsEnd");
            var callback = new System.Action(pageManager.OnBackButtonTapped);
            Utility.ShowAlertMessageBox(title, body, string.Empty, callback);
            return;
        }

        // The starting difficulty comes from the saved restore info when returning to a stage.
        // Otherwise it is set to Hard only when the Hard normal stage's prerequisite battle is
        // complete, and left at the page's default if not.
        var pageObject = Instantiate(Resources.Load("Prefabs/Pages UI/SubspaceEvent/SubspaceStoryMapPage")) as GameObject;
        var page = pageObject.GetComponent<SubspaceStoryMapPage>();
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.SubspaceStage)
        {
            // The saved Info entry is cast directly to SubspaceDifficulty, so it must hold a value
            // that converts to that enum.
            page.currentDifficulty = (SubspaceDifficulty)MainGameController.RunningGame.RestorePageAction.Info["subspaceDifficulty"];
        }
        else
        {
            if (SubspaceManager.CanNormalStageEnter(SubspaceDifficulty.Hard))
            {
                page.currentDifficulty = SubspaceDifficulty.Hard;
            }
        }
        // Pushes the story map as a new navigation layer above this page.
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, transform, true);
    }

    public void OnClickExchangeBtn()
    {
        if (SubspaceManager.CurrentSubspaceId() == -1)
        {
            var title = Localization.Get("Notice");
            var body = Localization.Format("EventIsEnd");
            var callback = new System.Action(pageManager.OnBackButtonTapped);
            Utility.ShowAlertMessageBox(title, body, string.Empty, callback);
            return;
        }
        // The exchange page is pushed the same way as the story map, with no extra setup.
        var pageObject = Instantiate(Resources.Load("Prefabs/Pages UI/SubspaceEvent/SubspaceExchangePage")) as GameObject;
        var page = pageObject.GetComponent<SubspaceExchangePage>();
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, transform, true);
    }

    /// <summary>
    /// Used as the shop popup's close callback; re-reads the ticket quantity from the player's
    /// items.
    /// </summary>
    void RefreshTicketQty()
    {
        ticketQtyLabel.text = SubspaceManager.UserBossTicketQty().ToString();
    }
}
