/*
 * Lists the battles of one selected stage and starts a chosen battle. loading fetches the battle
 * list only when the stage differs from stageId or a coop switch is pending, and hands the result
 * to SetUpBattleObject. SetUpBattleObject drops battles whose time slot is closed and feeds the
 * rest to the scroll module, which binds pooled cells through OnCellUpdate. Picking a cell runs
 * BattleDidSelect. Coop battles go to the battle-mode panel, and the rest open a detail popup.
 * enterBattle checks the time slot and AP before preparing the battle and pushing the friend page.
 * Tutorial step 5 steers the finger between the display-mode button and the cells.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StageSelectionLayer : PageControllerBase {
    public ChapterMap map;
    public StageObject StageObj;
    public UITable BattlesTable;
    public UIGrid BattlesGrid;
    /// <summary>
    /// Holds the last list given to SetUpBattleObject, before the time-slot filter is applied.
    /// </summary>
    public List<GameEngine_Battle.BattleObject> battleList = new List<GameEngine_Battle.BattleObject>();
    public UI2DSprite BannerSprite;
    public UITexture BannerTex;
    public UITexture eventBannerTex;
    public UILabel raidTicketLabel;
    /// <summary>
    /// Id of the stage whose battles are loaded. loading compares it with StageObj.StageId to avoid
    /// fetching the same list twice.
    /// </summary>
    public string stageId = string.Empty;
    [SerializeField]
    private GameObject _loadingCoverPrefab;
    [SerializeField]
    private GameObject _battleCellPrefab;
    [SerializeField]
    private GameObject _fdSelectionPrefab;
    [SerializeField]
    private UIScrollView _scrollView;
    [SerializeField]
    private UIScrollModule scrollModule;
    [SerializeField]
    private UILabel _stageNameLabel;
    [SerializeField]
    private GameObject _fingerObj;
    [SerializeField]
    private UIButton _switchDisplayModeBtn;
    public GameObject dailyRemain;
    public GameObject coopBattleCellPrefab;
    /// <summary>
    /// Forces loading to refetch even for the same stage. BattleDidSelect sets it on the coop path,
    /// and SetUpBattleObject clears it.
    /// </summary>
    public bool switchToCoop = false;
    public GameObject eventBattleCellPrefab;
    public UI2DSprite eventPointIcon;
    public UILabel eventPointLabel;
    public StageBattleMode battleMode;
    public UI2DSprite ticketSprite;

    public UIWidget key1;
    public UIWidget key2;
    public UILabel key1Owned;
    public UILabel key2Owned;
    public UIWidget viewMargin;
    public UIWidget Container;
    /// <summary>
    /// Records whether the first press of the display-mode button in tutorial step 5 has already
    /// been handled.
    /// </summary>
    private bool endSwitchButtonTutor = false;

    public override void pageSignature() {
        this.signature = PageSignature.StageSelectionLayer;
    }

    //
    //set stage selection layer visible status
    //
    public void Visible(bool show = true) {
		// With no stage object the container is always hidden. The title and nav mode are set only
		// when the page is shown.
		show &= (null != StageObj);
		Container.gameObject.SetActive(show);
		if (show) {
			Title = StageObj.Name;
            this.startupUIMode = NavBar.NavBarMode._0Normal;
        }
    }

    /// <summary>
    /// Called by the scroll module each time a pooled cell is bound to a data item. The cell's
    /// display mode is read before it is rebound and restarted, then applied again, so a recycled
    /// cell keeps the mode it had. The name comes from the item's index, so the third item gives
    /// "battle2".
    /// </summary>
    void OnCellUpdate(GameObject go, object data) {
        go.name = "battle" + scrollModule.dataList.IndexOf(data);
        go.GetComponent<UIDragScrollView>().scrollView = _scrollView;
        BattleSelectionCell cell = go.GetComponent<BattleSelectionCell>();
        BattleSelectionCell.DisplayMode mode = cell._mode;
        cell.updateRaidTicketDisplay = UpdateRaidTicketAmount;
        cell.OnSelected = this.BattleDidSelect;
        cell.updateKeyDisplay = this.UpdateKeyLabel;
        GameEngine_Battle.BattleObject battleObject = (GameEngine_Battle.BattleObject)data;
        battleObject.mapPoint = this.StageObj.PositionInMap;
        cell.BattleObj = battleObject;
        cell.Start();

        switch (mode) {
        case BattleSelectionCell.DisplayMode.Detail:
            cell.switchToDetail();
            break;
        case BattleSelectionCell.DisplayMode.Mission:
            cell.switchToMission();
            break;
        case BattleSelectionCell.DisplayMode.Restriction:
            cell.switchToRestriction();
            break;
        }
    }

    /// <summary>
    /// Shows this stage's event points, or "0" when there is no stage or no entry for it. The icon
    /// is loaded only while its sprite is still empty.
    /// </summary>
    public void SetEventPoint() {
        UserEventShopData eventShopData = MainGameController.RunningGame.userEventShopData;
        if (
            this.StageObj != null
            && eventShopData.eventPoints.ContainsKey(this.StageObj.StageId)
        ) {
            this.eventPointLabel.text = eventShopData.eventPoints[this.StageObj.StageId].ToString();
        } else {
            this.eventPointLabel.text = "0";
        }
        if (this.eventPointIcon != null) {
            this.eventPointIcon.gameObject.SetActive(true);
            if (this.eventPointIcon.sprite2D == null) {
                this.eventPointIcon.sprite2D = Converter.GetEventPointIcon(this.StageObj.StageId);
            }
        }
    }

    public override void Awake() {
        base.Awake();
        // Fills the scroll module's cell pool in a coroutine, with OnCellUpdate as the binder.
        StartCoroutine(scrollModule.initPool(3, OnCellUpdate, 1, 2));
        if (this.ticketSprite != null && ServerSettingManager.Instance.dict_AllItemBaseInfo.ContainsKey("9004004"))
            this.ticketSprite.sprite2D = AssetsManager.CreateSpriteFromDocumentPath(ServerSettingManager.Instance.dict_AllItemBaseInfo["9004004"].ItemIconPath, true);
    }

    public override void Start() {
        base.Start();
        // Tablets fit the content by height with no margins. Other devices fill the page, leaving
        // 115 at the top and 100 at the bottom.
        if (Utility.isIpadOrTablet()) {
            this.resizeContentPanel(new RectOffset(0, 0, 0, 0), contentFitType.fitHeight);
        } else {
            this.resizeContentPanel(new RectOffset(0, 0, 115, 100), contentFitType.full);
        }
    }

    public override void TitleBarBeforeIn() {
        base.TitleBarBeforeIn();
        // The rule button is shown only for a stage with a description. The left and sort buttons
        // are always hidden on this page.
        if (this.StageObj != null && this.StageObj.Description != string.Empty) {
            NavBar.Instance.navTitleBar.rightBtn.btnLabel.text = Localization.Get("ruleDescription");
            NavBar.Instance.navTitleBar.rightBtn.onClick.RemoveAllListeners();
            NavBar.Instance.navTitleBar.rightBtn.onClick.AddListener(ShowRule);
            NavBar.Instance.navTitleBar.rightBtn.button.gameObject.SetActive(true);
        }
        NavTitleBar titleBar = NavBar.Instance.navTitleBar;
        titleBar.leftBtn.button.gameObject.SetActive(false);
        titleBar.sortBtn.button.gameObject.SetActive(false);
    }

    public override void TitleBarAfterIn() {
        base.TitleBarAfterIn();
        if (this.StageObj.Description != string.Empty) {
            NavBar.Instance.navTitleBar.rightBtn.button.gameObject.SetActive(true);
        }
    }

    public override void WillBeBack()  {
        base.WillBeBack();
        Visible(true);
    }

    /// <summary>
    /// On leaving, the page hides its content, destroys any open coop room popup and marks itself
    /// to be destroyed when popped.
    /// </summary>
    public override void didDisappear() {
        base.didDisappear();
        this.Visible(false);
        if (this.battleMode.createRoomPopup != null) {
            Destroy(this.battleMode.createRoomPopup.gameObject);
        }
        this.destroyWhenPop = true;
    }

    void saveTutorialStep(TutorialStepID step) {
        // The loading indicator is hidden in the save callback whether or not the save succeeded.
        Utility.showLoadingIndicator(false, 0.5f);
        TutorialManager.CurrentTutorial.SetTutorialStep(step, true.ToString(), delegate(bool success) {
            Utility.hideHalfLoadingIndicator();
        });
    }

    public override void didAppear() {
        base.didAppear();
    }

    public void Loading() {
        StartCoroutine(loading());
    }

    //
    //loading details of an instance of StageSelectionPage
    //
    protected override IEnumerator loading() {
        // The key counter is shown only for stage "998", and the daily-remaining marker only for
        // stages "34" and "1069".
        if (this.key1 != null)
            this.key1.transform.parent.gameObject.SetActive(this.StageObj != null && this.StageObj.StageId == "998");
        if (this.dailyRemain != null) {
            if (this.StageObj.StageId == "34" || this.StageObj.StageId == "1069") {
                this.dailyRemain.SetActive(true);
            } else {
                this.dailyRemain.SetActive(false);
            }
        }

        // A refetch happens only for a new stage or a pending coop switch. In that case
        // SetUpBattleObject hides the loading indicator. Otherwise it is hidden at the end of this
        // method.
        if ((this.StageObj != null && !this.stageId.Equals(this.StageObj.StageId)) || this.switchToCoop) {
            this.stageId = this.StageObj.StageId;
            this._stageNameLabel.text = this.StageObj.Name;
            this.battleMode.Reset();

            ImageFromFile ffile = this.BannerTex.gameObject.AddMissingComponent<ImageFromFile>();
            // Chapters "997" and "998" use a fixed darkened banner, at 25% grey, and show the
            // stage's own banner in eventBannerTex instead.
            bool isNormalStage = this.StageObj.ChapterId != "997" && this.StageObj.ChapterId != "998";

            ffile.ui1 = this.BannerTex;
            ffile.LoadTex(isNormalStage ? this.StageObj.BannerFilePath : "/menu/UI_ClockTowerTopBG.png");
            this.BannerTex.aspectRatio = ffile.GetAspectRatio();
            this.BannerTex.color = isNormalStage ? Color.white : new Color(0.25f, 0.25f, 0.25f, 1f);
            
            this.eventBannerTex.gameObject.SetActive(!isNormalStage);
            if (!isNormalStage) {
                ffile = this.eventBannerTex.gameObject.AddMissingComponent<ImageFromFile>();
                ffile.ui1 = this.eventBannerTex;
                ffile.LoadTex(this.StageObj.BannerFilePath);
                this.eventBannerTex.aspectRatio = ffile.GetAspectRatio();
            }
            if (this.StageObj.Description != string.Empty) {
                NavBar.Instance.navTitleBar.rightBtn.btnLabel.text = Localization.Get("ruleDescription");
                NavBar.Instance.navTitleBar.rightBtn.onClick.RemoveAllListeners();
                NavBar.Instance.navTitleBar.rightBtn.onClick.AddListener(this.ShowRule);
                NavBar.Instance.navTitleBar.rightBtn.button.gameObject.SetActive(true);
            }
            // SetUpBattleObject receives the list. The coroutine then waits until pending API
            // requests finish.
            MainGameController.RunningGame.GetStageBattleList(this.StageObj, this.SetUpBattleObject, this.gameObject);
            yield return MainSceneController.Instance.StartCoroutine(APIRequester.WaitAPIFinish ());
            yield break;
        }
        Utility.hideHalfLoadingIndicator();
    }

    public void SetUpBattleObject(List<GameEngine_Battle.BattleObject> battleList) {
        bool showTicketHave = false;
        List<object> dataList = new List<object>();
        // A battle is kept when it has no time slot or its slot is open now. A null list leaves
        // the cells as they were, but the coop flag, the indicator and the tutorial flag are still
        // reset.
        if (battleList != null) {
            this.battleList = battleList;
            PlayerData playerData = MainGameController.RunningGame.playerInfo;
            foreach(GameEngine_Battle.BattleObject obj in battleList) {
                if (playerData.battleTimeslots.ContainsKey(obj.BattleId)) {
                    if (playerData.battleTimeslots[obj.BattleId].inTime()) {
                        dataList.AddUnqiue(obj);
                    }
                } else {
                    dataList.AddUnqiue(obj);
                }
            }
            this.scrollModule.SetDataList(dataList);
            // showTicketHave stays false here, so the ticket counter's parent is hidden, while its
            // amount is still refreshed.
            this.raidTicketLabel.transform.parent.gameObject.SetActive(showTicketHave);
            UpdateRaidTicketAmount();
        }
        switchToCoop = false;
        Utility.hideHalfLoadingIndicator();
        endSwitchButtonTutor = false;

        PagesManager pagesManager = MainGameController.RunningGame.pageManager;
        TutorialStepID currentTutorialStep = TutorialManager.CurrentTutorial.CurrentTutorialStep();
        // In tutorial step 5 the finger forces a tap on the display-mode button.
        switch(currentTutorialStep) {
        case TutorialStepID.TUTORIAL_STEP_5_BATTLE_SELECT:
            pagesManager.TutorialControl.ShowFingerOnTarget(_switchDisplayModeBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
            break;
        default:
            break;
        }
    }

    public void RefreshScrollView() {
        _scrollView.ResetPosition();
    }

    public void UpdateRaidTicketAmount() {
        // Shows the held quantity of the item, or "0" when the player has none.
        raidTicketLabel.text = MainGameController.RunningGame.playerInfo.itemDict.ContainsKey("9004004") ?
            MainGameController.RunningGame.playerInfo.itemDict["9004004"].ItemQTY.ToString() : "0";
    }

    [Beebyte.Obfuscator.SkipRename]
    void showGuideTextAfterDelay() {
        PagesManager pagesManager = MainGameController.RunningGame.pageManager;
        GuideDialog.ShowGuideText(Localization.Get("guide_msg_5.00.0"), GuideDialogPosition.Bottom, delegate {
            GuideDialog.DismissGuideText();
            pagesManager.TutorialControl.ShowFingerOnTarget(_switchDisplayModeBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
        });
    }

    void OnDestroy() {
        // If a battle was prepared but never started, the pending page-restore action is closed.
        if (GameEngine_Battle.BattleManager.GetCurrentBattle() != null && (GameEngine_Battle.BattleManager.GetCurrentBattle().isStarted == false))
        {
            MainGameController.RunningGame.RestorePageActionEnd();
        }
    }

    public override void restorePageActionImplementation() {
        // Restores a story-page action that carries a battle. The battle is re-entered only when
        // isRetry is present and true, but the restore action is ended in either case.
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Story
         && MainGameController.RunningGame.RestorePageAction.Info.Contains("battle")) {
            bool isRetry = false;
            if (MainGameController.RunningGame.RestorePageAction.Info.Contains("isRetry")) {
                isRetry = (bool)MainGameController.RunningGame.RestorePageAction.Info["isRetry"];
            }
            if (isRetry) {
                this.enterBattle((GameEngine_Battle.BattleObject)MainGameController.RunningGame.RestorePageAction.Info["battle"]);
            }

			MainGameController.RunningGame.RestorePageActionEnd();
		}
	}

	public void BattleDidSelect(GameObject _g) {
        BattleSelectionCell battleCell = _g.GetComponent<BattleSelectionCell>();
        GameEngine_Battle.BattleObject battle = battleCell.BattleObj;
        if (battle != null) {
            int crownNum = Utility.GetNumOfCrownFromBattle(battle);

            // Coop battles never open the detail popup. With coop disabled they go straight to
            // single play. With coop enabled the battle-mode panel toggles, a refetch is flagged,
            // and back returns through BackToDefaultSelectStage.
            if (battle.ssType.StartsWith("coop"))
            {
                if (!Config.coopEnable)
                {  
                    this.battleMode.SelectBar = battleCell.gameObject;
                    this.battleMode.SelectBattle = battleCell.BattleObj.JsonData;
                    this.battleMode.OnClick_Single();
                }
                else
                {
                    this.switchToCoop = true;
                    this.battleMode.Toggle(_g, battleCell.BattleObj.JsonData);
                    this.backButtonHandler = BackToDefaultSelectStage;
                }
                return;
            }

            GameObject popup = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/StageSelection/StageDetailPopup") as GameObject, false);
            StageDetailPopup detailPopUp = popup.GetComponent<StageDetailPopup>();
            detailPopUp.nowmode = battle.BattleNumber;
            detailPopUp.Setup(battle);
            // Chapter "997" adds daily setup to the popup, and chapter "998" adds event setup with
            // the current stage.
            if (battle.ChapterId == "997")
            {
                detailPopUp.DailySetup();
            }
            else if(battle.ChapterId == "998")
            {
                detailPopUp.EventSetup(this.StageObj);
            }

        }
    }

    public void BackToDefaultSelectStage()
    {
        // Clearing the handler returns the back button to its default behaviour.
        this.battleMode.MoveOut();
        this.backButtonHandler = null;
    }

    public void enterBattle(GameEngine_Battle.BattleObject battleObject) {
        PlayerData playerdata = MainGameController.RunningGame.playerInfo;
        // A battle whose time slot has closed shows an alert and stops. A battle with no slot
        // always passes.
        if (playerdata.battleTimeslots.ContainsKey(battleObject.BattleId)) {
            if (!playerdata.battleTimeslots[battleObject.BattleId].inTime()) {
                Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("battleClosed"));
                return;
            }
        }
        int needAP = battleObject.Meta.ApCost;
		// The AP checker component is added once and reused. Its callback checks AP again, so with
		// a cost of 10 and 8 AP nothing is prepared.
		var checkAPBeforeBattle = this.gameObject.AddMissingComponent<CheckAPBeforeBattle>();
		checkAPBeforeBattle.CheckAP(needAP, delegate {
			PlayerData playerData = MainGameController.RunningGame.playerInfo;
			if (playerData.APAmount >= needAP)
			{
                Hashtable userInfo = new Hashtable();
                // userInfo carries the completion flag and the stage into PrepareBattle, before
                // the friend selection page is pushed.
                userInfo.Add("complete", playerData.IsCompleteBattle(battleObject.BattleId));
                userInfo.Add("stage", this.StageObj);
				ToolTip.hiddenToolTip();
				GameEngine_Battle.BattleManager.PrepareBattle(battleObject, userInfo);
				FriendSelectionPage.PushPage(battleObject);
			}
		});
	}

    public void SwitchDisplayMode() {
        // In tutorial step 5 the first press hides the finger, schedules the guide text and flips
        // every pooled cell. Later presses force every cell to detail and point the finger at the
        // first cell's battle button. Outside the tutorial each press just flips every cell.
        if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.TUTORIAL_STEP_5_BATTLE_SELECT) {
            if (!endSwitchButtonTutor) {
                MainGameController.RunningGame.pageManager.TutorialControl.Hide();
                this.Invoke("showGuideTextAfterDelay", 0.1f);
                endSwitchButtonTutor = true;
                foreach (GameObject obj in scrollModule.elementPool) {
                    obj.GetComponent<BattleSelectionCell>().SwitchDisplayMode();
                }
            } else {
                PagesManager pagesManager = MainGameController.RunningGame.pageManager;
                pagesManager.TutorialControl.ShowFingerOnTarget(scrollModule.elementPool.First().GetComponent<BattleSelectionCell>().battleButton.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
                foreach (GameObject obj in scrollModule.elementPool) {
                    obj.GetComponent<BattleSelectionCell>().switchToDetail();
                }
            }
        } else {
            foreach (GameObject obj in scrollModule.elementPool) {
                obj.GetComponent<BattleSelectionCell>().SwitchDisplayMode();
            }
        }
    }

    public void UpdateKeyLabel() {
        // Works only for stage "998". Each key count defaults to 0 when the item is missing, and
        // each label is optional.
        if(this.StageObj.StageId != "998")  return;
        PlayerData playerData = MainGameController.RunningGame.playerInfo;
        int key1Amt = 0;
        int key2Amt = 0;

        if(playerData.itemDict.ContainsKey("9021004")) {
            key1Amt = playerData.itemDict["9021004"].ItemQTY;
        }

        if(playerData.itemDict.ContainsKey("9022004")) {
            key2Amt = playerData.itemDict["9022004"].ItemQTY;
        }

        if(this.key1Owned != null) {
            this.key1Owned.text = key1Amt.ToString();
        }

        if(this.key2Owned != null) {
            this.key2Owned.text = key2Amt.ToString();
        }
    }

    void loadSpriteTest() {
    }

    public void ShowRule() {
        // The description is used as a localization key and shown left-aligned in a scrolling box.
        Utility.ShowScrollAlertMessageBox(Localization.Get("ruleDescription"), Localization.Get(this.StageObj.Description), "", null, NGUIText.Alignment.Left, false);
    }

}
