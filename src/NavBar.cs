/*
 * Drives the game's navigation chrome: the top, bottom and title bars, the back and chat buttons,
 * and several notice badges. Start launches three polling coroutines. The friend-request loop and
 * the guild-request/donation loop run on MainSceneController, and the guild-chat count loop runs
 * on this object. Each loop turns server data into badge visibility. SetUIMode maps a NavBarMode
 * onto four show flags, pushes them to the sub-bars and re-docks the buttons; setupTitleBarMode
 * and changeTitle manage the title-bar buttons and their slide out/in. The static Instance is set
 * in Awake, so it is valid only after some NavBar has awoken, and the most recent one wins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NavBar : MonoBehaviour
{
	/// <summary>
	/// Poll intervals in seconds for the two request loops; after a failed request in a cycle they
	/// wait FAIL_RETRY_CD instead.
	/// </summary>
	private const int GET_GUILD_REQUEST_LIST_CD = 60;
	private const int GET_FRIEND_REQUEST_LIST_CD = 60;
	private const int FAIL_RETRY_CD = 10;

	public NavTopBar navTopBar;
	public NavBottomBar navBottomBar;
	public NavTitleBar navTitleBar;
	public NavBackButton navBackButton;
	public NavChatButton navChatButton;

	/// <summary>
	/// These flags are written by SetUIMode and read by pro_ChangeTitleAnimation; setting them
	/// directly does not move any bar.
	/// </summary>
	public bool showTopBar = false;
	public bool showBotBar = false;

	public bool showTitle = false;
	public bool showChatButton = false;

	public UISprite messageAlert;
	public UISprite guildChatMessageAlert;

	[SerializeField]
	protected UILabel _lb_title;
	public UILabel TitleLabel
	{
		get { return _lb_title; }
	}

	[SerializeField]
	UISprite _newFdRequestIcon;
	public UISprite NewFdRequestIcon
	{
		get { return _newFdRequestIcon; }
	}

	[SerializeField]
	UISprite _newGuildRequestIcon;
	public UISprite NewGuildRequestIcon
	{
		get { return _newGuildRequestIcon; }
	}

	/// <summary>
	/// Handles to the polling coroutines, which are started on MainSceneController rather than on
	/// this object, so they must be stopped through that same instance.
	/// </summary>
	Coroutine coFriendRequest;
	Coroutine coGuildRequest;
	/// <summary>
	/// Result of the last CheckGuildRequestSign; chatButtonClicked reuses it to restore the guild
	/// badge.
	/// </summary>
	bool hadGuildRequest;
	public bool hadNewGuildChatMessage;
	public UISprite guildRaidNotice;
	public UISprite monthlyGetNoticeIcon;

	/// <summary>
	/// Assigned in Awake with no guard, so a second NavBar that awakes replaces the first as
	/// Instance.
	/// </summary>
	private static NavBar myBar;
	public static NavBar Instance
	{
		get { return myBar; }
	}

	private void Awake()
	{
		myBar = this;
	}

	private void Start()
	{
		// Each call stops any earlier copy of its loop first, so only one friend loop and one
		// guild loop run at a time.
		updateFdRequest();
		updateGuildRequest();

		navTopBar.Refresh();
		navTopBar.RefreshLeader(false);
		// Plain assignment, so this replaces any handler previously stored in OnUpdateInfo.
		MainGameController.RunningGame.playerInfo.OnUpdateInfo = navTopBar.Refresh;

		PlayerData pInfo = MainGameController.RunningGame.playerInfo;
		// Key combines user and guild, e.g. user 42 in guild 7 gives "42_7_chatID";
		// PlayerPrefs.GetInt returns 0 when the key is missing.
		saveKey = pInfo.UserID + "_" + pInfo.GuildId + "_chatID";
		currentChatID = PlayerPrefs.GetInt(saveKey);

		// The notice is on if any active subscription has canGet; inactive records are ignored.
		// ShowStoreRefreshed, called just after, may set the icon again.
		if (MainGameController.RunningGame.subscribeRecord.Count > 0)
		{
			bool temp = false;
			
			foreach (var item in MainGameController.RunningGame.subscribeRecord)
			{
				if (true == item.Value.isActive)
				{
					temp |= item.Value.canGet;
				}
			}
			ShowShopMonthlyRewardNotice(temp);
		}
		ShowStoreRefreshed();
		StartCoroutine(getNewMessageLoop());
	}

	public GameObject chatRoomPrefab;
	public GameObject guildChatRoomPrefab;
	public GameObject chatGroupPrefab;

	private void Update()
	{
		//guild chat message check
		if (guildChatMessageAlert != null)
		{
			// The guild alert also lights for ChatSocket's global and private flags; SetActive is
			// called only when the state actually changes.
			bool isShow = hadNewGuildChatMessage || ChatSocket.hadNewGlobalMessage || ChatSocket.hadNewPrivateMessage;
			if (guildChatMessageAlert.gameObject.activeSelf != isShow)
			{
				guildChatMessageAlert.gameObject.SetActive(isShow);
			}
		}
		// While the monthly icon is hidden, the store is re-checked only in a frame whose server
		// time has minute 0 and millisecond 0 exactly.
		if (!monthlyGetNoticeIcon.isActiveAndEnabled)
		{
			DateTime timeNow = GameTime.Instance.ServerTime;
			if (timeNow.Minute == 0)
			{
				if (GameTime.Instance.ServerTime.Millisecond == 0)
				{
					ShowStoreRefreshed();
				}
			}
		}
	}

	private void updateFdRequest()
	{
		if (coFriendRequest != null)
		{
			MainSceneController.Instance.StopCoroutine(coFriendRequest);
		}

		// Because the coroutine lives on MainSceneController, disabling this object does not stop
		// it; the loop tests activeInHierarchy itself on each pass.
		coFriendRequest = MainSceneController.Instance.StartCoroutine(getFrdRequest());
	}

	/// <summary>
	/// Polls the friend-request list every 60 s, or 10 s after a failure, while this object is
	/// active in the hierarchy. It shows the friend badge when the first listed request is newer
	/// than the saved lastFdRequestTime.
	/// </summary>
	private IEnumerator getFrdRequest()
	{
		float loopCD = GET_FRIEND_REQUEST_LIST_CD;
		float retryCD = FAIL_RETRY_CD;
		// The waiters are built once and reused on every iteration.
		WaitForSeconds retryWaiter = new WaitForSeconds(retryCD);
		WaitForSeconds normalWaiter = new WaitForSeconds(loopCD);

		bool wait = false;
		bool error = false;
		SimpleJSON.JSONNode node = null;
		
		// One request object is reused on every loop.
		APIRequest request = new APIRequest(APIPath.FdRequestList, NetworkHandler.HTTP_METHOD_GET);
		request.isBackground = true;

		PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
		while (gameObject.activeInHierarchy)
		{
			// When the user is not logged in, no request is sent and wait stays false, so the
			// previous node, if any, is evaluated again.
			if (MainGameController.RunningGame.isUserLogined())
			{
				wait = true;
				APIRequester.Instance.SendAPIRequestWithResponse(request,
																 (responseJSONNode) =>
					{
					   wait = false;
					   node = responseJSONNode;
				},
																 (www, apiError) => {
					   error = true;
					   wait = false;
				});
			}

			// Yields one frame at a time until either callback clears wait.
			while (wait)
			{
				yield return null;
			}

			// node keeps the last successful response, so after a failed request the badge is
			// recomputed from the older data.
			if (node != null && _newFdRequestIcon != null)
			{
				// A missing list or a blocked Friend system hides the badge.
				if (node["request_fd_list"] != null && !MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Friend))
				{
					if (node["request_fd_list"].AsArray.Count > 0)
					{
						// Only the first entry is examined because of the break. When its
						// create_time is missing, it stays at the 1970 epoch, which is never later
						// than any saved time, so the badge hides.
						foreach (SimpleJSON.JSONNode res in node["request_fd_list"].AsArray)
						{
							DateTime create_time = new DateTime(1970, 1, 1, 0, 0, 0);
							string time_format = "yyyy-MM-dd HH:mm:ss";

							if (res["create_time"] != null)
							{
								// Parsed as UTC in the exact "yyyy-MM-dd HH:mm:ss" form; any other
								// form makes ParseExact throw, which ends the coroutine.
								create_time = DateTime.ParseExact(res["create_time"].Value, time_format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal).ToUniversalTime();
							}

							// The saved string is read back from PlayerPrefs on every pass and
							// copied into player info; GetString returns an empty string when the
							// key is unset.
							string lastRequestTime = PlayerPrefs.GetString("lastFdRequestTime");
							if (lastRequestTime != null && lastRequestTime != string.Empty)
							{
								MainGameController.RunningGame.playerInfo.lastFdRequestTime = DateTime.ParseExact(lastRequestTime, time_format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal).ToUniversalTime();
							}
							else
							{
								// DateTime comparison ignores Kind, so this unspecified epoch
								// compares directly against the UTC create_time.
								MainGameController.RunningGame.playerInfo.lastFdRequestTime = new DateTime(1970, 1, 1, 0, 0, 0);
							}

							_newFdRequestIcon.gameObject.SetActive(create_time > MainGameController.RunningGame.playerInfo.lastFdRequestTime);
							break;
						}
					}
					else
					{
						_newFdRequestIcon.gameObject.SetActive(false);
					}
				}
				else
				{
					_newFdRequestIcon.gameObject.SetActive(false);
				}
			}
			// Applied after the JSON check, so a full friend list hides the badge even when a
			// newer request exists.
			if (playerInfo.CurrentFriendCount >= playerInfo.FriendLimit)
			{
				_newFdRequestIcon.gameObject.SetActive(false);
			}
			// error is cleared only after the short wait, so a failed cycle costs 10 s rather than
			// 60 s.
			if (error)
			{
				yield return retryWaiter;
				error = false;
			}
			else
			{
				yield return normalWaiter;
			}
		}
	}

	private void updateGuildRequest()
	{
		if (coGuildRequest != null)
		{
			MainSceneController.Instance.StopCoroutine(coGuildRequest);
		}

		coGuildRequest = MainSceneController.Instance.StartCoroutine(getGuildRequest());
	}

	/// <summary>
	/// Each cycle sends up to two requests in turn: the applying list when the member's role can
	/// invite, then the donate rewards when the player has guild data. Both are awaited before
	/// onGuildRequestResponse runs.
	/// </summary>
	protected IEnumerator getGuildRequest()
	{
		float loopCD = GET_GUILD_REQUEST_LIST_CD;
		float retryCD = FAIL_RETRY_CD;
		WaitForSeconds retryWaiter = new WaitForSeconds(retryCD);
		WaitForSeconds normalWaiter = new WaitForSeconds(loopCD);

		bool wait = false;
		bool error = false;
		SimpleJSON.JSONNode requestNode = null;
		SimpleJSON.JSONNode donateNode = null;
		
		APIRequest request = new APIRequest(APIPath.ApplyingList, NetworkHandler.HTTP_METHOD_GET);
		APIRequest request2 = new APIRequest(APIPath.GuildDonateReward, NetworkHandler.HTTP_METHOD_GET);
		request.isBackground = true;
		request2.isBackground = true;

		while (gameObject.activeInHierarchy)
		{
			// A skipped request leaves its node holding the value from an earlier cycle, or null.
			if (MainGameController.RunningGame.isUserLogined() && GuildHelper.CanInviteMember(MainGameController.RunningGame.playerInfo.DataGuildMember))
			{
				wait = true;
				APIRequester.Instance.SendAPIRequestWithResponse(request,
																 (responseJSONNode) =>
					{
					   wait = false;
					   requestNode = responseJSONNode;
				},
																 (www, apiError) => {
					   error = true;
					   wait = false;
				});
			}
			while (wait)
			{
				yield return null;
			}

			if (MainGameController.RunningGame.isUserLogined() && MainGameController.RunningGame.playerInfo.guildData != null)
			{
				wait = true;
				APIRequester.Instance.SendAPIRequestWithResponse(request2,
																 (responseJSONNode) =>
					{
					   wait = false;
					   donateNode = responseJSONNode;
				},
																 (www, apiError) => {
					   error = true;
					   wait = false;
				});
			}
			while (wait)
			{
				yield return null;
			}
			// Runs on every cycle, even when both requests were skipped or failed.
			onGuildRequestResponse(requestNode, donateNode);
			// error is shared by both requests, so a failure in either shortens the wait to the
			// retry interval.
			if (error)
			{
				yield return retryWaiter;
				error = false;
			}
			else
			{
				yield return normalWaiter;
			}
		}
	}

	/// <summary>
	/// Copies the applicant count into guild data and sets dnatecanGet when any altar entry has
	/// non-zero available and zero received. For example, entries {1,1} then {1,0} give true at the
	/// second. Without donate data temp stays false, which clears dnatecanGet.
	/// </summary>
	void onGuildRequestResponse(SimpleJSON.JSONNode requestNode, SimpleJSON.JSONNode donateNode)
	{
		if (requestNode != null && requestNode["request_list"] != null && MainGameController.RunningGame.playerInfo.guildData != null)
		{
			MainGameController.RunningGame.playerInfo.guildData.NewApplyCount = requestNode["request_list"].Count;
		}

		bool temp = false;

		if (donateNode != null)
		{
			int point = donateNode["oblation_point"].AsInt;

			SimpleJSON.JSONNode packData = donateNode["guild_altar_reward_settings"];
			if (packData != null)
			{
				for (int i = 0; i < packData.Count; i++)
				{
					SimpleJSON.JSONNode _info = packData[i];

					if (_info != null &&
						_info["available"].AsInt != 0 &&
						_info["received"].AsInt == 0)
					{
						temp = true;
						break;
					}
				}
			}
		}

		// The badge is refreshed only with guild data present, since CheckGuildRequestSign
		// dereferences guildData.
		if (MainGameController.RunningGame.playerInfo.guildData != null)
		{
			MainGameController.RunningGame.playerInfo.guildData.dnatecanGet = temp;

			CheckGuildRequestSign();
		}
	}

	/// <summary>
	/// The guild badge shows when the member's position can invite and applications are pending,
	/// when guildFlag is set, or when a donation reward can be collected. Callers must ensure
	/// guildData and DataGuildMember are non-null.
	/// </summary>
	public void CheckGuildRequestSign()
	{
		hadGuildRequest = false;

		if (GuildHelper.CanInviteMember(MainGameController.RunningGame.playerInfo.DataGuildMember.Position))
		{
			hadGuildRequest = MainGameController.RunningGame.playerInfo.guildData.NewApplyCount > 0;
		}
		if (MainGameController.RunningGame.playerInfo.guildFlag)
		{
			hadGuildRequest = true;
		}

		hadGuildRequest |= MainGameController.RunningGame.playerInfo.guildData.dnatecanGet;
		_newGuildRequestIcon.gameObject.SetActive(hadGuildRequest);
	}

	/// <summary>
	/// Each value maps to a fixed set of four show flags in SetUIMode. _3HiddenAllBar and
	/// _6FullScreen give identical flags, as do _2HiddenTopBar and _5HiddenTitleWithTopBar.
	/// </summary>
	public enum NavBarMode
	{
		_0Normal,
		_1HiddenBottomBar,
		_2HiddenTopBar,
		_3HiddenAllBar,
		_4HiddenChatWithButtomBar,
		_5HiddenTitleWithTopBar,
		_6FullScreen,
		_7HiddenTitleOnly,
		_8HiddenChatWithAllBars,
		_9HiddenChatOnly,
		_10ShowBottomBarOtherHide,
		_11ShowTopBarOtherHide,
	}

	/// <summary>
	/// Selects the single title-bar button that setupTitleBarMode marks for showing;
	/// _0HiddenAllFunButton marks none.
	/// </summary>
	public enum TtileBarUIMode
	{
		_0HiddenAllFunButton,

		_1SortFilterButton,
		_2RightConfirmBtn,
		LeftBtn,
		RightBtn
	}

	/// <summary>
	/// Overrides used by SetNavigateMode; _0Default lets the navigation mode decide the back
	/// button's visibility.
	/// </summary>
	public enum BackButtonUIMode
	{
		_0Default,
		_1ForceShowBackButton,
		_2ForceHideBackButton,
	}

	public enum NavigateMode
	{
		RootPage,
		NavigationPage,
	}

	float _animationDuration = 0.15f;
	/// <summary>
	/// Length in seconds of each half of the sort-button text swap in playChangeTextAnimation.
	/// </summary>
	float _upDownDuration = 0.2f;

	public NavBarMode UIMode
	{
		get { return _uiMode; }
		// The setter always animates; call SetUIMode with false to switch instantly.
		set { SetUIMode(value, true); }
	}

	public TtileBarUIMode TitleBarMode
	{
		get { return _titleBaseMode; }
		// Re-applies the mode while keeping the sort button's current connected prefab and label
		// text.
		set { setupTitleBarMode(_titleNextMode = value, sortFilterButton.connectPagePrefab, sortFilterButton.lb_text.text); }
	}

	/// <summary>
	/// Clears all four shouldShow flags, then sets at most one of them along with its label. The
	/// buttons' GameObjects are switched later, in the change-title phases.
	/// </summary>
	public void setupTitleBarMode(TtileBarUIMode titleBarMode, GameObject connectedPrefab = null, string btnTitleText = "", bool showNow = true)
	{
		_titleNextMode = _titleBaseMode = titleBarMode;

		navTitleBar.sortBtn.shouldShow = navTitleBar.confirmBtn.shouldShow = navTitleBar.leftBtn.shouldShow = navTitleBar.rightBtn.shouldShow = false;

		switch (titleBarMode)
		{
			case TtileBarUIMode._1SortFilterButton:

				navTitleBar.sortFilter.connectPagePrefab = connectedPrefab;
				navTitleBar.sortBtn.shouldShow = true;
				// The sort label keeps its old text when an empty string is passed; the other
				// buttons take the text as given, even when it is empty.
				if (btnTitleText != string.Empty)
				{
					navTitleBar.sortBtn.btnLabel.text = btnTitleText;
				}

				break;

			case TtileBarUIMode._2RightConfirmBtn:

				navTitleBar.confirmBtn.shouldShow = true;
				navTitleBar.confirmBtn.btnLabel.text = btnTitleText;

				break;

			case TtileBarUIMode.LeftBtn:

				navTitleBar.leftBtn.shouldShow = true;
				navTitleBar.leftBtn.btnLabel.text = btnTitleText;

				break;

			case TtileBarUIMode.RightBtn:

				navTitleBar.rightBtn.shouldShow = true;
				navTitleBar.rightBtn.btnLabel.text = btnTitleText;

				break;
		}
	}

	/// <summary>
	/// After 0.1 s, the icon slides toward the label while the label fades to 0 over
	/// _upDownDuration. After a further _upDownDuration plus 0.1 s, the text is replaced and both
	/// tween back. With 0.2 s, the coroutine ends at 0.4 s and the return tweens finish around 0.6
	/// s.
	/// </summary>
	protected IEnumerator playChangeTextAnimation(string text)
	{
		float delayTime = _upDownDuration;
		yield return new WaitForSeconds(0.1f);

		Vector3 originalIcon = sortFilterButton.icon.transform.localPosition;
		Vector3 resultIcon = sortFilterButton.icon.transform.localPosition;
		// The target x is the label's x plus half its width, e.g. 20 + 80 / 2 = 60.
		resultIcon.x = sortFilterButton.lb_text.transform.localPosition.x + sortFilterButton.lb_text.width / 2;

		CommonMethod.moveTo(sortFilterButton.icon.gameObject, resultIcon, delayTime);
		CommonMethod.faldInOut(sortFilterButton.lb_text.gameObject, 0, delayTime);

		yield return new WaitForSeconds(delayTime + 0.1f);

		sortFilterButton.lb_text.text = text;
		CommonMethod.moveTo(sortFilterButton.icon.gameObject, originalIcon, delayTime);
		CommonMethod.faldInOut(sortFilterButton.lb_text.gameObject, 1, delayTime);

		yield break;
	}

	public NavigateMode NavigatorMode
	{
		get { return _navigatorMode; }
	}

	/// <summary>
	/// Back-button visibility changes only when either mode differs from the stored one. Root pages
	/// show it only when forced; navigation pages hide it only when forced. The navigation mode is
	/// stored in every case.
	/// </summary>
	public void SetNavigateMode(NavigateMode navigatorMode, BackButtonUIMode backButtonMode)
	{
		if (backButtonUIMode != backButtonMode ||
			_navigatorMode != navigatorMode)
		{
			backButtonUIMode = backButtonMode;
			switch (navigatorMode)
			{
				case NavigateMode.RootPage:
				{
					bool show = (backButtonUIMode == BackButtonUIMode._1ForceShowBackButton);
					navBackButton.Visible(show, true);
				}
				break;
				case NavigateMode.NavigationPage:
				{
					bool show = (backButtonUIMode != BackButtonUIMode._2ForceHideBackButton);
					navBackButton.Visible(show, true);
				}
				break;
				default:
					break;
			}
		}
		_navigatorMode = navigatorMode;
	}

	private BackButtonUIMode backButtonUIMode = BackButtonUIMode._0Default;

	protected NavBarMode _uiMode = NavBarMode._0Normal;
	public TtileBarUIMode _titleNextMode = TtileBarUIMode._0HiddenAllFunButton;
	protected TtileBarUIMode _titleBaseMode = TtileBarUIMode._0HiddenAllFunButton;
	protected NavigateMode _navigatorMode = NavigateMode.RootPage;
	public bool ShouldIgnoreTopBarHeight;

	/// <summary>
	/// Sets the four flags and pushes them to the sub-bars. The title bar docks when the top bar is
	/// hidden; the back and chat buttons dock when the bottom bar is hidden. An unlisted value
	/// leaves the flags as they were.
	/// </summary>
	public void SetUIMode(NavBarMode value, bool withAnimation = true)
	{
		_uiMode = value;

		switch (value)
		{
			case NavBarMode._0Normal:
				showBotBar = true;
				showTopBar = true;
				showTitle = true;
				showChatButton = true;
				break;

			case NavBarMode._1HiddenBottomBar:
				showBotBar = false;
				showTopBar = true;
				showTitle = true;
				showChatButton = true;
				break;

			case NavBarMode._2HiddenTopBar:
				showBotBar = true;
				showTopBar = false;
				showTitle = false;
				showChatButton = true;
				break;

			case NavBarMode._3HiddenAllBar:
				showBotBar = false;
				showTopBar = false;
				showTitle = false;
				showChatButton = false;
				break;

			case NavBarMode._4HiddenChatWithButtomBar:
				showBotBar = false;
				showTopBar = true;
				showTitle = true;
				showChatButton = false;
				break;

			case NavBarMode._5HiddenTitleWithTopBar:
				showBotBar = true;
				showTopBar = false;
				showTitle = false;
				showChatButton = true;
				break;

			case NavBarMode._6FullScreen:
				showBotBar = false;
				showTopBar = false;
				showTitle = false;
				showChatButton = false;
				break;

			case NavBarMode._7HiddenTitleOnly:
				showBotBar = true;
				showTopBar = true;
				showTitle = false;
				showChatButton = true;
				break;

			case NavBarMode._8HiddenChatWithAllBars:
				showBotBar = true;
				showTopBar = false;
				showTitle = true;
				showChatButton = false;
				break;

			case NavBarMode._9HiddenChatOnly:
				showBotBar = true;
				showTopBar = true;
				showTitle = true;
				showChatButton = false;
				break;
			case NavBarMode._10ShowBottomBarOtherHide:
				showBotBar = true;
				showTopBar = false;
				showTitle = false;
				showChatButton = false;
				break;
			case NavBarMode._11ShowTopBarOtherHide:
				showBotBar = false;
				showTopBar = true;
				showTitle = false;
				showChatButton = false;
				break;
			default:
				break;
		}
		// Read before Visible changes the bottom bar, so the check further down can detect a
		// change of bottom-bar visibility.
		bool oriShowBotBar = navBottomBar.isShown;
		navTopBar.Visible(showTopBar, withAnimation);
		navBottomBar.Visible(showBotBar, withAnimation);
		navTitleBar.SetDock(!showTopBar);
		navTitleBar.Visible(showTitle, withAnimation);
		navChatButton.Visible(showChatButton, withAnimation);

		// A set backButtonForcePosition undocks the back button and forces a mismatch so the shown
		// buttons slide. It then arms backButtonForceResetPosition, so the next call slides them
		// again and clears it. Both flags therefore act once.
		if (backButtonForcePosition)
		{
			navBackButton.SetDock(false);
			oriShowBotBar = !showBotBar;
		}
		else
		{
			navBackButton.SetDock(!showBotBar);
		}
		navChatButton.SetDock(!showBotBar);

		if (oriShowBotBar != showBotBar || backButtonForceResetPosition)
		{
			//bottom bar change
			if (navBackButton.isShown)
			{
				navBackButton.StartCoroutine(navBackButton.MoveVertical());
			}

			if (navChatButton.isShown)
			{
				navChatButton.StartCoroutine(navChatButton.MoveVertical());
			}
		}
		if (backButtonForceResetPosition)
			backButtonForceResetPosition = false;
		if (backButtonForcePosition)
			backButtonForceResetPosition = true;
		backButtonForcePosition = false;
	}

	/// <summary>
	/// The three click handlers report 0 for left, 1 for right and 2 for confirm to
	/// OnBarButtonClicked, after playing the click sound; nothing is reported when it is null.
	/// </summary>
	public void OnLeftConfirmBtnClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

		if (OnBarButtonClicked != null)
		{
			OnBarButtonClicked(2);
		}
	}

	public void OnLeftBarBtnClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

		if (OnBarButtonClicked != null)
		{
			OnBarButtonClicked(0);
		}
	}

	public void OnRightBarBtnClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

		if (OnBarButtonClicked != null)
		{
			OnBarButtonClicked(1);
		}
	}

	public delegate void OnBarButtonClickedDelegate(int index);
	/// <summary>
	/// A public field, so assigning it replaces whatever listener was there before.
	/// </summary>
	public OnBarButtonClickedDelegate OnBarButtonClicked = null;

	public UIWidget pageFunctionContainer;
	[SerializeField]
	public SortFilterMenuButton sortFilterButton;
	
	public UISprite rightConfirmBtn;
	public UILabel lb_rightConfirmBtn;

	protected string saveKey;

	public UIButton LeftBarBtn;
	public UILabel LeftBarBtnTitle;
	public UIButton RightBarBtn;
	public UILabel RightBarBtnTitle;

	/// <summary>
	/// Runs the out phase to completion before the in phase, so a page gets its four callbacks in
	/// the order before-out, after-out, before-in, after-in.
	/// </summary>
	public IEnumerator changeTitle(PageControllerBase page, string title)
	{
		yield return StartCoroutine(pre_ChangeTitleAnimation(page));
		yield return StartCoroutine(pro_ChangeTitleAnimation(page, title));
	}

	public IEnumerator pre_ChangeTitleAnimation(PageControllerBase page)
	{
		UIRoot _rootUI = MainSceneController.Instance.uiRoot;
		page.TitleBarBeforeOut();
		// The buttons and title are cleared only after the slide-out finishes, and
		// TitleBarAfterOut runs once every shouldShow flag is false, so a page can set its new
		// buttons there.
		yield return navTitleBar.StartCoroutine(navTitleBar.MoveOut());

		navTitleBar.leftBtn.button.gameObject.SetActive(false);
		navTitleBar.rightBtn.button.gameObject.SetActive(false);
		navTitleBar.confirmBtn.button.gameObject.SetActive(false);
		navTitleBar.sortBtn.button.gameObject.SetActive(false);
		navTitleBar.leftBtn.shouldShow = false;
		navTitleBar.rightBtn.shouldShow = false;
		navTitleBar.confirmBtn.shouldShow = false;
		navTitleBar.sortBtn.shouldShow = false;
		navTitleBar.title.text = string.Empty;

		page.TitleBarAfterOut();
		yield break;
	}

	public IEnumerator pro_ChangeTitleAnimation(PageControllerBase page, string title)
	{
		navTitleBar.title.text = title;

		page.TitleBarBeforeIn();

		// Reactivates the right, left and sort buttons from the flags the page set during the
		// callbacks.
		navTitleBar.rightBtn.button.gameObject.SetActive(navTitleBar.rightBtn.shouldShow);
		navTitleBar.leftBtn.button.gameObject.SetActive(navTitleBar.leftBtn.shouldShow);
		navTitleBar.sortBtn.button.gameObject.SetActive(navTitleBar.sortBtn.shouldShow);

		// Slides in only when the bar is hidden and the current UI mode wants a title, docking the
		// same way SetUIMode does.
		if (false == navTitleBar.isShown && showTitle)
		{
			navTitleBar.SetDock(!navTopBar.isShown);
			yield return navTitleBar.StartCoroutine(navTitleBar.MoveIn());
		}

		page.TitleBarAfterIn();

		NGUITools.SetDirty(gameObject);
	}

	/// <summary>
	/// Hides the chat button, then pushes either the guild chat group page or the lobby chat room
	/// page. The guild branch sets backButtonForcePosition for the next SetUIMode call.
	/// </summary>
	public void chatButtonClicked()
	{
		// ShowChatButton recomputes isGuildChatRoom before the branch below reads it; outside a
		// coop lobby room the value becomes true.
		Instance.ShowChatButton(false, isGuildChatRoom);
        if (isGuildChatRoom)
        {
            Instance.backButtonForcePosition = true;
			GameObject tempPage = (GameObject)Instantiate(chatGroupPrefab);
			ChatGroupPage chatGroupPage = tempPage.GetComponent<ChatGroupPage>();
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(chatGroupPage);
            guildChatMessageAlert.gameObject.SetActive(false);
			_newGuildRequestIcon.gameObject.SetActive(hadGuildRequest);
		}
		else
		{
			GameObject tempPage = (GameObject)Instantiate(chatRoomPrefab);
			ChatRoomPage chatPage = tempPage.GetComponent<ChatRoomPage>();
			chatPage.chatType = ChatSocket.ChatType.LobbyChat;
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(chatPage);
			messageAlert.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The button is forced hidden while a chat room page is current. Only one alert is shown, by
	/// scaling the other to zero, which leaves the active state that Update controls untouched.
	/// </summary>
	public void ShowChatButton(bool show, bool isGuildChatRoom = true)
	{
		PageControllerBase page = MainGameController.RunningGame.pageManager._currentDisplayConetentLayer;
		if (page is ChatRoomPage || page is GuildChatRoomPage)
		{
			show = false;
		}
		
		if (navChatButton.isShown != show)
		{
		   navChatButton.Visible(show);
		}
        this.isGuildChatRoom = isGuildChatRoom || !CoopLobbySocket.IsInRoom;

		guildChatMessageAlert.transform.localScale = isGuildChatRoom ? Vector3.one : Vector3.zero;
		messageAlert.transform.localScale = isGuildChatRoom ? Vector3.zero : Vector3.one;
	}

	public bool isGuildChatRoom = true;
	const int TIMEOUT = 10;
	bool isChatAPILooping = false;
	int currentChatID = -1;

	/// <summary>
	/// Every TIMEOUT seconds, while the player has a guild id and guild data, asks how many guild
	/// messages follow the saved log id and sets hadNewGuildChatMessage, which Update turns into
	/// the alert. isChatAPILooping stops a second call from running a parallel loop.
	/// </summary>
	public IEnumerator getNewMessageLoop()
	{
		if (isChatAPILooping)
			yield break;

		while (!string.IsNullOrEmpty(MainGameController.RunningGame.playerInfo.GuildId) && MainGameController.RunningGame.playerInfo.guildData != null)
		{
			isChatAPILooping = true;

			bool isGetHistoryEnd = false;

			bool showSubParts = false;
			// While the loading screen is up, no request is sent; the loop waits TIMEOUT seconds
			// and checks again.
			showSubParts = showSubParts || SceneLoading.isShowLoading;
			if (showSubParts)
			{
				yield return new WaitForSeconds(TIMEOUT);
				continue;
			}

			PlayerData playerInfo = MainGameController.RunningGame.playerInfo;

			// The key and id are re-read on each cycle, so a newly saved id or a changed guild is
			// picked up; a missing key gives 0.
			saveKey = playerInfo.UserID + "_" + playerInfo.GuildId + "_chatID";
			currentChatID = PlayerPrefs.GetInt(saveKey, 0);

			Hashtable param = new Hashtable();
			param.Add("log_id", currentChatID);
			APIRequest request = new APIRequest(APIPath.GuildChatRoom_MessageCount, NetworkHandler.HTTP_METHOD_GET, param);
			request.printLog = false;
			request.isBackground = true;

			APIRequester.Instance.SendAPIRequestWithResponse(request,
															 (responseJSONNode) =>
				{
					// An exception while reading count still ends the wait and leaves
					// hadNewGuildChatMessage unchanged.
					try
					{
						int count = 0;
						if (responseJSONNode["count"] != null)
							count = responseJSONNode["count"].AsInt;
						hadNewGuildChatMessage = count > 0;
						isGetHistoryEnd = true;
					}
					catch (Exception)
					{
						isGetHistoryEnd = true;
					}
			},
															 (www, apiError) => {
						
						Utility.Trace("Update chat room fail!!!!!");
						isGetHistoryEnd = true;
				   },
															 null,
															 10f,
															 false);

			// The loop does not continue until one of the callbacks sets isGetHistoryEnd.
			while (!isGetHistoryEnd)
			{
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(TIMEOUT);
		}
		// Reached only when the guild condition fails, which lets a later call start a fresh loop.
		isChatAPILooping = false;
	}

	#region Progress Bar
	/// <summary>
	/// Shows the input blocker unless APIRequester.letBackLanding is set, while DisableBlocker
	/// hides it unconditionally; both do nothing when no blocker is assigned.
	/// </summary>
	public void EnableBlocker()
	{
		if (!APIRequester.Instance.letBackLanding)
			if (blocker != null)
				blocker.SetActive(true);
	}

	public void DisableBlocker()
	{
		if (blocker != null)
			blocker.SetActive(false);
	}

	public UISprite blackMask;
	public GameObject blocker;
	#endregion

	#region Pet Restriction Event
	
	public bool backButtonForcePosition = false;
	public bool backButtonForceResetPosition = false;

	public UIGrid PetRestrictionIconGroup;
	public PetRestrictionIcon PetRestrictionIcon;

	/// <summary>
	/// Spawns one icon per restriction under the grid with its tween disabled, then lays the grid
	/// out once. Existing icons stay, so call RemovePetRestriction first to replace the set; an
	/// empty list only repositions.
	/// </summary>
	public void AddPetRestriction(List<GameEngine_Battle.PetRestriction> restrictions)
	{
		if (PetRestrictionIcon == null || PetRestrictionIconGroup == null)
			return;

		foreach (var data in restrictions)
		{
			PetRestrictionIcon tempIcon = Instantiate(PetRestrictionIcon, PetRestrictionIconGroup.transform) as PetRestrictionIcon;
			tempIcon.setRestriction(data);
			tempIcon.disableTween();
		}

		PetRestrictionIconGroup.Reposition();
	}

	public void RemovePetRestriction()
	{
		if (PetRestrictionIcon == null || PetRestrictionIconGroup == null)
			return;

		// Destroy takes effect at the end of the frame, so these children still exist until then.
		List<Transform> childs = PetRestrictionIconGroup.GetChildList();
		foreach (var child in childs)
		{
			Destroy(child.gameObject);
		}
	}

	#endregion
	

	
	public void ShowShopMonthlyRewardNotice(bool show)
	{
		if (monthlyGetNoticeIcon == null)
			return;

		monthlyGetNoticeIcon.gameObject.SetActive(show);
	}

	/// <summary>
	/// Shows the monthly notice when Utility.CheckStoreRefreshed reports a refresh or any active
	/// subscription can be collected, and hides it otherwise. While no store settings are loaded,
	/// it returns without touching the icon.
	/// </summary>
	public void ShowStoreRefreshed()
	{
		if (ServerSettingManager.Instance.dict_StoreSetting.Count == 0)
		{
			return;
		}

		bool showThirdParts = false;
		if (MainGameController.RunningGame.subscribeRecord.Count > 0)
		{
			foreach (var item in MainGameController.RunningGame.subscribeRecord)
			{
				if (true == item.Value.isActive)
				{
					showThirdParts |= item.Value.canGet;
				}
			}
		}

		monthlyGetNoticeIcon.gameObject.SetActive(Utility.CheckStoreRefreshed() || showThirdParts);
	}
}
