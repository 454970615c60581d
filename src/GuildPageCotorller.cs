/*
 * Runs the guild home page: it loads guild detail from the server, fills the name, bulletin,
 * member count and rank progress, shows leader controls, and pushes sub-pages (lobby, boss,
 * building, altar, shop) as new navigation layers. getGuildDetail is the entry point from
 * WillBeBack and from restoring a page. It first fetches building metadata when buildingNode is
 * not cached and then the guild detail, while the donate reward data is fetched separately.
 * donateNode and buildingNode act as caches and are cleared after leaving the guild, so the next
 * load fetches them again. Once the detail arrives, a pending restore action can route straight
 * into the boss, building or shop page.
 */
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;

using SimpleJSON;

/// <summary>
/// Guild subpage.
/// </summary>
public class GuildPageCotorller : PageControllerBase
{
    /// <summary>
    /// Set in Awake, so it refers to whichever instance awoke last.
    /// </summary>
    public static GuildPageCotorller instance;
    [SerializeField] protected UILabel _rankLabel;
    [SerializeField] protected UILabel _nameLabel;
	[SerializeField] protected UILabel _bulletinLabel;
    [SerializeField] protected UILabel _memberCountLabel;
    [SerializeField] protected UISprite _ratingSprite;
    [SerializeField] protected UISprite _newApplySprite;
    [SerializeField] protected UI2DSprite _iconSprite;
    [SerializeField] protected GameObject _presidentControlObj;
    [SerializeField] protected UIScrollView _bulletinScrollView;
    [SerializeField] protected GameObject _guildLobbyPrefab;
    [SerializeField] protected GameObject _guildBossPrefab;
    [SerializeField] protected GameObject _guildBuildingPrefab;
    [SerializeField] protected GameObject _textEditorPrefab;
    [SerializeField] protected GameObject _guildAltarPrefab;
    [SerializeField] protected GameObject _guildShopPrefab;

    [SerializeField] protected UILabel _guildExpLabel;
    [SerializeField] protected UIProgressBar m_ExpProgressBar;

	public UISprite lockGuildWar;
	public UISprite lockGuildBoss;
	[SerializeField] protected GameObject guildBossNotice;


    /// <summary>
    /// Replaced on each successful guild detail load and shared with the running game's
    /// playerGuildData.
    /// </summary>
    protected GuildData _guildData;
	protected GameObject _guildLobbyGO = null;
	public GameObject donateRewardIcon;
	/// <summary>
	/// A null value means the next getGuildDetail requests the donate reward data again.
	/// </summary>
	public JSONNode donateNode = null;
	/// <summary>
	/// A null value means the next getGuildDetail requests building metadata before the guild
	/// detail.
	/// </summary>
	public JSONNode buildingNode = null;
	public TextEditorPopup textEditor;

	bool first;

    #region APIHandler
	public override void pageSignature() {
		signature = PageSignature.GuildPageCotorller;
	}

	public GuildData guildData {
		get {
			return _guildData;
		}
	}

	public override void Awake () {
		base.Awake ();
		instance = this;
	}

    public override void Start()
    {
        base.Start();
		// Insets the content panel by 120 at the top and 90 at the bottom, with no side insets.
		resizeContentPanel (new RectOffset (0, 0, 120, 90), contentFitType.fitWidth);

		startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
		startupUIMode = NavBar.NavBarMode._0Normal;

		MainSceneController.Instance.pageGuild = gameObject;
    }

	public override void PreDestroy ()
	{
		if (_guildLobbyGO != null) {
			// The lobby page object is kept across visits, so its cleanup is passed on from here.
			_guildLobbyGO.GetComponent<GuildLobbyNavPage> ().PreDestroy ();
		}
	}

	public override void TitleBarAfterIn() {
		base.TitleBarAfterIn();

		NavTitleBar titleBar = NavBar.Instance.navTitleBar;
		// Listeners are cleared first so each entry leaves the rule button with a single handler.
		titleBar.rightBtn.onClick.RemoveAllListeners ();
		titleBar.rightBtn.onClick.AddListener (ShowSystemInstruction);
		titleBar.rightBtn.btnLabel.text = Localization.Get ("menu_rule");
		titleBar.rightBtn.button.gameObject.SetActive (true);
	}

	public override void TitleBarBeforeIn () {
		base.TitleBarBeforeIn ();

		NavTitleBar titleBar = NavBar.Instance.navTitleBar;
		titleBar.leftBtn.button.gameObject.SetActive (false);
		titleBar.sortBtn.button.gameObject.SetActive (false);
		titleBar.title.text = title;
	}

	public override void didAppear()
	{
		Title = Localization.Get("guild");

		NavBar.Instance.ShowChatButton(true, true);

		if(guildBossNotice != null){
		}
	}

	public override void WillBeBack() {
		base.WillBeBack ();
		UpdateDonateRewardIcon ();

		// The icon is refreshed from the cached donate data first, and then everything is reloaded
		// from the server.
		getGuildDetail ();
	}

	public override void restorePageActionImplementation()
	{
		// Any routing to a restored sub-page happens later, inside the guild detail success
		// callback.
		getGuildDetail();
		base.restorePageActionImplementation ();
	}

    public void getGuildDetail()
    {
		Utility.showLoadingIndicator (false, 0.5f);

		// On Load Guild Detail
		System.Action apiGetGuild = () => {
	        // get guild detail
			APIRequest request = new APIRequest (APIPath.GetGuildDetail, NetworkHandler.HTTP_METHOD_GET);
	      	// Runs only after building metadata is in place, because the lobby EXP update and the
	      	// rank progress both read dict_GuildBuildingsInfo.
	      	APIRequester.Instance.SendAPIRequestWithResponse (
				request, 
				responseJSONNode => {
					Utility.hideHalfLoadingIndicator();
					// A response without "guild" leaves every label and _guildData as they were.
					if (responseJSONNode ["guild"] != null) {
						if(_guildData != null){
							_guildData.GuildBulletin = string.Empty;
						}

						// The running game and this page hold the same imported GuildData object.
						MainGameController.RunningGame.playerGuildData = _guildData = GuildDataManager.Manager.ImportGuildData (responseJSONNode ["guild"]);
						_nameLabel.text = _guildData.GuildName;
						_bulletinLabel.text = _guildData.GuildBulletin;
						_bulletinScrollView.ResetPosition ();

						// update exp of lobby
						ServerSettingManager.Instance.dict_GuildBuildingsInfo[GuildBuildingItem.GUILD_BUILDING_LOBBY_ID].EXP = _guildData.GuildExp;

						// Both run after the lobby EXP is written, so the rank bar reflects the
						// new value.
						updateMemberCount();
						updateGuildRankProgress();

						PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
						GuildMemberData playerGuildData = null;
						// If the player is not in MemberList, playerGuildData stays null and the
						// leader controls are hidden.
						if (_guildData.MemberList.ContainsKey (playerInfo.UserID)) {
							playerGuildData = _guildData.MemberList [playerInfo.UserID].DataGuildMember;
						}

						bool isPresident = false;
						if (playerGuildData != null) {
							// Leaders and co-leaders get the leader controls, and only for them is
							// the applying list fetched.
							isPresident = playerGuildData.Position == GuildMemberData.GuildPos.Leader || playerGuildData.Position == GuildMemberData.GuildPos.CoLeader;
							if (playerGuildData.Position == GuildMemberData.GuildPos.Leader || playerGuildData.Position == GuildMemberData.GuildPos.CoLeader) {
								getRequestList();
							} 
						}

						_presidentControlObj.SetActive(isPresident);

						// Boss and building routing leave the restore action open, and the boss
						// page ends it in its own didAppear; the shop route ends it here.
						if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.GuildBoss) {
							OnGuildBossClicked ();
						} else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.GuildBuilding) {
							OnGuildBuildingClicked ();
						} else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.GuildShop) {
							OnGuildShopClicked ();
							MainGameController.RunningGame.RestorePageActionEnd ();
						}
					}
				}, 
				(www, apiError) => { 
					Utility.hideHalfLoadingIndicator();
				}
	       	);
		};

		// request building node
		if (buildingNode == null) {
			APIRequest.APICall (APIPath.GuildBuildingDetail, NetworkHandler.HTTP_METHOD_GET, null, node => {
				// Only keys already present in dict_GuildBuildingsInfo are updated, and any other
				// key is ignored.
				if (node["meta_value"] != null) {
					foreach(string key in node["meta_value"].Keys){
						if( ServerSettingManager.Instance.dict_GuildBuildingsInfo.ContainsKey(key) ){
							ServerSettingManager.Instance.dict_GuildBuildingsInfo[key].UpdateMeta( node["meta_value"][key] );
						}
					}
				}

				buildingNode = node;
				apiGetGuild();
			});
		} else {
			apiGetGuild();
		}

		// request donateNode
		if(donateNode == null){
			// This request does not wait for the guild detail chain, so the two may finish in
			// either order.
			APIRequest.APICall (APIPath.GuildDonateReward, NetworkHandler.HTTP_METHOD_GET, null, node => {
				donateNode = node;
				UpdateDonateRewardIcon();
			});
		} else {
			UpdateDonateRewardIcon();
		}
    }

	void UpdateDonateRewardIcon(){
		bool donateRewardAvaliable = false;

		if(donateNode != null){
			int donatePoint = donateNode["oblation_point"].AsInt;
			JSONNode rewardSettings = donateNode["guild_altar_reward_settings"];

			if(rewardSettings != null){
				// Stops at the first reward that is available and not yet received; for example,
				// entries (1,1) and (1,0) turn the icon on at index 1. Missing data leaves the
				// icon hidden.
				for(int i = 0 ; i < rewardSettings.Count ; ++i){
					JSONNode reward = rewardSettings[i];

					if(reward != null && reward["available"].AsInt != 0 && reward["received"].AsInt == 0){
						donateRewardAvaliable = true;
						break;
					}
				}
			}
		}

		donateRewardIcon.SetActive(donateRewardAvaliable);
	}

	private void getRequestList()
	{
		APIRequest request = new APIRequest (APIPath.ApplyingList, NetworkHandler.HTTP_METHOD_GET);
		APIRequester.Instance.SendAPIRequestWithResponse (
			request,
			responseJSONNode => {
				if (responseJSONNode ["request_list"] != null) {
					// The count is the number of entries in request_list; a response without that
					// key leaves the count unchanged.
					_guildData.NewApplyCount = responseJSONNode ["request_list"].Count;
					checkNewApply();
				}
			},
			(www, apiError) => { 
				Utility.hideHalfLoadingIndicator();
			}
		);
	}

	private void checkNewApply()
	{
		// The badge is updated only when the sprite and the player's member data exist, but the
		// nav bar sign is checked either way.
		if(_newApplySprite != null && MainGameController.RunningGame.playerInfo.DataGuildMember != null){
			if(GuildHelper.CanInviteMember(MainGameController.RunningGame.playerInfo.DataGuildMember.Position) &&
				_guildData.NewApplyCount > 0){
				_newApplySprite.gameObject.SetActive (true);
			}
			else {
				_newApplySprite.gameObject.SetActive (false);
			}
		}

		NavBar.Instance.CheckGuildRequestSign();
	}

    #endregion

    #region NavEvent
    public void OnGuildAltarClicked()
    {
		// A new altar page is instantiated on every click and pushed under this page's parent.
		GameObject pageObj = GameObject.Instantiate(_guildAltarPrefab) as GameObject;
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		GuildAltar pg = pageObj.GetComponent<GuildAltar>();
		UserActivityStream.Instance.ViewPage ("GuildAlter_View");
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer (pg, this.gameObject.transform.parent);
    }

    public void OnChangeGuildBulletin() {
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_guild_editor);
		GameObject textEditorGo = GameObject.Instantiate (_textEditorPrefab) as GameObject;
		textEditorGo.transform.parent = this.gameObject.transform.parent;
		textEditorGo.transform.localPosition = Vector3.zero;
		textEditorGo.transform.localScale = Vector3.one;

		textEditor = textEditorGo.GetComponent<TextEditorPopup> ();
		textEditor.TitleLabel.text = Localization.Get ("editBulletin");
		textEditor.SetDefaultText (_guildData.GuildBulletin);

		// Input checking is off for the bulletin, while the description editor turns it on.
		textEditor.checkInput = false;

		textEditor.OnTextUpdated = (text, callback) => {
			// The back handler is cleared as soon as text is submitted.
			backButtonHandler = null;

			var param = new Hashtable();
			// Empty text is sent as a single space, while the label and GuildData keep the text as
			// entered.
			param.Add("guild_bulletin", (text != string.Empty) ? text : " "); 

			Utility.showLoadingIndicator(false, 0.5f);
			APIRequest request = new APIRequest (APIPath.GuildUpdateBulletin, NetworkHandler.HTTP_METHOD_POST, param);
			APIRequester.Instance.SendAPIRequestWithResponse (
				request, 
				responseJSONNode => {
					_bulletinLabel.text = text;
					_bulletinScrollView.ResetPosition ();
					_guildData.GuildBulletin = text;

					if(callback != null)
						callback();
					Utility.hideHalfLoadingIndicator();
				},
				(www, apiError) => { 
					Utility.hideHalfLoadingIndicator();
				}
			);
		};

		// Closing the editor by any path clears the back handler.
		textEditor.onCloseDelegate = () => { backButtonHandler = null; };

		backButtonHandler = () => {
			// The back button closes the open editor, if any, and then removes itself.
			if(textEditor != null)
				textEditor.OnClose();

			backButtonHandler = null;
		};
    }

    public void OnGuildShopClicked()
    {
        GameObject pageObj = GameObject.Instantiate(_guildShopPrefab) as GameObject;
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		GuildShopNavPage pg = pageObj.GetComponent<GuildShopNavPage>();
		UserActivityStream.Instance.ViewPage ("GuildShop_View");
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer (pg, this.gameObject.transform.parent);
    }

    public void OnChangeGuildDesc() {
		GameObject textEditorGo = GameObject.Instantiate (_textEditorPrefab) as GameObject;
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_guild_editor);
		textEditorGo.transform.parent = this.gameObject.transform.parent;
		textEditorGo.transform.localPosition = Vector3.zero;
		textEditorGo.transform.localScale = Vector3.one;

		textEditor = textEditorGo.GetComponent<TextEditorPopup> ();
		textEditor.TitleLabel.text = Localization.Get ("editDesc");
		textEditor.SetDefaultText (_guildData.GuildDesc);

		textEditor.checkInput = true;

		textEditor.OnTextUpdated = (text, callback) => {
			backButtonHandler = null;

			Utility.showLoadingIndicator(false, 0.5f);

			var param = new Hashtable();
			// As with the bulletin, empty text is sent as a single space, and only GuildDesc is
			// updated on success.
			param.Add("guild_description", (text != string.Empty) ? text : " "); 

			APIRequest request = new APIRequest (APIPath.GuildUpdateDesc, NetworkHandler.HTTP_METHOD_POST, param);
			APIRequester.Instance.SendAPIRequestWithResponse (
				request, 
				responseJSONNode => {
					_guildData.GuildDesc = text;

					if(callback != null)
						callback();
					
					Utility.hideHalfLoadingIndicator();
				},
				(www, apiError) => { 
					Utility.hideHalfLoadingIndicator();
				}
			);
		};

		textEditor.onCloseDelegate = () => { backButtonHandler = null; };
		backButtonHandler = () => {
			if(textEditor != null)
				textEditor.OnClose();

			backButtonHandler = null;
		};
    }

    public void OnGuildBuildingClicked()
    {
		GameObject pageObj = GameObject.Instantiate(_guildBuildingPrefab) as GameObject;
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		GuildBuildingNavPage pg = pageObj.GetComponent<GuildBuildingNavPage>();
		UserActivityStream.Instance.ViewPage ("GuildBuild_View");
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer (pg, this.gameObject.transform.parent);
    }

    public void OnGuildLobbyClicked()
    {
		// The lobby is instantiated once and reused; each click injects the current _guildData
		// into it again.
		if (_guildLobbyGO == null) {
			_guildLobbyGO = GameObject.Instantiate(_guildLobbyPrefab) as GameObject;
		}

		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		GuildLobbyNavPage pg = _guildLobbyGO.GetComponent<GuildLobbyNavPage>();
		pg.guildPage = this;
		pg.guildData = _guildData;
		pg.MembersPanel.Setup(_guildData);
		pg.ManagePanel.GuildaData = _guildData;
		UserActivityStream.Instance.ViewPage ("GuildLobby_View");
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer (pg, this.gameObject.transform.parent);
    }

	public GuildLobbyNavPage GuildLobbyPage {
		get {
			// Returns null until the lobby has been opened at least once.
			if( _guildLobbyGO != null ){
				return _guildLobbyGO.GetComponent<GuildLobbyNavPage>();
			}

			return null;
		}
	}

    public void OnGuildBossClicked()
    {
		if( Config.bossBattleOpened ){
			Utility.showLoadingIndicator (false, 0.5f);
			SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);

			APIRequest request = new APIRequest (APIPath.GetGuildBossBattle, NetworkHandler.HTTP_METHOD_GET);
			APIRequester.Instance.SendAPIRequestWithResponse (
				request, 
				responseJSONNode => {
					// Only a non-empty coop_battle_list opens the boss page, and the response is
					// stored on ServerSettingManager before the page is created.
					if(responseJSONNode["coop_battle_list"].Count > 0){
						ServerSettingManager.Instance.guildRaidNode = responseJSONNode;

						GameObject pageObj = GameObject.Instantiate(_guildBossPrefab) as GameObject;
						GuildBossNavPage_V2 pg = pageObj.GetComponent<GuildBossNavPage_V2>();

						UserActivityStream.Instance.ViewPage ("GuildBoss_View");
						MainGameController.RunningGame.pageManager.PushNewNavPageLayer (pg, this.gameObject.transform.parent);
					} else {
						// An empty battle list shows an alert instead of opening a page.
						PopupAlert.ShowAlertMessage (Localization.Get ("popup_no_guildboss"), 2f, "ff0000");
					}

					Utility.hideHalfLoadingIndicator();
				}, 
				(www, apiError) => { 
					Utility.hideHalfLoadingIndicator();
				}
			);
		} else {
			NotYetOpen ();
			// When boss battles are closed, the lock sprite is shown after the not-open alert.
			lockGuildBoss.gameObject.SetActive(true);
		}
    }

    public void OnQuiteBtnClicked()
    {
		if (MainGameController.RunningGame.playerInfo.DataGuildMember.Position == GuildMemberData.GuildPos.Leader)
		{
			// A leader may quit only as the sole member, and that quit disbands the guild; with
			// more members, a leader is refused.
			if(_guildData.MemberCount == 1)
				Utility.ShowConfirmDialog (Localization.Get ("notice"), Localization.Get ("confirmQuitAlert") + "\n" + Localization.Get ("disbandAlert"), DisbandGuildConfirm);
			else
				Utility.ShowAlertMessageBox (Localization.Get ("notice"), Localization.Get ("leaderCannotQuit"));
		}
		else
		{
			// Other members confirm and then use the same quit request as a disbanding leader.
			Utility.ShowAlertWithCancel (Localization.Get ("notice"), Localization.Get ("confirmQuitAlert"), () => {
				DisbandGuildConfirm ();
			}, null);
		}
    }

	private void DisbandGuildConfirm(){
		PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
		// The ids are read before the request because guildData is cleared on success.
		string guildId = playerInfo.GuildId;
		string userId = playerInfo.UserID;

		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
		Utility.showLoadingIndicator (false, 0.5f);
		APIRequest request = new APIRequest (APIPath.QuiteGuild, NetworkHandler.HTTP_METHOD_GET);
		// Success and failure both end the loading indicator. Only success restores the guild
		// setting backup, drops the player's guild data and clears the cached nodes.
		APIRequester.Instance.SendAPIRequestWithResponse (
			request, 
			node => {
				// Restore guild data only server is said user got guild, otherwise recover guild setting.
				var serverSettings = ServerSettingManager.Instance;
				serverSettings.SaveGuildSetting(serverSettings.guildSettingBackup);
				playerInfo.guildData = null;
				FdDetailPage.RemoveGuild(guildId, userId);

				// Reset
				donateNode = null;
				// Clearing both caches makes the next getGuildDetail fetch building metadata and
				// donate data again.
				buildingNode = null;

				OnDisbandGuildResponse(node);
			}, 
			(www, apiError) => { 
				Utility.hideHalfLoadingIndicator();
				PopupAlert.ShowAlertMessage (apiError.message, 2f, "ff0000");
			}
		);
	}
	private void OnDisbandGuildResponse(JSONNode node){
		// Marks this page to be destroyed when popped before the guild page is reopened through
		// MainSceneController.
		destroyWhenPop = true;
		Utility.hideHalfLoadingIndicator();
		NavBar.Instance.NewGuildRequestIcon.gameObject.SetActive(false);
		PopupAlert.ShowAlertMessage (Localization.Get ("guildQuited"), 2f, "ff0000");
		MainSceneController.Instance.OnClick_PageGuild(true);
	}
    #endregion

    public void OnGuildWarClicked()
    {
        NotYetOpen();
    }

    private void NotYetOpen()
    {
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_blocked);
		PopupAlert.ShowAlertMessage (Localization.Get ("popup_haha"), 2f, "eb3b1e");
    }

    private void updateGuildRankProgress()
    {
		GuildBuildingItem info = ServerSettingManager.Instance.dict_GuildBuildingsInfo [GuildBuildingItem.GUILD_BUILDING_LOBBY_ID];
		int rank = _guildData.GuildRank;

        _rankLabel.text = rank.ToString();

		// Progress is measured within the current rank; for example, with base values 1000 for
		// rank 2 and 2500 for rank 3 and GuildExp 1600, the label reads "600/1500" and the bar
		// shows 0.4.
		long rankBaseExp = Converter.GetGuildBuildingBaseExp (info.MaxEXP, rank - 1, info.MaxLevel);
		long expNeed = Converter.GetGuildBuildingBaseExp (info.MaxEXP, rank, info.MaxLevel) - rankBaseExp; 
		float currentExp = _guildData.GuildExp - rankBaseExp;

		if (rank == info.MaxLevel) {
			// At the top level, the current EXP shown is forced to 0.
			currentExp = 0f;
		}

		_guildExpLabel.text = currentExp + "/" + expNeed;
		m_ExpProgressBar.value = (1f * currentExp) / (expNeed);

    }

    private void updateMemberCount()
    {
        // Shows members over the limit, such as "12/30".
        _memberCountLabel.text = _guildData.MemberCount + "/" + _guildData.MemberLimit;
    }

	private void ShowSystemInstruction(){
		Utility.ShowScrollAlertMessageBox(Localization.Get("guildLobby"), Localization.Get("guildInstruction"), string.Empty, null, NGUIText.Alignment.Left, false);
	}
}
