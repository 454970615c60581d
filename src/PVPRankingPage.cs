/*
 * Shows a PvP leaderboard that toggles between a global list and a friends list inside one pooled
 * scroll view. GetPlayerList is a coroutine that sends ranking requests one after another:
 * "current", then "previous" on this instance's first run only, then "friend". It waits for each
 * callback before sending the next. onUserListLoaded parses each response at the end of a frame,
 * rebuilds both lists as TeamateData and passes the previous-season array to the top-player panel.
 * SwitchDataList pushes the list for _currentMode into the scroll module, whose pool calls
 * RankEleUpdate to bind rows. Tapping a row opens a detail popup.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class PVPRankingPage : MonoBehaviour
{
	private const int TOP_PLAYER_LIST_MAX = 3;

	/// <summary>
	/// These are the values of _currentMode. The page starts in global mode because the field
	/// defaults to 0.
	/// </summary>
	private const int RANK_LIST_GLOBAL = 0;

	private const int RANK_LIST_FRIEND = 1;

	public PagesManager NavigationPageController;

	[SerializeField]
	protected UIButtonModule m_BtnSwitchMode;

	[SerializeField]
	protected UILabel m_IndicatorLabel;

	[SerializeField]
	protected UILabel m_TopPlayerTitle;

	public UILabel myRankingLabel;

	[SerializeField]
	protected GameObject _listCellPrefab;

	[SerializeField]
	protected PvPTopPlayers _TopPlayerPanel;

	protected UIScrollModule _scrollModule;

	/// <summary>
	/// Both lists are filled by onUserListLoaded. They stay null until a response is parsed and are
	/// replaced on each parsed response.
	/// </summary>
	protected List<object> _friendRankingDataList;

	protected List<object> _globalRankingDataList;

	private int _currentMode;

	private int playerRank;

	/// <summary>
	/// One-based position of the local player in the friends list. It is 0 until found and is then
	/// shown as "-".
	/// </summary>
	private int myFDRank;

	/// <summary>
	/// Makes OnBtnSwitchModeClicked ignore further taps until the deferred SwitchDataList has run
	/// and cleared it.
	/// </summary>
	private bool isSwitch;

	private bool first = true;

	private void onGetPlayerListCallback(JSONNode responseJSONNode)
	{
		// Responses that arrive while the page object is inactive are dropped, since a coroutine
		// cannot be started on an inactive object.
		if (base.gameObject.activeSelf)
		{
			StartCoroutine(GenerateList(responseJSONNode));
		}
	}

	/// <summary>
	/// Waits to the end of the frame, then builds the rankings from the response.
	/// </summary>
	private IEnumerator GenerateList(JSONNode userListNode)
	{
		yield return new WaitForEndOfFrame();
		onUserListLoaded(userListNode);
	}

	/// <summary>
	/// Positions are numbered from 1 in array order, so the third element of either array gets
	/// Position 3. Global entries pass the node to the TeamateData constructor, while friend
	/// entries pass null and rely on SetPlayerInfo. Returns true whether or not anything was built.
	/// </summary>
	private bool onUserListLoaded(JSONNode userListNode)
	{
		if (_listCellPrefab != null)
		{
			int position = 1;
			_globalRankingDataList = new List<object>();
			foreach (JSONNode item in userListNode["top_ranking"].AsArray)
			{
				TeamateData teamateData = new TeamateData(item);
				teamateData.SetPlayerInfo(item);
				teamateData.SetPetList(item["pets"].AsArray);
				teamateData.SetGodPetList(item["pet_gods"].AsArray);
				teamateData.PvPInfo.Position = position++;
				_globalRankingDataList.Add(teamateData);
			}
			// The top-player panel is refreshed only when the response carries "previous_ranking".
			if (userListNode["previous_ranking"] != null)
			{
				_TopPlayerPanel.SetUpTopPlayers(userListNode["previous_ranking"].AsArray);
			}
			_friendRankingDataList = new List<object>();
			position = 1;
			foreach (JSONNode item in userListNode["friends_ranking"].AsArray)
			{
				TeamateData teamateData = new TeamateData(null);
				teamateData.SetPlayerInfo(item);
				teamateData.SetPetList(item["pets"].AsArray);
				teamateData.SetGodPetList(item["pet_gods"].AsArray);
				teamateData.PvPInfo.Position = position++;
				_friendRankingDataList.Add(teamateData);
				// Right after the Add, the count equals the local player's one-based position in
				// the friends list.
				if (teamateData.UserID == MainGameController.RunningGame.playerInfo.UserID)
				{
					myFDRank = _friendRankingDataList.Count;
				}
			}
			SwitchDataList();
		}
		else
		{
			Utility.Trace("[Warnning] " + base.name + " -- Unity setup error {No fdSelecionBasePerfab}");
		}
		return true;
	}

	/// <summary>
	/// Row binder handed to the scroll pool. The data is a TeamateData from whichever list is
	/// current, and the click handler is reassigned on every rebind.
	/// </summary>
	private void RankEleUpdate(GameObject go, object data)
	{
		PvPRankingElement component = go.GetComponent<PvPRankingElement>();
		TeamateData teamateData = (TeamateData)data;
		component.SetupPlayerData(teamateData, teamateData.PvPInfo.Position);
		component.EleClicked = onListEleClicked;
	}

	private void Awake()
	{
		_scrollModule = GetComponent<UIScrollModule>();
	}

	private void Start()
	{
		UILocalize.Set(m_TopPlayerTitle, "lastSeasonRanking");
		// Creates a pool of 5 rows that are filled through RankEleUpdate.
		StartCoroutine(_scrollModule.initPool(5, RankEleUpdate));
	}

	public IEnumerator GetPlayerList()
	{
		// Top-player history is collapsed before reloading.
		CloseTopPlayerHistory();
		bool wait = false;
		Hashtable param = new Hashtable();
		PagesManager pageManager = MainGameController.RunningGame.pageManager;
		if (pageManager != null)
		{
			// Back navigation is blocked while the requests run and restored once the last one
			// finishes.
			pageManager.disableBackButton = true;
		}
		// Sets wait before sending the request, so the polling loop that follows blocks until the
		// success or failure callback clears it. A failure still lets the sequence move on to the
		// next request type.
		Action<string> callback = delegate(string key)
		{
			wait = true;
			Utility.showLoadingIndicator();
			param["type"] = key;
			APIRequest.APICall(APIPath.PVP_rankingList, NetworkHandler.HTTP_METHOD_GET, param, delegate(JSONNode j)
			{
				onGetPlayerListCallback(j);
				wait = false;
			}, delegate
			{
				wait = false;
			});
		};
		callback("current");
		while (wait)
		{
			yield return null;
		}
		if (first)
		{
			first = false;
			callback("previous");
		}
		while (wait)
		{
			yield return null;
		}
		callback("friend");
		while (wait)
		{
			yield return null;
		}
		Utility.hideHalfLoadingIndicator();
		if (pageManager != null)
		{
			pageManager.disableBackButton = false;
		}
	}

	private void onListEleClicked(ListEleBase sender)
	{
		GameObject gameObject = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/PageControllers/FriendPage/FDDetailPanel") as GameObject);
		if (gameObject.GetComponent<FdDetailPage>() != null)
		{
			TeamateData playerData = ((PvPRankingElement)sender).GetPlayerData;
			// The friendship state comes from the local friend ID list, so the detail page
			// receives it current.
			playerData.playerType = (MainGameController.RunningGame.playerInfo.FriendIDList.Contains(playerData.UserID) ? PlayerData.PlayerDataType.Friend : PlayerData.PlayerDataType.NotFriend);
			FdDetailPage component = gameObject.GetComponent<FdDetailPage>();
			component.importTeamateData(playerData);
		}
	}

	public void OnBtnSwitchModeClicked()
	{
		if (!isSwitch)
		{
			isSwitch = true;
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
			// Flips between the two modes; any value other than friend becomes friend.
			_currentMode = ((_currentMode != RANK_LIST_FRIEND) ? RANK_LIST_FRIEND : RANK_LIST_GLOBAL);
			// The list swap is deferred to the end of the frame, and SwitchDataList clears
			// isSwitch there.
			StartCoroutine(EndOfFrameAction(SwitchDataList));
		}
	}

	private IEnumerator EndOfFrameAction(Action callBack)
	{
		yield return new WaitForEndOfFrame();
		callBack();
	}

	/// <summary>
	/// Also runs directly after each parsed response, so it shows whichever mode is active. The
	/// button text names the other mode.
	/// </summary>
	public void SwitchDataList()
	{
		if (_currentMode == RANK_LIST_FRIEND)
		{
			_scrollModule.SetDataList(_friendRankingDataList);
			m_IndicatorLabel.text = Localization.Get("frdRanking");
			m_BtnSwitchMode.LabelString = Localization.Get("groupRanking");
			UILocalize.Set(myRankingLabel, "pvp_myrank", (myFDRank != 0) ? myFDRank.ToString() : "-");
		}
		else
		{
			_scrollModule.SetDataList(_globalRankingDataList);
			m_IndicatorLabel.text = Localization.Get("groupRanking");
			m_BtnSwitchMode.LabelString = Localization.Get("frdRanking");
			UILocalize.Set(myRankingLabel, "pvp_myrank", (playerRank != 0) ? playerRank.ToString() : "-");
		}
		isSwitch = false;
	}

	public void CloseTopPlayerHistory()
	{
		// The panel toggle only runs when the panel is open, so this call closes it. The toggle
		// itself does nothing while an animation is running.
		if (_TopPlayerPanel._panelOpening)
		{
			_TopPlayerPanel.OnBtnExpandTopPanelClick();
		}
	}
}
