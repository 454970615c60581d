/*
 * Drives a three-tab mission screen: each tab builds and sorts a quest list and hands it to one of
 * two pooled scroll views, or shows a placeholder label when the list is empty. Tab 1 lists event
 * quest settings gathered from server settings, while the other tabs use per-type QuestData lists
 * fetched from ManagerQuest and cached. Start wires the tab bar and the ManagerQuest callbacks,
 * then opens tab 0. A reward-claim callback waits, rebuilds the current list, refreshes the tab
 * badges and may advance the tutorial. OnDestroy removes the callbacks set in Start.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class MissionMainPage : PageControllerBase
{
	public delegate void OnQuestDataUpdateDelegate ();

	public OnQuestDataUpdateDelegate OnQuestDataUpdate;
	public static MissionMainPage instance;

	public ImageFromFile bgLoader;

	[SerializeField]
	protected TabBar m_TabBar;

	[SerializeField]
	protected List<UISprite> m_NotificationSigns;

	private QuestSetting.QuestType _currentTabIdx;

	/// <summary>
	/// Capacity alone adds no elements. Start appends one null per tab so the list can be indexed
	/// by quest type, and getQuestData fills each slot on first use.
	/// </summary>
	private List<List<object>> m_QuestDataList = new List<List<object>> (3);
	private List<string> _tabTitleList;
	/// <summary>
	/// Reset to false after a claim refresh completes and whenever the page appears.
	/// </summary>
	public static bool isClaimProcess;

	private UIScrollModule _scrollModule;
	public GameObject scrollArea;
	public UIScrollModule dailyScrollModule;
	public DailyActivityProgress dailyActivityProgress;

	/// <summary>
	/// True while tab 1 is selected, which switches getQuestData to event quest settings.
	/// </summary>
	bool isEventQuestPage;

	/// <summary>
	/// Created the first time a list is empty, and after that only shown or hidden.
	/// </summary>
	UILabel lb_noquest;

	public override void pageSignature ()
	{
		this.signature = PageSignature.MissionMainPage;
	}

	/// <summary>
	/// Orders Completed quests first and Collected quests last, then by ascending GroupID. For
	/// example, an Active quest in group 2 comes before an Active quest in group 5, and both come
	/// before a Collected one.
	/// </summary>
	private int SortQuestData (object a, object b)
	{
		QuestData data_a = (QuestData)a;
		QuestData data_b = (QuestData)b;

		if ((data_a.Status == QuestStatus.Completed && data_b.Status != QuestStatus.Completed) || (data_b.Status == QuestStatus.Collected && data_a.Status != QuestStatus.Collected)) {
			return -1;
		} else if ((data_a.Status == QuestStatus.Collected && data_b.Status != QuestStatus.Collected) || (data_b.Status == QuestStatus.Completed && data_a.Status != QuestStatus.Completed)) {
			return 1;
		} else if (data_a.GroupID < data_b.GroupID) {
			return -1;
		} else if (data_a.GroupID > data_b.GroupID) {
			return 1;
		}
		if (data_b.GroupID < data_a.GroupID) {
			return 1;
		} else if (data_b.GroupID > data_a.GroupID) {
			return -1;
		}
		return 0;
	}

	/// <summary>
	/// Uses the same status tiers as SortQuestData. Within a tier, quests with time left come
	/// before expired ones, then longer remaining time comes first, then the lower id. A quest with
	/// no upcoming period reports MaxValue and so leads its tier.
	/// </summary>
	private int SortEventQuestData (object a, object b)
	{
		EventQuestSetting data_a = (EventQuestSetting)a;
		EventQuestSetting data_b = (EventQuestSetting)b;

		if ((data_a.Status == QuestStatus.Completed && data_b.Status != QuestStatus.Completed) || (data_b.Status == QuestStatus.Collected && data_a.Status != QuestStatus.Collected)) {
			return -1;
		} else if ((data_a.Status == QuestStatus.Collected && data_b.Status != QuestStatus.Collected) || (data_b.Status == QuestStatus.Completed && data_a.Status != QuestStatus.Completed)) {
			return 1;
		} else {
			long ts_a = (long)data_a.GetRemainTime ().TotalSeconds;
			long ts_b = (long)data_b.GetRemainTime ().TotalSeconds;
			if (ts_a > 0 && ts_b <= 0) {
				return -1;
			} else if (ts_a <= 0 && ts_b > 0) {
				return 1;
			} else {
				if (ts_a > ts_b) {
					return -1;
				} else if (ts_a < ts_b) {
					return 1;
				}
				if (data_a.id < data_b.id) {
					return -1;
				} else if (data_a.id > data_b.id) {
					return 1;
				}
				if (data_b.id < data_a.id) {
					return 1;
				} else if (data_b.id > data_a.id) {
					return -1;
				}
				return 0;
			}
		}
	}

	private void UpdateQuestCellFunction (GameObject go, object data)
	{
		var element = go.GetComponent<QuestElement> ();
		element.SetupQuestCell (data);
	}

	/// <summary>
	/// Newbie quests go to the daily scroll module and the main scroll area is hidden. Other types
	/// go to the main module, whose scroll bar and position are reset so a new list starts at the
	/// top.
	/// </summary>
	private void SetupQuestData (QuestSetting.QuestType questType)
	{
		List<object> content = getQuestData (questType);
		if (content == null) {
			content = new List<object> ();
		}

		if (questType == QuestSetting.QuestType.Newbie) { // Newbie Quest use different pool
			_scrollModule._scrollView.gameObject.SetActive (false);
			scrollArea.SetActive (false);
			dailyScrollModule.transform.parent.gameObject.SetActive (true);
			dailyScrollModule.SetDataList (content);
		} else {
			_scrollModule.SetDataList (content);
			dailyScrollModule.transform.parent.gameObject.SetActive (false);
			_scrollModule._scrollView.gameObject.SetActive (true);
			_scrollModule._scrollView.verticalScrollBar.value = 0f;
			_scrollModule._scrollView.ResetPosition ();
			scrollArea.SetActive (true);
		}

		// Check Empty
		if (content.Count == 0) {
			if (lb_noquest == null) {
				lb_noquest = NGUITools.AddWidget<UILabel> (gameObject);
			}
			// The styling is reapplied on every empty list, and the label shows the localized
			// no_quest text.
			lb_noquest.gameObject.SetActive (true);
			lb_noquest.applyGradient = false;
			lb_noquest.effectStyle = UILabel.Effect.Outline;
			lb_noquest.width = 450;
			lb_noquest.height = 80;
			lb_noquest.trueTypeFont = AssetsManager.GetFontFromCache ("MyriadPro-Bold_0");
			lb_noquest.color = Color.white;
			lb_noquest.fontSize = 30;
			lb_noquest.text = Localization.Get ("no_quest");
			lb_noquest.alpha = 0.8f;
		} else if (content.Count != 0) {
			if (lb_noquest != null) {
				lb_noquest.gameObject.SetActive (false);
			}
		}

		// The daily reward boxes and the daily scroll position are refreshed on every tab, not
		// only Newbie.
		dailyActivityProgress.SetRewardBoxData ();
		dailyScrollModule._scrollView.ResetPosition ();
	}

	/// <summary>
	/// The event tab is rebuilt from server settings on every call. Other tabs are fetched from
	/// ManagerQuest once per type and reused; only the sort is repeated, so entries move when their
	/// computed status changes.
	/// </summary>
	private List<object> getQuestData (QuestSetting.QuestType questType)
	{
		if (isEventQuestPage) {
			List<object> result = new List<object> ();
			foreach (var valueIter in ServerSettingManager.Instance.dict_EventQuestSettings.Values.ToArray ()) {
				bool hasProgress = false;
				EventQuestSetting begin = null;
				// Only quests with eventId 0 are considered. Each one with player data is listed,
				// and the quest with begin == 1 is remembered as a fallback.
				foreach (var questIter in valueIter.Values.Where (x => x.eventId == 0).ToArray ()) {
					if (questIter.begin == 1) {
						begin = questIter;
					}
					if (questIter.Data != null) {
						result.Add (questIter);
						hasProgress = true;
					}
				}
				// Add First In Row Quest If No Data
				if (!hasProgress && begin != null) {
					// A group with no progress still shows its starting quest, so a new player
					// sees one entry per group. If several quests have begin 1, the last one seen
					// is used.
					result.Add (begin);
				}
			}
			// Sorting
			result.Sort (SortEventQuestData);
			return result;
		}

		// Null marks a type that has not been loaded yet. Even a null result from ManagerQuest
		// stores an empty list, so the fetch is not repeated.
		if (m_QuestDataList [(int)questType] == null) {
			var questList = ManagerQuest.Instance.GetQuestData (questType);
			m_QuestDataList [(int)questType] = new List<object> ();
			if (questList != null) {
				foreach (var data in questList) {
					m_QuestDataList [(int)questType].Add (data);
				}
			}
		}

		m_QuestDataList [(int)questType].Sort (SortQuestData);

		return m_QuestDataList [(int)questType];
	}

	/// <summary>
	/// The one-second wait lets the reward animation play before the list is rebuilt, and
	/// isClaimProcess is cleared only after the following frame ends. At the achievement reward
	/// tutorial step, the step is saved, a guide text is shown, and dismissing it points at the
	/// back button.
	/// </summary>
	IEnumerator onClaimRewardRefresh (int addPoint)
	{
		yield return new WaitForSeconds (1);// Wait Reward Animation up to here.

		SetupQuestData (_currentTabIdx);
		UpdateAllNotificationSign ();

		yield return new WaitForEndOfFrame ();
		isClaimProcess = false;
		// Show Tutorial If Now
		if (TutorialManager.CurrentTutorial.CurrentTutorialStep () == TutorialStepID.AchievementReard) {
			Utility.showLoadingIndicator (false, 0.5f);
			TutorialManager.CurrentTutorial.SetTutorialStep (
				TutorialStepID.AchievementReard,
				true.ToString (),
				(bool success) => {
					Utility.hideHalfLoadingIndicator ();
					GuideDialog.ShowGuideText (
						Localization.Get ("guide_msg_6.01.1"),
						GuideDialogPosition.Bottom,
						() => {
							GuideDialog.DismissGuideText ();
							var pagesManager = MainGameController.RunningGame.pageManager;
							pagesManager.TutorialControl.ShowFingerOnTarget (
								NavBar.Instance.navBackButton.widget,
								TutorialManager.TutorialMode.Forcibly,
								() => {
									pagesManager.TutorialControl.Hide ();
								});
						});
				});
		}
	}

	public override void Start ()
	{
		base.Start ();
		instance = this;

		// MAX matches no tab, so the OnTabClicked(0) call below gets past the same-tab check.
		_currentTabIdx = QuestSetting.QuestType.MAX;

		this._scrollModule = GetComponent<UIScrollModule> ();
		StartCoroutine (_scrollModule.initPool (5, UpdateQuestCellFunction));
		StartCoroutine (dailyScrollModule.initPool (5, UpdateQuestCellFunction));

		_tabTitleList = new List<string> ();
		_tabTitleList.Add (Localization.Get ("dailyQuest"));
		_tabTitleList.Add (Localization.Get ("timeLimitQuest"));
		_tabTitleList.Add (Localization.Get ("achievement"));

		// The count of 3 matches the three titles and seeds the per-type cache with one null slot
		// per tab.
		for (int i = 0; i < 3; ++i) {
			m_TabBar.TabBtns [i].TitleLabel.text = _tabTitleList [i];
			UpdateNotificationSign (i, false);
			m_QuestDataList.Add (null);
		}
		m_TabBar.OnTabBarSelected = OnTabClicked;
		// These handlers stay on the ManagerQuest singleton until OnDestroy clears them.
		ManagerQuest.Instance.OnClaimRewardSuccss = OnClaimRewardCallback;
		ManagerQuest.Instance.UpdateActivity = dailyActivityProgress.SetRewardBoxData;

		OnTabClicked (0);
		dailyActivityProgress.SetRewardBoxData ();
		UpdateAllNotificationSign ();
	}

	public override IEnumerator willAppear ()
	{
		bgLoader.LoadTex ();

		return base.willAppear ();
	}

	public override void didAppear ()
	{
		base.didAppear ();

		isClaimProcess = false;
		dailyActivityProgress.DidAppear ();

		tutorialCheck ();
	}

	public override void didDisappear ()
	{
		base.didDisappear ();
		bgLoader.Unload ();
	}

	/// <summary>
	/// Returning to this page fetches quest data again before the current tab's list is rebuilt.
	/// </summary>
	public override void WillBeBack ()
	{
		StartCoroutine (UpdateDataAndRefreshCell ());
		bgLoader.LoadTex ();

		base.WillBeBack ();
	}

	public IEnumerator UpdateDataAndRefreshCell ()
	{
		yield return StartCoroutine (ManagerQuest.Instance.RefreshQuestDataProcess ());

		SetupQuestData (_currentTabIdx);
	}

	/// <summary>
	/// During the achievement reward tutorial step, points the finger at tab 2 unless the
	/// achievement tab is already open.
	/// </summary>
	private void tutorialCheck ()
	{
		if (TutorialManager.CurrentTutorial.CurrentTutorialStep () == TutorialStepID.AchievementReard) {
			if (_currentTabIdx != QuestSetting.QuestType.Achievement) {
				var pagesManager = MainGameController.RunningGame.pageManager;
				pagesManager.TutorialControl.ShowFingerOnTarget (m_TabBar.TabBtns [2].Button.GetComponent<UIWidget> (), TutorialManager.TutorialMode.Forcibly, () => {
					pagesManager.TutorialControl.Hide ();
				});
			}
		}
	}

	public void UpdateNotificationSign (int index, bool hasNew)
	{
		// Indexes beyond the configured list of signs are ignored.
		if (m_NotificationSigns.Count > index) {
			m_NotificationSigns [index].gameObject.SetActive (hasNew);
		}
	}

	public void UpdateAllNotificationSign ()
	{
		for (int i = 0; i < 3; ++i) {
			UpdateNotificationSign (i, ManagerQuest.Instance.HasTypeNotification ((QuestSetting.QuestType)i));
		}
	}

	/// <summary>
	/// Selecting the current tab again does nothing. A running title coroutine is stopped before a
	/// new one starts.
	/// </summary>
	public void OnTabClicked (int tabIdx)
	{
		if (_currentTabIdx == (QuestSetting.QuestType)tabIdx) {
			return;
		}

		isEventQuestPage = tabIdx == 1;

		_currentTabIdx = (QuestSetting.QuestType)tabIdx;

		if (null != coChangeTitle) {
			StopCoroutine (coChangeTitle);
		}
		coChangeTitle = StartCoroutine (ChangeTitle (_tabTitleList [tabIdx]));

		SetupQuestData (_currentTabIdx);

		UserActivityStream.Instance.MissionTabView (_currentTabIdx);
	}

	Coroutine coChangeTitle;

	public IEnumerator ChangeTitle (string title)
	{
		var bar = NavBar.Instance.navTitleBar;
		yield return this.StartCoroutine (bar.MoveOut ());
		// The title is also stored on the page, so TitleBarBeforeIn can restore it when the bar
		// comes back in.
		bar.title.text = this.title = title;
		yield return this.StartCoroutine (bar.MoveIn ());
	}

	public override void TitleBarBeforeIn ()
	{
		base.TitleBarBeforeIn ();
		NavTitleBar bar = NavBar.Instance.navTitleBar;
		bar.title.text = this.title;
	}

	public void OnClaimRewardCallback (int addPoint)
	{
		if (this.gameObject != null) {
			StartCoroutine (onClaimRewardRefresh (addPoint));
		}
	}

	/// <summary>
	/// Clears the callbacks registered in Start, so ManagerQuest holds no handlers from this page
	/// after it is destroyed.
	/// </summary>
	private void OnDestroy ()
	{
		ManagerQuest.Instance.OnClaimRewardSuccss = null;
		ManagerQuest.Instance.UpdateActivity = null;
	}
}
