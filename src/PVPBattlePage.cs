/*
 * Drives the PvP arena screen: it loads the player's own standing, recent defence records and up
 * to three opponents from the server, then lets the player refresh opponents, buy extra
 * challenges, skip the challenge cooldown and start an attack. Init is a coroutine that runs the
 * PVP_Init, battle-record and opponent-list calls in turn, waiting for each to finish. Server
 * replies land in callbacks that update shared fields (refresh count, refill count, last challenge
 * time, season end) and then rebuild the labels from them. Update counts down the challenge
 * cooldown each frame, and a UniRx timer counts down the season end. Paid actions go through a
 * confirmation dialog and then a POST that carries the gem cost; the refill and cooldown purchases
 * also set a flag that blocks repeats until the reply arrives.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UniRx;

public class PVPBattlePage : MonoBehaviour
{
	const int OPPONENT_STRONG = 0;                                      //對手強度強
	const int OPPONENT_NORMAL = 1;                                      //對手強度普通
	const int OPPONENT_WEAK = 2;                                        //對手強度弱
	/// <summary>
	/// Upper bound on opponent slots that SetOpponentList fills, also capped by the size of
	/// m_OpponentList.
	/// </summary>
	const int OPPONENT_MAX = 3;
	const int MAX_CHALLENGE_COUNT_PER_DAY = 5;							//PvP 一天最多幾次挑戰

	const int UPDATE_SEASON_END_TIME = 60;									//PvP 剩餘時間強制更新秒數

	/// <summary>
	/// Set by onBattleBtnClicked just before pushToPVPATKPage, which copies it into the battle
	/// object, so it must be assigned first.
	/// </summary>
	string _opponentUserId = null;
	//binding
	[SerializeField] protected UIButtonModule m_BtnReward = null;		//獎勵
	[SerializeField] protected UIButtonModule m_BtnBattleRecord = null;		//戰鬥紀錄
	[SerializeField] protected UIButtonModule m_BtnDefTeam = null;		//防守隊伍
	[SerializeField] protected UIButton m_BtnRefresh = null;			//換一批對手
	[SerializeField] protected UILabel m_LabelChallenge = null;			//挑戰剩餘標題
	[SerializeField] protected UILabel m_LabelChallengeRemain = null;	//挑戰剩餘數量
	[SerializeField] protected UIButton m_BtnRefillChallengeLimit = null;//挑戰剩餘補充
	[SerializeField] protected UIProgressBar m_PointBar = null;		//獎勵點數進度條
	[SerializeField] protected UILabel m_PointLabel = null;		    	//獎勵點數文字
	[SerializeField] protected RankIconModule m_ModRankIcon = null;		//段位顯示
	[SerializeField] protected List<PvPPlayerElement> m_OpponentList;	//碩對對手清單
	[SerializeField] protected GameObject m_RecordPopUpPref = null;	//戰鬥紀錄視窗
	[SerializeField] protected GameObject m_RewardPopUpPref = null;	//獎勵視窗
	[SerializeField] protected UILabel m_SeasonCDTitle = null;			//賽季結束倒數
	[SerializeField] protected UILabel m_SeasonCD = null;					//賽季結束倒數剩餘時間
	public UILabel refreshOpponentCostLabel;
	public UILabel challengeStatusLabel;
	public UILabel freeRefreshOpponentCountLabel;
	public UIButton m_BtnCdReduce;
	/// <summary>
	/// Server "pvp_last_used_time", compared directly with GameTime.ServerUnixForCountDown; the
	/// cooldown runs until this plus pvp_challenge_cooldown plus 5.
	/// </summary>
	private long lastChallengeTime = 0;
	//data
	bool canChallenge = true;
	//刷新
	int refreshOpponentCount = 0;
	int refreshOpponentCost = 0;
	/// <summary>
	/// Starts as the default DateTime, so the first real end time passed to SetupSeasonEndTime
	/// always replaces it; later calls only move it forward.
	/// </summary>
	DateTime _seasonEndDate;											//賽季結束時間/明確統一時間用這個就好//統一
	int _curUpdateFrame = 0;											//強制更新幀
	GameObject m_RecordPopUpPage = null;								//戰鬥紀錄視窗
	/// <summary>
	/// Filled from the size of pvp_refill_cost_dict in RefreshPvPInfoCallback; until then it is 0,
	/// so refillCost returns 0.
	/// </summary>
	int _maxPvPRefillCount = 0;											//最大refillcount
	/// <summary>
	/// Looks up the price of the next refill, keyed by the refill count plus one as a string; for
	/// example, with 2 refills used, the key is "3". Once the count reaches the dictionary size,
	/// the price is 0.
	/// </summary>
	int refillCost
	{
		get {
			if (_maxPvPRefillCount > MainGameController.RunningGame.playerInfo.m_PvPRefillCount) {
				return ServerSettingManager.Instance.pvp_refill_cost_dict [(MainGameController.RunningGame.playerInfo.m_PvPRefillCount + 1).ToString ()];
			} else {
				return 0;
			}
		}
	}
	/// <summary>
	/// Holds the price captured when the refill is confirmed, so the analytics call in
	/// OnSuccessRefill reports the amount that was sent.
	/// </summary>
	int useRefill;

	/// <summary>
	/// Re-entry guards: set when a refill or cooldown-skip request is sent, and cleared on success,
	/// error and the modified-node callback.
	/// </summary>
	bool pvpLimitRefilling = false;
	bool pvpCDRefilling = false;

	/// <summary>
	/// Tutorial progress: false means the next TutorialCheck points at the defence team button;
	/// true means it points at the first challenge button.
	/// </summary>
	private bool isStep2 = false;
	public PagesManager NavigationPageController;

	public GameObject recordAlert;
	/// <summary>
	/// viewTime records when battleRecord was fetched; OnBtnBattleRecordClick reuses the cached
	/// record for under 30 seconds.
	/// </summary>
	public long viewTime;
	public JSONNode battleRecord = null;
	protected PlayerData currentTargetOpponent = null;

	/// <summary>
	/// Skips the request when the first opponent slot already holds data, so the list survives
	/// revisits. When the tutorial step PVPBattle1 is not done, it sends tutorial=1, otherwise 0.
	/// </summary>
	public void GetOpponentList()
	{
		//no need refresh opponent on every visit
		if (m_OpponentList != null && m_OpponentList [0].playerData != null)
			return;

		Utility.showLoadingIndicator (false);

		Hashtable apiParameters = new Hashtable ();

		if(TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PVPBattle1).AsBool() == false)
		{
			apiParameters.Add ("tutorial", 1);
		}
		else
		{
			apiParameters.Add ("tutorial", 0);
		}

		APIRequest.APICall (APIPath.PVP_OpponentList, NetworkHandler.HTTP_METHOD_GET, apiParameters, (responseJSONNode) => {
			SetOpponentList(responseJSONNode["pvp_meta_value"]["user_info"]);
		},Utility.hideHalfLoadingIndicator);
	}
	//刷新玩家
	void RefreshOpponentList()
	{
		// A paid refresh first asks for confirmation and checks the gem balance, and stops with
		// the gem dialog if it is short. A free refresh sends at once. Both send the current cost
		// as "gem_cost".
		if (refreshOpponentCost > 0) {
			Utility.ShowConfirmDialog(Localization.Get ("notice"), Localization.Get ("refreshPVPOpponentMessage"), () => {
				if (MainGameController.RunningGame.playerInfo.GemsAmount < refreshOpponentCost)
				{
					Utility.ShowGemNotEnoughDialog();
					return;
				}
				else
				{
					Utility.showLoadingIndicator(false,.5f);
					
					Hashtable apiParameters = new Hashtable();
					apiParameters.Add ("gem_cost", refreshOpponentCost);

					APIRequest apiRequest = new APIRequest(APIPath.PVP_RefreshOpponent, NetworkHandler.HTTP_METHOD_POST, apiParameters);
					
					APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, RefreshCallback, (www, apiError) => {
						Utility.hideHalfLoadingIndicator();
					}, (modifedNode) =>{
						Utility.hideHalfLoadingIndicator();
						// The modified-node callback overwrites the local count with the server's
						// refresh_opponent value and recomputes the price.
						refreshOpponentCount = modifedNode["me"]["refresh_opponent"].AsInt;
						UpdateRefreshLabel();
					});
				}
			},null,true,false);
		} else {
			Utility.showLoadingIndicator(false,.5f);
			
			Hashtable apiParameters = new Hashtable();
			apiParameters.Add ("gem_cost", refreshOpponentCost);

			APIRequest apiRequest = new APIRequest(APIPath.PVP_RefreshOpponent, NetworkHandler.HTTP_METHOD_POST, apiParameters);
			
			APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, RefreshCallback, (www, apiError) => {
				Utility.hideHalfLoadingIndicator();
			}, (modifedNode) =>{
				Utility.hideHalfLoadingIndicator();
				refreshOpponentCount = modifedNode["me"]["refresh_opponent"].AsInt;
				UpdateRefreshLabel();
			});
		}
	}
	//刷新玩家後
	void RefreshCallback (JSONNode responseJSONNode)
	{
		Utility.hideHalfLoadingIndicator();
		
		// Counts the refresh locally, so the next price is shown before any later sync from the
		// server.
		refreshOpponentCount += 1;
		UpdateRefreshLabel();
		
		// The opponent list is replaced only when the reply contains user_info.
		if (responseJSONNode["pvp_meta_value"]["user_info"] != null) {
			SetOpponentList(responseJSONNode["pvp_meta_value"]["user_info"]);
		}

		Utility.ShowAlertMessageBox(string.Empty, Localization.Get ("refreshPVPOpponentContent"));
	}
	//刷新按鈕
	public void UpdateRefreshLabel()
	{

		// Price rule: the first pvp_refresh_opponent_limit refreshes are free, then the price
		// doubles each time up to pvp_refresh_cap steps. For example, with limit 3, cap 4 and base
		// 10, counts 0 to 2 cost 0, count 3 costs 10, count 4 costs 20, count 5 costs 40, and
		// count 6 and above cost 80.
		if (refreshOpponentCount < ServerSettingManager.Instance.pvp_refresh_opponent_limit) {
			refreshOpponentCost = 0;
		} else if (refreshOpponentCount + 1 >= ServerSettingManager.Instance.pvp_refresh_cap + ServerSettingManager.Instance.pvp_refresh_opponent_limit) {
			refreshOpponentCost = (int)(ServerSettingManager.Instance.pvp_refresh_gem_cost * System.Math.Pow(2, ServerSettingManager.Instance.pvp_refresh_cap - 1));
		} else {
			refreshOpponentCost = (int)(ServerSettingManager.Instance.pvp_refresh_gem_cost * System.Math.Pow(2, refreshOpponentCount - ServerSettingManager.Instance.pvp_refresh_opponent_limit));
		}

		// Only one of the two badges is visible: the gem price when paid, or the remaining free
		// count (for example "3/3" at count 0) when free.
		refreshOpponentCostLabel.transform.parent.gameObject.SetActive (refreshOpponentCost > 0);
		freeRefreshOpponentCountLabel.transform.parent.gameObject.SetActive (refreshOpponentCost == 0);

		if (refreshOpponentCost > 0) {
			refreshOpponentCostLabel.text = refreshOpponentCost.ToString ();
		} else {
			freeRefreshOpponentCountLabel.text = (ServerSettingManager.Instance.pvp_refresh_opponent_limit - refreshOpponentCount) + "/" + ServerSettingManager.Instance.pvp_refresh_opponent_limit;
		}

		m_BtnRefresh.gameObject.SetActive(true);
	}

	public void RecordUpdateCallBack (JSONNode node) {
		battleRecord = node;
		viewTime = GameTime.Instance.ServerUnixForCountDown;
		 
		string format = "yyyy-MM-dd HH:mm:ss";
		// PlayerPrefs returns an empty string when the key is missing; the exact format string
		// must match the one used when the time was stored, or ParseExact throws.
		string lastTime = PlayerPrefs.GetString("lastDefBattleTime");
		
		if(lastTime != null && lastTime != string.Empty)
		{
			MainGameController.RunningGame.playerInfo.PvPInfo.lastDefBattleTime = DateTime.SpecifyKind(DateTime.ParseExact(lastTime, format, System.Globalization.CultureInfo.InvariantCulture),DateTimeKind.Local);
		}else
		{
			// Without a stored time, the epoch is used, so any record counts as newer and the
			// alert shows.
			MainGameController.RunningGame.playerInfo.PvPInfo.lastDefBattleTime = new DateTime(1970,1,1,0,0,0);
		}
		
		// Only the first record that has pvp_data decides the alert: it is shown when that battle
		// is later than the last one the player viewed.
		foreach (JSONNode battleData in node["defend_records"].AsArray) {
			
			if (battleData["pvp_data"] != null) {
				PvPRecord record = new PvPRecord (battleData);
				recordAlert.SetActive(record.BattleTime > MainGameController.RunningGame.playerInfo.PvPInfo.lastDefBattleTime);
				break;
			}
			
		}
	}

	private void RefreshPvPInfoCallback(JSONNode responseJSONNode){
		PlayerData data = MainGameController.RunningGame.playerInfo;
		data.SetPvPInfo (responseJSONNode);

		SetPvPInfoSelf (data);

		// Defaults to the current server time when the reply has no quarter_end_time, which makes
		// the season label read as ended.
		DateTime quarter_end = GameTime.Instance.ServerTime;
		
		if (responseJSONNode["quarter_end_time"] != null) {
			long endTime = responseJSONNode["quarter_end_time"].AsLong;
			quarter_end = Utility.UnixtimeToDateTime(endTime);
		}
		
		SetupSeasonEndTime(quarter_end);
		
		refreshOpponentCount = responseJSONNode["me"]["refresh_opponent"].AsInt;
		UpdateRefreshLabel();
		
		_maxPvPRefillCount = ServerSettingManager.Instance.pvp_refill_cost_dict.Count;
		MainGameController.RunningGame.playerInfo.m_PvPRefillCount = responseJSONNode["me"]["pvp_refill_count"].AsInt;
		
		lastChallengeTime = responseJSONNode["me"]["pvp_last_used_time"].AsLong;
		
		// Still cooling down if now is before last use + cooldown + 5 seconds; for example, with
		// last use 1000 and cooldown 600, challenges unlock at 1605. The elements are locked here
		// and the countdown text is left to Update.
		if (GameTime.Instance.ServerUnixForCountDown < lastChallengeTime + ServerSettingManager.Instance.pvp_challenge_cooldown + 5f) {
			canChallenge = false;
			//refresh challenge button;
			foreach(PvPPlayerElement element in m_OpponentList){
				element.canChallenge = canChallenge;
			}
			m_BtnCdReduce.gameObject.SetActive(true);
		} else {
			canChallenge = true;
			challengeStatusLabel.text = Localization.Get("canChallenge");
			m_BtnCdReduce.gameObject.SetActive(false);
		}
		
		Utility.hideHalfLoadingIndicator();
	}

	private void Awake()
	{
		m_BtnReward.LabelString = Localization.Get("pvpRewardPreview");
		m_BtnBattleRecord.LabelString = Localization.Get("pvpRecord");
		m_BtnDefTeam.LabelString = Localization.Get("pvpDefTeam");
		m_LabelChallenge.text = Localization.Get("challengeRemain") + ":";
		m_SeasonCDTitle.text = Localization.Get("seasonCountdownTitle") + " :";
		// Each element reports clicks to onBattleBtnClicked and stays hidden until SetOpponentList
		// finds an opponent with pets for it.
		foreach(PvPPlayerElement element in m_OpponentList){
			element.OnPVPBattleBtnClicked = onBattleBtnClicked;
			element.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Must be started with StartCoroutine. Each WaitAPIFinish keeps the calls in order, so the
	/// battle record and the opponent list are requested only after PVP_Init has filled playerInfo.
	/// </summary>
	public IEnumerator Init ()
	{
		//set PVP data
		refreshMyPVPInfo ();
		yield return StartCoroutine (APIRequester.WaitAPIFinish ());	 //PlayerInfo、PVPInit、是同一個API	
		Utility.showLoadingIndicator(false);
		//read myself play data
		APIRequest.APICall (APIPath.PVP_battle_record, NetworkHandler.HTTP_METHOD_GET, null, RecordUpdateCallBack);
		yield return StartCoroutine (APIRequester.WaitAPIFinish ());
		SetPvPInfoSelf (MainGameController.RunningGame.playerInfo);
		GetOpponentList ();
		yield return StartCoroutine (APIRequester.WaitAPIFinish ());
	}

	/// <summary>
	/// Returns true while tutorial step PVPBattle1 is unfinished, after showing the guide text
	/// whose dismissal points a finger at the next target. It returns false once the step is done.
	/// </summary>
	public bool TutorialCheck()
	{
		if(TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PVPBattle1).AsBool() == false)
		{
			if(isStep2 == false)
			{
				GuideDialog.ShowGuideText(Localization.Get("guide_msg_904.2"), GuideDialogPosition.Center, () => {
					GuideDialog.DismissGuideText();
					PagesManager navCon = MainGameController.RunningGame.pageManager;
					navCon.TutorialControl.ShowFingerOnTarget(m_BtnDefTeam.Btn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
				});

				isStep2 = true;
				return true;
			}

			GuideDialog.ShowGuideText(Localization.Get("guide_msg_904.3"), GuideDialogPosition.Center, () => {
				GuideDialog.DismissGuideText();
				PagesManager navCon = MainGameController.RunningGame.pageManager;
				navCon.TutorialControl.ShowFingerOnTarget(m_OpponentList[0].BtnChallenge.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
			});
				
			return true;
		}

		return false;
	}

	void Update()
	{
		// Runs only while locked. It rewrites the countdown each frame, and once server time
		// passes the deadline it unlocks the page, hides the skip button and re-enables every
		// element.
		if (canChallenge == false) {
			var t = GameTime.Instance.ServerUnixForCountDown;
			var t2 = lastChallengeTime + ServerSettingManager.Instance.pvp_challenge_cooldown + 5;
			if (t < t2) {
				challengeStatusLabel.text = Localization.Get ("challengeCoolDown") + ":  [FF2B00]" + Utility.TimeString (t2, t, true) + "[-]";
			} else {
				canChallenge = true;
				challengeStatusLabel.text = Localization.Get ("canChallenge");
				m_BtnCdReduce.gameObject.SetActive(false);
				foreach (PvPPlayerElement element in m_OpponentList) {
					element.canChallenge = canChallenge;
				}
			}
		}
	}

	public void refreshMyPVPInfo()
	{
		Utility.showLoadingIndicator (false);
		APIRequest.APICall (APIPath.PVP_Init, NetworkHandler.HTTP_METHOD_GET, null, RefreshPvPInfoCallback,Utility.hideHalfLoadingIndicator);
	}


	/// <summary>
	/// Builds the battle metadata, prepares the battle, switches the player into PVP_ATK mode and
	/// pushes the team arrangement page in attack mode.
	/// </summary>
	public void pushToPVPATKPage(PlayerData opponentData)
	{
		//Set BattleObject MetaData
		GameEngine_Battle.BattleObject battleObject = new GameEngine_Battle.BattleObject ();
		
		battleObject.BattleName = Localization.Get ("battleStage");
		battleObject.OpponentUserId = _opponentUserId;
		battleObject.BattleNumber = Config.PVPBattleNumber;
		battleObject.Meta.OpponentData = opponentData;
		
		GameEngine_Battle.BattleManager.PrepareBattle (battleObject);
		
		MainGameController.RunningGame.playerInfo.currentBattleMode = PlayerData.PlayerBattleMode.PVP_ATK;
		currentTargetOpponent = opponentData;

		TeamArrangementPage teamArrangement = TeamArrangementPage.PushPage (TeamArrangementPage.TeamPageMode.PVP_attack, true);
	}

	//對手集合,常用--(opponent)
	public void SetOpponentList(JSONNode userListNode)
	{
		if (userListNode != null)
		{
			JSONArray userArray = userListNode.AsArray;
			
			// Fills at most min(OPPONENT_MAX, m_OpponentList.Count) slots. A slot is hidden when
			// the reply has no entry for it or the entry has an empty pet_serial; a hidden slot
			// keeps its previous data.
			for (int i = 0; i < OPPONENT_MAX && i < m_OpponentList.Count; i++) {
				if (m_OpponentList [i] != null) {
					if (userArray.Count > i) {
						m_OpponentList[i].gameObject.SetActive(userArray[i]["pet_serial"].AsArray.Count > 0);
						if(userArray[i]["pet_serial"].AsArray.Count > 0){
							// Each opponent gets a fresh PlayerData built from the entry's player
							// info, pets and god pets, and inherits the current canChallenge
							// state.
							PlayerData opponentData = new PlayerData(null);
							opponentData.SetPlayerInfo(userArray[i]);
							opponentData.SetPetList(userArray[i]["pet_serial"].AsArray);
							opponentData.SetGodPetList(userArray[i]["pet_god_serial"].AsArray);
							m_OpponentList[i].SetupPvPData(opponentData);
							m_OpponentList[i].canChallenge = canChallenge;
						}
					}else{
						m_OpponentList[i].gameObject.SetActive(false);
					}
				}
			}
		}
		else
		{
			Utility.Trace("[Warnning] "+name+" -- Unity setup error {No fdSelecionBasePerfab}");
		}

		// The loading indicator is hidden in both branches, including when the node is null.
		Utility.hideHalfLoadingIndicator();
	}
	//獎勵點數
	public void AdjustPointBar(int score, int maxScore)
	{
		// The fill fraction is score over maxScore; for example, 1500 of 2000 gives 0.75 and the
		// label "1500/2000". SetPvPInfoSelf resets it with a maximum of 1 so the division is
		// defined.
		m_PointBar.value = (1f * score) / maxScore;
		m_PointLabel.text = score + "/" + maxScore;
	}
	//段位
	public void AdjustRankIcon(PvPData.ERank rank)
	{
		m_ModRankIcon.Rank = rank;
	}
	//挑戰數量
	public void AdjustChallengeRemain(int RemainCount, int Total)
	{
		m_LabelChallengeRemain.text = RemainCount + "/" + Total;

		// The refill button shows only while challenges are used up to some degree; when remain
		// equals total, including the 0/0 reset, it is hidden.
		m_BtnRefillChallengeLimit.gameObject.SetActive(RemainCount != Total);
	}
	//整理PvP資訊
	public void SetPvPInfoSelf(PlayerData selfData)
	{
		// Resets the rank, points and challenges to defaults first, so a null selfData leaves the
		// display at rank D and empty counts.
		AdjustPointBar(0, 1);
		AdjustRankIcon(PvPData.ERank.D);
		AdjustChallengeRemain(0, 0);

		if(selfData != null)
		{
			PvPData.ERank rank = Converter.EloScoreToRank(selfData.PvPInfo.ELOScore);
			
			AdjustPointBar(Mathf.FloorToInt((float)selfData.PvPInfo.ELOScore), Converter.GetRankMaxPoint(rank));
			AdjustRankIcon(rank);
			AdjustChallengeRemain(selfData.PvPInfo.ChallengeRemain, selfData.PvPInfo.ChallengeLimit);
		}
	}
	
	public void SetupSeasonEndTime (DateTime endTime)
	{	
		//update if end time is more far
		if (endTime > _seasonEndDate) {
			_seasonEndDate = endTime;
		}
        if (_seasonEndDate.CompareTo(GameTime.Instance.ServerTime) > 0)
        {
			TimeSpan timeRemain = _seasonEndDate.Subtract(GameTime.Instance.ServerTime);
			// Ticks immediately and then every second, recomputing from server time. AddTo(this)
			// ends the subscription when this component's GameObject is destroyed.
			Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1)).Subscribe((long s) => {
				if (_seasonEndDate.CompareTo(GameTime.Instance.ServerTime) > 0) {
					timeRemain = _seasonEndDate.Subtract(GameTime.Instance.ServerTime);
					m_SeasonCD.text = Utility.GetLansaviaTimerFormat(timeRemain);
				} else {
					m_SeasonCD.text = Localization.Get("ended");
				}
			}).AddTo(this);
		}else{
			m_SeasonCD.text = Localization.Get("ended");
		}
	}
	
	
	/////////////////////////////////////////////////////////////////////////////
	//Event Handler
	public void OnBtnRewardClick()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		CommonMethod.ShowPopUpPage (m_RewardPopUpPref, false);

		UserActivityStream.Instance.ViewPage("PVP_Reward");
	}
	
	//get battle record
	private void onBattleRecordReceived(JSONNode node){
		battleRecord = node;
		// Opening the record list clears the new-defence alert.
		recordAlert.SetActive (false);
		
		Utility.hideHalfLoadingIndicator();
		
		m_RecordPopUpPage = CommonMethod.ShowPopUpPage (m_RecordPopUpPref, false);
		m_RecordPopUpPage.GetComponent<PvPRecordPopup>().initPage();
		m_RecordPopUpPage.GetComponent<PvPRecordPopup>().SetupRecordData(node);

		MainGameController.RunningGame.RestorePageActionEnd();
		UserActivityStream.Instance.ViewPage("PVP_Replay");
	}
	
	public void OnBtnBattleRecordClick()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		// A record fetched less than 30 seconds ago (by viewTime) is shown without a request;
		// otherwise it is fetched again.
		if (battleRecord != null && GameTime.Instance.ServerUnixForCountDown - viewTime < 30) {
			onBattleRecordReceived(battleRecord);
		} else {
			Utility.showLoadingIndicator (false,.5f);
			APIRequest.APICall (APIPath.PVP_battle_record, NetworkHandler.HTTP_METHOD_GET, null, onBattleRecordReceived, Utility.hideHalfLoadingIndicator);
		}
	}
	
	public void OnBtnDefTeamClick()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		MainGameController.RunningGame.playerInfo.currentBattleMode = PlayerData.PlayerBattleMode.PVP_DEF;
		TeamArrangementPage.PushPage (TeamArrangementPage.TeamPageMode.PVP_deff, false);

		UserActivityStream.Instance.ViewPage("PVP_DefTeam");
	}

	public void OnBtnRefreshClick()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		RefreshOpponentList();
	}

	//挑戰數量補充
	public void OnBtnRefillClick()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		Utility.Trace("OnBtnRefillClick");
		// Ignores clicks while a refill request is in flight.
		if (pvpLimitRefilling)
			return;

		ProgressionSetting progressionSetting = MainGameController.RunningGame.playerInfo.GetCurrentProgressionSetting();
		int maxRefillCount = progressionSetting.pvpResetLimit;
		int _nowRefillCount = MainGameController.RunningGame.playerInfo.m_PvPRefillCount;
		// The limit here comes from the player's progression setting, not the cost dictionary. The
		// dialog shows the chances left; for example, limit 3 with 1 used reads "2/3".
		if (maxRefillCount > _nowRefillCount) {
			Utility.ShowConfirmPurchaseDialog (Localization.Get ("popup_reset_challenge"),
				Localization.Get ("popup_reset_challenge_confirm"),
				RewardType.Gem,
				refillCost,
				string.Empty,
                OnConfirmRefillCLick, null, true,
				"(" + Localization.Get ("purchaseChances") + " " + (maxRefillCount - _nowRefillCount) + "/" + maxRefillCount + ")");
		} else {
			// When out of chances, players already at the highest progression level get a plain
			// notice; the others get a dialog that opens the VIP page.
			if(MainGameController.RunningGame.playerInfo.progressionLevel >= ServerSettingManager.Instance.dict_ProgressionSetting.Count)
			{
				Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get ("outOfResetChances_VIPMax"), null, null, true, true);
			} else {
				Utility.ShowConfirmVIPDialog (Localization.Get ("notice"),
					Localization.Get ("outOfResetChances"), () => {
						NavBar.Instance.navTopBar.OnVIPButtonClick ();
					}, null, true);
			}
		}
	}

	private void OnConfirmRefillCLick(){
		// Captures the price before the request; the flag blocks further refills until a callback
		// clears it.
		useRefill = refillCost;
		pvpLimitRefilling = true;
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		Hashtable apiParameters = new Hashtable ();
		apiParameters.Add ("gem_cost", useRefill);

		APIRequest apiRequest = new APIRequest (APIPath.PVP_Refill, NetworkHandler.HTTP_METHOD_POST, apiParameters);
		
		APIRequester.Instance.SendAPIRequestWithResponse (apiRequest, (responseNode) => {  //SUCCESS
			
			OnSuccessRefill(responseNode);
			
		}, (www, apiError) => {   
			Utility.hideHalfLoadingIndicator();
			pvpLimitRefilling = false;
		},(modifedNode) => {
			pvpLimitRefilling = false;
			// The modified-node callback syncs the refill count from the server and redraws the
			// challenge counter.
			MainGameController.RunningGame.playerInfo.m_PvPRefillCount = modifedNode["me"]["pvp_refill_count"].AsInt;
			AdjustChallengeRemain (MainGameController.RunningGame.playerInfo.PvPInfo.ChallengeRemain, MainGameController.RunningGame.playerInfo.PvPInfo.ChallengeLimit);
		});
	}

	private void OnSuccessRefill(JSONNode responseNode){
		//data
		pvpLimitRefilling = false;
		// On success, the remaining challenges are set to the full limit locally without waiting
		// for a fresh PVP_Init.
		MainGameController.RunningGame.playerInfo.PvPInfo.ChallengeRemain = MainGameController.RunningGame.playerInfo.PvPInfo.ChallengeLimit;
		AdjustChallengeRemain (MainGameController.RunningGame.playerInfo.PvPInfo.ChallengeRemain, MainGameController.RunningGame.playerInfo.PvPInfo.ChallengeLimit);
		
		UserActivityStream.Instance.UseGemOnFeature("PVP_Reset", useRefill);
		
		PopupAlert.ShowAlertMessage (Localization.Get("popup_refill_success"), 2.0f, "FFFFFFFF");
	}
	
	private void onBattleBtnClicked(PvPPlayerElement ele){
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		PlayerData myData = MainGameController.RunningGame.playerInfo;
		// An attack requires a defence team with at least one pet. Without one, the player is
		// offered a jump to the defence team page.
		if (myData.battleTeams [myData.localSetting.PVP_DEF_TeamID].PetList.Count > 0) {
			if (NavigationPageController != null) {
				//pvp remain
				if (myData.PvPInfo.ChallengeRemain > 0) {
					_opponentUserId = ele.playerData.UserID;
					pushToPVPATKPage (ele.playerData);
				} else {
					PopupAlert.ShowAlertMessage (Localization.Get ("popup_pvp_no_remain"), 2.0f, "ff0000"); 
				}
			}
		} else {
			Utility.ShowAlertWithCancel (Localization.Get ("popup_nodef_title"), Localization.Get ("popup_nodef_message"), () => {
				OnBtnDefTeamClick ();
			});
		}
	}
	
	
	public void OnClaimBtnClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		//clam remain reward
		GameObject mainCamera = GameObject.Find ("Camera");
		
		// The reward popup is loaded from Resources and parented under the object named "Camera"
		// at unit scale and zero offset; nothing happens when no such object exists.
		if (mainCamera != null) {
			
			GameObject confirmWindow = GameObject.Instantiate(Resources.Load("Prefabs/Pages UI/PVP/PVPRewardPopupPage") as GameObject) as GameObject;;
			confirmWindow.transform.parent = mainCamera.transform;
			confirmWindow.transform.localScale = Vector3.one;
			confirmWindow.transform.localPosition = Vector3.zero; 
		}
	}
	
	
	
	public void OnSeasonRewardListBtnClicked()
	{
	}

	//挑戰次數冷卻移除
	public void OnChallengeCDReduceButtonClick()
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);

		// Returns silently when HasEnoughAsset reports too few gems, or when a cooldown skip is
		// already in flight.
		if (!MainGameController.RunningGame.playerInfo.HasEnoughAsset (RewardType.Gem, "", ServerSettingManager.Instance.pvp_reset_cd_cost)) {
			return;
		}

		if (pvpCDRefilling) {
			return;
		}

		Utility.ShowConfirmPurchaseDialog (Localization.Get ("popup_reset_cooldown"), 
		                                   Localization.Get ("popup_reset_cooldown_confirm"), 
		                                   RewardType.Gem, 
		                                   ServerSettingManager.Instance.pvp_reset_cd_cost,
		                                   "", 
		                                   ChallengeCDReduce,null,true,"");
	}

	public void ChallengeCDReduce()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		// Blocks repeat purchases until one of the three callbacks clears the flag.
		pvpCDRefilling = true;
		Utility.showLoadingIndicator (false,.5f);

		Hashtable apiParameters = new Hashtable ();
		apiParameters.Add ("gem_cost", ServerSettingManager.Instance.pvp_reset_cd_cost);
		
		APIRequest apiRequest = new APIRequest (APIPath.PVP_CDReduce, NetworkHandler.HTTP_METHOD_POST, apiParameters);
		
		APIRequester.Instance.SendAPIRequestWithResponse (apiRequest, ChallengeCDReduceCallBack, (www, apiError) => {   
			Utility.hideHalfLoadingIndicator();
			pvpCDRefilling = false;
		}, (modifedNode) => {
			Utility.hideHalfLoadingIndicator();
			// The modified-node callback takes the server's last-use time, which Update then
			// measures the remaining cooldown against.
			lastChallengeTime = modifedNode["me"]["pvp_last_used_time"].AsLong;
			pvpCDRefilling = false;
		});
	}

	public void ChallengeCDReduceCallBack(JSONNode node)
	{
		Utility.hideHalfLoadingIndicator();
		// Zeroing the last-use time makes Update's next check find now past 0 + cooldown + 5,
		// which unlocks the challenges and hides the skip button.
		lastChallengeTime = 0;
		pvpCDRefilling = false;
	}
}
