/*
 * Lets the player browse five team slots by swiping or by pressing previous/next buttons, with
 * three TeamInfoContainers (current, previous, next) inside a panel that slides horizontally.
 * importTeamData must run first to supply the team list and mode, and didAppear then loads the
 * neighbors and enables swiping. Update turns mouse drags into panel offsets. On release,
 * AreaMoveTo either springs the panel back or finishes the slide, then advances the current index
 * through updateTeamInfo, reloads the containers and reports the new combat power through
 * onTeamChanged. PVP attack/defense, Explore and PVP tower modes fix the team, hiding the dots and
 * buttons and blocking swipes.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class TeamSelectionController : MonoBehaviour {
	/// <summary>
	/// Receives the current team's combat power each time that team is loaded, edited or changed.
	/// </summary>
	public delegate void TeamChangedDelegate(TeamCombatPower combat);

	public Camera camera;
	public TeamArrangementPage teampage;
	public ExploreTeamArrangementPage exploreTeamPage;
	public DeathMatchTeamArrangementPage deathMatchTeamPage;
	/// <summary>
	/// Set by didAppear; while false, Update ignores input and button clicks are dropped.
	/// </summary>
	public bool onScreen;
	public TeamChangedDelegate onTeamChanged;
	
	/// <summary>
	/// Indexed by team ID; in swappable modes didAppear reads the previous and next IDs too, so the
	/// list needs teamLimit entries there.
	/// </summary>
	protected List<PlayerBattleTeam> petTeams;
	protected TeamArrangementPage.TeamPageMode mode;
	private TeamateData teamate;
	
	[SerializeField]
	protected UILabel lb_preTeam;
	[SerializeField]
	protected UILabel lb_nextTeam;
	[SerializeField]
	protected List<UISprite> teamIndexPoints;
	[SerializeField]
	public UISprite btn_preTeam;
	[SerializeField]
	public UISprite btn_nextTeam;
	[SerializeField]
	protected TeamInfoContainer _currentTeamInfoContainer;
	[SerializeField]
	protected TeamInfoContainer _preTeamInfoContainer;
	[SerializeField]
	protected TeamInfoContainer _nextTeamInfoContainer;
	[SerializeField]
	protected UIWidget normalTeamLayoutContainer;
	
	/// <summary>
	/// Number of team slots; previous and next IDs wrap around within this count.
	/// </summary>
	private const int teamLimit = 5;
	
	[Header("Swap teams")]
	public UIPanel swapArea;
	public float swapX;
	/// <summary>
	/// Gates both drag-following and the release slide in Update, and the neighbor reloads at the
	/// end of AreaMoveTo.
	/// </summary>
	public bool couldSwap;
	/// <summary>
	/// Blocks drag-following while true; set in Start and willDisappear, and cleared only by
	/// didAppear in swappable modes.
	/// </summary>
	public bool tempDisableSwap;
	/// <summary>
	/// Cleared through setCanDrap while a pet icon is being dragged, so the same gesture does not
	/// also swipe teams.
	/// </summary>
	private bool _canDrag = true;
	
	public bool isTouch;			// Is the mouse button currently down
	public bool isPress;
	public bool isMove;			// Has the player moved too far while holding the button to trigger a click?
	public bool isLongPress;		// Was the button held more than 1 second
	public float touchTime;
	public Vector2 touchStart = Vector2.zero;
	public Vector2 touchCurrent = Vector2.zero;
	
	private const float _changeTeamDuration = 0.15f;
	public bool isSwapTween = false;
	/// <summary>
	/// Non-null while an AreaMoveTo slide runs; changeTeamBtnClicked refuses to start another slide
	/// until it is cleared.
	/// </summary>
	public Coroutine coSwap;
	private int currentID;
	private int nextID;
	private int preID;
	/// <summary>
	/// Passed to the current container's import by updateIcons and then cleared, so only the first
	/// such import receives true.
	/// </summary>
	public bool first;
	/// <summary>
	/// Set by teamSwaped when a container reports an in-team swap; swapedTeamList records each
	/// reported team ID once.
	/// </summary>
	private bool isSwaped;
	public List<int> swapedTeamList = new List<int>();
	
	/// <summary>
	/// Only valid after importTeamData has supplied petTeams.
	/// </summary>
	public PlayerBattleTeam currentTeamData {
		get {
			return petTeams[currentID];
		}
	}
	
	public TeamInfoContainer CurrentTeamInfoContainer {
		get {
			return _currentTeamInfoContainer;
		}
	}
	
	public int CurrentTeamID {
		get { return currentID; }
	}
	
	/// <summary>
	/// Registered in Start as the OnSwaping callback of each container's TeamSwapIconController.
	/// </summary>
	public void setCanDrap(bool canDrap)
	{
		_canDrag = canDrap;
	}
	
	// Use this for initialization
	void Start () {
		// Uses the first UIRoot's camera, so touch positions are converted into that UI's viewport
		// space.
		camera = UIRoot.list[0].GetComponentInChildren<Camera>();
		teampage = GetComponentInParent<TeamArrangementPage>();
		exploreTeamPage = GetComponentInParent<ExploreTeamArrangementPage>();
		// Same mode list as the changeableTeam check in updateTeamInfo, evaluated once here from
		// the mode at this point.
		couldSwap = mode != TeamArrangementPage.TeamPageMode.PVP_attack && 
			mode != TeamArrangementPage.TeamPageMode.PVP_deff &&
			mode != TeamArrangementPage.TeamPageMode.Explore &&
			mode != TeamArrangementPage.TeamPageMode.PVP_Tower;
		// All three containers share the callbacks because resetNextAction and resetPreAction
		// rotate which container is current, previous or next.
		_currentTeamInfoContainer.onTeamUpdated = this.editTeamUpdated;
		_preTeamInfoContainer.onTeamUpdated = this.editTeamUpdated;
		_nextTeamInfoContainer.onTeamUpdated = this.editTeamUpdated;
		_currentTeamInfoContainer.onTeamSwaped = this.teamSwaped;
		_preTeamInfoContainer.onTeamSwaped = this.teamSwaped;
		_nextTeamInfoContainer.onTeamSwaped = this.teamSwaped;
		_currentTeamInfoContainer.GetComponent<TeamSwapIconController>().OnSwaping = this.setCanDrap;
		_preTeamInfoContainer.GetComponent<TeamSwapIconController>().OnSwaping = this.setCanDrap;
		_nextTeamInfoContainer.GetComponent<TeamSwapIconController>().OnSwaping = this.setCanDrap;
		// Swiping stays off until didAppear has loaded the neighbor containers.
		tempDisableSwap = true;
	}
	
	// Update is called once per frame
	void Update () {
		// No touch handling while off screen, while entering battle, in Explore mode or during a
		// tutorial.
		if(!onScreen || MainSceneController.goBattle || (teampage != null && teampage.isGoingBattle) || mode == TeamArrangementPage.TeamPageMode.Explore || TutorialManager.DoingTutorial)
		{
			return;
		}
		
		if(_canDrag == true){
			isTouch = Input.GetMouseButton(0);
			if(isTouch)
			{
				// The first frame of a press records the start position in viewport units and the
				// start time, and clears the move and long-press flags.
				if(!isPress)
				{
					isPress = true;
					touchStart = camera.ScreenToViewportPoint(Input.mousePosition);
					touchCurrent = touchStart;
					touchTime = Time.time;
					
					isMove = false;
					isLongPress = false;
				}
				else
				{
					touchCurrent = camera.ScreenToViewportPoint(Input.mousePosition);
					if(!isLongPress)
					{
						// Horizontal travel of 5% of the viewport width marks the gesture as a
						// move; once a long press is detected it can no longer become a move.
						isMove |= Mathf.Abs(touchStart.x - touchCurrent.x).CompareTo(0.05f) >= 0;
					}
					if(!isMove)
					{
						// Holding still for at least 1 second makes it a long press.
						isLongPress = (Time.time - touchTime).CompareTo(1/1f) >= 0;
					}
				}
				
				if(isMove && couldSwap && !tempDisableSwap)
				{
					// The drag offset is clamped to ±0.4 viewport and mapped linearly onto ±640
					// local units; for example a 0.2 drag to the left is half of 0.4, so the panel
					// sits at x = -320.
					float pX = Mathf.Clamp((touchCurrent.x - touchStart.x), -0.4f, 0.4f);
					if(pX.CompareTo(0) < 0)
					{	float preP = Mathf.Abs(pX) / 0.4f;
						swapArea.transform.localPosition = new Vector3(Mathf.Lerp(0, -640f, preP), 0, 0);
					}
					else
					{	float nextP = Mathf.Abs(pX) / 0.4f;
						swapArea.transform.localPosition = new Vector3(Mathf.Lerp(0, 640f, nextP), 0, 0);
					}
					// Buttons are disabled mid-drag so a tap cannot start a second slide;
					// AreaMoveTo re-enables them when it finishes.
					btn_preTeam.GetComponent<BoxCollider>().enabled = false;
					btn_nextTeam.GetComponent<BoxCollider>().enabled = false;
				}
			}
			else
			{
				// On release after a swipe, any running slide is stopped and a new one starts from
				// the panel's current x.
				if(isMove && couldSwap)
				{		if(coSwap != null)
						{
							StopCoroutine(coSwap);
							coSwap = null;
						}
					
					float curX = swapArea.transform.localPosition.x;
					// Under 160 units, a quarter of the full 640 slide, the panel springs back to
					// 0 with no team change (which = 0). Past that, a left drag advances to the
					// next team (which = 1) and a right drag goes to the previous team (which =
					// -1).
					if (Mathf.Abs(curX).CompareTo(160f) < 0)
					{
						if (curX.CompareTo(0) < 0)
							coSwap = StartCoroutine(AreaMoveTo(-640, 0, 0));
						else
							coSwap = StartCoroutine(AreaMoveTo(640, 0, 0));
					}
					else if (curX.CompareTo(0) < 0)
						coSwap = StartCoroutine(AreaMoveTo(0, -640, 1));
					else
						coSwap = StartCoroutine(AreaMoveTo(0, 640, -1));
				}
				
				// Clearing the press state lets the next press start fresh.
				isPress = false;
				isMove = false;
				isLongPress = false;
			}
		}
	}
	
	/// <summary>
	/// Starts imports of the current, previous and next teams into their containers as concurrent
	/// coroutines, without waiting for them, before enabling swiping.
	/// </summary>
	public void didAppear() {
		swapArea.transform.localPosition = Vector3.zero;
		if (couldSwap) {
			_currentTeamInfoContainer.gameObject.SetActive(true);
			_preTeamInfoContainer.gameObject.SetActive(true);
			_nextTeamInfoContainer.gameObject.SetActive(true);
			StartCoroutine(_currentTeamInfoContainer.importTeamInfo(currentID, petTeams[currentID], mode, teamate, true, false));
			StartCoroutine(_preTeamInfoContainer.importTeamInfo(preID, petTeams[preID], mode, teamate, false, false));
			StartCoroutine(_nextTeamInfoContainer.importTeamInfo(nextID, petTeams[nextID], mode, teamate, false, false));

			tempDisableSwap = false;
		}
		onScreen = true;
		// Refreshes labels, dots and button visibility for the current team.
		updateTeamInfo(currentID);
	}
	
	/// <summary>
	/// Hides only the neighbor containers; the current one stays visible.
	/// </summary>
	public void willDisappear() {
		tempDisableSwap = true;
		_preTeamInfoContainer.gameObject.SetActive(false);
		_nextTeamInfoContainer.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Slides the panel from 'from' to 'to' over 0.3 s, starting from wherever it already sits. For
	/// example, releasing at x = -100 with from = -640 and to = 0 gives a start fraction of 540/640
	/// ≈ 0.84, so the elapsed counter starts near 0.253 s and only about 0.047 s of motion remains.
	/// </summary>
	IEnumerator AreaMoveTo(float from, float to, int which)
	{
		var waitEnd = new WaitForEndOfFrame();
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_changeTeam);
		float inverseT = Mathf.InverseLerp(from, to, swapArea.transform.localPosition.x);
		float duration = Mathf.Clamp01(Mathf.Lerp(0, 0.3f, inverseT));
		float elapsedTime = Time.time;
	
		while (inverseT.CompareTo(1) < 0)
		{
			// Each frame adds the real time elapsed, so the slide speed does not depend on frame
			// rate.
			yield return waitEnd;
			duration += (Time.time - elapsedTime);
			elapsedTime = Time.time;
			inverseT = Mathf.Clamp01(Mathf.InverseLerp(0, 0.3f, duration));
			float pX = Mathf.Lerp(from, to, inverseT);
			swapArea.transform.localPosition = new Vector3(pX, 0, 0);
		}
		// Snaps exactly onto the target, removing any remainder left by the last lerp step.
		swapArea.transform.localPosition = new Vector3(to, 0, 0);
		
		yield return waitEnd;
		// The containers themselves do not move between roles. The current one is reloaded with
		// the new team's data and the panel jumps back to 0, so the slide appears to land on the
		// new team.
		if(which == 1)
			updateTeamInfo(nextID);
		else if(which == -1)
			updateTeamInfo(preID);
		yield return StartCoroutine(_currentTeamInfoContainer.importTeamInfo(currentID, petTeams[currentID], mode, teamate, true, false));
		if(onTeamChanged != null)
		{
			onTeamChanged(_currentTeamInfoContainer.calculateTeamCombat());
		}
		
		resetTeamInfoContainers_pos();
		
		yield return waitEnd;
		// Neighbors are reloaded one after another with the new previous and next IDs, each
		// waiting for the one before to finish.
		if(couldSwap)
		{
			yield return StartCoroutine(_nextTeamInfoContainer.importTeamInfo(nextID, petTeams[nextID], mode, teamate, false, false));

			yield return waitEnd;
			yield return StartCoroutine(_preTeamInfoContainer.importTeamInfo(preID, petTeams[preID], mode, teamate, false, false));

			yield return waitEnd;
		}
		// Buttons come back only after every reload, and clearing coSwap lets button clicks start
		// slides again.
		btn_preTeam.GetComponent<BoxCollider>().enabled = true;
		btn_nextTeam.GetComponent<BoxCollider>().enabled = true;
		
		coSwap = null;
	}
	
	/// <summary>
	/// Ignored while off screen, while any of the three pages is heading into battle, or while a
	/// slide is still running.
	/// </summary>
	public void changeTeamBtnClicked(UISprite sender) {
		if(!onScreen || (teampage != null && teampage.isGoingBattle) || 
			(exploreTeamPage != null && exploreTeamPage.isGoingBattle)
			|| (deathMatchTeamPage != null && deathMatchTeamPage.isGoingBattle))
		{
			return;
		}
		
		if (coSwap == null)
		{
			// The previous button slides right (to 640) and the next button slides left (to -640),
			// matching the swipe directions.
			if (sender == btn_preTeam) {
				moveToPreTeam();
			}
			else if (sender == btn_nextTeam) {
				moveToNextTeam();
			}
		}
	}
	
	private void resetTeamInfoContainers_pos() {
		//reset prefab position
		swapArea.transform.localPosition = Vector3.zero;
	}
	
	// Coroutine
	public IEnumerator importTeamData(List<PlayerBattleTeam> petTeams, int defaultTeamID = 0,
		TeamArrangementPage.TeamPageMode mode = TeamArrangementPage.TeamPageMode.TeamEditor, TeamateData teamate = null) {
		this.petTeams = petTeams;
		this.mode = mode;
		this.teamate = teamate;
		updateTeamInfo(defaultTeamID);
		_currentTeamInfoContainer.UpdateIcons(mode);
		yield return StartCoroutine(updateIcons());
		// Explore mode shows a single fixed team, so the neighbors are hidden.
		if(mode == TeamArrangementPage.TeamPageMode.Explore)
		{
			this._preTeamInfoContainer.gameObject.SetActive(false);
			this._nextTeamInfoContainer.gameObject.SetActive(false);
		}
		if(onTeamChanged != null)
		{
			onTeamChanged(_currentTeamInfoContainer.calculateTeamCombat());
		}
		resetTeamInfoContainers_pos();
	}
	
	/// <summary>
	/// Ignores the passed value and recalculates from the current container.
	/// </summary>
	protected void editTeamUpdated(TeamCombatPower combat) {
		if (onTeamChanged != null) {
			onTeamChanged(_currentTeamInfoContainer.calculateTeamCombat());
		}
	}
	
	public bool IsSwaped {
		get { return isSwaped; }
	}
	
	protected void teamSwaped(int changedTeamID) {
		isSwaped = true;
		if (!swapedTeamList.Contains(changedTeamID))
			swapedTeamList.Add(changedTeamID);
	}
	
	/// <summary>
	/// Does nothing until petTeams is set; the container is activated only after its import
	/// completes.
	/// </summary>
	public IEnumerator updateIcons() {
		if (petTeams != null)
		{
			yield return StartCoroutine(_currentTeamInfoContainer.importTeamInfo(currentID, petTeams[currentID], mode, teamate, true, first));
			first = false;
			_currentTeamInfoContainer.gameObject.SetActive(true);
		}
	}
	
	public void updateTeamInfo(int targetTeamID = 0) {
		var changeableTeam = mode !=TeamArrangementPage.TeamPageMode.PVP_attack && 
			mode != TeamArrangementPage.TeamPageMode.PVP_deff&&
			mode != TeamArrangementPage.TeamPageMode.Explore &&
			mode != TeamArrangementPage.TeamPageMode.PVP_Tower;
		if (changeableTeam)
		{
			if (targetTeamID.CompareTo(0) >= 0 && targetTeamID.CompareTo(teamLimit) < 0) {
				currentID = targetTeamID;
				preID = (currentID - 1) >= 0? currentID - 1 : teamLimit - 1;
				nextID = (currentID + 1) % teamLimit;
				lb_nextTeam.text = Localization.Get("teamIndex").Replace("@num", (nextID + 1).ToString());
				lb_preTeam.text = Localization.Get("teamIndex").Replace("@num", (preID + 1).ToString());
				for(int i = 0; i < teamIndexPoints.Count; i++) {
					UISprite sp = teamIndexPoints[i];
					sp.spriteName = i.CompareTo(currentID) == 0? "Dot_On" : "Dot_Off";
				}
			}
		}
		else
		{
			// Fixed-team modes take the target as given with no range check, and the dots, buttons
			// and team plate are hidden below.
			currentID = targetTeamID;
		}

		for (int j = 0; j < teamIndexPoints.Count; j++) {
			var teamPoint = teamIndexPoints[j];
			teamPoint.gameObject.SetActive(changeableTeam);
		}
		btn_nextTeam.gameObject.SetActive(changeableTeam);
		btn_preTeam.gameObject.SetActive(changeableTeam);
		_currentTeamInfoContainer.TeamPlateVisible(changeableTeam);
	}
	
	protected void moveToPreTeam() {
		coSwap = StartCoroutine(AreaMoveTo(0, 640, -1));
	}
	
	protected void moveToNextTeam() {
		coSwap = StartCoroutine(AreaMoveTo(0, -640, 1));
	}
	
	/// <summary>
	/// Rotates the container references one step: the old next becomes current, the old current
	/// becomes previous, and the old previous becomes next. It then loads nextID into the new next
	/// container.
	/// </summary>
	protected void resetNextAction() {
		TeamInfoContainer tmp = _preTeamInfoContainer;
		_preTeamInfoContainer = _currentTeamInfoContainer;
		_currentTeamInfoContainer = _nextTeamInfoContainer;
		_nextTeamInfoContainer = tmp;
		StartCoroutine(_nextTeamInfoContainer.importTeamInfo(nextID,
			petTeams[nextID], mode, teamate, true, false));
		if(onTeamChanged != null)
		{
			onTeamChanged(_currentTeamInfoContainer.calculateTeamCombat());
		}
		resetTeamInfoContainers_pos();
		btn_preTeam.GetComponent<BoxCollider>().enabled = true;
		btn_nextTeam.GetComponent<BoxCollider>().enabled = true;
	}
	
	/// <summary>
	/// Mirror of resetNextAction: the old previous becomes current, the old current becomes next,
	/// and the old next becomes previous, which is then loaded with preID.
	/// </summary>
	protected void resetPreAction() {
		TeamInfoContainer tmp = _preTeamInfoContainer;
		_preTeamInfoContainer = _nextTeamInfoContainer;
		_nextTeamInfoContainer = _currentTeamInfoContainer;
		_currentTeamInfoContainer = tmp;
		StartCoroutine(_preTeamInfoContainer.importTeamInfo(preID,
			petTeams[preID], mode, teamate, true, false));
		if(onTeamChanged != null)
		{
			onTeamChanged(_currentTeamInfoContainer.calculateTeamCombat());
		}
		resetTeamInfoContainers_pos();
		btn_preTeam.GetComponent<BoxCollider>().enabled = true;
		btn_nextTeam.GetComponent<BoxCollider>().enabled = true;
	}
}
