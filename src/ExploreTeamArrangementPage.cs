/*
 * Drives the page where the player picks a team of pets and gods for one exploration quest, then
 * starts, cancels, speeds up or collects that quest. PushPage reuses one page object and calls
 * Visible, which stores the quest, rebuilds exploreTeam from the quest's pet and god nodes, and
 * shows or hides the buttons by the quest cell's status. The page lifecycle calls loading to
 * import exploreTeam into the team controller; Update then waits for the page transition to finish
 * before animating the combat-power labels. AutoSetTeam fills the team by the quest's criteria,
 * and Explore and GiveUpConfirm send server requests whose replies update battleTeams[7] and
 * dict_PlayerExploreQuest. Most methods read _questData, so Visible must have been given a quest
 * before them.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using SimpleJSON;
using GameEngine_Pet;


public class ExploreTeamArrangementPage : PageControllerBase
{
    /// <summary>
    /// Set by PushPage to the page it reuses; WillBeBack reads the explore team through it.
    /// </summary>
    public static ExploreTeamArrangementPage instance;

    /// <summary>
    /// While true, Update holds back the first combat animation until the page transition ends, and
    /// onChangeTeam only stores new combat values without animating.
    /// </summary>
    public bool waitPageMoveIn = true;

    /// <summary>
    /// When set and returning true for the current team id, GoBattle returns at once without
    /// checking AP or starting a battle; PushPage clears it each time the page is pushed.
    /// </summary>
    public delegate bool ShouldOverrideConfirmActionDelegate(int selectedTeamId);
    public ShouldOverrideConfirmActionDelegate ShouldOverrideConfirmAction;

    [SerializeField]
    private TeamSelectionController teamController;
    [SerializeField]
    private UILabel lb_property1;
    [SerializeField]
    private UILabel lb_property2;
    [SerializeField]
    private UILabel lb_property3;
    [SerializeField]
    private UILabel lb_property4;
    [SerializeField]
    private UILabel lb_property5;
    [SerializeField]
    private UILabel lb_hp;
    [SerializeField]
    private UILabel lb_rhp;

    /// <summary>
    /// The values shown in the labels; caculateDisplayPower moves them toward currentCombat, which
    /// holds the latest team values from onChangeTeam.
    /// </summary>
    protected TeamCombatPower displayCombat;
    protected TeamCombatPower currentCombat;
    protected const float textAnimateDuration = 0.25f;
    /// <summary>
    /// The running label animation started from onChangeTeam, kept so a newer team change can stop
    /// it; caculateDisplayPower sets it back to null when it finishes.
    /// </summary>
    private Coroutine textAnimate;

    [SerializeField]
    protected UILabel lb_battle;

    public UILabel ConfirmBtnLabel { get { return lb_battle; } }

    public UILabel exploringLabel;
    public GameObject teamBlocker;
    public UIPanel exploreContentPanel;
    public UILabel succesPercentLabel;
    public UIButton exploreBtn;
    public UIButton giveUpBtn;
    public UIButton boostBtn;
    public UIButton getResultBtn;
    /// <summary>
    /// Guards btnBattleClicked against a second start while a GoBattle run is in progress.
    /// </summary>
    public bool isGoingBattle = false;
    /// <summary>
    /// Set by any failed team update reply in UpdateTeam; GoBattle does not start the battle when
    /// it is true.
    /// </summary>
    private bool teamUpdateFailed = false;

    public UIPanel bgPanel;
    public UIWidget Container;
    /// <summary>
    /// The quest now shown; replaced only when Visible gets a non-null quest, so later
    /// Visible(null) calls keep it.
    /// </summary>
    private ExploreQuestData _questData;
    public ExploreQuestCell exploreQuestCell;
    public GameObject exploreQuestCellPrefab;
    public GameObject exploreBattlePopupPrefab;
    public PlayerBattleTeam exploreTeam;
    private bool _petGodTutorialChecked;
    /// <summary>
    /// Makes the render-order decrease in didDisappear happen once until didAppear clears it again.
    /// </summary>
    private bool isDisappear = false;
    public TeamSelectionController selector;
    /// <summary>
    /// Seconds since the exploring label last changed; Update resets it after each change.
    /// </summary>
    private float labelUpdateTime;
    private int defaultTeamID;
    private TutorialStepID _currentTutorialStep;
    /// <summary>
    /// The dot suffix of the exploring label, cycling through zero to three dots.
    /// </summary>
    private string dotStr = string.Empty;
    /// <summary>
    /// Refreshes the page for a quest: the quest cell is built once from its prefab, its boost
    /// button removed and its time-up callback wired to call Visible again with the new quest data.
    /// A null questData keeps the stored quest and team and only refreshes buttons and the success
    /// label; isGiveUp keeps the current exploreTeam instead of rebuilding it from the quest nodes.
    /// </summary>
    public void Visible(ExploreQuestData questData, bool show = true, bool isGiveUp = false)
    {
        Container.gameObject.SetActive(show);
        if (exploreQuestCell == null)
        {
            exploreQuestCell = GameObject.Instantiate(exploreQuestCellPrefab).GetComponent<ExploreQuestCell>();
            exploreQuestCell.transform.parent = exploreContentPanel.transform;
            // The cell is placed inside the content panel at a fixed local offset; scale is reset
            // because reparenting a Unity transform keeps its world scale.
            exploreQuestCell.transform.localPosition = new Vector3(0, 315, 0);
            exploreQuestCell.transform.localScale = Vector3.one;
            Destroy(exploreQuestCell.boostBtn.gameObject);
            exploreQuestCell.exploreTimeUpCallBack = delegate(ExploreQuestData newQuestData) 
            {
                Visible(newQuestData);
            };
        }
        if (questData != null)
        {
            _questData = questData;
            exploreQuestCell.Setup(_questData, gameObject);
            var playerInfo = MainGameController.RunningGame.playerInfo;
            if (!isGiveUp)
                exploreTeam = new PlayerBattleTeam(_questData.petsNode, _questData.godsNode, playerInfo.PetList, playerInfo.GodPetList);
        }
        // Exploring is offered only when the team holds at least one pet; an empty or null team
        // disables the button.
        if (exploreTeam != null && exploreTeam.PetList.Count > 0)
        {
            exploreBtn.isEnabled = true;
            exploreBtn.SetState(UIButtonColor.State.Normal, true);
        }
        else
        {
            exploreBtn.isEnabled = false;
            exploreBtn.SetState(UIButtonColor.State.Disabled, true);
        }
        // Each button matches one status: explore for NoExplore, give up and boost while
        // Exploring, get result for ExploreEnd or Finsih; the blocker covers the team in every
        // status but NoExplore.
        teamController.CurrentTeamInfoContainer.isExploring = exploreQuestCell.status != ExploreQuestCell.Status.NoExplore;
        exploreBtn.gameObject.SetActive(exploreQuestCell.status == ExploreQuestCell.Status.NoExplore);
        giveUpBtn.gameObject.SetActive(exploreQuestCell.status == ExploreQuestCell.Status.Exploring);
        boostBtn.gameObject.SetActive(exploreQuestCell.status == ExploreQuestCell.Status.Exploring);
        getResultBtn.gameObject.SetActive(exploreQuestCell.status == ExploreQuestCell.Status.ExploreEnd || exploreQuestCell.status == ExploreQuestCell.Status.Finsih);
        exploringLabel.transform.parent.gameObject.SetActive(exploreQuestCell.status == ExploreQuestCell.Status.Exploring);
        teamBlocker.SetActive(exploreQuestCell.status != ExploreQuestCell.Status.NoExplore);
        teamController.setCanDrap(false);
        SetSuccessPercentLabelText();
        // A hidden page is moved back under the main scene's controller container instead of being
        // destroyed.
        if (show)
            setupMode();
        else
        {
            transform.parent = MainSceneController.Instance._controllerContainer.transform;
        }
    }
    /// <summary>
    /// Reuses the scene's explore team editor rather than creating a page, resets its per-visit
    /// state, fills it with the quest and pushes it onto the navigation stack. Visible turns
    /// dragging off on teamController; dragging is then turned on for selector.
    /// </summary>
    internal static ExploreTeamArrangementPage PushPage(ExploreQuestData questData)
    {
        MainSceneController mainScene = MainSceneController.Instance;
        ExploreTeamArrangementPage page = mainScene.GetExploreTeamEditor().GetComponent<ExploreTeamArrangementPage>();
        instance = page;
        page.enabled = true;
        page.ShouldOverrideConfirmAction = null;
        page.waitPageMoveIn = true;
        page.Visible(questData);
        page.selector.setCanDrap(true);
        page.selector.onScreen = true;
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page);

        return page;
    }

    private void Start()
    {
        base.Start();
        // The page is kept after being popped so PushPage can reuse the same object.
        destroyWhenPop = false;
        title = Localization.Get("explore_select_team");
        resizeContentPanel(new RectOffset(), contentFitType.full);
        // Team changes from the controller flow into onChangeTeam, which drives the combat label
        // animation.
        teamController.onTeamChanged = new TeamSelectionController.TeamChangedDelegate(onChangeTeam);
        startupTitleUIMode = NavBar.TtileBarUIMode.RightBtn;
        NavTitleBar titleBar = NavBar.Instance.navTitleBar;
    }

    private void Update()
    {
        // Every time more than one second has passed, the exploring label gets the current dots
        // and one more is added; after "..." the string grows to four dots and is emptied, so the
        // label cycles through zero to three dots.
        if (exploreQuestCell != null && exploreQuestCell.status == ExploreQuestCell.Status.Exploring)
        {
            labelUpdateTime += Time.deltaTime;
            if (this.labelUpdateTime > 1f)
            {
                exploringLabel.text = Localization.Get("exploring") + this.dotStr;
                this.dotStr += ".";
                if (this.dotStr.Length > 3)
                    this.dotStr = string.Empty;
                this.labelUpdateTime = 0f;
            }
        }
        // Waits until the page manager's touch blocker is inactive, which ends the transition,
        // then lets the team controller appear and animates the combat numbers once; clearing
        // waitPageMoveIn stops this from repeating.
        if (waitPageMoveIn && Container.gameObject.activeInHierarchy)
        {
            PagesManager pm = MainGameController.RunningGame.pageManager;
            if (pm != null && pm._touchBlocker.activeInHierarchy == false)
            {
                teamController.didAppear();
                StartCoroutine(caculateDisplayPower());
                waitPageMoveIn = false;
            }
        }
    }

    /// <summary>
    /// Sets the right title button to the auto-set action. Listeners are removed first so repeated
    /// entries do not stack handlers; the button shows only while the quest has not started.
    /// </summary>
    public override void TitleBarBeforeIn()
    {
        base.TitleBarBeforeIn();
        NavTitleBar titleBar = NavBar.Instance.navTitleBar;
        NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode.RightBtn, null, Localization.Get("autoSetTeam"));
        titleBar.rightBtn.onClick.RemoveAllListeners();
        titleBar.rightBtn.onClick.AddListener(AutoSetTeam);
        titleBar.rightBtn.shouldShow = (exploreQuestCell.status == ExploreQuestCell.Status.NoExplore);
    }

    public override void TitleBarAfterOut()
    {
        base.TitleBarAfterOut();
        NavTitleBar titleBar = NavBar.Instance.navTitleBar;
    }
    public override void pageSignature()
    {
        signature = PageSignature.ExploreTeamArrangementPage;
    }

    /// <summary>
    /// Runs when the page is shown again after a page above it closes: Visible(null) refreshes
    /// buttons from the stored quest, the page and content panel go up 10 render orders with the
    /// background reset to 9, and the god icon shows the team's first god or none.
    /// </summary>
    public override void WillBeBack()
    {
        base.WillBeBack();
        Visible(null);
        waitPageMoveIn = true;
        Utility.AddRenderOrder(gameObject, 10, true);
        Utility.ResetRenderOrder(bgPanel.gameObject, 9, true);
        Utility.AddRenderOrder(exploreContentPanel.gameObject, 10, true);
        GodSerializedData pet = instance.exploreTeam.GodList.Count > 0 ? instance.exploreTeam.GodList.First() : null;
        teamController.CurrentTeamInfoContainer.PetIconUpdateGodData(pet);
        NavBar.Instance.navTitleBar.sortBtn.button.gameObject.SetActive(false);
        SetSuccessPercentLabelText();

    }

    /// <summary>
    /// Resets the reward scroll view and takes back the render-order raise once, guarded by
    /// isDisappear until didAppear runs again.
    /// </summary>
    public override void didDisappear()
    {
        base.didDisappear();
        if (!isDisappear)
        {
            exploreQuestCell.rewardScrollView.ResetPosition();
            exploreQuestCell.rewardScrollView.horizontalScrollBar.value = 0;
            Utility.AddRenderOrder(gameObject, -10, true);
            Utility.AddRenderOrder(exploreContentPanel.gameObject, -10, true);
            isDisappear = true;
        }
    }

    /// <summary>
    /// The base call gets whether a next page exists, not the isPageIn argument passed in.
    /// </summary>
    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        teamController.willDisappear();
        teamController.tempDisableSwap = true;
        base.willDisappear(nextPage != null);
    }

    /// <summary>
    /// Raises render order like WillBeBack and hides the quest cell; loading shows it again once
    /// team data is imported.
    /// </summary>
    public override IEnumerator willAppear()
    {
        Utility.AddRenderOrder(gameObject, 10, true);
        Utility.ResetRenderOrder(bgPanel.gameObject, 9, true);
        Utility.AddRenderOrder(exploreContentPanel.gameObject, 10, true);
        exploreContentPanel.depth = 10;
        if (exploreQuestCell != null)
            exploreQuestCell.gameObject.SetActive(false);
        return base.willAppear();
    }

    public override void didAppear()
    {
        base.didAppear();
        isDisappear = false;
        TurorialCheck();
    }

    /// <summary>
    /// Animates the displayed combat values from where they are now to currentCombat over
    /// textAnimateDuration, refreshing labels each end of frame. For example HP shown as 0 with
    /// target 1000 gives 400 at 0.1 s, since lerp is 0.1 / 0.25 = 0.4.
    /// </summary>
    IEnumerator caculateDisplayPower()
    {
        var eof = new WaitForEndOfFrame();
        var animateStartTime = Time.time;
        var deltaTime = 0f;
        var lerp = 0f;

        // Start values are copied up front because displayCombat itself changes during the loop.
        float[] startValue = new float[] {
            displayCombat.Property1, displayCombat.Property2, displayCombat.Property3,
            displayCombat.Property4,displayCombat.Property5, displayCombat.HP, displayCombat.RHP};

        while (deltaTime.CompareTo(textAnimateDuration) < 0)
        {
            deltaTime = Time.time - animateStartTime;
            lerp = Mathf.Clamp01(Mathf.InverseLerp(0, textAnimateDuration, deltaTime));

            displayCombat.Property1 = Mathf.Lerp(startValue[0], currentCombat.Property1, lerp);
            displayCombat.Property2 = Mathf.Lerp(startValue[1], currentCombat.Property2, lerp);
            displayCombat.Property3 = Mathf.Lerp(startValue[2], currentCombat.Property3, lerp);
            displayCombat.Property4 = Mathf.Lerp(startValue[3], currentCombat.Property4, lerp);
            displayCombat.Property5 = Mathf.Lerp(startValue[4], currentCombat.Property5, lerp);
            displayCombat.HP = Mathf.Lerp(startValue[5], currentCombat.HP, lerp);
            displayCombat.RHP = Mathf.Lerp(startValue[6], currentCombat.RHP, lerp);
            updateCombatPower();

            yield return eof;

        }

        // After the loop the exact target values are written, so rounding in the last lerp step
        // never stays on screen.
        displayCombat.Property1 = currentCombat.Property1;
        displayCombat.Property2 = currentCombat.Property2;
        displayCombat.Property3 = currentCombat.Property3;
        displayCombat.Property4 = currentCombat.Property4;
        displayCombat.Property5 = currentCombat.Property5;
        displayCombat.HP = currentCombat.HP;
        displayCombat.RHP = currentCombat.RHP;
        updateCombatPower();

        textAnimate = null;
        yield break;
    }

    /// <summary>
    /// Starts the display from zero so the first animation counts up, then imports exploreTeam as
    /// the only team, at index 0, in Explore mode before showing the quest cell.
    /// </summary>
    protected override IEnumerator loading()
    {
        NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode.RightBtn, null, string.Empty);

        displayCombat = TeamCombatPower.Zero;
        updateCombatPower();

        yield return StartCoroutine(teamController.importTeamData(new List<PlayerBattleTeam> { exploreTeam }, 0, TeamArrangementPage.TeamPageMode.Explore));
        if (exploreQuestCell != null)
            exploreQuestCell.gameObject.SetActive(true);
        yield break;
    }
    public void setupMode()
    {
        selector.couldSwap = false;
    }

    /// <summary>
    /// Writes displayCombat into the labels, substituting zero values when either combat field is
    /// null. Properties round down and HP values round up, so 12.9 shows as 12 and an HP of 999.2
    /// shows as 1000.
    /// </summary>
    public void updateCombatPower()
    {
        if (displayCombat == null)
            displayCombat = TeamCombatPower.Zero;
        if (currentCombat == null)
            currentCombat = TeamCombatPower.Zero;
        lb_property1.text = Mathf.FloorToInt(displayCombat.Property1).ToString();
        lb_property2.text = Mathf.FloorToInt(displayCombat.Property2).ToString();
        lb_property3.text = Mathf.FloorToInt(displayCombat.Property3).ToString();
        lb_property4.text = Mathf.FloorToInt(displayCombat.Property4).ToString();
        lb_property5.text = Mathf.FloorToInt(displayCombat.Property5).ToString();
        lb_hp.text = Mathf.CeilToInt(displayCombat.HP).ToString();
        lb_rhp.text = Mathf.CeilToInt(displayCombat.RHP).ToString();
    }

    /// <summary>
    /// Keeps the new team values; when the page has moved in, any running animation is stopped and
    /// a new one starts from the values now shown, so numbers continue smoothly from mid-animation.
    /// Before that, Update starts the animation itself.
    /// </summary>
    protected void onChangeTeam(TeamCombatPower combat)
    {
        if (combat != currentCombat)
        {
            currentCombat = combat;
            var p = MainGameController.RunningGame.playerInfo;
            if (!waitPageMoveIn)
            {
                if (textAnimate != null) StopCoroutine(textAnimate);
                if (gameObject.activeSelf)
                    textAnimate = StartCoroutine(caculateDisplayPower());
            }
        }
    }
    /// <summary>
    /// The flag stays set until the GoBattle coroutine ends.
    /// </summary>
    public void btnBattleClicked()
    {
        if (!isGoingBattle)
        {
            isGoingBattle = true;
            StartCoroutine(GoBattleGuarded());
        }
    }

    /// <summary>
    /// Clears isGoingBattle after GoBattle ends on any path, including its early returns.
    /// </summary>
    private IEnumerator GoBattleGuarded()
    {
        yield return StartCoroutine(GoBattle());
        isGoingBattle = false;
    }

    /// <summary>
    /// Plays the battle sound, lets ShouldOverrideConfirmAction take over, and otherwise needs a
    /// team with pets and enough AP. The chosen team is saved as selected and normal team, swapped
    /// teams are sent to the server, and the battle starts only if every update succeeded.
    /// </summary>
    public IEnumerator GoBattle()
    {
        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_battle);
        if (ShouldOverrideConfirmAction != null && ShouldOverrideConfirmAction(teamController.CurrentTeamID))
        {
            yield break;
        }

        if (teamController.currentTeamData.PetList.Count <= 0)
        {
            // An empty team clears the selected team index and starts nothing.
            MainGameController.RunningGame.playerInfo.SelectedTeamIndex = -1;
            Utility.Trace("Empty team, please form up the team");
        }
        else
        {
            var currentBattle = GameEngine_Battle.BattleManager.GetCurrentBattle();
            if (playerInfo.APAmount >= currentBattle.Meta.ApCost)
            {
                playerInfo.SelectedTeamIndex = teamController.CurrentTeamID;
                playerInfo.localSetting.NormalTeamID = teamController.CurrentTeamID;
                yield return StartCoroutine(UpdateTeam());
                if (!teamUpdateFailed)
                    MainGameController.StartBattle();
            }
            else
            {
                PopupAlert.ShowAlertMessage(Localization.Get("popup_no_ap"), 2.0f, "ff0000");
            }
        }
    }

    /// <summary>
    /// Sends one update for each swapped team. The server team id is one-based. Yields until every
    /// reply is in; a failed reply sets teamUpdateFailed.
    /// </summary>
    private IEnumerator UpdateTeam()
    {
        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
        teamUpdateFailed = false;
        if (teamController.IsSwaped)
        {
            Utility.showLoadingIndicator(false, 0f);
            // Counts requests still waiting; both the success and the failure callback decrement
            // it, so the loop below ends once each request has replied.
            int pending = 0;
            foreach (int teamId in teamController.swapedTeamList)
            {
                var param = new Hashtable();
                param.Add("team_id", teamId + 1);
                var pet_team = new List<string>();
                foreach (PetSerializedData_v2 item in playerInfo.battleTeams[teamId].PetList)
                {
                    // Empty slots are skipped, so only present pets' serial ids are sent.
                    if (item != null)
                        pet_team.Add(item.SerialId);
                }
                param.Add("pet_team", pet_team);
                APIRequest request = new APIRequest(APIPath.UpdateTeam, NetworkHandler.HTTP_METHOD_POST, param);
                pending++;
                APIRequester.Instance.SendAPIRequestWithResponse(request,
                    delegate(JSONNode responseJSONNode)
                    {
                        pending--;
                    }, delegate(WWW www, APIError apiError)
                    {
                        Utility.Trace("Update team fail!!!!!");
                        teamUpdateFailed = true;
                        pending--;
                    }, null, 10f, true);
            }
            while (pending > 0)
                yield return null;
            Utility.hideHalfLoadingIndicator();
        }
    }

    /// <summary>
    /// Fills exploreTeam with the best pets for the quest: pets whose star ID is not -1 and that
    /// are not already exploring are sorted by SortPetList and taken in order until the team holds
    /// petSize pets. The result is loaded into the team view in slot 7, the same battle team index
    /// Explore fills, and Visible(null) refreshes the buttons and success rate.
    /// </summary>
    public void AutoSetTeam()
    {
        List<PetSerializedData_v2> autoSetList = new List<PetSerializedData_v2>();

        foreach (PetSerializedData_v2 item in MainGameController.RunningGame.playerInfo.PetList.Values.ToList())
        {
            if (item.starData.ID != -1)
            {
                if (!item.IsExplorePet)
                    autoSetList.Add(item);
            }
        }
        autoSetList.Sort(new System.Comparison<PetSerializedData_v2>(SortPetList));

        exploreTeam.PetList = new List<PetSerializedData_v2>();
        foreach (PetSerializedData_v2 item in autoSetList)
        {
            exploreTeam.PetList.Add(item);
            if (exploreTeam.PetList.Count == _questData.questSetting.petSize)
                break;
        }

        StartCoroutine(teamController.CurrentTeamInfoContainer.importTeamInfo(7, exploreTeam, TeamArrangementPage.TeamPageMode.Explore));
        Visible(null);
        // Outside the tutorial an empty result shows a notice at once; during the ExploreIntro
        // step the same notice waits until the guide texts below finish.
        if (exploreTeam.PetList.Count == 0 && _currentTutorialStep != TutorialStepID.ExploreIntro)
        {
            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("explore_noPet"));
        }
        var pm = MainGameController.RunningGame.pageManager;
        // Continues the tutorial started in TurorialCheck: three guide texts in a row, then the
        // tutorial step is saved and the guide closes.
        if (_currentTutorialStep == TutorialStepID.ExploreIntro)
        {
            GuideDialog.ShowGuideText(Localization.Get("guide_msg_907.6"), GuideDialogPosition.Bottom, delegate()
            {
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_907.7"), GuideDialogPosition.Bottom, delegate()
                {
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_907.8"), GuideDialogPosition.Bottom, delegate()
                    {
                        TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.ExploreIntro);
                        GuideDialog.DismissGuideText();
                        if (exploreTeam.PetList.Count == 0)
                        {
                            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("explore_noPet"));
                        }
                    });
                });
            });
        }
    }

    /// <summary>
    /// Orders pets for AutoSetTeam; a negative result puts a first. The criterion value weighs 10
    /// and ability only 1, so ability breaks ties. Most criteria put higher values first, while
    /// MatchRarity puts the smallest rarity distance first. Under Clan, a matching a (1) with
    /// ability 50 against a non-matching b (0) with ability 80 gives abil 1 and returns -9, so a
    /// comes first.
    /// </summary>
    private int SortPetList(System.Object a, System.Object b)
    {
        ExploreQuestSetting setting = _questData.questSetting;
        PetSerializedData_v2 A = ((PetSerializedData_v2)a);
        PetSerializedData_v2 B = ((PetSerializedData_v2)b);
        int valueA = 0;
        int valueB = 0;
        switch (setting.criteriaType)
        {
            case ExploreQuestSetting.CriteriaType.Clan:
                valueA = ValueByClam(A);
                valueB = ValueByClam(B);
                break;
            case ExploreQuestSetting.CriteriaType.Property:
                valueA = ValueByProperty(A);
                valueB = ValueByProperty(B);
                break;
            case ExploreQuestSetting.CriteriaType.Quality:
                valueA = A.QualityData.Id;
                valueB = B.QualityData.Id;
                break;
            case ExploreQuestSetting.CriteriaType.MatchRarity:
                valueA = ValueByMatchRarity(A);
                valueB = ValueByMatchRarity(B);
                break;
            case ExploreQuestSetting.CriteriaType.TotalRarity:
                valueA = (int)A.rarity;
                valueB = (int)B.rarity;
                break;
        }
        int abil = 0;
        // abil is -1 when a has the higher ability, 1 when b does, and 0 when equal, so equal
        // criterion values put the higher ability first.
        if (A.ability != B.ability)
            abil = A.ability <= B.ability ? 1 : -1;
        if (setting.criteriaType == ExploreQuestSetting.CriteriaType.MatchRarity)
        {
            if (valueA > valueB)
                return 10 - abil;
            else if (valueA < valueB)
                return -10 - abil;
        }
        else
        {
            if (valueA > valueB)
                return -10 + abil;
            else if (valueA < valueB)
                return 10 + abil;
        }
        return abil;
    }

    /// <summary>
    /// Scores 1 when the pet's first clan matches the quest requirement, else 0; the pet needs at
    /// least one clan.
    /// </summary>
    private int ValueByClam(PetSerializedData_v2 petData)
    {
        ExploreQuestSetting setting = _questData.questSetting;
        int value = 0;
        PetClan clan = petData.ClanList[0];
        if (clan.ID == setting.requirement)
            value++;
        return value;
    }

    /// <summary>
    /// Scores 1 when the pet's first property matches the quest requirement, else 0; the pet needs
    /// at least one property.
    /// </summary>
    private int ValueByProperty(PetSerializedData_v2 petData)
    {
        ExploreQuestSetting setting = _questData.questSetting;
        int value = 0;
        CharacterProperty property = petData.PropertyList[0];
        if (property.ID == setting.requirement)
            value++;
        return value;
    }

    /// <summary>
    /// Distance between the pet's rarity and the required rarity; rarity 5 against requirement 3
    /// gives 2. Rarity is not capped here as it is in the success rate.
    /// </summary>
    private int ValueByMatchRarity(PetSerializedData_v2 petData)
    {
        ExploreQuestSetting setting = _questData.questSetting;
        return Mathf.Abs((int)petData.rarity - setting.requirement);
    }

    /// <summary>
    /// Adds up each pet's share by the quest criterion and shows the total clamped to 20..100.
    /// Under Clan with ratePerCorrect 30 and ratePerMiss 10, three pets with two matches give 30 +
    /// 30 + 10 = 70%. _questData must be set even when the team is null.
    /// </summary>
    public void SetSuccessPercentLabelText()
    {
        ExploreQuestSetting setting = _questData.questSetting;
        int value = 0;
        if (exploreTeam == null)
        {
            succesPercentLabel.text = Localization.Get("successPercent").Replace("@percent", "[FACC2E]0%[-]");
            return;
        }
        switch (setting.criteriaType)
        {
            case ExploreQuestSetting.CriteriaType.Clan:
                foreach (PetSerializedData_v2 item in exploreTeam.PetList)
                {
                    PetClan clam = item.ClanList[0];
                    if (clam.ID == setting.requirement)
                        value += setting.ratePerCorrect;
                    else
                        value += setting.ratePerMiss;
                }
                break;
            case ExploreQuestSetting.CriteriaType.Property:
                foreach (PetSerializedData_v2 item in exploreTeam.PetList)
                {
                    CharacterProperty property = item.PropertyList[0];
                    if (property.ID == setting.requirement)
                        value += setting.ratePerCorrect;
                    else
                        value += setting.ratePerMiss;
                }
                break;
            case ExploreQuestSetting.CriteriaType.Quality:
                foreach (PetSerializedData_v2 item in exploreTeam.PetList)
                {
                    value += setting.ratePerCorrect * item.QualityData.Id;
                }
                break;
            // Rarity is capped at 4. A miss by res adds ratePerMiss times (4 - res) when the
            // requirement is 4 or 1, else times (3 - res): a rarity-5 pet counts as 4, and against
            // requirement 2 that is res 2, adding ratePerMiss × 1.
            case ExploreQuestSetting.CriteriaType.MatchRarity:
                foreach (PetSerializedData_v2 item in exploreTeam.PetList)
                {
                    int r = (int)item.rarity;
                    if (r > 4)
                        r = 4;
                    int res = Mathf.Abs(setting.requirement - r);
                    if (res == 0)
                        value += setting.ratePerCorrect;
                    else
                    {
                        if (setting.requirement == 4 || setting.requirement == 1)
                            value += setting.ratePerMiss * (4 - res);
                        else
                            value += setting.ratePerMiss * (3 - res);
                    }
                }
                break;
            // Each pet adds ratePerCorrect times its rarity capped at 4.
            case ExploreQuestSetting.CriteriaType.TotalRarity:
                foreach (PetSerializedData_v2 item in exploreTeam.PetList)
                {
                    int r = (int)item.rarity;
                    if (r > 4)
                        r = 4;
                    value += setting.ratePerCorrect * r;
                }
                break;
        }
        // Values above 100 show as 100 and values below 20, including an empty team, show as 20.
        if (value > 100)
            value = 100;
        else if (value < 20)
            value = 20;
        succesPercentLabel.text = Localization.Get("successPercent").Replace("@percent", "[FACC2E]" + value + "%[-]");
    }

    /// <summary>
    /// Opens the explore battle popup under the controller container, 100 units toward the camera,
    /// with the current quest and this page's object.
    /// </summary>
    public void ShowExploreBattlePopup()
    {
        GameObject popUp = CommonMethod.ShowPopUpPage(exploreBattlePopupPrefab, false);
        popUp.transform.parent = MainSceneController.Instance._controllerContainer.transform;
        popUp.transform.localPosition = new Vector3(0, 0, -100.0f);
        popUp.transform.localScale = Vector3.one;
        popUp.GetComponent<ExploreBattlePopup>().SetData(_questData, gameObject);
    }

    /// <summary>
    /// Sends the chosen pets and gods to start the quest, unless the running quests have used up
    /// the explore team slots of the player's progression setting.
    /// </summary>
    public void Explore()
    {
        bool v = false;
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        Hashtable param = new Hashtable();
        param.Add("quest_id", _questData.quest_id);
        List<string> pet_serial_ids = new List<string>();
        foreach (PetSerializedData_v2 pet in exploreTeam.PetList)
        {
            if (pet != null)
            {
                pet_serial_ids.Add(pet.SerialId);
                v |= pet.IsTeamPet;
            }
        }
        param.Add("pet_serial_ids", pet_serial_ids);
        List<string> pet_god_serial_ids = new List<string>();

        foreach (GodSerializedData pet in exploreTeam.GodList)
        {
            if (pet != null)
            {
                pet_god_serial_ids.Add(pet.pet_id);
                if (v == false)
                {
                    foreach (PlayerBattleTeam i in MainGameController.RunningGame.playerInfo.battleTeams)
                    {
                        if (i.GodList != null)
                            foreach (GodSerializedData j in i.GodList)
                            {
                                if (pet.pet_id == j.pet_id)
                                {
                                    v = true;
                                    break;
                                }
                            }
                    }
                }
            }
        }
        param.Add("pet_god_serial_ids", pet_god_serial_ids);
        int inTeamNum = 0;
        ProgressionSetting currentMaxProgressionSetting = MainGameController.RunningGame.playerInfo.GetCurrentProgressionSetting();
        var questList = MainGameController.RunningGame.dict_PlayerExploreQuest.Values.ToList();

        // Counts quests with a setting that are in any status but NoExplore; that count is checked
        // against the allowed number of explore teams.
        foreach (ExploreQuestData questData in questList)
        {
            if (questData.questSetting != null && questData.status != (int)ExploreQuestCell.Status.NoExplore)
                inTeamNum++;
        }
        if (inTeamNum >= currentMaxProgressionSetting.exploreTeam)
        {
            // At or above the last progression level only a notice is shown; below it the dialog
            // offers the VIP screen.
            if (MainGameController.RunningGame.playerInfo.progressionLevel >= ServerSettingManager.Instance.dict_ProgressionSetting.Count)
            {
                Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get("outOfExploreTeam_VIPMax"));
            }
            else
            {
                Utility.ShowConfirmVIPDialog(Localization.Get("notice"), Localization.Get("outOfExploreTeam"), delegate()
                {
                    NavBar.Instance.navTopBar.OnVIPButtonClick();
                });
            }
        }
        else
        {
            System.Action action = delegate()
            {
                APIRequest request = new APIRequest(APIPath.StartExploreQuest, NetworkHandler.HTTP_METHOD_POST, param);
                Utility.showLoadingIndicator(false);
                APIRequester.Instance.SendAPIRequestWithResponse(request,
                    delegate(JSONNode responseJSONNode)
                    {
                        if (responseJSONNode["quest_data"] != null)
                        {
                            ExploreQuestData newQuestData = new ExploreQuestData(responseJSONNode["quest_data"]);
                            // battleTeams is padded to 8 entries so index 7 exists; the exploring
                            // pets and gods are added there once each, which is where
                            // GiveUpConfirm later removes them.
                            while (MainGameController.RunningGame.playerInfo.battleTeams.Count < 8)
                            {
                                MainGameController.RunningGame.playerInfo.battleTeams.Add(new PlayerBattleTeam());
                            }
                            var tPet = MainGameController.RunningGame.playerInfo.battleTeams[7];
                            foreach (var pet in exploreTeam.PetList)
                            {
                                if (!tPet.PetList.Contains(pet))
                                {
                                    tPet.PetList.Add(pet);
                                }
                            }
                            foreach (var pet in exploreTeam.GodList)
                            {
                                if (!tPet.GodList.Contains(pet))
                                {
                                    tPet.GodList.Add(pet);
                                }
                            }
                            // The quest entry is replaced only if the dictionary already holds its
                            // id; then notifications are rescheduled, the auto-set button hidden
                            // and the page closed.
                            if (MainGameController.RunningGame.dict_PlayerExploreQuest.ContainsKey(newQuestData.quest_id))
                                MainGameController.RunningGame.dict_PlayerExploreQuest[newQuestData.quest_id] = newQuestData;
                            NM.ScheduleExplore();
                            NavTitleBar titleBar = NavBar.Instance.navTitleBar;
                            titleBar.rightBtn.button.gameObject.SetActive(false);
                            MainGameController.RunningGame.pageManager.OnBackButtonTapped();
                        }
                        Utility.hideHalfLoadingIndicator();
                    }, delegate(WWW www, APIError apiError)
                    {
                        Utility.hideHalfLoadingIndicator();
                    }
                    );
            };
            action();
        }
    }

    /// <summary>
    /// Cancels the quest on the server. On success the team icons become draggable where they hold
    /// a pet and can show details again, and the quest's pets and gods are taken out of
    /// battleTeams[7], with each pet's team data cleared.
    /// </summary>
    public void GiveUpConfirm()
    {
        Hashtable param = new Hashtable();
        param.Add("quest_id", _questData.quest_id);
        APIRequest request = new APIRequest(APIPath.CancelExploreQuest, NetworkHandler.HTTP_METHOD_POST, param);
        Utility.showLoadingIndicator(false);
        APIRequester.Instance.SendAPIRequestWithResponse(request,
            delegate(JSONNode responseJSONNode)
            {
                if (responseJSONNode["quest_data"] != null)
                {
                    ExploreQuestData newQuestData = new ExploreQuestData(responseJSONNode["quest_data"]);
                    PlayerData playerData = MainGameController.RunningGame.playerInfo;
                    PlayerBattleTeam tPet = MainGameController.RunningGame.playerInfo.battleTeams[7];
                    foreach (TeamPetIconController i in teamController.CurrentTeamInfoContainer.PetIconList)
                    {
                        var a = i.GetComponent<TeamDragDropItem>();
                        a.enabled = (i.PetData != null);
                        i.blockShowDetail = false;
                    }
                    foreach (var i in teamController.CurrentTeamInfoContainer.GodBannerList)
                    {
                        i.blockShowDetail = false;
                    }
                    // The pet and god id lists come from the stored quest entry before it is
                    // overwritten below; the dictionary indexer throws if the id is missing.
                    foreach (var id in MainGameController.RunningGame.dict_PlayerExploreQuest[newQuestData.quest_id].pet_id_list)
                    {
                        if (playerData.PetList.ContainsKey(id))
                        {
                            if (tPet.PetList.Contains(playerData.PetList[id]))
                            {
                                tPet.PetList.Remove(playerData.PetList[id]);
                            }
                            playerData.PetList[id].TeamData = null;
                        }
                    }
                    foreach (var id in MainGameController.RunningGame.dict_PlayerExploreQuest[newQuestData.quest_id].pet_god_id_list)
                    {
                        if (playerData.GodPetList.ContainsKey(id))
                        {
                            if (tPet.GodList.Contains(playerData.GodPetList[id]))
                            {
                                tPet.GodList.Remove(playerData.GodPetList[id]);
                            }
                        }
                    }
                    if (MainGameController.RunningGame.dict_PlayerExploreQuest.ContainsKey(newQuestData.quest_id))
                        MainGameController.RunningGame.dict_PlayerExploreQuest[newQuestData.quest_id] = newQuestData;
                    NM.ScheduleExplore();
                    NavTitleBar titleBar = NavBar.Instance.navTitleBar;
                    titleBar.rightBtn.button.gameObject.SetActive(true);
                    // isGiveUp keeps the current exploreTeam, so the same team stays shown, now
                    // editable, instead of being rebuilt from the new quest data.
                    Visible(newQuestData, true, true);
                }
                Utility.hideHalfLoadingIndicator();
            }, delegate(WWW www, APIError apiError)
            {
                Utility.hideHalfLoadingIndicator();
            });

    }

    public void GiveUp()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get("giveUpExploreMsg"), GiveUpConfirm);
    }

    /// <summary>
    /// Sets the quest cell's boost callback to refresh this page with the returned quest, replacing
    /// any earlier callback, and boosts only while the quest is exploring.
    /// </summary>
    public void Boost()
    {
        exploreQuestCell.boostCallBack = delegate(ExploreQuestData newQuestData) 
        {
            Visible(newQuestData);
            };
        if (exploreQuestCell.status == ExploreQuestCell.Status.Exploring)
            exploreQuestCell.Boost();
    }

    /// <summary>
    /// Collecting is allowed only for ended or finished quests.
    /// </summary>
    public void GetResult()
    {
        if (exploreQuestCell.status == ExploreQuestCell.Status.ExploreEnd || exploreQuestCell.status == ExploreQuestCell.Status.Finsih)
            exploreQuestCell.OnClick2();
    }

    public override bool canCloseThisPage()
    {
        return true;
    }

    /// <summary>
    /// Stores the current tutorial step for AutoSetTeam; during ExploreIntro it shows two guide
    /// texts and then forcibly points at the auto-set title button, whose handler continues the
    /// tutorial.
    /// </summary>
    protected void TurorialCheck()
    {
        PagesManager pm = MainGameController.RunningGame.pageManager;
        _currentTutorialStep = TutorialManager.CurrentTutorial.CurrentTutorialStep();
        if (_currentTutorialStep == TutorialStepID.ExploreIntro)
        {
            GuideDialog.ShowGuideText(Localization.Get("guide_msg_907.4"), GuideDialogPosition.Bottom, delegate()
            {
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_907.5"), GuideDialogPosition.Bottom, delegate()
                {
                    GuideDialog.DismissGuideText();
                    pm.TutorialControl.ShowFingerOnTarget(NavBar.Instance.navTitleBar.rightBtn.button.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
                });
            });
        }
    }
}
