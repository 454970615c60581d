/*
 * Hosts three PVP panels (battle stage, leaderboard, reward exchange) behind one tab bar and keeps
 * only the selected panel's GameObject active. Start localizes the tab titles and hooks
 * OnTabClicked. It also builds two lists indexed by the TAB_ constants: one of panel objects and
 * one of titles. OnTabClicked switches the panel and title and sets up the nav bar: the sort
 * filter on the exchange tab, the instruction button on the others. It also starts data loads for
 * the stage and leaderboard tabs. TitleBarAfterIn reapplies the nav bar setup for the current tab.
 * didAppear resumes a pending restore action, jumping to the shop tab or opening the battle
 * record.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using GameEngine_Pet;

public class PVPMainNavPage : PageControllerBase {

	[SerializeField]
	protected PVPBattlePage 			m_BattlePanel 			= null;
	[SerializeField]
	protected PVPRankingPage 			m_LeaderboardPanel 		= null;
	[SerializeField]
	protected PVPRewardExchangePage 	m_ExchangeRewardPanel 	= null;

	[SerializeField]
	protected TabBar 					m_TabBar				= null;
	public GameObject 					sortFilterPrefab;

    /// <summary>
    /// These indices must match both the order of TabBar.TabBtns and the order in which Start fills
    /// the lists; TAB_MAX is the tab count.
    /// </summary>
    private const int TAB_STAGE 			= 0;
	private const int TAB_LEADERBOARD 		= 1;
	private const int TAB_EXCHANGE_REWARD 	= 2;
	private const int TAB_MAX 				= 3;

    /// <summary>
    /// OnTabClicked ignores a click on the index already held here, so selecting the stage tab
    /// first does not reload it.
    /// </summary>
    private int _currentTabIdx = TAB_STAGE;
    private List<GameObject> _pageObjectList = null;
    private List<string> _pageTitleList = null;

	public override void pageSignature()
	{
		this.signature = PageSignature.PVPMainNavPage;
	}

	/// <summary>
	/// Entries left null in Start are skipped, so a missing panel is never toggled.
	/// </summary>
	private void tabPageControl(int index)
	{
		for (int i = 0; i < TAB_MAX; ++i)
		{
			if (_pageObjectList[i] != null)
			{
				_pageObjectList[i].SetActive(index == i);
			}
		}
	}

	protected override IEnumerator loading()
	{
		// The battle panel is initialised during loading only when the stage tab is the default;
		// the other tabs load on selection.
		if (m_TabBar.defaultClickIndex == TAB_STAGE)
		{
			yield return StartCoroutine(m_BattlePanel.Init());
		}

		yield return base.loading();
	}

	public override void Start()
	{
		base.Start();
		m_TabBar.TabBtns[TAB_STAGE].TitleLabel.text = Localization.Get("battleStage");
		m_TabBar.TabBtns[TAB_LEADERBOARD].TitleLabel.text = Localization.Get("leaderBoard");
		m_TabBar.TabBtns[TAB_EXCHANGE_REWARD].TitleLabel.text = Localization.Get("exchangeReward");

		m_TabBar.OnTabBarSelected = new TabBar.OnTabBarSelectedDelegate(this.OnTabClicked);

		// Null placeholders keep each panel at its tab index even when a serialized panel is
		// missing.
		_pageObjectList = new List<GameObject>(TAB_MAX);
		_pageObjectList.Add(m_BattlePanel != null ? m_BattlePanel.gameObject : null);
		_pageObjectList.Add(m_LeaderboardPanel != null ? m_LeaderboardPanel.gameObject : null);
		_pageObjectList.Add(m_ExchangeRewardPanel != null ? m_ExchangeRewardPanel.gameObject : null);

		_pageTitleList = new List<string>(TAB_MAX);
		_pageTitleList.Add(Localization.Get("battleStage"));
		_pageTitleList.Add(Localization.Get("leaderBoard"));
		_pageTitleList.Add(Localization.Get("exchangeReward"));
    	// At this point _currentTabIdx is still TAB_STAGE unless a tab was selected earlier.
    	title = Localization.Get(_pageTitleList[_currentTabIdx]);
    }

	/// <summary>
	/// loading reads defaultClickIndex, so this must be called before loading runs to affect which
	/// panel initialises.
	/// </summary>
	public void UpdateStartIndex(int index)
	{
		m_TabBar.defaultClickIndex = index;
	}

	public override void Update()
	{
		base.Update();
		// Hands the page manager to the battle panel on the first frame it is missing, then does
		// nothing further.
		if (m_BattlePanel.NavigationPageController == null)
		{
			m_BattlePanel.NavigationPageController = this.pageManager;
		}
	}

	public override IEnumerator willAppear()
	{
		return base.willAppear();
	}

	public override void didAppear()
	{
		base.didAppear();

		// The bottom-bar tutorial finger is shown only when the battle panel reports no tutorial
		// of its own.
		if (m_BattlePanel.TutorialCheck() == false)
		{
			MainSceneController.CheckTutorialFingerBottomBar();
		}

        // A shop restore simulates a tap on the exchange tab and ends the action. A PVP restore
        // flagged isReplay opens the battle record and leaves the action open; any other PVP
        // restore ends it.
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PVP_Shop)
		{
			m_TabBar.ButtonDidClick(m_TabBar.TabBtns[TAB_EXCHANGE_REWARD]);
			MainGameController.RunningGame.RestorePageActionEnd();
		}
		else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PVP)
		{
			if (MainGameController.RunningGame.RestorePageAction.Info != null && MainGameController.RunningGame.RestorePageAction.Info.ContainsKey("isReplay"))
			{
				m_BattlePanel.OnBtnBattleRecordClick();
			}
			else
			{
				MainGameController.RunningGame.RestorePageActionEnd();
			}
		}
	}
	
	public override void didDisappear()
	{
		base.didDisappear();
		// Re-enables the back button on leaving, since tab switches and child panels rely on it
		// being enabled.
		MainGameController.RunningGame.pageManager.disableBackButton = false;
	}

	public void OnTabClicked(int tabIdx)
	{
		if (_currentTabIdx == tabIdx)
		{
			return;
		}

        var navigation = NavBar.Instance.navTitleBar;
	
		// The sort filter shows only on the exchange tab, while the instruction button further
		// down shows only on the other tabs.
		NavBar.Instance.sortFilterButton.gameObject.SetActive(tabIdx == TAB_EXCHANGE_REWARD);
		if (tabIdx == TAB_EXCHANGE_REWARD)
		{
			NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, Localization.Get("Filter"), false);
			startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
			NavBar.Instance.sortFilterButton.openSortFilter = m_ExchangeRewardPanel.OpenSortFilterPopup;
		}

		// Clearing listeners first keeps exactly one RulePopUp handler however many times tabs are
		// switched.
		navigation.instructionBtn.onClick.RemoveAllListeners();
		navigation.instructionBtn.onClick.AddListener(RulePopUp);
		navigation.instructionBtn.button.gameObject.SetActive(tabIdx != TAB_EXCHANGE_REWARD);


		_currentTabIdx = tabIdx;
		this.Title = _pageTitleList[tabIdx];

		tabPageControl(_currentTabIdx);
		MainGameController.RunningGame.pageManager.disableBackButton = false;
		// The stage tab refreshes the player's own info and the opponent list, and the leaderboard
		// tab starts its fetch coroutine. The exchange tab loads nothing here. The page view is
		// then logged as "PVP_Main_" plus the index, e.g. "PVP_Main_1".
		if (_currentTabIdx == TAB_STAGE)
		{
			m_BattlePanel.refreshMyPVPInfo();
			m_BattlePanel.GetOpponentList();
		}
		else if (_currentTabIdx == TAB_LEADERBOARD)
		{
			StartCoroutine(m_LeaderboardPanel.GetPlayerList());
		}

		//UserActivityStream
		UserActivityStream.Instance.ViewPage("PVP_Main_" + _currentTabIdx);
	}

	/// <summary>
	/// Runs when the title bar slides in and repeats the per-tab nav bar setup from OnTabClicked
	/// for whichever tab is current.
	/// </summary>
	public override void TitleBarAfterIn()
	{
		base.TitleBarAfterIn();

        var navigation = NavBar.Instance.navTitleBar;

        NavBar.Instance.sortFilterButton.gameObject.SetActive(_currentTabIdx == TAB_EXCHANGE_REWARD);
		if (_currentTabIdx != TAB_EXCHANGE_REWARD)
		{
			navigation.instructionBtn.onClick.RemoveAllListeners();
			navigation.instructionBtn.onClick.AddListener(RulePopUp);
			navigation.instructionBtn.button.gameObject.SetActive(true);
		}
		else
		{
			NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, Localization.Get("Filter"), false);
			startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
			NavBar.Instance.sortFilterButton.openSortFilter = m_ExchangeRewardPanel.OpenSortFilterPopup;
		}
	}
	public override void TitleBarAfterOut()
	{
		base.TitleBarAfterOut();
	}

	public void RulePopUp()
	{
		// Shows the PVP rules as a scrollable, left-aligned message box.
		Utility.ShowScrollAlertMessageBox(Localization.Get("pvpField"), Localization.Get("pvpInstruction"), string.Empty, null, NGUIText.Alignment.Left, false);
	}
}
