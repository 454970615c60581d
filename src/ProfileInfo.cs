/*
 * Fills the profile popup from the running game's player data and server settings: name, UID,
 * level, leader pet, progression, guild, current, highest and last-season PvP rank, the PvP
 * defence team, experience, and collection totals. On the first Show, Init builds the icon
 * objects, and it knows this is the first call because leaderIcon is still null. Show then fills
 * every section and plays the scale and alpha tweens forward. Hide plays them in reverse and waits
 * for them to finish, and Close chains Hide with the parent's Hide. Clicking the leader opens the
 * backpack in leader-select mode with a link back to this panel. PlayerProfile.SetLeader reads
 * leaderLast to skip a selection that did not change.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using Newtonsoft.Json.Linq;

public class ProfileInfo : MonoBehaviour {
	public PlayerProfile	parent;
	public UIWidget			popup;
	public TweenScale		tweenScale;
	public TweenAlpha		tweenAlpha;
	public UISprite			black;

	/// <summary>
	/// Pensonal
	/// </summary>
	[Header("Pensonal")]
	public UIWidget			pensonal;
	public UILabel			playerName;
	public UILabel			playerUID;
	public UILabel			playerRank;
	public UILabel			playerVIP;
	public PetIconController_v2 leaderIcon;
	public string			leader = string.Empty;
	/// <summary>
	/// Show sets this to the serial of the displayed leader, or to empty when there is none.
	/// </summary>
	public string			leaderLast = string.Empty;
	public UIButton			btnChangeLeader;
	public UISprite			expBar;
	public UILabel			expPercent;

	/// <summary>
	/// Guild
	/// </summary>
	[Header("Guild")]
	public UIWidget			guild;
	public UILabel			guildName;
	public UILabel			guildRank;

	/// <summary>
	/// PVP
	/// </summary>
	[Header("PVP")]
	public UIWidget			pvp;
	public UISprite pvpRank;
	public UILabel			pvpScore;
	
	// Last Season
	public UISprite highestPvpRank;
	public UILabel			highestPvpScore;
	public UISprite			lastPvpRank;
	public UILabel 			lastPvpScore;
	public UILabel 			lastPvpRanking;

	public UIGrid			pvpDefTeamGrid;
	/// <summary>
	/// Init replaces this array with four icons that it creates.
	/// </summary>
	public PetIconController_v2[]	pvpDefTeamPetIcons;
	public GodIcon		pvpDefTeamGodIcon;

	public UILabel progressionLabel;

	/// <summary>
	/// Battle Record
	/// </summary>
	[Header("Battle Record")]
	public UIWidget			battleRecord;
	public UILabel			highestDamage;
	public UILabel			highestCombo;

	/// <summary>
	/// Collect
	/// </summary>
	[Header("Collect")]
	public UILabel			collectPetsCount;
	public UISprite			collectPetsBar;
	public UILabel			collectGodsCount;
	public UISprite			collectGodsBar;
	public UILabel			collectMissionsCount;
	public UISprite			collectMissionsBar;




	private bool isClickChangeLeader = false;

	/// <summary>
	/// Holds the last progression response; Hide clears it.
	/// </summary>
	private JSONNode _progressionRecord;

	#region Init
	/// <summary>
	/// Creates the leader icon under the personal section at a fixed offset and scale. It then adds
	/// four pet icons and one god icon to the defence grid, and the god icon continues the PetIcon_
	/// naming as index 4. Reposition runs once, after all five icons are in the grid.
	/// </summary>
	void Init()
	{
		// Pensonal
		var _icon = Object.Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab")as GameObject) as GameObject;
		_icon.transform.parent = pensonal.transform;
		_icon.transform.localPosition = new Vector3(-220f, -90, 0);
		_icon.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
		leaderIcon = _icon.GetComponent<PetIconController_v2>();

		// PVP Def Team
		pvpDefTeamPetIcons = new PetIconController_v2[4];
		for(int i = 0; i < pvpDefTeamPetIcons.Length; i++) {
			_icon = Object.Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab")as GameObject) as GameObject;
			_icon.transform.parent = pvpDefTeamGrid.transform;
			_icon.transform.localPosition = Vector3.zero;
			_icon.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
			pvpDefTeamPetIcons[i] = _icon.GetComponent<PetIconController_v2>();

			_icon.name = "PetIcon_" + i;
			Utility.AddRenderOrder(_icon, 2);
		}
		_icon = Object.Instantiate(Resources.Load("Prefabs/Common/GodIconPrefab")as GameObject) as GameObject;
		_icon.transform.parent = pvpDefTeamGrid.transform;
		_icon.transform.localPosition = Vector3.zero;
		_icon.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
		pvpDefTeamGodIcon = _icon.GetComponent<GodIcon>();
		_icon.name = "PetIcon_" + 4;
		Utility.AddRenderOrder(_icon, 2);


		pvpDefTeamGrid.Reposition();
	}
	#endregion

	#region Show, Hide, Close
	public void Show() {

		// leaderIcon is assigned only by Init, so the icons are built once per instance.
		if(this.leaderIcon == null)
		{
			Init();
		}

		isClickChangeLeader = false;
		// 取得的資料都立即執行動作或變換畫面，
		// 可能有串流過程延誤或串流錯誤的狀況，
		// 如果拿到空值一律用資料預設值填充，偽裝成正常的狀態。
		var settingManager = ServerSettingManager.Instance;

		PlayerData p = MainGameController.RunningGame.playerInfo;

		playerName.text	 = p.PlayerName;
		playerUID.text	 = p.UserID;
		playerRank.text  = p.Level.ToString();

		if (p.LeaderPetData != null)
		{
			GameEngine_Pet.PetSerializedData_v2 data = p.LeaderPetData;

			leaderIcon.setupIcon(data, PetIconController_v2.Mode.PetDetailIcon);

			leaderLast = data.SerialId;
		}
		else
		{
			leaderIcon.setupIcon(null, PetIconController_v2.Mode.Normal);

			leaderLast = string.Empty;
		}

		// Shows one less than progressionLevel; for example, 3 is shown as "2".
		progressionLabel.text = (p.progressionLevel - 1).ToString() ;

		// The guild section is shown only when guild data exists and has a non-empty id.
		bool isGuild = p.guildData != null && !string.IsNullOrEmpty(p.guildData.GuildId);
		guild.gameObject.SetActive(isGuild);

		if (isGuild)
		{

			guildName.text = "[612C01]" + p.guildData.GuildName + "[-]";
			guildRank.text = p.guildData.GuildRank.ToString();

			GuildData myGuild = MainGameController.RunningGame.playerGuildData;
			if ( myGuild != null )
			{
				TeamateData member = myGuild.MemberList[p.UserID];
				
				// Members with any position other than Member get that position's name added after
				// the guild name.
				if ( member != null && member.DataGuildMember.Position != GuildMemberData.GuildPos.Member )
				{	
					guildName.text += "[796654](" + Converter.GetGuildRankName(member.DataGuildMember.Position) + ")[-]";
				}
				
			}
		}

		double score = p.PvPInfo.ELOScore;
		
		if(score.CompareTo(0) < 0)
			score = 0;
	

		// NONE uses the same sprite as rank D.
		switch(Converter.EloScoreToRank(p.PvPInfo.ELOScore))
		{
			case PvPData.ERank.D:
				pvpRank.spriteName = "PVPIcon_Back_D";
				break;
			case PvPData.ERank.C:
				pvpRank.spriteName = "PVPIcon_Back_C";
				break;
			case PvPData.ERank.B:
				pvpRank.spriteName = "PVPIcon_Back_B";
				break;
			case PvPData.ERank.A:
				pvpRank.spriteName = "PVPIcon_Back_A";
				break;
			case PvPData.ERank.S:
				pvpRank.spriteName = "PVPIcon_Back_S";
				break;
			case PvPData.ERank.NONE:
				pvpRank.spriteName = "PVPIcon_Back_D";
				break;

		}

		// Rounds down, so a score of 1532.8 is shown as "1532".
		pvpScore.text = Mathf.FloorToInt((float)p.PvPInfo.ELOScore).ToString();

		// The team is chosen by the locally saved PVP_DEF_TeamID. Extra icons are hidden, so a
		// team of 3 pets shows icons 0 to 2 and hides icon 3.
		PlayerBattleTeam pvpTeam = p.battleTeams[p.localSetting.PVP_DEF_TeamID];
		for(int i = 0; i < pvpDefTeamPetIcons.Length; i++) {
			pvpDefTeamPetIcons[i].gameObject.SetActive(i < pvpTeam.PetList.Count);
			if(pvpTeam.PetList.Count > i) {

				pvpDefTeamPetIcons[i].setupIcon(pvpTeam.PetList[i], PetIconController_v2.Mode.PetDetailIcon);
			}
		}

		// Only the first god of the team is shown; with no gods the god icon is hidden.
		if(pvpTeam.GodList != null && pvpTeam.GodList.Count > 0) {
			pvpDefTeamGodIcon.SetGodIcon(pvpTeam.GodList[0]);
			pvpDefTeamGodIcon.gameObject.SetActive(true);
		} else {
			pvpDefTeamGodIcon.gameObject.SetActive(false);
		}

		var allPetDict = ServerSettingManager.Instance.dict_AllPetBaseInfo;
		int petCount = 0;
		int petTotal = 0;

		// The counts exclude enemy entries. petTotal counts every non-enemy entry, and petCount counts
		// those whose starData ID is not -1. Example: 120 non-enemy pets of which 45 qualify gives
		// 45/120.
		foreach(var keyvalue in allPetDict)
		{
			var val = keyvalue.Value;
			if(val != null && val.is_enemy == false)
			{
				petTotal++;
				if(val.SerialPetData != null && val.SerialPetData.starData.ID != -1)
				{
					petCount++;
				}
			}
		}

		// Below max rank, InverseLerp places the experience inside the current level's range. For
		// example, with base 1000, next 1500 and experience 1200, the bar fills to 0.4 and the
		// label reads "1200/1500". At max rank the bar is full and the label shows the localized
		// max text.
		if(ServerSettingManager.Instance.maxRank > MainGameController.RunningGame.playerInfo.Level)
		{
			float expRatio = Mathf.InverseLerp(p.CurrentLevelBaseExp, p.NextLevelBaseExp, p.ExpAmount);
			expBar.fillAmount = expRatio;
			expPercent.text = "" + (int)(p.ExpAmount) + "/" +p.NextLevelBaseExp;
		}
		else
		{
			expBar.fillAmount = 1;
			expPercent.text = Localization.Get("max");
		}
		{

			
			// 收集
			float petCollectRatio = Mathf.Clamp01((float)petCount / (float)petTotal);
			// Clamp01 keeps the fill within 0 to 1, and the colour markup highlights only the
			// collected count.
			collectPetsCount.text = string.Format("[B3FF00FF]{0}[-]/{1}", petCount, petTotal);
			collectPetsBar.fillAmount = petCollectRatio;
			
			// The god bar compares the companions the user owns with all configured companions.
			int companionCount = CompanionManager.Instance.UserCompanions.Count;
			int companionTotal = CompanionManager.Instance.CompanionSettings.Count;
			float godCollectRatio = Mathf.Clamp01((float)companionCount / (float)companionTotal);
			collectGodsCount.text = string.Format("[B3FF00FF]{0}[-]/{1}", companionCount, companionTotal);
			collectGodsBar.fillAmount = godCollectRatio;
			
			// battle_mission is nested two levels deep, and each inner value is an array whose
			// length is added to the total. For example, inner arrays of 3 and 2 give 5 cleared
			// missions.
			int missionCount = settingManager.battleMission;
			int clearMissionRecord = 0;
			if (p.MetaNode != null && p.MetaNode["battle_mission"] != null)
			foreach (JProperty item in p.MetaNode["battle_mission"]) {
				foreach (JProperty value in item.Value) {
					JArray array = value.Value.ToObject<JArray>();
					if(array != null) {
						clearMissionRecord += array.Count;
					}
				}
			}
			
			float missionCollectRatio = Mathf.Clamp01((float)clearMissionRecord / (float)missionCount);
			collectMissionsCount.text = string.Format("[B3FF00FF]{0}[-]/{1}", clearMissionRecord, missionCount);
			collectMissionsBar.fillAmount = missionCollectRatio;
			
			// When MetaNode is null, the highest-record and highest-PvP labels keep whatever text
			// they had before.
			if(p.MetaNode != null) {
				JToken token;
				JObject gameMeta = null, pvpMeta = null;
				if(p.MetaNode.TryGetValue("game_meta", out token)) {
					gameMeta = JObject.Parse(token.ToString());
				}
				if(p.MetaNode.TryGetValue("pvp_meta", out token)) {
					pvpMeta = JObject.Parse(token.ToString());
				}
				
				// 最高紀錄
				if(gameMeta != null) {
					if(gameMeta["highest_dmg"] != null) {
						highestDamage.text = gameMeta["highest_dmg"].ToString();
					}
					if(gameMeta["max_combo"] != null) {
						highestCombo.text = gameMeta["max_combo"].ToString();
					}
				} else {
					// 如果拿到空值一律用資料預設值填充，偽裝成正常的狀態。
					highestDamage.text = "0";
					highestCombo.text = "0";
				}
				
				if(pvpMeta != null) {
					if(pvpMeta["highest_rating"] != null 
					   	&& !string.IsNullOrEmpty(pvpMeta["highest_rating"].ToString())) {
						// The rating is parsed as a float and rounded, so "1499.6" becomes 1500;
						// that number sets both the label and the rank sprite.
						int hrString = Mathf.RoundToInt(float.Parse(pvpMeta["highest_rating"].ToString()));
						highestPvpScore.text = hrString.ToString();
						switch(Converter.EloScoreToRank(hrString))
						{
						case PvPData.ERank.D:
							highestPvpRank.spriteName = "PVPIcon_Back_D";
							break;
						case PvPData.ERank.C:
							highestPvpRank.spriteName = "PVPIcon_Back_C";
							break;
						case PvPData.ERank.B:
							highestPvpRank.spriteName = "PVPIcon_Back_B";
							break;
						case PvPData.ERank.A:
							highestPvpRank.spriteName = "PVPIcon_Back_A";
							break;
						case PvPData.ERank.S:
							highestPvpRank.spriteName = "PVPIcon_Back_S";
							break;
						case PvPData.ERank.NONE:
							highestPvpRank.spriteName = "PVPIcon_Back_D";
							break;
						}
					} else {
						// 如果拿到空值一律用資料預設值填充，偽裝成正常的狀態。
						highestPvpScore.text = "0";
						highestPvpRank.spriteName = "PVPIcon_Back_D";
					}
				} else {
					// 如果拿到空值一律用資料預設值填充，偽裝成正常的狀態。
					highestPvpScore.text = "0";
					highestPvpRank.spriteName = "PVPIcon_Back_D";
				}
			}

			// Last-season values come from the running game rather than from MetaNode, so they are
			// updated even when MetaNode is null.
			lastPvpRanking.text = MainGameController.RunningGame.pvpLastSeasonRank.ToString();
			lastPvpScore.text = Mathf.RoundToInt((float)MainGameController.RunningGame.pvpLastSeasonScore).ToString("0");
			switch(Converter.EloScoreToRank(MainGameController.RunningGame.pvpLastSeasonScore))
			{
			case PvPData.ERank.D:
				lastPvpRank.spriteName = "PVPIcon_Back_D";
				break;
			case PvPData.ERank.C:
				lastPvpRank.spriteName = "PVPIcon_Back_C";
				break;
			case PvPData.ERank.B:
				lastPvpRank.spriteName = "PVPIcon_Back_B";
				break;
			case PvPData.ERank.A:
				lastPvpRank.spriteName = "PVPIcon_Back_A";
				break;
			case PvPData.ERank.S:
				lastPvpRank.spriteName = "PVPIcon_Back_S";
				break;
			case PvPData.ERank.NONE:
				lastPvpRank.spriteName = "PVPIcon_Back_D";
				break;
			}
			
			// The object is activated before the tweens start, so the popup animates in from the
			// tweens' start state.
			gameObject.SetActive(true);
			tweenScale.PlayForward();
			tweenAlpha.PlayForward();
		}

	}
	/// <summary>
	/// Waits for the reverse tweens to finish, then the parent's Hide deactivates this object and
	/// turns off the blocker.
	/// </summary>
	public IEnumerator Close() {
		yield return StartCoroutine(this.Hide());
		parent.Hide();
	}
	
	public IEnumerator Hide() {
		_progressionRecord = null;
		SoundManger.PlaySound(SoundManger.SoundEffectType.popup_close);	
		
		tweenScale.PlayReverse();
		tweenAlpha.PlayReverse();
		
		// Waits for the alpha tween's duration plus a small margin, so callers continue only after
		// the fade has finished.
		yield return new WaitForSeconds(tweenAlpha.duration + 0.03f);
	}
	#endregion

	public void OnClick_Close() {
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_back);	
		StartCoroutine(Close());
	}

	public void OnClick_Rename() {
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
		this.parent.ShowRename();
	}

	public void OnLeaderIconClick(PetIconController_v2 icon) {
		this.OnClick_Leader();
	}

	public void OnClick_Leader() {
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);	
		// Tutorial steps are compared by their numeric values; before CombatStory1 a hint is shown
		// and the backpack does not open.
		if((int)TutorialManager.CurrentTutorial.CurrentTutorialStep() < (int)TutorialStepID.CombatStory1)
		{
			string tipsString = string.Format(Localization.Get("tipsStringFormat_battle"),"《斯萊恩村落》第1話");
			Utility.ShwoErrorHUD(tipsString);
			return;
		}
		StartCoroutine(openPetPack());

	}

	/// <summary>
	/// Hides this panel and pushes the backpack page. It then gives the backpack a reference to
	/// this profile and puts it in leader-select, one-pet mode before hiding the parent.
	/// </summary>
	public IEnumerator openPetPack()
	{
		isClickChangeLeader = true;
		
		yield return StartCoroutine(this.Hide());
		
		GameObject pnlObj = MainSceneController.Instance.GetSummonList(false);
		CharacterBackpackPage backpackPage = pnlObj.GetComponent<CharacterBackpackPage>();
		
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(backpackPage, null, true);

			
		backpackPage.profile = this;
		backpackPage.isSelectLeader = true;
		backpackPage.setupOnePetMode(true);
		this.parent.Hide();
	}

	public void OnClick_ItemPack() {
		// Only plays a sound.
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);	
	}

	/// <summary>
	/// Sends a GET with no parameters. On success it stores the record, opens the progression bar
	/// and detail popups, moves the bar into the detail popup at a fixed offset, and closes this
	/// profile. A failure only hides the loading indicator.
	/// </summary>
	public void ShowProgressPopup() {
		APIRequest request = new APIRequest(APIPath.GetUserProgressionRecord, NetworkHandler.HTTP_METHOD_GET, null);
		Utility.showLoadingIndicator(false, 0.5f);
		APIRequester.Instance.SendAPIRequestWithResponse(request, new APIRequester.OnAPISuccessResponse((JSONNode responseJSONNode) => {
			Utility.hideHalfLoadingIndicator();
			_progressionRecord = responseJSONNode;

			GameObject progressionBar = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/VIP/ProgressionBar") as GameObject, false);
			progressionBar.GetComponent<ProgressionBar>().SetData(_progressionRecord);

			GameObject detailPopup = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/VIP/ProgressionDetailPopup") as GameObject, false);
			detailPopup.GetComponent<ProgressionDetailPopupPage>().SetData(_progressionRecord);

			progressionBar.transform.parent = detailPopup.transform;
			progressionBar.transform.localPosition = new Vector3(0f, 435f, 0f);

			OnClick_Close();
		}), new APIRequester.OnAPIFailedResponse((WWW www, APIError apiError) => {
			Utility.hideHalfLoadingIndicator();
		}), null, 10f, false);
	}
}
