/*
 * Drives one player row in NGUI lists: teammate selection, friend management, PvP battle and
 * ranking, guild members and management, guild boss ranking, and co-op results. importTeamateData
 * stores the row's TeamateData and fills or hides widgets according to SelectionType, so
 * SelectionType must be set before it runs. Row or icon taps go through FriendSelected, a 0.2
 * second delay and the _FDClicked delegate, which the mainPage setter binds to the owning page.
 * Button handlers post API requests to add a friend, accept or deny a guild join request, and give
 * or collect AP. They then update the stored data and the AP buttons, or destroy the row and
 * repack its grid. The static Utility.IS_CLICKED flag is shared by all rows and blocks a second
 * tap until the delayed callback has run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class FriendSelectionBase : MonoBehaviour
{
	public delegate void FDClickedDelegate(FriendSelectionBase sender);

    /// <summary>
    /// Picks which widgets importTeamateData fills and which branch SetDisplayMode acts on.
    /// </summary>
    public enum PlayerSelectionType
    {
        TeamateSelection,
        FriendManage,
        PVPBattle,
        PVPRanking,
        GuildMember,
        GuildBossMemberRanking,
        GuildManage,
        CoopResult
    }

	const int LINE_BREAK_SHORT= 275;
	const int LINE_BREAK_LONG = 448;
	const int RANK_X_POS_1 = 190;
	const int RANK_X_POS_2 = 52;
	const int SEND_AP_COIN_REWARD = 100;
	
	/// <summary>
	/// Called with this row by DelayFriendSelected. The mainPage setter overwrites it, so a handler
	/// assigned directly is replaced when the page is set.
	/// </summary>
	public FriendSelectionBase.FDClickedDelegate _FDClicked;
	private TeamateData _teamateData;
	
	/// <summary>
	/// A "{0}" format gives back the argument's string form unchanged.
	/// </summary>
	readonly string titleFormat = "{0}";
	
	/// <summary>
	/// Read-only. It changes only through importTeamateData and is null until that runs.
	/// </summary>
	public TeamateData teamateData
	{ 
		get{ return _teamateData; }
	}

	private FriendSelectionPage _mainPage;

	/// <summary>
	/// The page a teammate row belongs to; a tap on the row selects the teammate on that page.
	/// </summary>
	public FriendSelectionPage mainPage
	{
		get { return _mainPage; }
		set
		{
			_mainPage = value;
			// Setting null also clears the click delegate, so later taps on the row do nothing.
			_FDClicked = (value != null) ? new FDClickedDelegate(value.teamateSelected) : null;
		}
	}

	/// <summary>
	/// Puts the row into the list table and gives sprites without an atlas the shared atlas.
	/// </summary>
	public void init(GameObject atlasPrefab, GameObject table)
	{
		// The row is reparented even when no atlas is found.
		transform.parent = table.transform;
		UIAtlas atlas = (atlasPrefab != null) ? atlasPrefab.GetComponent<UIAtlas>() : null;
		if (atlas == null)
			return;
		// Passing true includes inactive children, so panels that importTeamateData or
		// SetDisplayMode switch on later also get the atlas. Sprites that already have an atlas
		// keep it.
		foreach (UISprite sprite in GetComponentsInChildren<UISprite>(true))
		{
			if (sprite.atlas == null)
				sprite.atlas = atlas;
		}
	}
	
	[SerializeField] protected GameObject _teamateInfoObj;
	[SerializeField] protected GameObject _friendInfoObj;
	[SerializeField] protected GameObject _skillInfoObj;
	[SerializeField] protected UISprite _linebreak;
	[SerializeField] protected UISprite _rankSprite;
	
	public PlayerSelectionType SelectionType;
	
	public UISprite sp_bg;
	public UILabel titleRank;
	public UILabel lb_petName;
	public UILabel lb_lv;
	public UILabel lb_ATK;
	public UILabel lb_HP;
	public UILabel lb_RHP;
	public UILabel m_TitleAttack;
	public UILabel m_TitleHP;
	public UILabel m_TitleRecovery;
	
	public UILabel lb_lastLogin;
	public UILabel lbLLTag;
	
	public UILabel lb_joinDate;
	public UILabel lbJDTag;
	
	public UILabel lb_PVPScore;
	public UILabel lbPVPScoreTag;
	
	public GameObject chatTop;
	
	public UISprite deathMatchTitle;
	
	public UIButton AddFriendBtn;
	public UISprite m_IconFriend;
	public UISprite m_IconGuildMate;
	public UIButtonModule m_BtnGiveAP;
	public UIButtonModule m_BtnCollectAP;
	public HUDText m_FloatingText;
	/// <summary>
	/// Invoked after the server confirms an AP gift, once the button state has been refreshed.
	/// </summary>
	public System.Action giveAPCallBack;
	
	public UILabel m_LabelSkillName;
	public UILabel m_TitleCD;	
	public UILabel m_LabelCD;
	public UILabel m_SkillDesc1;
	
	public GuildData GuildData;
	
	public UILabel lb_manpower;
	public UISprite guildIcon;
	public UILabel lb_guildName, lb_guildLvl;
	
	public UIButton AcceptBtn;
	public UIButton DenyBtn;
	
	public UISprite m_GuildRank;
	public UILabel m_LabelGuildRank;
	public UILabel m_LabelBuildPoint;
	public UILabel m_LabelDonatePoint;
	
	public UISprite RatingSprite;
	
	public UISprite PositionBGSprite;
	public UILabel PVPRaningLabel;
	public UILabel PVPPointsLabel;
	public UISprite PVPRankingIcon;

    public FriendSelectionBase.FDClickedDelegate OnPVPBattleBtnClicked;

    public UILabel CoopDamageLabel;
    public UILabel CoopContributionLabel;
    public PetIconController_v2 FdPetIcon;

    /// <summary>
    /// Hides the add, accept and deny buttons for every status passed in.
    /// </summary>
    void SwitchButtonMode(TeamateData.FriendRequestStatus RequestStatus)
    {
        AddFriendBtn.gameObject.SetActive(false);
        AcceptBtn.gameObject.SetActive(false);
        DenyBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// Puts the leader icon in an unselected state at depth 20 before the first frame.
    /// </summary>
    void Start()
    {
        if (null != FdPetIcon)
        {
            FdPetIcon.unlockSelectMode(false);
            FdPetIcon.IsSelected = false;
            FdPetIcon.setDepth(20);
        }
    }
	void Update()
	{		
	}

	/// <summary>
	/// The sound plays even when the tap is then ignored. Invoke finds DelayFriendSelected by name,
	/// so renaming that method silently stops selection.
	/// </summary>
	public void FriendSelected()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);	//Play Sound
		
		if(Utility.IS_CLICKED)
		{
			return;
		}
		
		Utility.IS_CLICKED = true;
		Invoke("DelayFriendSelected",0.2f);	
	}
	
	/// <summary>
	/// Resets the shared click flag after the page callback, which reopens taps for every row.
	/// </summary>
	public void DelayFriendSelected()
	{
		if(_FDClicked != null)
		{
			_FDClicked(this);
		}
		
		Utility.IS_CLICKED = false;
	}

    public void OnButtonClicked()
    {
        if(OnPVPBattleBtnClicked != null)
        {
            OnPVPBattleBtnClicked( this );
        }
    }
	
	/// <summary>
	/// Posts the row's user id as a friend request. On success the button is disabled and the local
	/// status becomes PENDING without reloading the data. When the third handler's JSON carries
	/// friend_id, that id is passed to the chat socket's AcceptFriend.
	/// </summary>
	public void OnAddFdClicked()
	{
		Hashtable apipath = new Hashtable();
		apipath[ "user_id" ] = _teamateData.UserID;
		
		APIRequest apiRequest = new APIRequest(APIPath.AddFdRequest, NetworkHandler.HTTP_METHOD_POST, apipath);
		apiRequest.dontShowDataOutOfSync = true;
		Utility.showLoadingIndicator();
		APIRequester.Instance.SendAPIRequestWithResponse(
			apiRequest,
			(responseJSONNode) =>
			{
				Utility.hideHalfLoadingIndicator();
				AddFriendBtn.isEnabled = false;
				_teamateData.FdStatus = TeamateData.FriendRequestStatus.PENDING;
			},
			( www, apiError) => {
				Utility.hideHalfLoadingIndicator();
			},
			( json )=>{
				Utility.hideHalfLoadingIndicator();
				if(json[ "friend_id" ] != null)
				{
					ChatSocket.Instance.AcceptFriend( (string)json[ "friend_id" ] );
				}
			}
		);
	}
	
	/// <summary>
	/// Accepts this user's guild request. The server's returned guild replaces the contents of the
	/// GuildData field, which must be assigned, and the row then removes itself from the list.
	/// </summary>
	public void OnAcceptGuildRequest()
	{
		Hashtable apipath = new Hashtable();
		apipath[ "request_user_id" ] = _teamateData.UserID;
		
		APIRequest apiRequest = new APIRequest(APIPath.AcceptGuildRequest, NetworkHandler.HTTP_METHOD_POST, apipath);
		Utility.showLoadingIndicator();
		
		APIRequester.Instance.SendAPIRequestWithResponse(
		apiRequest,
		(responseJSONNode) =>
		{
			Utility.hideHalfLoadingIndicator();
			GuildData.ImportData(responseJSONNode[ "guild" ]);
			Transform parentList = gameObject.transform.parent;
			// Destroy only takes effect at the end of the frame. Detaching first keeps this row
			// out of the Reposition call made in the same frame.
			gameObject.transform.parent = null;
			Destroy(gameObject);
			// Request UIGrid to Update
			UIGrid grid = parentList != null ? parentList.GetComponent<UIGrid>() : null;
			
			if(grid != null)
			{
				grid.enabled = true;
				grid.Reposition();
			}
		},
		( www, apiError) => {
			Utility.hideHalfLoadingIndicator();
		}
		);
	}
	
	/// <summary>
	/// Rejects this user's guild request and removes the row the same way as acceptance, without
	/// touching guild data.
	/// </summary>
	public void OnDenyGuildRequest()
	{
		Hashtable apipath = new Hashtable();
		apipath[ "request_user_id" ] = _teamateData.UserID;
		
		APIRequest apiRequest = new APIRequest(APIPath.DenyGuildRequest, NetworkHandler.HTTP_METHOD_POST, apipath);
		Utility.showLoadingIndicator();
		
		APIRequester.Instance.SendAPIRequestWithResponse(
		apiRequest,
		(responseJSONNode) =>
		{
			Utility.hideHalfLoadingIndicator();
			
			Transform parentList = gameObject.transform.parent;
			gameObject.transform.parent = null;
			// The row is detached before Destroy so that the Reposition below doesn't count it.
			Destroy(gameObject);
			// Request UIGrid to Update
			UIGrid grid = parentList != null ? parentList.GetComponent<UIGrid>() : null;
			
			if(grid != null)
			{
				grid.enabled = true;
				grid.Reposition();
			}
		},
		( www, apiError) => {
			Utility.hideHalfLoadingIndicator();
		}
		);
	}
	
    /// <summary>
    /// Icon taps are ignored during a tutorial and otherwise follow the same delayed path as a row
    /// tap.
    /// </summary>
    void iconClicked(PetIconController_v2 petIcon)
    {
        if (TutorialManager.DoingTutorial)
        { return; }
        FriendSelected();
    }

	/// <summary>
	/// A disabled collect button only shows the already-claimed notice and sends no request.
	/// </summary>
	public void onBtnCollectAPClicked()
	{
		if( m_BtnCollectAP.Btn.state == UIButtonColor.State.Disabled)
		{
			Utility.ShowAlertMessageBox(
				Localization.Get("notice"),
				Localization.Get("60001_GIFT_ALREADY_CLAIMED"),
				Localization.Get("close"));
			return;
		}
		
		Hashtable param = new Hashtable();
		param["fd_user_id"] = teamateData.UserID;
		
		Utility.showLoadingIndicator(false, 0f);
		
		APIRequest.APICall(APIPath.CollectOneAP
		                   , NetworkHandler.HTTP_METHOD_POST
		                   , param
		                   , (response)=>
		{
			Utility.hideHalfLoadingIndicator();
			
			// The record is dropped before updateGiveAPBtn so the button no longer shows a
			// collectable gift. Any rewards array in the response is turned into RewardData and
			// shown.
			InfoManagerOf<FriendAPReceiveRecord>.instance.Remove(teamateData.UserID);
			updateGiveAPBtn();
			
			if(response["rewards"] != null)
			{
				Utility.ShowRewardListPopup(
					response["rewards"].AsArray.Childs.Select(x=>new RewardData(x)).ToArray()
				    );
			}
		}
		      	, ()=>
		{
			Utility.hideHalfLoadingIndicator();
		}
		);
	}
	/// <summary>
	/// Acts only for friends. If a gift is allowed it is posted. Otherwise isCreateOver24Hr chooses
	/// which of two refusal messages to show.
	/// </summary>
	public void onBtnSendAPClicked()
	{
		if(_teamateData.playerType == PlayerData.PlayerDataType.Friend)
		{
			if(_teamateData.CanGiveAP == true)
			{
				Utility.showLoadingIndicator();
				
				Hashtable param = new Hashtable();
				param.Add("fd_user_id", _teamateData.UserID);
				APIRequest.APICall(APIPath.GiveFriendAP
				                   , NetworkHandler.HTTP_METHOD_POST
				                   , param
				                   , onSuccessAPSent
				                   , ()=>
				{
					Utility.hideHalfLoadingIndicator();
				}
				);
			}
			else if(_teamateData.isCreateOver24Hr == true)
			{
				Utility.ShowAlertMessageBox(
					Localization.Get("notice"),
					Localization.Get("cannotSendAP"),
					Localization.Get("close"));
			}
			else
			{
				Utility.ShowAlertMessageBox(
					Localization.Get("notice"),
					Localization.Get("cannotSendAP24"),
					Localization.Get("close"));
			}
		}
	}
	
	void onSuccessAPSent(SimpleJSON.JSONNode responseNode)
	{
		Utility.hideHalfLoadingIndicator();
		// Cleared before updateGiveAPBtn so the give button switches to the collect or disabled
		// state.
		_teamateData.CanGiveAP = false;
		
		updateGiveAPBtn();
		
		if(giveAPCallBack != null)
			giveAPCallBack();

		// The @amount placeholder in the localized text is replaced with the literal 30.
		PopupAlert.ShowAlertMessage(Localization.Get("giftAP").Replace("@amount", "30"), 2f, "08FC1C", 10002, false);
	}
	
	/// <summary>
	/// Checks in priority order. If giving is allowed, only the give button shows. Otherwise, if a
	/// received-AP record exists for this user, the collect button shows enabled. Otherwise friends
	/// see a disabled collect button, and for non-friends the give button is hidden and the collect
	/// button is left as it was.
	/// </summary>
	void updateGiveAPBtn()
	{
		if(teamateData.CanGiveAP == true)
		{
			m_BtnGiveAP.gameObject.SetActive(true);
			m_BtnCollectAP.gameObject.SetActive(false);
			m_BtnGiveAP.Btn.enabled = true;
			m_BtnGiveAP.Btn.SetState(UIButtonColor.State.Normal, true);
		}
		else if(InfoManagerOf<FriendAPReceiveRecord>.instance.InfoMap.ContainsKey(teamateData.UserID) == true)
		{
			m_BtnGiveAP.gameObject.SetActive(false);
			m_BtnCollectAP.gameObject.SetActive(true);
			m_BtnCollectAP.Btn.enabled = true;
			m_BtnCollectAP.Btn.SetState(UIButtonColor.State.Normal, true);
		}
		else
		{
			m_BtnGiveAP.gameObject.SetActive(false);
	
			if(_teamateData.playerType == PlayerData.PlayerDataType.Friend)
			{
				m_BtnCollectAP.gameObject.SetActive(true);
				m_BtnCollectAP.Btn.enabled = false;
				m_BtnCollectAP.Btn.SetState(UIButtonColor.State.Disabled, true);
			}
		}
	}

    /// <summary>
    /// The tag labels and the hidden AP buttons are set up before any null check, so they are
    /// prepared even when no data arrives. Everything else needs both the data and its leader pet.
    /// </summary>
    public void importTeamateData( TeamateData teamateDate )
    {
		if(lbLLTag != null) lbLLTag.text = Localization.Get("login") + ": ";
		if(lbJDTag != null) lbJDTag.text = Localization.Get("joinDate") + ": ";
		if(lbPVPScoreTag != null) lbPVPScoreTag.text = Localization.Get("pvpRank") + ": ";
		
		_teamateData = teamateDate;
        
		if(m_BtnCollectAP != null)
			m_BtnCollectAP.gameObject.SetActive(false);
		
		if(m_BtnGiveAP != null)
			m_BtnGiveAP.gameObject.SetActive(false);
		
		// The chat pin marker is driven by data only in FriendManage mode. In other modes it keeps
		// its scene state.
		if (chatTop && SelectionType == FriendSelectionBase.PlayerSelectionType.FriendManage)
		{
			chatTop.SetActive(_teamateData.chatSortTop);
		}
		
		if(deathMatchTitle != null)
		{
			Utility.GetDeathMatchTitle(teamateData.UserID, deathMatchTitle);
		}
		
		if (teamateDate != null && teamateData.LeaderPetData != null)
		{
            FdPetIcon.setupIcon(teamateData.LeaderPetData, PetIconController_v2.Mode.Normal, false, true, false);
            FdPetIcon._iconClicked = iconClicked;

			lb_petName.text = string.Format(titleFormat, teamateData.PlayerName);
			lb_petName.gameObject.SetActive(true);
			
			if (_rankSprite != null)
			{
				_rankSprite.gameObject.SetActive(true);
			}
				
			if (_skillInfoObj != null)
			{
				_skillInfoObj.SetActive(false);
			}
			if(titleRank != null)
			{
				titleRank.text = Localization.Get("rank")+":";
			}
			if(lb_lv != null)
			{
				lb_lv.text = string.Format( titleFormat, teamateData.Level.ToString() );
			}
            if(lb_guildName != null)
                lb_guildName.text = teamateData.GuildName;
			if(lb_guildLvl != null)
				lb_guildLvl.text = teamateData.guildData == null || teamateData.guildData.GuildRank == 0 ? string.Empty : teamateData.guildData.GuildRank.ToString();

			// Filled for every mode when the label exists. The PVPBattle and PVPRanking branches
			// write it again.
			if (PVPPointsLabel != null) PVPPointsLabel.text = ((int)teamateDate.PvPInfo.ELOScore).ToString();

		    if (SelectionType == PlayerSelectionType.CoopResult)
		    {
                CoopDamageLabel.text = teamateData.CoopDamageScore.ToString("N0");
                CoopContributionLabel.text = teamateData.CoopContribution.ToString("N0");
		    }
            else if (SelectionType == PlayerSelectionType.PVPBattle)
            {
                PVPRaningLabel.text = string.Format(titleFormat, teamateData.PvPInfo.PVPRanking.ToString());
            	PVPPointsLabel.text = string.Format(titleFormat, ((int)teamateData.PvPInfo.ELOScore).ToString());
            }
            else if (SelectionType == PlayerSelectionType.PVPRanking)
            {
            	// Rankings above 3 show as a number. Rankings 1 to 3 swap the label for a medal
            	// sprite, so ranking 2 shows UI_LeaderBoard_2nd. Any other value of 3 or below
            	// shows the icon with whatever sprite it already had.
            	if(teamateData.PvPInfo.PVPRanking > 3)
            	{
	                PVPRaningLabel.text = string.Format(titleFormat, teamateData.PvPInfo.PVPRanking.ToString());
	                PVPRaningLabel.gameObject.SetActive(true);
	                PVPRankingIcon.gameObject.SetActive(false);
            	}
            	else
            	{
            		PVPRaningLabel.gameObject.SetActive(false);
            		PVPRankingIcon.gameObject.SetActive(true);
            		switch(teamateData.PvPInfo.PVPRanking)
            		{
            		case 1:
            			PVPRankingIcon.spriteName = "UI_LeaderBoard_1st";
            			break;
            		case 2:
            			PVPRankingIcon.spriteName = "UI_LeaderBoard_2nd";
            			break;
            		case 3:
            			PVPRankingIcon.spriteName = "UI_LeaderBoard_3rd";
            			break;
            		}
            	}
            				
            	PVPPointsLabel.text = string.Format(titleFormat, ((int)teamateData.PvPInfo.ELOScore).ToString());
            }
            else if (SelectionType == PlayerSelectionType.GuildBossMemberRanking)
            {
                // The label shows GuildContribution, while the rating sprite is picked from
                // CoopContribution.
                CoopContributionLabel.text = teamateData.GuildContribution.ToString();
                RatingSprite.spriteName = GuildCoopBattleObject.SpriteNameFromContribution(teamateData.CoopContribution);
            }
            else
            {
            	// Friends are marked ACCEPTED on the shared data object before the request buttons
            	// are hidden.
            	if(teamateDate.playerType == PlayerData.PlayerDataType.Friend)
            	{
            		teamateData.FdStatus = TeamateData.FriendRequestStatus.ACCEPTED;
            	}
                SwitchButtonMode(teamateData.FdStatus);
                
                if (PlayerSelectionType.TeamateSelection == SelectionType)
                {
                    _teamateInfoObj.SetActive(true);
                    _friendInfoObj.SetActive(false);
					
					m_IconFriend.gameObject.SetActive(teamateData.playerType == PlayerData.PlayerDataType.Friend);
					
                    lb_ATK.text = teamateData.LeaderPetData.Attack.ToString();
                    lb_HP.text = teamateData.LeaderPetData.FullHP.ToString();
                    lb_RHP.text = teamateData.LeaderPetData.RecoveryHP.ToString();
                    m_TitleCD.text = Localization.Get("cooldown") + " :";
					
					// The first active skill fills the skill panel. A pet with no active skills
					// shows N/A in all three skill fields.
					m_LabelCD.text = teamateData.LeaderPetData.ActiveSkills.Count <= 0 ? "N/A" : teamateData.LeaderPetData.ActiveSkills[0].cd.ToString();
					m_LabelSkillName.text = teamateData.LeaderPetData.ActiveSkills.Count <= 0 ? "N/A" : teamateData.LeaderPetData.ActiveSkills[0].Name;
					// BBCode and line breaks are stripped so the description fits a single plain
					// label.
					m_SkillDesc1.text = teamateData.LeaderPetData.ActiveSkills.Count <= 0 ? "N/A" : teamateData.LeaderPetData.ActiveSkills[0].Description.RemoveBBCode().ReplaceNewLine().Trim();
					
				
				}
                else if (PlayerSelectionType.FriendManage == SelectionType
					|| PlayerSelectionType.GuildMember == SelectionType
                    || PlayerSelectionType.GuildManage == SelectionType)
                {
                    _teamateInfoObj.SetActive(false);
                    _friendInfoObj.SetActive(true);
                    lb_lastLogin.text = teamateData.LastLoginLocalizedString();
					
					// A join date of 0 or less counts as unset and leaves the label unchanged.
					if(lb_joinDate != null && teamateData.joinGuildDate > 0)
					{
						lb_joinDate.text = Utility.UnixtimeToDateString(teamateData.joinGuildDate, "dd/MM/yyyy");
					}
					
					if(lb_PVPScore != null && teamateData.PvPInfo != null)
					{
						lb_PVPScore.text = teamateData.PvPInfo.ELOScore.ToString();
					}
					
                    // Guild modes hide the guild name and both AP buttons and place the level
                    // label at x 212. In FriendManage mode friends get x 160, others x 212, and
                    // then the AP buttons are refreshed.
                    if (PlayerSelectionType.FriendManage != SelectionType)
                    {
                        lb_guildName.gameObject.SetActive(false);
						
						m_BtnGiveAP.gameObject.SetActive(false);
						m_BtnCollectAP.gameObject.SetActive(false);
						
						lb_lv.transform.localPosition = new Vector3(212f, 2.4f, 0f);
                    }
                    else
					{
						lb_lv.transform.localPosition = (teamateData.playerType == PlayerData.PlayerDataType.Friend)
							? new Vector3(160f, 2.4f, 0f)
							: new Vector3(212f, 2.4f, 0f);

				   		updateGiveAPBtn();
                    }
					
					if (PlayerSelectionType.GuildMember == SelectionType) {
						// The rank icon shows only for the leader (Icon_CEO) or co-leader
						// (Icon_SubCEO). Other members have it hidden and keep the previous sprite
						// name.
						m_GuildRank.gameObject.SetActive (teamateData.DataGuildMember.Position == GuildMemberData.GuildPos.Leader || teamateData.DataGuildMember.Position == GuildMemberData.GuildPos.CoLeader);
						if (teamateData.DataGuildMember.Position == GuildMemberData.GuildPos.Leader) {
							m_GuildRank.spriteName = "Icon_CEO";
						} else if (teamateData.DataGuildMember.Position == GuildMemberData.GuildPos.CoLeader) {
							m_GuildRank.spriteName = "Icon_SubCEO";	
						}
						m_LabelBuildPoint.text = teamateData.DataGuildMember.BuildAmount.ToString();
						m_LabelDonatePoint.text = teamateData.DataGuildMember.DonateAmount.ToString();
						m_LabelGuildRank.text = Converter.GetGuildRankName (teamateData.DataGuildMember.Position);
					}
					
					else if (PlayerSelectionType.GuildManage == SelectionType) {
						m_GuildRank.gameObject.SetActive(false);	
					}
                }
			}
		}       
    }
    

    /// <summary>
    /// Acts only on teammate-selection rows. Normal mode shows name, rank and stats. Any other mode
    /// hides those and shows the skill panel instead.
    /// </summary>
    public void SetDisplayMode( FriendSelectionPage.DisplayMode mode )
    {
        if (PlayerSelectionType.TeamateSelection == SelectionType)
        {
			if(mode == FriendSelectionPage.DisplayMode.Normal)
            {
                lb_petName.gameObject.SetActive(true);
                _rankSprite.gameObject.SetActive(true);
                _teamateInfoObj.SetActive(true);
                _skillInfoObj.SetActive(false);
            }
            else
            {
                lb_petName.gameObject.SetActive(false);
                _rankSprite.gameObject.SetActive(false);
                _teamateInfoObj.SetActive(false);
                _skillInfoObj.SetActive(true);
            }
        }
        
    }
    
}
