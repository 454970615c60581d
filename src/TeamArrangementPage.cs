/*
 * Runs the team-arrangement page, where the player picks or edits a battle team before story, PVP,
 * PVP-tower or teammate battles. Each push reuses one editor instance: PushPage resets it and sets
 * its mode, and setupMode and loading choose the starting team for that mode and import it into
 * teamController. After each team change, onChangeTeam receives new combat stats, sets the battle
 * button's state and label, and animates the stat labels toward the new values. On leaving, teams
 * whose slots were swapped are posted to the server. GoBattle saves the current team and starts
 * the battle, and the rules it checks first depend on mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameEngine_Pet;

public class TeamArrangementPage : PageControllerBase
{
    /// <summary>
    /// Hook that the page's caller can set. In GoBattle's two battle modes, a true return means the
    /// caller has handled the confirm and the page starts nothing. willDisappear also calls it, but
    /// ignores the result.
    /// </summary>
    public delegate bool ShouldOverrideConfirmActionDelegate(int selectedTeamId);
    public ShouldOverrideConfirmActionDelegate ShouldOverrideConfirmAction;

    public TeamSelectionController teamController;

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

	public TeamPropertyIcon propertyIconPrefab;
	public UIGrid teamPropertyGrid;

	public TeamPropertyIcon lb_property_speed;
	
	public enum TeamPageMode
	{
		UnSet = 0,
		TeamEditor = 1,
		BattleWithTeamate = 2,
		PVP_attack = 3,
		PVP_deff = 4,
		BattleWithoutTeamate = 5,
		Explore = 6,
        PVP_Tower = 7,
        DeathMatch = 8,
    };

    /// <summary>
    /// Values the labels show right now. caculateDisplayPower moves these toward currentCombat, so
    /// a team change counts up or down rather than jumping.
    /// </summary>
    protected TeamCombatPower displayCombat;
    /// <summary>
    /// Target stats of the selected team. onChangeTeam and the page-move-in step in Update set it.
    /// </summary>
    protected TeamCombatPower currentCombat;
    protected const float textAnimateDuration = 0.25f;
    /// <summary>
    /// Handle of the running label animation. It is null when no animation runs, so
    /// AnimateCombatPower only stops a live coroutine.
    /// </summary>
    private Coroutine textAnimate;

    /// <summary>
    /// Mode that drives titles, default team choice, swap permission and GoBattle branching. It can
    /// be changed while the page is pushed, and WillBeBack restores it from modeOrigin.
    /// </summary>
    public TeamArrangementPage.TeamPageMode mode = TeamArrangementPage.TeamPageMode.BattleWithTeamate;
	
	/// <summary>
	/// While true, Update waits for the page transition to finish before it fills the team and
	/// animates the stats. While it is set, onChangeTeam skips animating so the values are not
	/// animated twice.
	/// </summary>
	public bool waitPageMoveIn = true;
	
	
	/// <summary>
	/// Index of the next pet icon TutorialCheck points at during the team-up steps. It starts at 1
	/// and stops advancing at 3.
	/// </summary>
	private int tutorialPetIdx = 1;
	public UILabel title_battlePower;
	public UISprite btn_battle;
	[SerializeField]
	protected UILabel lb_battle;
	/// <summary>
	/// Re-entry guard for btnBattleClicked. It stays true for the whole GoBattle coroutine so a
	/// second tap cannot start a second battle.
	/// </summary>
	public bool isGoingBattle;
	
	/// <summary>
	/// Serial id of the teammate leader used in the last load, or empty when the mode has no
	/// teammate.
	/// </summary>
	public string loadedLeader = string.Empty;

    /// <summary>
    /// Set in loading when the PVP tower team lost pets or its god. didAppear then shows a one-time
    /// alert and clears it.
    /// </summary>
    public bool pvpTowerTeamRemoveUnit;

    /// <summary>
    /// Mode given at push time. WillBeBack copies it back into mode when the page returns from a
    /// deeper page.
    /// </summary>
    public TeamArrangementPage.TeamPageMode modeOrigin = TeamPageMode.BattleWithoutTeamate;

    public UIPanel bgPanel;
    public UIWidget Container;

    public TeamArrangementPage.TeamPageMode loadedMode;
    /// <summary>
    /// Starting team index for importTeamData. Modes not listed in a switch keep whatever value an
    /// earlier call left here.
    /// </summary>
    private int defaultTeamID;
    /// <summary>
    /// Whether the battle button is shown. setupMode records it so WillBeBack and didDisappear can
    /// pass it back to Visible.
    /// </summary>
    public bool isToBattle;

    public UILabel ConfirmBtnLabel
    {
        get
        {
            return lb_battle;
        }
    }

    private bool _petGodTutorialChecked = false;
    /// <summary>
    /// Set by UpdateTeam when any team post fails. GoBattle reads it after the yield so a failed
    /// save stops the battle start.
    /// </summary>
    private bool teamUpdateFailed = false;
    /// <summary>
    /// Static, so it holds across pushes of the page. It stops the PVP-tower removal alert from
    /// repeating until a tower battle actually starts.
    /// </summary>
    private static bool noShowRemovePetPopup = false;

    public override void pageSignature()
    {
        signature = PageSignature.TeamArrangementPage;
    }

    /// <summary>
    /// Showing the page re-applies the mode settings and tutorial hooks. Hiding it moves the page
    /// back under the main controller container so it is out of the navigation hierarchy.
    /// </summary>
    public void Visible(bool show = true, bool battle = false)
    {
        Container.gameObject.SetActive(show);

        if (show)
        {
            setupMode(mode, battle);
            turorialCheck();
        }
        else
        {
            this.transform.parent = MainSceneController.Instance._controllerContainer.transform;
        }
    }

    /// <summary>
    /// Reuses the one editor from MainSceneController rather than creating a page. It therefore
    /// clears ShouldOverrideConfirmAction, so a hook left by an earlier caller does not fire for
    /// this one. It also re-arms waitPageMoveIn, so stats load after the push transition.
    /// </summary>
    internal static TeamArrangementPage PushPage(TeamArrangementPage.TeamPageMode mode, bool battle = false)
    {
        MainSceneController mainSceneController = MainSceneController.Instance;

        TeamArrangementPage editor = mainSceneController.GetTeamEditor().GetComponent<TeamArrangementPage>();
        editor.enabled = true;

        editor.StartupUIMode = NavBar.NavBarMode._0Normal;
        editor.ShouldOverrideConfirmAction = null;
        editor.waitPageMoveIn = true;
        editor.modeOrigin = mode;
        editor.mode = mode;
        editor.Visible(true, battle);
        editor.teamController.onScreen = true;
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(editor);

        return editor;
        
    }

    public override void Start()
    {
        base.Start();
        lb_battle.text = Localization.Get("team_no_member");

		this.resizeContentPanel(new RectOffset(),PageControllerBase.contentFitType.full);
        // From here on, every team change made in the controller reaches onChangeTeam, which
        // refreshes the button and the stats.
        teamController.onTeamChanged = this.onChangeTeam;

        this.startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
        this.startupUIMode = NavBar.NavBarMode._0Normal;

        if (this.title_battlePower != null)
        {
            this.title_battlePower.text = Localization.Get("combatPower");
        }
    }

    /// <summary>
    /// The page transition is treated as finished once the page manager's touch blocker is
    /// inactive. Only then does the team controller appear and the stats animate. Clearing
    /// waitPageMoveIn makes this run once per show.
    /// </summary>
    public override void Update()
    {
        base.Update();
        //  wait pagemove is end, then do some action
        if (this.waitPageMoveIn && this.Container.gameObject.activeInHierarchy)
        {
            PagesManager pageManager = MainGameController.RunningGame.pageManager;
            if (pageManager != null && !pageManager._touchBlocker.activeInHierarchy)
            {
                teamController.didAppear();
                currentCombat = teamController.CurrentTeamInfoContainer.calculateTeamCombat();
                AnimateCombatPower();
                this.waitPageMoveIn = false;
            }
        }

        //  guild boss button disable until coop boss socket connected
        if (GameEngine_Battle.BattleManager.GetCurrentBattle() != null && GameEngine_Battle.BattleManager.GetCurrentBattle().SType == GameEngine_Battle.StageType.GuildBoss)
        {
            // In guild-boss battles, the battle button is kept disabled for as long as there is no
            // CoopBossSocket instance. It is checked every frame, so it enables as soon as one
            // exists.
            this.btn_battle.GetComponent<UIButton>().isEnabled = CoopBossSocket.Instance != null;
        }
    }

    public override void TitleBarBeforeIn()
    {
        base.TitleBarBeforeIn();
        NavTitleBar t = NavBar.Instance.navTitleBar;
        t.leftBtn.button.gameObject.SetActive(false);
        t.sortBtn.button.gameObject.SetActive(false);
        NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode.RightBtn, null, Localization.Get("autoSetTeam"), true);
        // The title bar is shared between pages, so old listeners are removed first. Without this,
        // each appearance would add another AutoSetTeam handler to the right button.
        t.rightBtn.onClick.RemoveAllListeners();
        t.rightBtn.onClick.AddListener(AutoSetTeam);
        t.rightBtn.shouldShow = true;
    }

    /// <summary>
    /// Coming back from a deeper page restores the original mode and re-shows the page. It then
    /// reloads the current team from player data, because team data may have changed while the page
    /// was covered.
    /// </summary>
    public override void WillBeBack()
    {
        base.WillBeBack();
        this.mode = modeOrigin;
        this.Visible(true, this.isToBattle);
        this.waitPageMoveIn = true;

        StartCoroutine(this.BackToSetTeam());
        NavBar.Instance.navTitleBar.sortBtn.button.gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits for outstanding API calls, then reimports the selected team so the view matches stored
    /// data. The source is PVPTowerManager's team in PVP_Tower mode and player.battleTeams
    /// otherwise. It finishes by passing fresh combat stats to onChangeTeam.
    /// </summary>
    public IEnumerator BackToSetTeam()
    {
        
        //  set the team panel layout as normal team setting as the editor is not on stack
        PlayerData player = MainGameController.RunningGame.playerInfo;

        yield return this.StartCoroutine(APIRequester.WaitAPIFinish());

        int currentSelectedTeamIndex = teamController.CurrentTeamInfoContainer.teamID;

        PlayerBattleTeam battleTeam = this.mode == TeamPageMode.PVP_Tower ? PVPTowerManager.instance.playerTeam : player.battleTeams[currentSelectedTeamIndex];

        yield return StartCoroutine(teamController.CurrentTeamInfoContainer.importTeamInfo(currentSelectedTeamIndex, battleTeam, this.mode, player.selectedTeamateData));

        onChangeTeam(teamController.CurrentTeamInfoContainer.calculateTeamCombat());
        
    }

    /// <summary>
    /// Undoes the +10 render-order shift from didAppear, hides the container and clears the pet
    /// restriction shown on the nav bar.
    /// </summary>
    public override void didDisappear()
    {
        base.didDisappear();
        Utility.AddRenderOrder(gameObject, -10, true);
        Visible(false, isToBattle);
        NavBar.Instance.RemovePetRestriction();
    }

    /// <summary>
    /// Advances the guide for the current tutorial step. In TeamUp and TeamEdit, each call points
    /// the finger at the next pet icon: index 1, then 2, and after that nothing further.
    /// </summary>
    public void TutorialCheck()
    {
        PagesManager pagesManager = MainGameController.RunningGame.pageManager;
        TutorialStepID currentStep = TutorialManager.CurrentTutorial.CurrentTutorialStep();
        switch (currentStep)
        {
            case TutorialStepID.PreStageBattle1:        //  first battle

                GuideDialog.ShowGuideText(Localization.Get("tutorial_16"),
                    GuideDialogPosition.Top,
                    () =>
                    {
                        GuideDialog.DismissGuideText();
                        pagesManager.TutorialControl.ShowFingerOnTarget(btn_battle.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
                        // The index is reset so a later team-up step starts again from the second
                        // icon.
                        tutorialPetIdx = 1;
                    });
                break;

            case TutorialStepID.TeamUp:                 //  team up
            case TutorialStepID.TeamEdit:
                if (tutorialPetIdx < 3)
                {
                    pagesManager.TutorialControl.ShowFingerOnTarget(teamController.CurrentTeamInfoContainer.PetIconList[tutorialPetIdx].GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
                    tutorialPetIdx++;
                }
                break;

            case TutorialStepID.CompanionAnimationUnlocked:

                pagesManager.TutorialControl.ShowFingerOnTarget(btn_battle.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
                break;
        }
    }

    /// <summary>
    /// Locks swapping, then posts every swapped team without waiting for the replies, since the
    /// page is already leaving. Failures are only traced.
    /// </summary>
    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        //  clear teamData change flag
        this.teamController.willDisappear();
        this.teamController.tempDisableSwap = true;

        base.willDisappear((bool)nextPage, null);

        if (teamController.IsSwaped)
        {
            Utility.showLoadingIndicator(false);

            PlayerData player = MainGameController.RunningGame.playerInfo;

            int swapedCount = 0;

            foreach (var team in teamController.swapedTeamList)
            {
                Hashtable parameters = new Hashtable();
                // The team index goes to the server plus one, so list index 0 is sent as team_id
                // 1.
                parameters.Add("team_id", team + 1);

                List<string> petIdList = new List<string>();
                foreach (PetSerializedData_v2 pet in player.battleTeams[team].PetList)
                {
                    // Empty slots are skipped, so only real pets go to the server.
                    if (pet != null)
                    {
                        petIdList.Add(pet.SerialId);
                    }
                }
                parameters.Add("pet_team", petIdList);

				APIRequest apiRequest = new APIRequest(APIPath.UpdateTeam, NetworkHandler.HTTP_METHOD_POST, parameters);
				APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, (responseJSONNode) => {

                    if (this.mode == TeamPageMode.PVP_deff)
                    {
                        UserActivityStream.Instance.ViewPage("PVP_DefChange");
                    }

                    //  send user activity
                    if (this.mode == TeamPageMode.PVP_attack || this.mode == TeamPageMode.PVP_deff)
                    {
                        UserActivityStream.Instance.AreanaUpdate(
                            player.PVPAttackTeam().PetList.Select(x => x.pet_id).ToList(),
                            player.PVPDefTeam().PetList.Select(x => x.pet_id).ToList(),
                            (int)player.PvPInfo.ELOScore,
                            player.HonorCrystalAmout,
                            player.PvPInfo.PVPRanking
                            );

                    }   

                    Utility.hideHalfLoadingIndicator();
				}, 
				(www, apiError) => {
                    Utility.Trace("Update team fail!!!!!");
					Utility.hideHalfLoadingIndicator();
				});
				
				swapedCount++;			
			}
        }

        // In BattleWithoutTeamate with a hook set, leaving the page also counts as choosing the
        // current team. The team is stored locally as both the selected and the normal team, and
        // then the hook is called.
        if (this.mode == TeamPageMode.BattleWithoutTeamate && ShouldOverrideConfirmAction != null)
        {
            PlayerData player = MainGameController.RunningGame.playerInfo;
            player.SelectedTeamIndex = teamController.CurrentTeamID;
            player.localSetting.NormalTeamID = teamController.CurrentTeamID;
            ShouldOverrideConfirmAction(this.teamController.CurrentTeamID);
        }
    }

    public override void didAppear()
    {
        base.didAppear();
        // Lifts the page's render order above the panels beneath it. bgPanel is reset to a fixed
        // order 9 so it sits directly below the page content.
        Utility.AddRenderOrder(gameObject, 10 - GetComponent<UIPanel>().depth);
        Utility.ResetRenderOrder(bgPanel.gameObject, 9, true);
        NavBar.Instance.ShowChatButton(true, true);

        // add pet restriction on navbar feedback
        GameEngine_Battle.BattleObject currentChallengingBattle = GameEngine_Battle.BattleManager.GetCurrentBattle();
        if (currentChallengingBattle != null)
        {
            // Pet restrictions are only shown on the nav bar in the two story-style battle modes.
            // PVP and editor modes ignore the current battle's restrictions here.
            if (mode == TeamPageMode.BattleWithTeamate || mode == TeamPageMode.BattleWithoutTeamate)
            {
                NavBar.Instance.AddPetRestriction(currentChallengingBattle.getPetRestrictions());
            }
        }

        // The alert shows once, then both flags change. The instance flag is cleared, and the
        // static flag blocks repeats until GoBattle resets it after a tower battle starts.
        if (pvpTowerTeamRemoveUnit && !noShowRemovePetPopup)
        {
            PopupAlert.ShowAlertMessage(Localization.Get("removeActionPointZeroPet"), 2.0f, "FF2B00FF", 10002);
            pvpTowerTeamRemoveUnit = false;
            noShowRemovePetPopup = true;
        }

        TutorialCheck();
    }
	
	/// <summary>
	/// Any running animation is stopped first so two coroutines never write displayCombat at once.
	/// A coroutine cannot be started on an inactive object, so an inactive page only keeps the new
	/// target values.
	/// </summary>
	private void AnimateCombatPower()
	{
		if (textAnimate != null)
			StopCoroutine(textAnimate);
		
		if(gameObject.activeSelf)
        	textAnimate = StartCoroutine(caculateDisplayPower());
	}

    /// <summary>
    /// Interpolates each displayed stat from where it stands toward currentCombat over
    /// textAnimateDuration. For example, going from 100 to 200 with 0.125 s gone gives t = 0.5, so
    /// the label shows 150. Values are re-read each frame, so an interrupted animation resumes from
    /// the partly animated numbers.
    /// </summary>
    private IEnumerator caculateDisplayPower()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        float startTime = Time.time;
        float timeInAnim = 0;
        float t = 0;
        // Start values are copied once, so the lerp runs from a fixed origin rather than from the
        // value written last frame.
        float[] startValue = new float[]
		{
			displayCombat.Property1,
			displayCombat.Property2,
			displayCombat.Property3,
			displayCombat.Property4,
			displayCombat.Property5,
			displayCombat.HP,
			displayCombat.RHP,
			displayCombat.Speed,
			displayCombat.BattlePower,
		};

        while (timeInAnim < textAnimateDuration)
        {
            timeInAnim = Time.time - startTime;
            t = Mathf.Clamp01(Mathf.InverseLerp(0, textAnimateDuration, timeInAnim));

            displayCombat.Property1 = Mathf.Lerp(startValue[0], currentCombat.Property1, t);
            displayCombat.Property2 = Mathf.Lerp(startValue[1], currentCombat.Property2, t);
            displayCombat.Property3 = Mathf.Lerp(startValue[2], currentCombat.Property3, t);
            displayCombat.Property4 = Mathf.Lerp(startValue[3], currentCombat.Property4, t);
            displayCombat.Property5 = Mathf.Lerp(startValue[4], currentCombat.Property5, t);
            displayCombat.HP = Mathf.Lerp(startValue[5], currentCombat.HP, t);
            displayCombat.RHP = Mathf.Lerp(startValue[6], currentCombat.RHP, t);
            displayCombat.Speed = Mathf.Lerp(startValue[7], currentCombat.Speed, t);
            displayCombat.BattlePower = Mathf.Lerp(startValue[8], currentCombat.BattlePower, t);

			updateCombatPower();

            yield return wait;
        }

        // Sets the target values exactly at the end and clears the handle, so the next
        // AnimateCombatPower call finds nothing to stop.
        displayCombat.Property1 = currentCombat.Property1;
        displayCombat.Property2 = currentCombat.Property2;
        displayCombat.Property3 = currentCombat.Property3;
        displayCombat.Property4 = currentCombat.Property4;
        displayCombat.Property5 = currentCombat.Property5;
        displayCombat.HP = currentCombat.HP;
        displayCombat.RHP = currentCombat.RHP;
        displayCombat.Speed = currentCombat.Speed;
        displayCombat.BattlePower = currentCombat.BattlePower;

        updateCombatPower();

        textAnimate = null;
    }

    private void ShowTeamSpeedIcon(bool enable, int amount = 0)
    {
    }

	/// <summary>
	/// Loads the page for the current mode, starting with the stats at zero so the first animation
	/// counts up from 0. It then picks the starting team index for the mode and imports the teams
	/// into the controller.
	/// </summary>
	protected override IEnumerator loading()
    {
        NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._0HiddenAllFunButton, null, string.Empty, true);
        
        displayCombat = TeamCombatPower.Zero;
        updateCombatPower();

        PlayerData player = MainGameController.RunningGame.playerInfo;

        List<PlayerBattleTeam> teams = MainGameController.RunningGame.playerInfo.battleTeams;
        ShowTeamSpeedIcon(false, 0);
        
        if (player != null)
        {
			switch (mode)
			{
			case TeamArrangementPage.TeamPageMode.TeamEditor:
			case TeamArrangementPage.TeamPageMode.BattleWithTeamate:
				defaultTeamID = MainGameController.RunningGame.playerInfo.SelectedTeamIndex;
				break;
			case TeamArrangementPage.TeamPageMode.PVP_attack:
				// PVP attack, defence and explore use fixed team indexes here instead of the
				// player's selected team.
				defaultTeamID = 5;
				ShowTeamSpeedIcon(true, 0);
                break;
            case TeamArrangementPage.TeamPageMode.PVP_deff:
                defaultTeamID = 6;
				ShowTeamSpeedIcon(true, 0);
				break;
			case TeamArrangementPage.TeamPageMode.BattleWithoutTeamate:
				defaultTeamID = MainGameController.RunningGame.playerInfo.SelectedTeamIndex;
				break;
			case TeamArrangementPage.TeamPageMode.Explore:
				defaultTeamID = 7;
				break;
			case TeamArrangementPage.TeamPageMode.PVP_Tower:
				defaultTeamID = 0;
				// PVP tower edits only the tower's own team, so the team list holds that single
				// team and index 0 selects it.
				teams = new List<PlayerBattleTeam>();

                // Pets that may no longer join are collected first and removed in a second loop,
                // because removing from PetList while indexing it would skip entries.
                List<PetSerializedData_v2> removedPets = new List<PetSerializedData_v2>();

                for (int i = 0; i < PVPTowerManager.instance.playerTeam.PetList.Count; i++)
                {
                    var pet = PVPTowerManager.instance.playerTeam.PetList[i];
                    if (!PVPTowerManager.instance.PetCanJoinTeam(pet.SerialId))
                    {
                        removedPets.Add(pet);
                    }
                }

                // Only the first god slot is checked. A god that may not join is dropped, and the
                // page is flagged so didAppear can tell the player.
                if (PVPTowerManager.instance.playerTeam.GodList.Count > 0 && !PVPTowerManager.instance.GodCanJoinTeam(PVPTowerManager.instance.playerTeam.GodList[0].pet_id))
                {
                    PVPTowerManager.instance.playerTeam.GodList.RemoveAt(0);
                    pvpTowerTeamRemoveUnit = true;
                }

                pvpTowerTeamRemoveUnit = pvpTowerTeamRemoveUnit || removedPets.Count > 0;

                for (int i = 0; i < removedPets.Count; i++)
                {
                    PVPTowerManager.instance.playerTeam.PetList.Remove(removedPets[i]);
                }

				teams.Add(PVPTowerManager.instance.playerTeam);
				break;
			}

            // A teammate is only included in BattleWithTeamate. In every other mode the leader id
            // is empty and no teammate data is imported.
            TeamateData selectedTeamate = (mode == TeamPageMode.BattleWithTeamate) ? player.selectedTeamateData : null;
			loadedMode = mode;
            loadedLeader = (selectedTeamate == null) ? string.Empty : selectedTeamate.LeaderPetData.SerialId;
				
			
            teamController.first = true;
			yield return StartCoroutine(teamController.importTeamData(teams, defaultTeamID, mode, mode == TeamArrangementPage.TeamPageMode.BattleWithTeamate ? player.selectedTeamateData : null));
            // In the StoryBattle6 step the finger points at the battle button and dragging is
            // turned off, so the player can only confirm the team.
            if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.StoryBattle6)
            {
                PagesManager pagesManager = MainGameController.RunningGame.pageManager;
                pagesManager.TutorialControl.ShowFingerOnTarget(btn_battle.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
                if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.DifficultModeIntro)
                {
                    TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.DifficultModeIntro, true.ToString());
                }
                teamController.setCanDrap(false);
            }
        }

    }
	
	/// <summary>
	/// Sets the page title and starting team for the given mode, records whether the battle button
	/// shows, and allows swapping except in PVP attack, PVP defence and PVP tower.
	/// </summary>
	public void setupMode(TeamArrangementPage.TeamPageMode mode, bool battle = false)
    {
        PlayerData player = MainGameController.RunningGame.playerInfo;
        if (player != null)
        {
            switch (mode)
            {
                case TeamArrangementPage.TeamPageMode.BattleWithoutTeamate:
                    this.title = Localization.Get("selectTeam");
                    defaultTeamID = player.SelectedTeamIndex;
                    break;
                case TeamArrangementPage.TeamPageMode.BattleWithTeamate:
                    this.title = Localization.Get("selectTeam");
                    defaultTeamID = player.SelectedTeamIndex;
                    break;
                case TeamArrangementPage.TeamPageMode.TeamEditor:
                    this.title = Localization.Get("editTeam");
                    defaultTeamID = player.SelectedTeamIndex;
                    break;
                case TeamArrangementPage.TeamPageMode.PVP_attack:
                    this.title = Localization.Get("editAttackTeam");
                    defaultTeamID = player.localSetting.PVP_ATK_TeamID;
                    break;
                case TeamArrangementPage.TeamPageMode.PVP_deff:
                    this.title = Localization.Get("editDefTeam");
                    defaultTeamID = player.localSetting.PVP_DEF_TeamID;
                    break;
                case TeamArrangementPage.TeamPageMode.PVP_Tower:
                    this.title = Localization.Get("editTeam");
                    defaultTeamID = 0;
                    break;
            }
            this.isToBattle = battle;
            btn_battle.gameObject.SetActive(battle);
            this.teamController.couldSwap = mode != TeamPageMode.PVP_deff && mode != TeamPageMode.PVP_attack && mode != TeamPageMode.PVP_Tower;

			// The last term makes this condition true for every mode except PVP_Tower. For all
			// other modes, the player's current battle mode therefore decides defaultTeamID,
			// replacing the value from the switch above.
			if (mode == TeamArrangementPage.TeamPageMode.BattleWithoutTeamate ||
			    mode == TeamArrangementPage.TeamPageMode.BattleWithTeamate ||
			    mode == TeamArrangementPage.TeamPageMode.PVP_attack ||
			    mode != TeamArrangementPage.TeamPageMode.PVP_Tower)
			{
				switch (player.currentBattleMode)
				{
				case PlayerData.PlayerBattleMode.Story:
				case PlayerData.PlayerBattleMode.FreeMisson:
					defaultTeamID = player.localSetting.NormalTeamID;
					break;
				case PlayerData.PlayerBattleMode.PVP_ATK:
					defaultTeamID = player.localSetting.PVP_ATK_TeamID;
					break;
				case PlayerData.PlayerBattleMode.PVP_DEF:
					defaultTeamID = player.localSetting.PVP_DEF_TeamID;
					break;
				case PlayerData.PlayerBattleMode.SevenDayMisson:
					defaultTeamID = player.localSetting.SevenDayTeamID;
					break;
				case PlayerData.PlayerBattleMode.PVP_TOWER:
					defaultTeamID = 0;
					break;
				}
			}
        }
        // The mode is stored even when there is no player data, so later calls still see the
        // requested mode.
        this.mode = mode;
    }

	/// <summary>
	/// Writes displayCombat to the labels. Null combat objects are replaced with zeros first, so
	/// this can run before any team has loaded.
	/// </summary>
	public void updateCombatPower()
    {
		if (displayCombat == null)
            displayCombat = TeamCombatPower.Zero;
		if (currentCombat == null)
			currentCombat = TeamCombatPower.Zero;

        // The five properties round down, while HP, RHP and speed round up. An HP of 99.2
        // therefore shows 100, and a property of 99.8 shows 99.
        lb_property1.text = Mathf.FloorToInt(displayCombat.Property1).ToString();
        lb_property2.text = Mathf.FloorToInt(displayCombat.Property2).ToString();
        lb_property3.text = Mathf.FloorToInt(displayCombat.Property3).ToString();
        lb_property4.text = Mathf.FloorToInt(displayCombat.Property4).ToString();
        lb_property5.text = Mathf.FloorToInt(displayCombat.Property5).ToString();
        lb_hp.text = Mathf.CeilToInt(displayCombat.HP).ToString();
        lb_rhp.text = Mathf.CeilToInt(displayCombat.RHP).ToString();

        if (this.lb_property_speed != null)
            lb_property_speed.lb_value.text = Mathf.CeilToInt(displayCombat.Speed).ToString();

        this.title_battlePower.text = Localization.Get("combatPower");
		

    }
	
    /// <summary>
    /// Called by the team controller after each change with the new stats. The battle button is
    /// decided in layers: team size, then the PVP defence check, then battle restrictions. The
    /// restrictions can only turn an enabled button off.
    /// </summary>
    protected void onChangeTeam(TeamCombatPower combat)
	{
        PlayerData player = MainGameController.RunningGame.playerInfo;
        currentCombat = combat;

        if (teamController.currentTeamData.PetList.Count > 0)
        {
            this.btn_battle.GetComponent<UIButton>().isEnabled = true;
            this.lb_battle.text = Localization.Get("team_battle");

        }
        else if (mode != TeamArrangementPage.TeamPageMode.PVP_Tower)
        {
            this.btn_battle.GetComponent<UIButton>().isEnabled = false;
            this.lb_battle.text = Localization.Get("team_no_member");
        }
        
	    // Defence mode checks the saved defence team in player data rather than the team on
	    // screen.
	    if (mode == TeamArrangementPage.TeamPageMode.PVP_deff && player.battleTeams[player.localSetting.PVP_DEF_TeamID].PetList.Count == 0)
        {
            this.btn_battle.GetComponent<UIButton>().isEnabled = false;
            this.lb_battle.text = Localization.Get("team_no_defence");
        }

        if (!waitPageMoveIn)
        {
            AnimateCombatPower();
        }

        GameEngine_Battle.BattleObject currentChallengingBattle = GameEngine_Battle.BattleManager.GetCurrentBattle();
        if (currentChallengingBattle != null)
        {
            // handle pet challenging restriction
            List<GameEngine_Battle.PetRestriction> restrictions = currentChallengingBattle.getPetRestrictions();
            bool petRestrictionCanSet = true;
            if (restrictions.Count > 0)
            {
                // Every pet on the team must pass the battle's restrictions. The teammate's leader
                // must pass too when there is one.
                petRestrictionCanSet = teamController.currentTeamData.PetList.TrueForAll(pet =>
                {
                    return GameEngine_Battle.PetRestrictionHelper.isValidToUse(restrictions, pet);
                });

                if (player != null && player.selectedTeamateData != null && player.selectedTeamateData.LeaderPetData != null)
                {
                    petRestrictionCanSet = petRestrictionCanSet && GameEngine_Battle.PetRestrictionHelper.isValidToUse(restrictions, player.selectedTeamateData.LeaderPetData);
                }
            }

            // handle pet team challenging restriction
            List<string> teamRestrictions = currentChallengingBattle.getTeamRestriction();
            List<PetSerializedData_v2> petsInTeam = teamController.currentTeamData.PetList;
            List<string> petIdsInTeam = petsInTeam.Select(x => x.pet_id).ToList();
            // Every id in the team restriction must be on the team. For example, with the list [A,
            // B] and a team holding A and C, matchCount is 1, not 2, so the button turns off.
            if (teamRestrictions.Count > 0)
            {
                int matchCount = 0;
                foreach (var restrictedPet in teamRestrictions)
                {
                    if (petIdsInTeam.Contains(restrictedPet))
                    {
                        matchCount++;
                    }
                }
                petRestrictionCanSet = petRestrictionCanSet && matchCount == teamRestrictions.Count;
            }

            // Using &= means a button already disabled above stays disabled even when every
            // restriction is met.
            this.btn_battle.GetComponent<UIButton>().isEnabled &= petRestrictionCanSet;
        }
		
	}

    /// <summary>
    /// A new-day relogin takes priority and cancels the tap. Otherwise isGoingBattle lets only one
    /// GoBattle run at a time.
    /// </summary>
    public void btnBattleClicked()
    {
        if (MainSceneController.Instance.CheckNewDayRelogin())
        {
            return;
        }

        if (!isGoingBattle)
        {
            isGoingBattle = true;

            this.StartCoroutine(this.GoBattleGuarded());

        }
    }

    /// <summary>
    /// Clears the guard once GoBattle finishes, including its early yield break exits, so the
    /// button works again after a refused or cancelled start.
    /// </summary>
    private IEnumerator GoBattleGuarded()
    {
        yield return this.StartCoroutine(this.GoBattle());
        isGoingBattle = false;
    }

    /// <summary>
    /// Starts a battle in the way the current mode needs. Story-style modes check AP and save
    /// swapped teams first. PVP attack saves and then starts, and PVP tower checks its team size
    /// and points. Other modes do nothing.
    /// </summary>
    public IEnumerator GoBattle()
    {
        PlayerData player = MainGameController.RunningGame.playerInfo;

        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_battle);

		if (this.mode == TeamPageMode.BattleWithTeamate || this.mode == TeamPageMode.BattleWithoutTeamate)
		{
            if (ShouldOverrideConfirmAction != null && ShouldOverrideConfirmAction(teamController.CurrentTeamID))
            {
                yield break;
            }

			if (teamController.currentTeamData.PetList.Count > 0)
			{
				GameEngine_Battle.BattleObject currentChallengingBattle = GameEngine_Battle.BattleManager.GetCurrentBattle();
				
				// The battle starts only if the player's AP covers the stage's AP cost. Otherwise
				// an alert appears and nothing is saved.
				if (player.APAmount >= currentChallengingBattle.Meta.ApCost)
				{

					// local set team
					bool canDoNetwork = true;
					player.SelectedTeamIndex = teamController.CurrentTeamID;
					player.localSetting.NormalTeamID = teamController.CurrentTeamID;

					//  change team data
					yield return this.StartCoroutine(this.UpdateTeam());
					// UpdateTeam has finished all its requests by this point. Any single failure
					// blocks the battle start.
					canDoNetwork = !teamUpdateFailed;

					//   start battle
					if (canDoNetwork)
					{
						UserActivityStream.Instance.StartBattle(currentChallengingBattle);
						MainGameController.StartBattle();
                    }
				}else{
					PopupAlert.ShowAlertMessage(Localization.Get("popup_no_ap"), 2.0f, "ff0000", 10002);
				}
			}else{
				// An empty team clears the selected team index to -1, and no battle starts.
				MainGameController.RunningGame.playerInfo.SelectedTeamIndex = -1;
				Utility.Trace("Empty team, please form up the team");
			}
		}	
		else if (this.mode == TeamPageMode.PVP_attack)
        {
            // Attack mode checks the saved attack team in player data, not the team on screen.
            PlayerBattleTeam atkTeam = player.battleTeams[player.localSetting.PVP_ATK_TeamID];
            if (atkTeam.PetList.Count > 0)
            {
                yield return this.StartCoroutine(this.UpdateTeam());
                if (teamUpdateFailed)
                {
                    yield break;
                }
                //	go battle
                GameEngine_Battle.BattleObject currentChallengingBattle = GameEngine_Battle.BattleManager.GetCurrentBattle();
                UserActivityStream.Instance.StartBattle(currentChallengingBattle);
                MainGameController.StartBattle();

            }
            else
            {
                PopupAlert.ShowAlertMessage(Localization.Get("popup_noatk"), 2.0f, "ff0000", 10002);
            }
        }
        else if (this.mode == TeamPageMode.PVP_Tower)
        {
            PlayerBattleTeam team = PVPTowerManager.instance.playerTeam;
            
            // Checks run in this order: no pets at all, then fewer than the server's minimum, then
            // not enough tower points. Only the first failing check shows its popup.
            if (team.PetList.Count == 0)
            {
                PopupAlert.ShowAlertMessage(Localization.Get("popup_at_least_one_pet"), 2.0f, "ff0000", 10002);
            }
            else if (team.PetList.Count < ServerSettingManager.Instance.pvpTowerBattleTeamPetMinCount)
            {
                PopupAlert.ShowAlertMessage(Localization.Format("PVPTower_MinPet", ServerSettingManager.Instance.pvpTowerBattleTeamPetMinCount), 2.0f, "ff0000", 10002);
            }
			else if (! PVPTowerManager.instance.CanBattle() )
			{
				PopupAlert.ShowAlertMessage(Localization.Get("popup_pvp_tower_point_not_enough"), 2.0f, "ff0000", 10002);
			}
			else
			{
				GameEngine_Battle.BattleObject currentChallengingBattle = GameEngine_Battle.BattleManager.GetCurrentBattle();
				UserActivityStream.Instance.StartBattle(currentChallengingBattle);
				MainGameController.StartBattle();
                // A started tower battle re-allows the removed-unit alert for the next visit.
                noShowRemovePetPopup = false;
            }
		}
    }

    /// <summary>
    /// Sends every swapped team to the server and yields until every reply is in; a failed reply
    /// sets teamUpdateFailed.
    /// </summary>
    private IEnumerator UpdateTeam()
    {
        PlayerData player = MainGameController.RunningGame.playerInfo;
        teamUpdateFailed = false;

        if (teamController.IsSwaped)
        {
            Utility.showLoadingIndicator(false);
            // Counts requests still waiting for a reply. Each callback, success or failure, lowers
            // it, and the loop below yields one frame at a time until it reaches zero. With no
            // swapped teams, nothing is sent and there is no wait.
            int pending = 0;

            foreach (var team in teamController.swapedTeamList)
            {
                Hashtable parameters = new Hashtable();
                parameters.Add("team_id", team + 1);

                List<string> petIdList = new List<string>();

                foreach (PetSerializedData_v2 pet in player.battleTeams[team].PetList)
                {
                    if (pet != null)
                    {
                        petIdList.Add(pet.SerialId);
                    }
                }
                parameters.Add("pet_team", petIdList);
                APIRequest apiRequest = new APIRequest(APIPath.UpdateTeam, NetworkHandler.HTTP_METHOD_POST, parameters);
                pending++;
                APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, (responseJSONNode) =>
                {
                    pending--;
                }, 
                (www, apiError) => {
                    Utility.Trace("Update team fail!!!!!");
                    teamUpdateFailed = true;
                    pending--;
                });
            }

            while (pending > 0)
            {
                yield return null;
            }

            Utility.hideHalfLoadingIndicator();
        }
    }

    /// <summary>
    /// Auto-filling replaces the current pets, so the player is asked to confirm first when the
    /// team already has members. An empty team is filled at once.
    /// </summary>
    public void AutoSetTeam()
    {
        //  excute if found pets in team
        if (teamController.currentTeamData.PetList.Count > 0)
        {
            Utility.ShowConfirmDialog(Localization.Get("autoSetTeam"), Localization.Get("autoSetTeamPopup"), () =>
            {
                this.StartCoroutine(this._AutoSetTeam());

            }); ;

        }
        else
        {
            this.StartCoroutine(this._AutoSetTeam());
        }
    }

    /// <summary>
    /// Builds the strongest team from the allowed pool. Pets are sorted by ability, highest first,
    /// and the top four are kept. Gods are included only when the TeamGodEdit system is not
    /// blocked. Outside PVP_Tower, the pets and then the god are posted to the server, each
    /// followed by a wait for the call to finish. Finally the team is reloaded.
    /// </summary>
    private IEnumerator _AutoSetTeam()
    {
        //  load the strongest team pets
        List<PetSerializedData_v2> petCanUse;
        List<GodSerializedData> godCanUse = new List<GodSerializedData>();

        if (this.mode == TeamPageMode.PVP_Tower)
        {
            petCanUse = new List<PetSerializedData_v2>();
            // For the tower, the pool is the tower's own pet pool filtered by PetCanJoinTeam. Gods
            // are filtered by GodCanJoinTeam.
            foreach (var pair in PVPTowerManager.instance.playerPetPool)
            {
                if (PVPTowerManager.instance.PetCanJoinTeam(pair.Key))
                {
                    petCanUse.Add(pair.Value);
                }
            }

            if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.TeamGodEdit))
            {
                foreach (var gd in (from pet in MainGameController.RunningGame.playerInfo.GodPetList.Values.ToList() where pet.starData.Id != -1 select pet).ToList())
                {
                    if (gd.starData.Id != -1)
                    {
                        if (PVPTowerManager.instance.GodCanJoinTeam(gd.pet_id))
                        {
                            godCanUse.Add(gd);
                        }
                    }
                }
            }
        }
        else
        {
            // Outside the tower, every owned pet whose star data id is not -1 is a candidate.
            petCanUse = (from pet in MainGameController.RunningGame.playerInfo.PetList.Values.ToList() where pet.starData.ID != -1 select pet).ToList();

            if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.TeamGodEdit))
            {
                godCanUse = (from pet in MainGameController.RunningGame.playerInfo.GodPetList.Values.ToList() where pet.starData.Id != -1 select pet).ToList();
            }
        }
        

        petCanUse.Sort((PetSerializedData_v2 x, PetSerializedData_v2 y) =>
        {
            return y.ability.CompareTo(x.ability);
        });

        // The current team is cleared and refilled in place, so the controller's team object now
        // holds the auto-picked pets.
        teamController.currentTeamData.PetList.Clear();

        for (int i = 0; i < petCanUse.Count; i++)
        {
            var pet = petCanUse[i];
            teamController.currentTeamData.PetList.Add(pet);
            if (teamController.currentTeamData.PetList.Count == 4) //  get max 4  pets
                break;
        }

        godCanUse.Sort((GodSerializedData x, GodSerializedData y) =>
        {
            return y.ability.CompareTo(x.ability);
        });

        teamController.currentTeamData.GodList.Clear();

        for (int i = 0; i < godCanUse.Count; i++)
        {
            var pet = godCanUse[i];
            teamController.currentTeamData.GodList.Add(pet);
            if (teamController.currentTeamData.GodList.Count > 1)
                break;
        }


        //	save team

        Utility.showLoadingIndicator(false, 0.5f);

        // Tower teams are not posted through the update endpoints here. Only normal teams are
        // saved to the server.
        if (this.mode != TeamPageMode.PVP_Tower)
        {
            SaveTeamPets();
            yield return this.StartCoroutine(APIRequester.WaitAPIFinish());

            SaveTeamGod();
            yield return this.StartCoroutine(APIRequester.WaitAPIFinish());
        }


		if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.GodPetAddTeam)
		{
			Utility.showLoadingIndicator(false, 0.5f);
			
			TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.GodPetAddTeam, true.ToString(), (success) =>
			{
				Utility.hideHalfLoadingIndicator();
				GuideDialog.ShowGuideText(Localization.Get("guide_msg_PetGodEdit.1"),
					GuideDialogPosition.Bottom,
					() =>
					{
						GuideDialog.DismissGuideText();
						MainSceneController.CheckTutorialFingerBottomBar();
					});
			});
		}

        // Reloads the team from player data so the view reflects what was saved.
        // BackToSetTeam ends with onChangeTeam, which sets the battle button from the saved team.
        yield return StartCoroutine(BackToSetTeam());

        Utility.hideHalfLoadingIndicator();
	}

    /// <summary>
    /// Posts the on-screen team's pets for the current team id, index plus one. An empty team sends
    /// nothing. On success in PVP modes, the defence kizuna score is uploaded too.
    /// </summary>
    public void SaveTeamPets()
    {
        if (teamController.currentTeamData.PetList.Count == 0)
        {
            return;
        }

        Hashtable parameters = new Hashtable();
        parameters.Add("team_id", teamController.CurrentTeamInfoContainer.teamID + 1);

        List<string> petIdList = new List<string>();

        foreach (PetSerializedData_v2 pet in teamController.currentTeamData.PetList)
        {
            petIdList.Add(pet.SerialId);
        }
        parameters.Add("pet_team", petIdList);

		APIRequest apiRequest = new APIRequest(APIPath.UpdateTeam, NetworkHandler.HTTP_METHOD_POST, parameters);
		Utility.showLoadingIndicator(false);
		APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, (responseJSONNode) => {
            PlayerData player = MainGameController.RunningGame.playerInfo;

            //  upload pvp def kizuna score

            if (this.mode == TeamPageMode.PVP_attack || this.mode == TeamPageMode.PVP_deff)
            {
                PlayerData.UploadPvpDefKizuna();
            }
        },
        (www, apiError) =>
        {
            Utility.Trace("Update team fail!!!!!");
        });
    }

    /// <summary>
    /// Sends only the first god on the team to the god-team endpoint under the same one-based team
    /// id. An empty god list sends nothing.
    /// </summary>
    public void SaveTeamGod()
    {
        if (teamController.currentTeamData.GodList.Count == 0)
        {
            return;
        }

        List<string> godIdList = new List<string>();

        godIdList.Add(teamController.currentTeamData.GodList[0].SerialGodData.pet_id);

        Utility.showLoadingIndicator(false, 0.5f);

        Hashtable parameters = new Hashtable();
        parameters.Add("team_id", teamController.CurrentTeamInfoContainer.teamID + 1);
        parameters.Add("pet_god_team", godIdList);

        APIRequest.APICall(APIPath.UpdateGodTeam, NetworkHandler.HTTP_METHOD_POST, parameters, (response) =>
        {
        });
    }

	
	/// <summary>
	/// Sets the tutorial state for the page each time it is shown. Dragging is enabled except in
	/// the first-battle and team-up steps. The next and previous buttons are re-enabled so a
	/// restriction from an earlier step does not remain.
	/// </summary>
	protected void turorialCheck()
    {
        PagesManager pagesManager = MainGameController.RunningGame.pageManager;

        TutorialStepID currentStep = TutorialManager.CurrentTutorial.CurrentTutorialStep();
        switch (currentStep)
        {
            case TutorialStepID.Stage1Battle1:          //  first battle
            case TutorialStepID.TeamUp:                 //  team up
                break;
            default:
                teamController.setCanDrap(true);
                break;
        }

        teamController.btn_nextTeam.GetComponent<BoxCollider>().enabled = true;
        teamController.btn_preTeam.GetComponent<BoxCollider>().enabled = true;

        switch (currentStep)
        {
            // The team-up step clears the fourth slot and disables the next-team button, then
            // points the finger at that slot. When the finger's action completes, the icon leaves
            // tutorial mode, is lifted in render order, and the tutorial moves on to TeamEdit.
            case TutorialStepID.TeamUp:                 //  team up
                //  drag & drop
                List<GameObject> activeList = new List<GameObject>();

                activeList.Add(teamController.btn_nextTeam.gameObject);
                teamController.btn_nextTeam.GetComponent<BoxCollider>().enabled = false;

                TeamPetIconController petIcon = teamController.CurrentTeamInfoContainer.PetIconList[3];
                petIcon.setupIcon(null, null, null, null, true, null, null);
                petIcon.Reset();
                petIcon.isTutorial = true;

                BlockPageController control = pagesManager.TutorialControl;
                control.ShowFingerOnTarget(teamController.CurrentTeamInfoContainer.PetIconList[3].GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () => {
                    teamController.CurrentTeamInfoContainer.PetIconList[3].isTutorial = false;
                    Utility.AddRenderOrder(teamController.CurrentTeamInfoContainer.PetIconList[3].gameObject, 10);
                    TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.TeamEdit);
                }, false, activeList);

                teamController.setCanDrap(false);

                break;
        }
        

        //  pvp battle
        if (!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PVPBattle1).AsBool())
        {
            if (this.mode == TeamPageMode.PVP_attack)
            {
                // finger point to battle button
                pagesManager.TutorialControl.ShowFingerOnTarget(btn_battle.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () =>
                {
                });
            }

        }
    }

    /// <summary>
    /// Before the first PVP battle step is done, the defence editor cannot be closed with an empty
    /// team. The player sees a message box and the close is refused.
    /// </summary>
    public override bool canCloseThisPage()
    {
        if (mode == TeamPageMode.PVP_deff)
        {
            if (!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PVPBattle1).AsBool())
            {
                if (teamController.currentTeamData.PetList.Count <= 0)
                {
                    Utility.ShowAlertMessageBox(Localization.Get("popup_nodef_title"), Localization.Get("popup_nodef_message"),
                    String.Empty);
                    return false;
                }
            }
        }

        return true;
    }
}
