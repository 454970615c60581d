/*
 * Drives the co-op lobby page. It lists rooms from the lobby socket in a pooled scroll grid,
 * filters them, and sends the player into a room. Start begins registering the global socket, and
 * didAppear and tab switches run loadList, which waits for registration and calls GetRooms with
 * OnGetRooms as the socket callback. SetDataList then filters the socket's room list by level,
 * password and build version before the grid shows it, and the filter popup narrows the cached
 * roomsNode further by chapter. Tapping a cell checks AP, and CallSocketJoinRoom runs
 * SocketAndEnter one at a time, guarded by coJoin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class CoopLobbyNavPage : PageControllerBase
{
	#region IEnumerator

	private IEnumerator _socketCoroutine;
	private IEnumerator _awaitingNextWaveCoroutine;

	/// <summary>
	/// Seconds ConnectLobby keeps retrying registration; SocketAndEnter also uses it as the wait
	/// limit for the room to finish loading.
	/// </summary>
	private float _socketConnectionTimeout = 10f;
	/// <summary>
	/// Seconds one registration attempt is given before ConnectLobby calls Register again, so about
	/// two attempts fit in the 10 s window.
	/// </summary>
	private float _retrySocketTimeout = 5f;

	#endregion

	#region Private Properties

	public UIPanel popup;
	public PopupPassword popPass;
	private NavTitleBar.TitleButton btnSearch;
	/// <summary>
	/// True while the password search is active; SetDataList then keeps only the room whose room_id
	/// equals the entered password. willDisappear and cancelling the search reset it.
	/// </summary>
	public bool withPass;
	public GameObject coopRoomPrefab;

	public UIPanel memberPage;

	private UIScrollModule _scrollModule;
	/// <summary>
	/// Starts with all 11 filter values, and setupPetListWithSortFilter treats a count of 11 as "no
	/// filtering".
	/// </summary>
	protected List<CoopRoomFilterPopup.FilterEnum> current_filterList = new List<CoopRoomFilterPopup.FilterEnum>()
	{
		CoopRoomFilterPopup.FilterEnum.Story,
		CoopRoomFilterPopup.FilterEnum.Event,

		CoopRoomFilterPopup.FilterEnum.Chapter1,
		CoopRoomFilterPopup.FilterEnum.Chapter2,
		CoopRoomFilterPopup.FilterEnum.Chapter3,
		CoopRoomFilterPopup.FilterEnum.Chapter4,
		CoopRoomFilterPopup.FilterEnum.Chapter5,
		CoopRoomFilterPopup.FilterEnum.Chapter6,
		CoopRoomFilterPopup.FilterEnum.Chapter7,
		CoopRoomFilterPopup.FilterEnum.Chapter8,
		CoopRoomFilterPopup.FilterEnum.Chapter9
	};
	#endregion

	#region Public Properties
	public override void pageSignature()
	{
		signature = PageSignature.GuildLobbyNavPage;
	}

	public GameObject createRoomPrefab;
	public GameObject joinRoomPrefab;
	public GameObject sortFilterPrefab;

	private SimpleJSON.JSONNode _battleNode;
	public GameObject prefabPopupCreate;
	/// <summary>
	/// Rooms that passed SetDataList's origin filter; the chapter filter works on this list, not on
	/// the socket's full room list.
	/// </summary>
	public List<JSONNode> roomsNode;
	UILabel lb_noroom;

	/// <summary>
	/// Pool callback from initPool: rebinds a recycled cell to the current page mode, the join
	/// handler and its room JSON.
	/// </summary>
	private void MemberCellUpdate(GameObject go, System.Object data)
	{
		var _cell = go.GetComponent<CoopBattleRoomCell>();
		_cell.PageMode = this._pageMode;
		_cell.OnPlay = onJoinRoom;
		_cell.ImportBattleNode((JSONNode)data);

	}

	public void ClearGrid()
	{
		// The scroll module may be missing, so this checks for null before clearing.
		if (_scrollModule != null)
		{
			_scrollModule.ClearGrid();
		}
	}
	
	public override void Awake()
	{
		base.Awake();
		if (this.TabBar != null)
		{
			this.TabBar.OnTabBarSelected = onTabbarClicked;
		}

		// NavBar is shared between pages, so the filter button and its popup callback are
		// installed here and again in WillBeBack.
		startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;
		NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, Localization.Get("Filter"));
		startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;
		NavBar.Instance.sortFilterButton.openSortFilter = OpenSortFilterPopup;

		_scrollModule = GetComponent<UIScrollModule>();
		_tabBarLabel1.text = Localization.Get("room_list");
		_tabBarLabel2.text = Localization.Get("create_room");

		// Stretches the content panel between the screen's corner anchors, with the top edge
		// pulled 160 units down and the bottom edge 110 units up, re-evaluated every update.
		AnchorNine anchor = MainSceneController.Instance.ScreenAnchor;
		ContentPanel.leftAnchor.target = anchor.TopLeft.transform;
		ContentPanel.topAnchor.target = anchor.TopLeft.transform;
		ContentPanel.rightAnchor.target = anchor.BottomRight.transform;
		ContentPanel.bottomAnchor.target = anchor.BottomRight.transform;
		ContentPanel.leftAnchor.Set(0.5f, 0);
		ContentPanel.rightAnchor.Set(0.5f, 0);
		ContentPanel.topAnchor.Set(0.5f, -160);
		ContentPanel.bottomAnchor.Set(0.5f, 110);
		ContentPanel.updateAnchors = UIRect.AnchorUpdate.OnUpdate;

		// Only an initial prefab; SetupRoomsList replaces it with joinRoomPrefab before the pool
		// is built.
		_scrollModule.ElementPrefab = Resources.Load("Prefabs/Pages UI/CoopBattle/" + "CoopBattleRoomCell") as GameObject;

		NavTitleBar titleBar = NavBar.Instance.navTitleBar;
		btnSearch = titleBar.searchBtn;
		btnSearch.btnLabel.text = Localization.Get("lobby_search");
		// RemoveAllListeners drops any handler that another page put on the shared search button,
		// so only this page's OnClick_Search runs.
		btnSearch.onClick.RemoveAllListeners();
		btnSearch.onClick.AddListener(this.OnClick_Search);

		Title = Localization.Get("room_list");
	}


	public override void TitleBarBeforeIn()
	{
		base.TitleBarBeforeIn();
		NavBar navBar = NavBar.Instance;
		NavTitleBar titleBar = navBar.navTitleBar;

		// The password search only makes sense when joining, so the search button is hidden in
		// create mode, while sort stays visible in both modes.
		if (_pageMode == CoopLobbyPageMode.CreateRoom)
		{
			btnSearch.button.gameObject.SetActive(false);
			btnSearch.shouldShow = false;
			titleBar.sortBtn.button.gameObject.SetActive(true);
			titleBar.sortBtn.shouldShow = true;
		}
		else if (_pageMode == CoopLobbyPageMode.JoinRoom)
		{
			btnSearch.button.gameObject.SetActive(true);
			btnSearch.btnLabel.text = Localization.Get("lobby_search");
			btnSearch.shouldShow = true;
			titleBar.sortBtn.button.gameObject.SetActive(true);
			titleBar.sortBtn.shouldShow = true;
		}
	}


	public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
	{
		base.willDisappear(isPageIn, nextPage);

		// Resets the search popup and password mode, so a return to the page starts with the
		// normal unfiltered list.
		popup.gameObject.SetActive(false);

		btnSearch.shouldShow = false;
		withPass = false;

		ClearGrid();
	}

	public override void didAppear()
	{
		base.didAppear();

		StartCoroutine(loadList());
	}

	public override void WillBeBack()
	{
		base.WillBeBack();

		NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, Localization.Get("Filter"));
		startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;
		NavBar.Instance.sortFilterButton.openSortFilter = OpenSortFilterPopup;
	}

	public override void Start()
	{
		base.Start();
		// During the co-op intro tutorial (outside create mode), this forces a finger onto the
		// second tab. After the guide text is dismissed, it marks the step done on the server
		// before restoring the bottom-bar finger.
		if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.CoopIntro
			&& this._pageMode != CoopLobbyPageMode.CreateRoom)
		{
			var _pagesManager = MainGameController.RunningGame.pageManager;
			_pagesManager.TutorialControl.ShowFingerOnTarget(TabBar.TabBtns[1].GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate
			{
				_pagesManager.TutorialControl.Hide();
				GuideDialog.ShowGuideText(Localization.Get("guide_msg_7.01.0"), GuideDialogPosition.Center, delegate
				{
					GuideDialog.DismissGuideText();
					Utility.showLoadingIndicator();
					TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.CoopIntro, true.ToString(), delegate (bool success)
					{
						Utility.hideHalfLoadingIndicator();
						MainSceneController.CheckTutorialFingerBottomBar();
					});
				});
			});
		}
		// Registration starts here, and loadList, started from didAppear, blocks until it
		// succeeds.
		StartCoroutine(ConnectLobby());
	}


	protected void OpenSortFilterPopup(PopupPageContainer popup)
	{
		// The popup is assumed to be a CoopRoomFilterPopup; the cast result is not null-checked.
		CoopRoomFilterPopup petListPopup = popup as CoopRoomFilterPopup;
		petListPopup.importSortFilterData(this.current_filterList, null);
		petListPopup.OnSortingFilterColsed = setupPetListWithSortFilter;
	}

	/// <summary>
	/// Rebuilds the grid from roomsNode with the chosen filters and passes origin false so
	/// SetDataList does not filter again. With all 11 filters every room is kept. Rooms without
	/// chapter_id are always kept. A chapter_id above 900 counts as an event room. Any other
	/// chapter needs Story plus the enum member whose numeric value is chapter_id + 1, so
	/// chapter_id 3 is matched against enum value 4. The sort list is not used.
	/// </summary>
	protected void setupPetListWithSortFilter(List<CoopRoomFilterPopup.FilterEnum> filterList, List<CoopRoomFilterPopup.SortingEnum> sortList)
	{
		this.current_filterList = filterList;
		var temp = new List<System.Object>();
		if (roomsNode == null) return;
		foreach(var t in roomsNode)
		{
			if(this.current_filterList.Count == 11)
			{
				temp.Add(t);
			}
			else
			{
				if(t["chapter_id"] != null)
				{
					// int.Parse throws if chapter_id is not a number.
					var _chapter_id = int.Parse(t["chapter_id"].Value);
					if(_chapter_id > 900)
					{
						if(this.current_filterList.Contains(CoopRoomFilterPopup.FilterEnum.Event))
						{
							temp.Add(t);
						}
					}
					else
					{
						if(this.current_filterList.Contains(CoopRoomFilterPopup.FilterEnum.Story) && 
							this.current_filterList.Contains((CoopRoomFilterPopup.FilterEnum)(_chapter_id+1)))
						{
							temp.Add(t);
						}
					}
				}
				else
				{
					temp.Add(t);
				}
			
			}
		}
		SetDataList(temp, false);
	}
	#endregion


	#region Private Methods

	/// <summary>
	/// Registers the global socket: a registration that gets no answer in _retrySocketTimeout is
	/// started again, until _socketConnectionTimeout (the socket goes on trying by itself after).
	/// </summary>
	IEnumerator ConnectLobby()
	{
		var socket = GlobalSocket.Instance;
		float giveUp = Time.time + _socketConnectionTimeout;
		while (!socket.isRegistered && Time.time < giveUp)
		{
			socket.Register();
			float retry = Time.time + _retrySocketTimeout;
			while (!socket.isRegistered && Time.time < retry)
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Once the socket is registered, asks the lobby for its rooms (at once, past GetRooms' 5 s
	/// limit); OnGetRooms lists them in the grid.
	/// </summary>
	IEnumerator loadList()
	{
		// isLoading stops a second loadList from running while one is still waiting on
		// registration, for example when didAppear and a tab click come close together.
		if (isLoading)
		{
			yield break;
		}
		isLoading = true;
		ClearGrid();
		while (!GlobalSocket.Instance.isRegistered)
		{
			yield return null;
		}
		tmReflash = 0f;
		GetRooms();
		isLoading = false;
	}

	#endregion


	public TabBar TabBar;
	public UILabel _tabBarLabel1;
	public UILabel _tabBarLabel2;
	public UISprite btn_reflesh;
	public GameObject btnSwapInfo;

	/// <summary>
	/// Set only while loadList waits for socket registration.
	/// </summary>
	private bool isLoading;

	private void onTabbarClicked(int index)
	{
		// A tab click only acts when it changes the mode; re-clicking the current tab does not
		// reload the list.
		if (index == 0 && _pageMode != CoopLobbyPageMode.JoinRoom)
		{
			_pageMode = CoopLobbyPageMode.JoinRoom;
			btnSwapInfo.SetActive(true);
			StartCoroutine(NavBar.Instance.changeTitle(this, Localization.Get("room_list")));
			UserActivityStream.Instance.ViewPage("CoopTab_Rooms");
			StartCoroutine(loadList());
		}
		else if (index == 1 && _pageMode != CoopLobbyPageMode.CreateRoom)
		{
			_pageMode = CoopLobbyPageMode.CreateRoom;
			btnSwapInfo.SetActive(false);
			StartCoroutine(NavBar.Instance.changeTitle(this, Localization.Get("create_room")));
			UserActivityStream.Instance.ViewPage("CoopTab_Create");
			StartCoroutine(loadList());
		}
	}

	/// <summary>
	/// Time.time of the last room request; GetRooms sends another only when more than 5 s have
	/// passed, and setting it to 0 lets the next call through once the game has run past 5 s.
	/// </summary>
	private float tmReflash = 0f;

	private void onJoinRoom(CoopBattleRoomCell sender)
	{
		// While coJoin is set, taps are ignored so only one join or create runs at a time.
		if (coJoin == null)
		{

			PlayerData me = MainGameController.RunningGame.playerInfo;
			// AP cost of the room's battle, read from meta.ap_require, is checked by
			// CheckAPBeforeBattle before anything is sent.
			var _ap = sender.BattleNode["meta"]["ap_require"].AsInt;

			CheckAPBeforeBattle check = NGUITools.AddMissingComponent<CheckAPBeforeBattle>(this.gameObject);
			bool create = _pageMode == CoopLobbyPageMode.CreateRoom;
			JSONNode battleNode = sender.BattleNode;

			if (create)
			{
				check.CheckAP(_ap, delegate
				{
					// AP is checked again inside the callback before the create popup opens; when
					// it is still short, nothing happens.
					if (me.APAmount >= _ap)
					{
						var _popup = Instantiate(prefabPopupCreate);
						_popup.transform.parent = this.gameObject.transform;
						_popup.transform.localPosition = new Vector3(0f, 0f, -100f);
						_popup.transform.localScale = Vector3.one;

						var cPopup = _popup.GetComponent<CoopCreateRoomPopup>();
						cPopup.Setup(delegate
						{
							var _pass = string.Empty;
							var _near = false;
							// Rank matching takes priority: when the owner picks it, any password
							// entered is dropped and an empty password is sent.
							if (cPopup.shouldRankNear)
							{
								_near = true;
							}
							else if (cPopup.withPassword)
							{
								_pass = cPopup.password;
							}
							CallSocketJoinRoom(battleNode, true, _pass, _near);
						});
					}
				});
			}
			else
			{
				check.CheckAP(_ap, delegate
				{
					// Joiners pass the password stored on the cell; create stays false here.
					CallSocketJoinRoom(battleNode, create, sender.roomPass);
				});

			}
		}
	}

	public void CallSocketJoinRoom(JSONNode battleNode, bool createRoom = true, string pass = "", bool near = false)
	{
		if (coJoin == null)
		{
			Utility.showLoadingIndicator();
			NavBar.Instance.EnableBlocker();

			coJoin = StartCoroutine(SocketAndEnter(battleNode, createRoom, pass, near));
		}
	}

	/// <summary>
	/// Handle of the running SocketAndEnter; non-null blocks new join requests, and it is cleared
	/// when the coroutine ends.
	/// </summary>
	private Coroutine coJoin;

	public IEnumerator SocketAndEnter(JSONNode room, bool owner, string pass, bool near)
	{
		var fsl = Utility.showLoadingIndicator(false, 0.5f);

		// Polls every 0.1 s until the loading indicator is actually shown, so the screen is
		// covered before the room request goes out.
		while (fsl == null || !fsl.gameObject.activeInHierarchy)
		{
			yield return new WaitForSeconds(0.1f);
		}

		var socket = CoopLobbySocket.Instance;
		var room_socket = CoopRoomSocket.Instance;


		yield return StartCoroutine(socket.EnterRoom(room, owner, pass, near));
		yield return new WaitForSeconds(0.5f); // 연결 실행 체크.

		CoopRoomWaitingNavPage nextPage = null;

		// Being in the room counts only when the socket also delivered the room detail node;
		// without it the waiting page cannot be filled.
		socket.isInRoom = socket.isInRoom && GlobalSocket.Room.RoomDetailNode != null;
		if (socket.isInRoom)
		{
			var go = Instantiate(coopRoomPrefab);
			nextPage = go.GetComponent<CoopRoomWaitingNavPage>();
			nextPage.battleNode = GlobalSocket.Room.RoomDetailNode;
			nextPage.CoopBattle = new GameEngine_Battle.BattleObject(room);
			nextPage._isRoomOwner = owner;
			nextPage.LobbyId = GlobalSocket.Room.lobbyId;
			nextPage.InputField.value = Config.MessageRule(GlobalSocket.Room.roomMessage, 150);
			nextPage.InitRoom();
			nextPage.roomConnected = true;
			nextPage.SocketID = GlobalSocket.Socket.sid;

			// Waits up to _socketConnectionTimeout (10 s) for the room socket to report the room
			// as loaded; if it never does, the prepared page is destroyed and the attempt fails.
			var timeWait = Time.time + _socketConnectionTimeout;
			while (!room_socket.roomLoaded && Time.time.CompareTo(timeWait) < 0)
			{
				yield return null;
			}

			socket.isInRoom = room_socket.roomLoaded;
			if (!room_socket.roomLoaded)
			{
				Destroy(go);
			}
		}
		if (socket.isInRoom)
		{
			// Room type for the log: password rooms win over rank-matched ones, and anything else
			// logs as type 3.
			string roomTypeLogMessage = "3";
			if (!string.IsNullOrEmpty(CoopRoomSocket.Instance.roomPass))
			{
				roomTypeLogMessage = "1"; // 패스워드 방
			}
			else if (CoopRoomSocket.Instance.roomNear)
			{
				roomTypeLogMessage = "2"; // 랭크 매칭 방
			}
			MainGameController.SendCoopRoomLog(owner, true, roomTypeLogMessage, nextPage.CoopBattle.BattleId, nextPage.LobbyId );

			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(nextPage, null, true);
		}
		else
		{
			// On failure the room socket is left before the alert. Dismissing it resets the
			// throttle so a joiner gets a fresh room list at once.
			CoopRoomSocket.Leave();

			string msg = owner ? Localization.Get("coop_create_fail") : Localization.Get("coop_join_fail");
			Utility.ShowAlertMessageBox( Localization.Get("coop_join_title"), msg, string.Empty,
				delegate
				{
					this.tmReflash = 0;
					this.coJoin = null;
					if (owner == false)
					{
						this.GetRooms();
						this.onTabbarClicked(0);
					}
				});
		}
		// Runs on both paths, so the loading indicator and the nav blocker never stay up after an
		// attempt.
		Utility.hideHalfLoadingIndicator();

		NavBar.Instance.DisableBlocker();

		coJoin = null;
	}

	public void GetRooms()
	{
		if (GlobalSocket.Instance.isRegistered)
		{
			// Throttle: requests within 5 s of the previous one are dropped silently, as are all
			// requests before the global socket is registered.
			if ((Time.time - tmReflash).CompareTo(5) > 0)
			{
				CoopLobbySocket.Instance.onGetRooms = OnGetRooms;
				CoopLobbySocket.GetRooms();
				tmReflash = Time.time;
			}
		}
	}

	/// <summary>
	/// Socket callback for a room list; it clears itself afterwards, so each GetRooms triggers at
	/// most one rebuild.
	/// </summary>
	public void OnGetRooms()
	{
		_scrollModule.ClearGrid();
		StartCoroutine(SetupRoomsList());
		CoopLobbySocket.Instance.onGetRooms = null;
	}

	IEnumerator SetupRoomsList()
	{
		_scrollModule.ElementPrefab = joinRoomPrefab;
		_scrollModule._listGrid.itemSize = 200;
		// Builds the cell pool with joinRoomPrefab before SetDataList fills it, which is why the
		// fill waits on this coroutine.
		yield return StartCoroutine(_scrollModule.initPool(6, MemberCellUpdate, 1, 2));

		SetDataList(CoopLobbySocket.Instance.roomList);
	}

	/// <summary>
	/// With origin true, filters raw socket rooms and rebuilds roomsNode. With false, the list is
	/// already filtered and goes straight to the grid. Either way an empty grid shows the lazily
	/// created "no room" label.
	/// </summary>
	public void SetDataList(List<object> dataList, bool origin = true)
	{
		if (origin)
		{
			PlayerData me = MainGameController.RunningGame.playerInfo;
			var _level = me.Level;

			var _temp = new List<System.Object>();

			roomsNode = new List<JSONNode>();
			foreach (var data in dataList)
			{
				JSONNode room = data as JSONNode;
				if (room != null)
				{
					bool add = true;
					string refPass = string.Empty;
					if (room["room_id"] != null)
					{
						refPass = room["room_id"].Value;
					}

					int rank = 0;
					if (room["lv"] != null)
					{
						rank = room["lv"].AsInt;
					}

					// A room with level lv admits players down to lv minus coopRoomRankNear; if
					// that setting were 5, a level 20 room would accept level 15 and up. A missing
					// or zero lv sets no limit.
					if (rank > 0)
					{
						add &= _level >= rank - Config.coopRoomRankNear;
					}

					if (withPass)
					{
						// In password mode only the room whose room_id equals the password shows;
						// otherwise only rooms with an empty or absent room_id show.
						add &= refPass.Equals(popPass.password);
					}
					else
					{
						add &= string.IsNullOrEmpty(refPass);
					}

					// 모두 같은 버전이어야 한다.
					if (room["version_number"] != null)
					{
						add &= Config.BuildVersion.Equals(room["version_number"].Value);
					}

					if (add)
					{
						_temp.Add(data);
						roomsNode.Add(room);
					}
				}
			}

			_scrollModule.SetDataList(_temp, false);
		}
		else
		{
			_scrollModule.SetDataList(dataList, false);
		}
		if (_scrollModule.dataList.Count == 0)
		{
			if (lb_noroom == null)
			{
				lb_noroom = NGUITools.AddWidget<UILabel>(this.gameObject);
			}

			lb_noroom.gameObject.SetActive(true);
			lb_noroom.applyGradient = false;
			lb_noroom.effectStyle = UILabel.Effect.Outline;
			lb_noroom.width = 450;
			lb_noroom.height = 80;
			lb_noroom.trueTypeFont = AssetsManager.GetFontFromCache("MElleHK-Medium");
			lb_noroom.fontSize = 30;
			lb_noroom.text = Localization.Get("no_room");
			lb_noroom.alpha = .8f;
		}
		else if (_scrollModule.dataList.Count != 0 && lb_noroom != null)
		{
			lb_noroom.gameObject.SetActive(false);
		}
	}


	/// <summary>
	/// Acts as a toggle: in password mode it cancels the search and rebuilds from the socket's
	/// cached room list without a new request. Otherwise it opens the password popup, filling it
	/// from the saved password or the default.
	/// </summary>
	public void OnClick_Search()
	{
		if (withPass)
		{
			btnSearch.btnLabel.text = Localization.Get("lobby_search");
			withPass = false;
			OnGetRooms();
		}
		else
		{
			popup.gameObject.SetActive(true);
			// Depth and sorting order 120 put the popup above the list panels.
			popup.depth = popup.sortingOrder = 120;
			popPass.gameObject.SetActive(true);
			if (string.IsNullOrEmpty(popPass.password))
			{
				if (!popPass.Load())
				{
					popPass.Set("0000");
				}
			}
		}
	}

	public void CloseSearchPopup()
	{
		popup.gameObject.SetActive(false);
		popPass.gameObject.SetActive(false);
	}

	public void OnClick_SearchRoom()
	{
		popPass.gameObject.SetActive(false);
		popup.gameObject.SetActive(false);

		btnSearch.btnLabel.text = Localization.Get("lobby_search_cancel");
		withPass = true;
		// The password is saved before the refresh, so the next search popup opens with it.
		PopupPassword.Save(popPass.password);

		StartCoroutine(RefreshAndSearch());
	}

	/// <summary>
	/// Asks the socket directly, skipping GetRooms' 5 s throttle and registration check. It waits
	/// for any room-list reply, then stamps tmReflash and rebuilds through OnGetRooms, which
	/// applies the password filter because withPass is already true.
	/// </summary>
	public IEnumerator RefreshAndSearch()
	{
			Utility.showLoadingIndicator();
			var wait = true;
			CoopLobbySocket.Instance.onGetRooms = delegate
			{
				wait = false;
			};
			CoopLobbySocket.GetRooms();
			while (wait)
			{
				yield return null;
			}

			Utility.hideHalfLoadingIndicator();
			CoopLobbySocket.Instance.onGetRooms = null;

			tmReflash = Time.time;
			OnGetRooms();
	}

	protected CoopLobbyPageMode _pageMode;

	public void OnClick_SwapInfo()
	{
		// Toggles the info view on every room cell currently under memberPage.
		var _list = memberPage.GetComponentsInChildren<CoopBattleRoomCell>();
		foreach (var _cell in _list)
		{
			_cell.SwapInfo();
		}
	}
}
