/*
 * Drives the team editor for the death-match mode. PushPage fetches a shared editor object,
 * records it as the static instance and pushes it onto the navigation stack, while the lifecycle
 * overrides shift render order and reload the selected team into the TeamSelectionController.
 * Three tabs switch between the player's three teams, and each tab label shows its member count
 * out of five. The confirm button moves from tab 0 to 1 to 2; on the last tab it saves all teams
 * through DeathMatchManager.TeamEdit, starts the match over the chat socket and switches to the
 * PVP scene. During the finals the back button saves instead, and auto-set fills the current team
 * with the four strongest free pets and the strongest free god.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameEngine_Battle;
using UniRx;
using GameEngine_Pet;

public class DeathMatchTeamArrangementPage : PageControllerBase {

	//a mandatory field for check if this instance was destoried or not.
	public static DeathMatchTeamArrangementPage instance;

	/// <summary>
	/// Reset to null each time PushPage opens the page.
	/// </summary>
	public delegate bool ShouldOverrideConfirmActionDelegate(int selectedTeamId);
	public ShouldOverrideConfirmActionDelegate ShouldOverrideConfirmAction;

	[SerializeField]
	private TeamSelectionController teamController;
	protected const float textAnimateDuration = 0.25f;
	private Coroutine textAnimate;
	public GameObject teamBlocker;

	public UIPanel deathMatchContentPanel;
	public UIButton battleBtn;
	public UIButton nextTeamBtn;
	public UIButton team01Btn;
	public UIButton team02Btn;
	public UIButton team03Btn;
	public UILabel team01BtnLabel;
	public UILabel team02BtnLabel;
	public UILabel team03BtnLabel;
	/// <summary>
	/// Cleared again when the save fails, when there is no opponent, or when starting the match
	/// raises an error.
	/// </summary>
	public bool isGoingBattle = false;

	/// <summary>
	/// May be null; then no opponent detail is shown and GoBattle shows a cannot-enter message.
	/// </summary>
	public DeathMatchPlayer battleOpponent;

	/// <summary>
	/// Created lazily by Visible from the prefab, placed 330 units up inside the content panel, and
	/// reused on later calls.
	/// </summary>
	public DeathMatchBattleCell teamCell;
	public DeathMatchBattleCell teamCellPrefab;

	public UIPanel bgPanel;
	//1 2 3 組employee
	public int teamIndex = 0;
	public UIWidget Container;

	public bool waitPageMoveIn = true;
	
	private bool _petGodTutorialChecked = false;

	/// <summary>
	/// Makes didDisappear lower render order only once per appearance; didAppear clears it again.
	/// </summary>
	private bool isDisappear = false;

	public TeamSelectionController selector;

	private float labelUpdateTime;
	private int defaultTeamID;

	public override void pageSignature(){
		signature = PageSignature.ExploreTeamArrangementPage;
	}

	public void Visible(DeathMatchPlayer opponent = null, bool show = true)
	{
		battleOpponent = opponent;
		this.Container.gameObject.SetActive (show);
		teamController.setCanDrap (false);
		if (teamCell == null) {
			teamCell = Instantiate (teamCellPrefab, ContentPanel.transform).GetComponent<DeathMatchBattleCell>();
			teamCell.transform.localPosition = new Vector3(0,330,0);
		}

		// Hiding reparents the page to the controller container rather than leaving it inside the
		// right panel.
		if (show) {
			setupMode ();
		} else {
			// move teamSelectionPanel out of RightPanel and reset its position,
			// because things like Drag&Drop pet should be RightPanel's child.
			this.transform.parent = MainSceneController.Instance._controllerContainer.transform;
		}
	}
		
	/// <summary>
	/// Order matters: the instance and override are reset and Visible runs before the page is
	/// pushed as a new navigation layer.
	/// </summary>
	internal static DeathMatchTeamArrangementPage PushPage(DeathMatchPlayer opponent = null){
		MainSceneController Controller = MainSceneController.Instance;
		GameObject obj = Controller.GetDeathMatchTeamEditor (false);
		DeathMatchTeamArrangementPage page = obj.GetComponent<DeathMatchTeamArrangementPage>();
		instance = page;
		page.enabled = true;
		page.ShouldOverrideConfirmAction = null;
		page.waitPageMoveIn = true;
		page.Visible(opponent);
		page.selector.setCanDrap (false);
		page.selector.onScreen = true;
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page);		
		return page;
	}

	void Start(){
		base.Start();
		// The page is kept when popped, so PushPage reuses the same object and its state,
		// including teamIndex.
		destroyWhenPop = false;
		resizeContentPanel(new RectOffset(), contentFitType.full);
		teamController.onTeamChanged = onChangeTeam;
		startupTitleUIMode = NavBar.TtileBarUIMode.RightBtn;
		var titlebar = NavBar.Instance.navTitleBar;
	}

	void Update(){
	}

	public override void TitleBarBeforeIn(){
		base.TitleBarBeforeIn ();
		var titlebar = NavBar.Instance.navTitleBar;

		titlebar.rightBtn.button.gameObject.SetActive (true);
		titlebar.rightBtn.btnLabel.text = Localization.Get("autoSetTeam");

		NavBar.Instance.setupTitleBarMode (NavBar.TtileBarUIMode.RightBtn, null, Localization.Get("autoSetTeam"), true);

		// Old listeners are removed first so repeated entries do not stack several AutoSetTeam
		// handlers.
		titlebar.rightBtn.onClick.RemoveAllListeners ();
		titlebar.rightBtn.onClick.AddListener (AutoSetTeam);
	}

	public override void TitleBarAfterOut(){
		base.TitleBarAfterOut ();
		var titlebar = NavBar.Instance.navTitleBar;
	}

	/// <summary>
	/// On return the team at teamIndex is reloaded from the manager and render order is raised
	/// again, with the background reset to 9 so it stays below the content at +10.
	/// </summary>
	public override void WillBeBack(){
		base.WillBeBack ();
		Visible(battleOpponent);
		waitPageMoveIn = true;
		Utility.AddRenderOrder (this.gameObject,10,true);
		Utility.ResetRenderOrder(bgPanel.gameObject,9,true);
		Utility.AddRenderOrder (deathMatchContentPanel.gameObject,10,true);
		TeamLabelUpdate (teamIndex);
		StartCoroutine(teamController.importTeamData( DeathMatchManager.instance.ownPlayer.teams, teamIndex, TeamArrangementPage.TeamPageMode.DeathMatch));
		NavBar.Instance.navTitleBar.sortBtn.button.gameObject.SetActive (false);
	}
	public override void didDisappear(){
		base.didDisappear ();
		if (!this.isDisappear) {
			// Undoes the +10 added in willAppear or WillBeBack.
			Utility.AddRenderOrder (this.gameObject,-10,true);
			Utility.AddRenderOrder (deathMatchContentPanel.gameObject,-10,true);
			this.isDisappear = true;
		}
	}
	public override void willDisappear(bool isPageIn = false,PageControllerBase nextPage = null){
		this.teamController.willDisappear ();
		this.teamController.tempDisableSwap = true;
		// isPageIn is recomputed from whether a next page is given, not taken from the argument.
		base.willDisappear ((nextPage != null),null);
	}

	public override System.Collections.IEnumerator willAppear()
	{
		Utility.AddRenderOrder (this.gameObject,10,true);
		Utility.ResetRenderOrder(bgPanel.gameObject,9,true);
		Utility.AddRenderOrder (deathMatchContentPanel.gameObject,10,true);
		deathMatchContentPanel.depth = 10;
		// In the finals the back button saves first; a "NO_SAVE" reply rolls the teams back and
		// alerts. The handler is then cleared before back is re-invoked, so the second pass takes
		// the normal route instead of saving again.
		if (DeathMatchManager.instance.Phase == DeathMatchPhase.Finals) {
			backButtonHandler = () => {
				DeathMatchManager.instance.TeamEdit(delegate(SimpleJSON.JSONNode response) {
					if(response.Value == "NO_SAVE")
					{
						DeathMatchManager.instance.ownPlayer.RollBackTeams();
						PopupAlert.ShowAlertMessage(Localization.Get("DeathMatch_EditTeamPhaseOut"),2f,"eb3b1e"); 
					}
					backButtonHandler = null;
					pageManager.OnBackButtonTapped();
				});
			};
		}
		return base.willAppear ();
	}

	public override void didAppear(){
		base.didAppear ();
		this.isDisappear = false;
	}

	/// <summary>
	/// Starts on team 0 and fills all three tab labels.
	/// </summary>
	protected override IEnumerator loading()
	{
		NavBar.Instance.setupTitleBarMode (NavBar.TtileBarUIMode.RightBtn, null, string.Empty, true);
		updateCombatPower ();
		SwitchTeam01 ();
		TeamLabelUpdate (0);
		TeamLabelUpdate (1);
		TeamLabelUpdate (2);
		SetBattleButtonStatus ();
		yield break;
	}

	public void setupMode(){
		title = Localization.Get("editTeam");
		selector.couldSwap = false;
	}

	public void TeamLabelUpdate(int index)
	{
		UILabel temp = this.team01BtnLabel;
		var teams = DeathMatchManager.instance.ownPlayer.teams;
		// index is expected to be 0–2; any other index that exists in the list leaves temp on the
		// first tab's label.
		var t = teams [index];
		switch(index)
		{
		case 0:
			temp = this.team01BtnLabel;
			break;
		case 1:
			temp = this.team02BtnLabel;
			break;
		case 2:
			temp = this.team03BtnLabel;
			break;
		}

		// Null lists count as zero, e.g. 3 pets and 1 god give "(4/5)".
		var teamsize = (t.PetList == null ? 0 : t.PetList.Count) + (t.GodList == null ? 0 : t.GodList.Count);
		temp.text = Localization.Get ("DeathMatch_Team" + (index + 1).ToString ()) + string.Format(" ({0}/{1})", teamsize, 5);
	}

	public void updateCombatPower()
	{
	}

	protected void onChangeTeam(TeamCombatPower combat)
	{
	}

	/// <summary>
	/// Loads the chosen team into the controller and, when an opponent is set, shows that
	/// opponent's team and ability at the same index.
	/// </summary>
	public void SwitchTeam(int index)
	{
		teamIndex = index;
		StartCoroutine(teamController.importTeamData(DeathMatchManager.instance.ownPlayer.teams, index, TeamArrangementPage.TeamPageMode.DeathMatch));
		if(battleOpponent != null)
			teamCell.SetupBattleDetail (index, battleOpponent.teamsAbility[index], battleOpponent.teams[index]);
	}

	public void SwitchTeam01()
	{
		this.SwitchTeam (0);

		// Sprite names mark the selected tab as "On" and the other two as "Off".
		team01Btn.normalSprite = "Tap_3_Left_On";
		team02Btn.normalSprite = "Tap_3_Middle_Off";
		team03Btn.normalSprite = "Tap_3_Right_Off";
		SetBattleButtonStatus ();
	}
		
	public void SwitchTeam02()
	{
		this.SwitchTeam (1);
		
		team01Btn.normalSprite = "Tap_3_Left_Off";
		team02Btn.normalSprite = "Tap_3_Middle_On";
		team03Btn.normalSprite = "Tap_3_Right_Off";
		SetBattleButtonStatus ();
	}
	
	public void SwitchTeam03()
	{
		this.SwitchTeam (2);
		
		team01Btn.normalSprite = "Tap_3_Left_Off";
		team02Btn.normalSprite = "Tap_3_Middle_Off";
		team03Btn.normalSprite = "Tap_3_Right_On";
		SetBattleButtonStatus ();
	}

	/// <summary>
	/// Sets the battle button status.
	/// </summary>
	public void SetBattleButtonStatus()
	{
		// Next is shown on tabs 0 and 1; battle is shown only on tab 2 and never in the finals.
		nextTeamBtn.gameObject.SetActive (teamIndex != 2);
		battleBtn.gameObject.SetActive (teamIndex == 2 && DeathMatchManager.instance.Phase != DeathMatchPhase.Finals);
	}

	public void btnBattleClicked()
	{
		// On tabs 0 and 1 the button acts as "next team".
		switch (teamIndex) {
		case 0:
			SwitchTeam02 ();
			break;
		case 1:
			SwitchTeam03 ();
			break;
		default:
			// isGoingBattle blocks a second request while one is in progress; it is set before the
			// save is sent and cleared if the save fails.
			if (!isGoingBattle) {
				bool hasPet = true;
				// Every team must exist and hold at least one pet; gods do not count toward this
				// check.
				for (int i = 0; i < DeathMatchManager.instance.ownPlayer.teams.Count; i++) {
					if (DeathMatchManager.instance.ownPlayer.teams [i] == null
						|| DeathMatchManager.instance.ownPlayer.teams [i].PetList.Count == 0) {
						hasPet = false;
						break;
					}
				}
				if (hasPet) {
					isGoingBattle = true;
					// The success callback goes on to GoBattle, and the failure callback clears
					// the flag.
					DeathMatchManager.instance.TeamEdit(delegate(SimpleJSON.JSONNode response) {
						GoBattle ();
					}, () => isGoingBattle = false);
				} else {
					PopupAlert.ShowAlertMessage(Localization.Get("popup_at_least_one_pet"),2f,"eb3b1e");
					isGoingBattle = false;
				}
			}
			break;
		}
	}

	public void GoBattle ()
	{
		if (this.battleOpponent == null) {
			Utility.ShowAlertMessageBox (
				Localization.Get ("notice"),
				Localization.Get ("popup_cannotEnterBattle"), 
				string.Empty,
				null,
				NGUIText.Alignment.Center,
				0);
			this.isGoingBattle = false;
			return;
		}
		Utility.showLoadingIndicator (false, 0f);

		// The defence team update runs first; the match request starts only in its callback, and
		// errors reset the flag and show the exception text.
		PlayerData.UpdatePVPTeamDefKizuma (() => {
			ChatSocket.Instance.DeathMatch_startBattle (battleOpponent.uid)
				.DoOnError(ex => {
					this.isGoingBattle = false;
					Utility.hideHalfLoadingIndicator ();
					Utility.ShowAlertMessageBox (
						"Start Match Error",
						ex.ToString(),
						"ok",
						null,
						NGUIText.Alignment.Center,
						0);
				})
				.Subscribe (match => {
					Utility.hideHalfLoadingIndicator ();
					var battleObject = new BattleObject();
					// The match is cast to DeathMatchGameInfo, and the opponent's point and
					// currency values become the win and lose rewards.
					var deathMatch = match as DeathMatchGameInfo;
					deathMatch.PrepareNextBattle(ref battleObject);
					deathMatch.winScore = battleOpponent.point;
					deathMatch.winCurrency = battleOpponent.currency;
					deathMatch.loseCurrency = battleOpponent.lose_currency;
					BattleManager.PrepareBattle(battleObject, (DisplayMount.SnapshotInfo)null);

					deathMatch.playerProfile = MainGameController.RunningGame.playerInfo;
					battleObject.playerData = MainGameController.RunningGame.playerInfo;

					// The opponent is represented by a minimal PlayerData holding only a name and
					// rank as level.
					PlayerData otherPlayer = new PlayerData (null);
					otherPlayer.PlayerName = battleOpponent.name;
					otherPlayer.Level = battleOpponent.rank;
					battleObject.Meta.OpponentData = otherPlayer;

					SceneLoading.Show ();

					// Cached assets and audio are released before the asynchronous switch to the
					// PVP scene.
					AssetsManager.UnloadPets ();
					AssetsManager.UnloadGods ();
					AssetsManager.UnloadTeamIcon ();
					AssetsManager.UnloadBigIcon ();
					AssetsManager.UnloadSmallIcon ();
					AssetsManager.UnloadMap ();

					SoundManger.Instance.StopCurrentBackgroundMusic ();
					SoundManger.Instance.StopSource ();
					SoundManger.Instance.StopVoice ();
					SoundManger.Instance.UnloadSFX ();

					MainGameController.RunningGame.SwitchToLevelAsyncly (GameSceneLevel.Game_PVP);
				});
			});
	}

	public void AutoSetTeam()
	{
		// Confirmation is asked only when the current team already has pets; an empty team is
		// filled straight away.
		if (teamController.currentTeamData.PetList.Count > 0) {
			Utility.ShowConfirmDialog(Localization.Get("autoSetTeam"), Localization.Get("autoSetTeamPopup"), () => StartCoroutine(_AutoSetTeam()));
		} else {
			StartCoroutine(_AutoSetTeam());
		}
	}

	IEnumerator _AutoSetTeam()
	{
		Utility.showLoadingIndicator (false, 0.5f);
		var list = new List<PetSerializedData_v2>();
		var godlist = new List<GodSerializedData>();
		int tempIndex = 0;
		foreach(var pet in MainGameController.RunningGame.playerInfo.PetList.Values.ToList())
		{
			if(pet.starData.ID != -1)
			{
				// Pets with star ID -1 are skipped; a pet qualifies if it is already in this team
				// or IsPetInTeam reports it in no team.
				if (teamController.currentTeamData.HasPet(pet.SerialId) || !DeathMatchManager.instance.IsPetInTeam(pet, ref tempIndex)) {
					list.Add(pet);
				}
			}
		}
		// Gods are considered only when TeamGodEdit is absent from the block dictionary; otherwise
		// the god list stays empty and the team's gods are cleared.
		if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.TeamGodEdit)) {
			foreach(var pet in MainGameController.RunningGame.playerInfo.GodPetList.Values.ToList())
			{
				if(pet.starData.Id != -1)
				{
					if (teamController.currentTeamData.HasGod(pet.pet_id) || !DeathMatchManager.instance.IsGodInTeam(pet, ref tempIndex)) {
						godlist.Add(pet);
					}
				}
			}
		}

		// Descending by ability, e.g. 900, 750, 600, 500, 400 keeps the first four.
		list.Sort((x,y) => y.ability.CompareTo(x.ability));
		// 重置team
		teamController.currentTeamData.PetList.Clear();
		for(int i=0;i<list.Count;i++)
		{
			PetSerializedData_v2 pet = list[i];
			teamController.currentTeamData.PetList.Add(pet);
			// Caps pets at four.
			if(teamController.currentTeamData.PetList.Count == 4)
				break;
		}

		godlist.Sort((x,y) => y.ability.CompareTo(x.ability));
		// 重置team
		teamController.currentTeamData.GodList.Clear();
		for (int i=0;i<godlist.Count;i++)
		{
			GodSerializedData pet = godlist[i];
			teamController.currentTeamData.GodList.Add(pet);
			// Caps gods at one, giving the five slots counted by the tab label.
			if(teamController.currentTeamData.GodList.Count == 1)
				break;
		}

		// Refreshes the tab through SwitchTeam and recounts its label before hiding the indicator.
		SwitchTeam (teamIndex);
		TeamLabelUpdate (teamIndex);
		Utility.hideHalfLoadingIndicator ();

		yield break;
	}

	public void SaveTeamPets(){
	}

	public void SaveTeamGod(){
	}

	/// <summary>
	/// Closing is always allowed.
	/// </summary>
	public override bool canCloseThisPage(){
		return true;
	}

}
