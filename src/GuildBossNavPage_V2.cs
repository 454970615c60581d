/*
 * Runs a three-tab guild raid screen. Tab 0 shows the stage panel, tab 1 fetches and shows the
 * member damage ranking, and tab 2 fetches and shows the guild boss ranking. Awake wires the tab
 * bar to onTabbarClicked, and the first didAppear selects tab 0. whichPage records the chosen tab
 * and decides whether the stage panel's setup, return and appear hooks run and whether
 * topMenuPanel's sorting order is shifted. isTitleBarIn is true between TitleBarAfterIn and
 * TitleBarAfterOut, so a tab switch re-shows the right title button only while the bar is in.
 */
using UnityEngine;
using System;
using System.Collections;
using SimpleJSON;

public class GuildBossNavPage_V2 : GuildSubPage {
	public TabBar TabBar;
	public UIPanel topMenuPanel;
	public GuildPageCotorller guildPage;
	public GuildBossStagePage stagePanel;
	public GuildBossRankingPage rankingPanel;
	public LastGuildRaidRankingPage lastGuildRankingPanel;
	[SerializeField] private UISprite _newApplySprite;

	bool firstIn = true;
	public int whichPage = 0;

	bool isTitleBarIn = false;

	public override void pageSignature() {
		signature = PageSignature.GuildBossNavPage;
	}

	public override void Awake() {
		base.Awake ();
		TabBar.OnTabBarSelected = onTabbarClicked;
	}

	protected override IEnumerator loading() {
		// Nothing is loaded here; only the title bar mode used at startup is set.
		startupTitleUIMode = NavBar.TtileBarUIMode.RightBtn;

		yield break;
	}

	public override IEnumerator willAppear() {
		// The stage panel's Setup runs only while the stage tab is selected, and base.willAppear
		// waits until Setup has finished.
		if (whichPage == 0) {
			yield return StartCoroutine (stagePanel.Setup ());
		}

		yield return base.willAppear ();
	}

	public override void WillBeBack () {
		base.WillBeBack ();

		if (whichPage == 0) {
			StartCoroutine (stagePanel.WillBeBack ());
			// Undoes the +5 that didAppear applies to the top menu while the stage tab is showing.
			topMenuPanel.sortingOrder -= 5;
		}
	}

	public override void didAppear() {
		base.didAppear();

		if (firstIn) {
			// firstIn is cleared before tab 0 is selected, so the !firstIn check in case 0 already
			// passes and the choose-difficulty button can show on the first entry.
			firstIn = false;
			onTabbarClicked (0);
		} 

		if (whichPage == 0) {
			stagePanel.DidApper();
			topMenuPanel.sortingOrder += 5;
		}

		// For restore history.
		if( !GuildBossStagePage.instance.raidDataRefresh ){
			// While the stage page's raidDataRefresh flag is set, the restore action is not ended
			// here.
			MainGameController.RunningGame.RestorePageActionEnd ();
		}
	}

	public void RulePopUp(){
		Utility.ShowScrollAlertMessageBox(Localization.Get("guildRaid"), Localization.Get("guildRaidInstruction"), string.Empty, null, NGUIText.Alignment.Left, false);
	}

	void onTabbarClicked(int index) {
		Debug.Log ("onTabbarClicked");
		NavTitleBar titleBar = NavBar.Instance.navTitleBar;
		// Clearing first leaves the left button with at most the one listener that case 0 adds.
		titleBar.leftBtn.onClick.RemoveAllListeners ();

		switch (index) {
		case 0: 
			titleBar.leftBtn.onClick.AddListener (stagePanel.ShowSelectDifficultyPopup);
			stagePanel.gameObject.SetActive (true);
			rankingPanel.gameObject.SetActive (false);
			lastGuildRankingPanel.gameObject.SetActive (false);

			// The difficulty button is shown only when EligibleDifficulty is above 0; otherwise
			// its active state is left as it was.
			if(!firstIn && MainGameController.RunningGame.playerGuildData.EligibleDifficulty > 0){
				titleBar.leftBtn.btnLabel.text = Localization.Get("chooseDifficulty");
				titleBar.leftBtn.button.gameObject.SetActive(true);
			}
			break;
		case 1:
			titleBar.leftBtn.button.gameObject.SetActive (false);
			// Tabs 1 and 2 swap panels only in the success callback, so on failure the earlier
			// panel stays visible and only the loading indicator is hidden.
			Utility.showLoadingIndicator (false, 0.5f);
			APIRequest request = new APIRequest (APIPath.GetGuildMemberBossDamageRanking, NetworkHandler.HTTP_METHOD_GET);
			APIRequester.Instance.SendAPIRequestWithResponse (
				request, 
				responseJSONNode => {
					rankingPanel.Setup(responseJSONNode);
					stagePanel.gameObject.SetActive (false);
					rankingPanel.gameObject.SetActive (true);
					lastGuildRankingPanel.gameObject.SetActive (false);
					Utility.hideHalfLoadingIndicator();
				}, 
				(www, apiError) => { 
					Utility.hideHalfLoadingIndicator();
				}
			);
			break;
		case 2:
			titleBar.leftBtn.button.gameObject.SetActive (false);
			Utility.showLoadingIndicator (false, 0.5f);
			APIRequest request2 = new APIRequest (APIPath.GetGuildBossRanking, NetworkHandler.HTTP_METHOD_GET);
			APIRequester.Instance.SendAPIRequestWithResponse (
				request2, 
				responseJSONNode => {
					lastGuildRankingPanel.Setup(responseJSONNode);
					stagePanel.gameObject.SetActive (false);
					rankingPanel.gameObject.SetActive (false);
					lastGuildRankingPanel.gameObject.SetActive (true);
					Utility.hideHalfLoadingIndicator();
				}, 
				(www, apiError) => { 
					Utility.hideHalfLoadingIndicator();
				}
			);
			break;
		default:
			break;
		}

		if(isTitleBarIn)
			titleBar.rightBtn.button.gameObject.SetActive (true);

		// whichPage changes right away, before any ranking request has answered.
		whichPage = index;
	}

	public override void didDisappear() {
		base.didDisappear();

		NavTitleBar titleBar = NavBar.Instance.navTitleBar;
		titleBar.rightBtn.button.gameObject.SetActive (false);
	}

	public override void TitleBarAfterIn() {
		base.TitleBarAfterIn();

		// Fills the @difficulty placeholder with a key built from the current difficulty; for
		// example, difficulty 2 looks up "difficulty2".
		Title = Localization.Get ("guildRaidName").Replace ("@difficulty", Localization.Get ("difficulty" + stagePanel.currentDifficulty));

		NavTitleBar titleBar = NavBar.Instance.navTitleBar;
		NavBar.Instance.setupTitleBarMode (NavBar.TtileBarUIMode.RightBtn, null, Localization.Get ("ruleDescription"), true);

		// Clearing before adding keeps repeated entries from stacking RulePopUp handlers.
		titleBar.rightBtn.onClick.RemoveAllListeners ();
		titleBar.rightBtn.onClick.AddListener (RulePopUp);

		if(!firstIn && MainGameController.RunningGame.playerGuildData.EligibleDifficulty > 0){
			titleBar.leftBtn.btnLabel.text = Localization.Get("chooseDifficulty");
			titleBar.leftBtn.button.gameObject.SetActive(true);
		}

		isTitleBarIn = true;
	}

	public override void TitleBarAfterOut() {
		base.TitleBarAfterOut();

		isTitleBarIn = false;
	}
}
