/*
 * Drives a three-tab death match page that switches between a battle panel, a leaderboard panel
 * and a shop panel through a tab bar. Start sets the tab labels, routes tab bar selections to
 * OnTabClicked and builds the panel list in tab order. OnTabClicked then updates the nav bar, the
 * title and which panel is active. _currentTabIdx is shared by SetTitle, OnTabClicked and
 * TitleBarAfterIn, so the nav bar's buttons follow the shown tab. On appearing, a pending restore
 * action is either ended or turned into a click on the shop tab.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;




public class DeathMatchMainPage : PageControllerBase {	
	/// <summary>
	/// Tab indices double as positions in _pageObjectList and m_TabBar.TabBtns, and TAB_MAX is the
	/// tab count.
	/// </summary>
	private const int TAB_STAGE = 0;
	private const int TAB_LEADERBOARD = 1;
	private const int TAB_EXCHANGE_REWARD = 2;
	private const int TAB_MAX = 3;

	[SerializeField]
	protected DeathMatchBattlePage m_BattlePanel;

	[SerializeField]
	protected DeathMatchRankingPage m_LeaderboardPanel;

	[SerializeField]
	protected DeathMatchShopPage m_ShopPanel;

	[SerializeField]
	protected TabBar m_TabBar;

	public GameObject sortFilterPrefab;
		
	private int _currentTabIdx = 0;	
	/// <summary>
	/// Built in Start, so tabPageControl must not run before Start; an entry is null when its panel
	/// is unassigned.
	/// </summary>
	private List<GameObject> _pageObjectList;
	
	public DeathMatchMainPage (){
	}
	
	public override void pageSignature() {
		signature = PageSignature.DeathMatchMainPage;
	}
		
	private void tabPageControl(int index)
	{			
		// Activates only the panel at index and deactivates the rest; for example, index 2 leaves
		// only the shop panel active.
		for(int i = 0; i < TAB_MAX; i++)
		{
			if(_pageObjectList[i] != null) 
			{
				_pageObjectList[i].SetActive(index == i);
			}
		}
	}

	public override void restorePageActionImplementation() {
		MainGameController.RunningGame.RestorePageActionEnd();		
		base.restorePageActionImplementation();		
	}

	protected override IEnumerator loading()
	{
		// Only when the tab bar opens on the stage tab is the battle panel initialised before the
		// base loading.
		if(m_TabBar.defaultClickIndex == TAB_STAGE) {
			yield return StartCoroutine(m_BattlePanel.Init());
		}
		yield return base.loading();
	}
	
	public override void Start()
	{
		base.Start();

		m_TabBar.TabBtns[TAB_LEADERBOARD].TitleLabel.text = Localization.Get("leaderBoard");
		m_TabBar.TabBtns[TAB_EXCHANGE_REWARD].TitleLabel.text = Localization.Get("exchangeReward");
		m_TabBar.OnTabBarSelected = OnTabClicked;

		_pageObjectList = new List<GameObject>(TAB_MAX);
		_pageObjectList.Add(m_BattlePanel == null ? null : m_BattlePanel.gameObject);
		_pageObjectList.Add(m_LeaderboardPanel == null ? null : m_LeaderboardPanel.gameObject);
		_pageObjectList.Add(m_ShopPanel == null ? null : m_ShopPanel.gameObject);

		// The title comes from the current tab, the stage tab by default, whose text depends on
		// the phase.
		SetTitle(_currentTabIdx);
	}
	
	public void UpdateStartIndex(int index)
	{
		// Loading reads this to decide whether to initialise the battle panel, so it must be set
		// before loading runs.
		m_TabBar.defaultClickIndex = index;
	}

	public override void Update ()
	{		
		base.Update();
	}
	
	
	public override IEnumerator willAppear() {
		return base.willAppear();
	}
	
	public override void WillBeBack() {
		// The finals container is told of the return only in the finals phase while the battle
		// panel is visible.
		if(DeathMatchManager.instance.Phase == DeathMatchPhase.Finals && m_BattlePanel.gameObject.activeSelf) {
			m_BattlePanel.finalsContainer.WillBeBack();
		}
		base.WillBeBack();
	}
	
	public override void didAppear() {
		base.didAppear();
		
		// A DeathMatch restore ends here, while a DeathMatch_Shop restore simulates a click on the
		// shop tab button.
		if(MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.DeathMatch) {
			MainGameController.RunningGame.RestorePageActionEnd();
		} else if(MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.DeathMatch_Shop) {
			m_TabBar.ButtonDidClick(m_TabBar.TabBtns[TAB_EXCHANGE_REWARD]);
		}
	}

	public override void didDisappear() {
		base.didDisappear();
		MainGameController.RunningGame.pageManager.disableBackButton = false;
	}
	
	public void OnTabClicked(int tabIdx)
	{	
		// A repeated click on the current tab leaves the nav bar and panels untouched.
		if(_currentTabIdx == tabIdx) {
			return;
		}

		NavTitleBar navTb = NavBar.Instance.navTitleBar;
		NavBar.Instance.sortFilterButton.gameObject.SetActive(tabIdx == TAB_EXCHANGE_REWARD);

		// The shop tab gets the sort filter mode, with the shop panel's popup as its opener, and
		// its rule button is hidden below.
		if(tabIdx == TAB_EXCHANGE_REWARD)
		{
			NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, Localization.Get("Filter"));
			startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
			NavBar.Instance.sortFilterButton.openSortFilter = m_ShopPanel.OpenSortFilterPopup;
		}

		// Listeners are cleared first so repeated tab switches do not stack RulePopUp handlers.
		navTb.rightBtn.onClick.RemoveAllListeners();
		navTb.rightBtn.onClick.AddListener(RulePopUp);
		navTb.rightBtn.btnLabel.text = Localization.Get("ruleDescription");
		navTb.rightBtn.button.gameObject.SetActive(tabIdx != TAB_EXCHANGE_REWARD);

		_currentTabIdx = tabIdx;
		SetTitle(tabIdx);
		tabPageControl(_currentTabIdx);
		MainGameController.RunningGame.pageManager.disableBackButton = false;
	}

	public void SetTitle(int index)
	{
		switch(index)
		{
		case TAB_STAGE:
			switch(DeathMatchManager.instance.Phase) {
			case DeathMatchPhase.Trial:
				// The stage title also rewrites the stage tab's own label by phase, and unknown
				// phases fall back to the generic name.
				Title = m_TabBar.TabBtns[TAB_STAGE].TitleLabel.text = Localization.Get("DeathMatch_Trial");
				break;
			case DeathMatchPhase.Classic:
				Title = m_TabBar.TabBtns[TAB_STAGE].TitleLabel.text = Localization.Get("DeathMatch_Classic");
				break;
			case DeathMatchPhase.Finals:
				Title = m_TabBar.TabBtns[TAB_STAGE].TitleLabel.text = Localization.Get("DeathMatch_Final");
				break;
			default:
				Title = m_TabBar.TabBtns[TAB_STAGE].TitleLabel.text = Localization.Get("DeathMatch");
				break;
			}
			break;
		case TAB_LEADERBOARD:
			Title = Localization.Get("leaderBoard");
			break;
		case TAB_EXCHANGE_REWARD:
			Title = Localization.Get("exchangeReward");
			break;
		}
	}

	public override void TitleBarAfterIn()
	{
		base.TitleBarAfterIn();
		
		NavTitleBar navTb = NavBar.Instance.navTitleBar;
		
		// Repeats OnTabClicked's per-tab nav bar setup each time the title bar comes in, but shows
		// the rule button outright for non-shop tabs.
		NavBar.Instance.sortFilterButton.gameObject.SetActive(_currentTabIdx == TAB_EXCHANGE_REWARD);

		if(_currentTabIdx != TAB_EXCHANGE_REWARD)
		{
			navTb.rightBtn.onClick.RemoveAllListeners();
			navTb.rightBtn.onClick.AddListener(RulePopUp);
			navTb.rightBtn.btnLabel.text = Localization.Get("ruleDescription");
			navTb.rightBtn.button.gameObject.SetActive(true);
		}
		else		
		{
			NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, Localization.Get("Filter"));
			startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;			
			NavBar.Instance.sortFilterButton.openSortFilter = m_ShopPanel.OpenSortFilterPopup;
		}
	}
	
	public override void TitleBarAfterOut()
	{
		base.TitleBarAfterOut();
	}

	public void RulePopUp()
	{
		// Shows the mode's rules in a scrolling alert and serves as the right nav button's
		// handler.
		Utility.ShowScrollAlertMessageBox(Localization.Get("DeathMatch"), Localization.Get("deathMatchInstruction"));
	}
}
