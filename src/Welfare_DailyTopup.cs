/*
 * Welfare tab for a consecutive daily top-up event run through ConsecutiveEventManager. PageIn
 * marks the tab as seen and sets up the rules button. It then waits for the user's progress query,
 * rebuilds the page and selects today's reward box before running the base transitions.
 * RefreshPage splits the current event's quests into daily quests, one per reward box, and other
 * quests shown as top-up missions. OnRewardBoxClick fills the reward grid and action buttons for
 * the chosen day. Every claim callback rebuilds the page so boxes, bars and missions match the new
 * statuses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using UnityEngine.UI;

public class Welfare_DailyTopup : WelfareSub
{
    // Inspector
    public UILabel timeSlot;
    public UILabel remainTime;
    public GameObject timeSlotGroup;
    public UIGrid rewardGrid;
    public GameObject cursor;
    public UIProgressBar progressBar;
    public UIProgressBar topPointBar;
    public UILabel topPointBarLabel;
    public GameObject content;
    public SpendingRewardElement.SpendingRewardData currentRewardData;
    public RewardBoxModule[] rewardBoxes;
    public UIPanel rewardPanel;
    public SpendingRewardElement[] topupMissions;
    public UIProgressBar missionProgress;
    public UISprite claimedIcon;
    public UIButtonModule redirectBtn;
    public UILabel redirectLabel;
    public GameObject claimBtn;
    public UILabel selectedQuestTitle;
    private string eventId = string.Empty;
    private string questId = string.Empty;
    private string count = string.Empty;
    #region Methods      
    /// <summary>
    /// Daily quest of the selected box; the claim and redirect buttons act on it.
    /// </summary>
    private ConsecutiveEventQuestSetting currentQuest;
    private ConsecutiveEventSetting currentEvent;
    private ConsecutiveEventQuestSetting[] dailyQuests;
    private ConsecutiveEventQuestSetting[] otherQuests;
    public override string Title { get { return Localization.Get("welfare_dailyTopup"); } }
    /// <summary>
    /// A downloaded banner yields the event's bannerUrl, which ChangeBanner loads as is; otherwise
    /// it yields the bundled image name.
    /// </summary>
    public override string FileBanner { get { 
            if (isDLBanner && !string.IsNullOrEmpty(currentEvent.bannerUrl)) {
                return currentEvent.bannerUrl;
            } else {
                return "Welfare_TopBG_8.png";
            }
            
        }
    }
    public override string FileCatalog { get { return "Welfare_8.png"; } }

    /// <summary>
    /// Content and all three action buttons stay hidden until PageIn and SetBoxBtnState show them;
    /// the button checks allow them to be unassigned.
    /// </summary>
    private void Start()
    {
        content.gameObject.SetActive(false);
        if (claimedIcon)
            claimedIcon.gameObject.SetActive(false);
        if (redirectBtn)
            redirectBtn.gameObject.SetActive(false);
        if (claimBtn)
            claimBtn.gameObject.SetActive(false);
    }
    public void ClaimBtnClick()
    {
        // The callback ignores success and always rebuilds the page, then resets the buttons for
        // the same quest with redirect unlocked.
        StartCoroutine(ConsecutiveEventManager.ClaimQuestReward(currentQuest.eventId, currentQuest.questId, success => {
            RefreshPage();
            SetBoxBtnState(ConsecutiveEventManager.getQuestStatus(currentQuest), false);
        }));
    }
    public void RedirectBtnClick()
    {
        Utility.Redirect(currentQuest.gameSystem);
    }
    /// <summary>
    /// Shows redirect for Normal, claim for Completed and the claimed icon for Collected; any other
    /// status hides all three. isLocked disables redirect and relabels it.
    /// </summary>
    private void SetBoxBtnState(EventQuestStatus status, bool isLocked = false)
    {
        int i = ConsecutiveEventManager.getDailyTopupQuestProgress(currentEvent);
        redirectBtn.gameObject.SetActive(status == EventQuestStatus.Normal);
        claimBtn.gameObject.SetActive(status == EventQuestStatus.Completed);
        claimedIcon.gameObject.SetActive(status == EventQuestStatus.Collected);
        if (isLocked) {
            redirectBtn.Btn.isEnabled = false;
            redirectLabel.text = Localization.Get("locked");
        } else {
            redirectBtn.Btn.isEnabled = true;
            redirectLabel.text = Localization.Get("goto");
        }
    }
    /// <summary>
    /// Boxes beyond today's progress cannot be selected; an index past the last box with a daily
    /// quest is clamped to it.
    /// </summary>
    private void OnRewardBoxClick(int boxId)
    {
        // Today's progress index caps selection: with progress 2, boxes 0 to 2 respond and box 3
        // is ignored.
        int i = ConsecutiveEventManager.getDailyTopupQuestProgress(currentEvent);
        if (boxId > i)
            return;
        // Clamps to the last box that has a daily quest, e.g. 7 boxes, 5 daily quests and boxId 6
        // becomes 4.
        if (boxId >= Mathf.Min(rewardBoxes.Length, dailyQuests.Length))
            boxId = Mathf.Min(rewardBoxes.Length, dailyQuests.Length) - 1;
        rewardGrid.RemoveAllChild();

        ConsecutiveEventQuestSetting quest = dailyQuests[boxId];
        currentQuest = quest;
        RewardBoxModule clickedBox = rewardBoxes[boxId];
        // The cursor moves only horizontally, to the clicked box's x position.
        cursor.transform.position = new Vector3(clickedBox.transform.position.x, cursor.transform.position.y);
        // Shows progress against the target, e.g. 30 of 100 gives the label "30/100" and a bar
        // value of 0.3 through float division.
        topPointBarLabel.text = ConsecutiveEventManager.getProgressCount(quest) + "/" + quest.targetScore;
        topPointBar.value = (float)ConsecutiveEventManager.getProgressCount(quest) / (float)quest.targetScore;
        for (int item = 0; item < quest.rewardList.Count; item++)
        {
            // Each reward becomes a RewardIconPrefab instance scaled to 0.7 under the grid, and
            // Reposition below lays them out.
            GameObject go = (GameObject)(UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject);
            RewardIconController itemContainer = go.GetComponent<RewardIconController>();
            itemContainer.SetupRewardData(quest.rewardList[item]);
            itemContainer.transform.parent = rewardGrid.transform;
            itemContainer.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
            itemContainer.name = "RewardIcon_" + item;
        }
        EventQuestStatus s = ConsecutiveEventManager.getQuestStatus(quest);
        // Redirect is locked when the quest is still Normal but today's purchase is already done.
        SetBoxBtnState(s, s == EventQuestStatus.Normal && ConsecutiveEventManager.isFinishPurchaseToday(currentEvent));
        rewardGrid.Reposition();
        // Today's box and past days get different localized titles, both filled with the target
        // score.
        if (boxId == i)
        {
            selectedQuestTitle.text = Localization.Format("dailyTopup_today", quest.targetScore);
        }
        else
        {
            selectedQuestTitle.text = Localization.Format("dailyTopup_theDay", quest.targetScore);
        }

    }
    /// <summary>
    /// Availability ignores isAvail and depends only on the current event having a time slot that
    /// is in time.
    /// </summary>
    public override bool IsAvailable()
    {
        ConsecutiveEventSetting currentDailyTopupEvent = ConsecutiveEventManager.getCurrentEvent();
        return currentDailyTopupEvent.timeSlot != null && currentDailyTopupEvent.timeSlot.inTime();
    }
    private void ShowRules()
    {
        Utility.ShowScrollAlertMessageBox(Localization.Get("welfare_dailyTopup"), Localization.Get("consecutiveTopupRules"), string.Empty, null, NGUIText.Alignment.Left);
    }
    public override IEnumerator PageIn()
    {
        // Storing this key marks the tab as seen, which turns IsNewEvent false.
        if (!PlayerPrefs.HasKey("Welfare_DailyTopup"))
        {
            PlayerPrefs.SetString("Welfare_DailyTopup", "1");
            PlayerPrefs.Save();
        }
        var navBarController = NavBar.Instance.navTitleBar;
        NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode.RightBtn, null, Localization.Get("consecutiveHelpBtn"));
        // Listeners are cleared first so repeated PageIn calls do not stack ShowRules handlers.
        navBarController.rightBtn.onClick.RemoveAllListeners();
        navBarController.rightBtn.onClick.AddListener(ShowRules);
        navBarController.leftBtn.button.gameObject.SetActive(false);
        navBarController.sortBtn.button.gameObject.SetActive(false);
        // The reward panel renders one sorting order above the page's content panel.
        Utility.ResetRenderOrder(rewardPanel.gameObject, page.ContentPanel.sortingOrder + 1, true);
        // Progress must be loaded before RefreshPage and the box selection read quest statuses.
        yield return ConsecutiveEventManager.QueryUserProgress();
        content.gameObject.SetActive(true);
        RefreshPage();
        // Today's progress index doubles as the box to select, so the page opens on the current
        // day.
        OnRewardBoxClick(ConsecutiveEventManager.getDailyTopupQuestProgress(currentEvent));
        yield return base.PageIn();
    }

    public void RefreshPage()
    {
        currentEvent = ConsecutiveEventManager.getCurrentEvent();
        // isDLBanner becomes true only when the event id is empty and a bannerUrl is present.
        if(string.IsNullOrEmpty(currentEvent.id) && !string.IsNullOrEmpty(currentEvent.bannerUrl)) {
            isDLBanner = true;    
        } else {
            isDLBanner = false;
        }
            
        List<ConsecutiveEventQuestSetting> quests = ConsecutiveEventManager.getQuestList(currentEvent);
        // Daily quests are sorted by questId, and box i shows dailyQuests[i].
        dailyQuests = quests.Where(x => x.questType == ConsecutiveEventQuestType.DailyTopup).OrderBy(x => x.questId).ToArray();
        otherQuests = quests.Where(x => x.questType != ConsecutiveEventQuestType.DailyTopup).OrderBy(x => x.questId).ToArray();

        if (timeSlotGroup != null)
        {
            timeSlotGroup.gameObject.SetActive(true);
            // Remaining time is shown with all spaces removed, and the slot range uses the
            // localized MddHH format.
            remainTime.text = (Localization.Format("remainTime", new object[]
             {
                 (Utility.TimeLeftString((long)currentEvent.timeSlot.GetRemainTime().TotalSeconds)).Replace(" ", string.Empty)
             }));
            string format = Localization.Get("MddHHFormat");
            timeSlot.text = currentEvent.timeSlot.from.ToString(format) + " - " + currentEvent.timeSlot.to.ToString(format);
        }
        int completedCount = 0;

        // Boxes past the daily quest count are closed; completedCount counts daily quests that are
        // Completed or Collected.
        for (int i = 0; i < rewardBoxes.Length; i++)
            if (i < dailyQuests.Length)
            {
                rewardBoxes[i].ID = i;
                rewardBoxes[i].LabelString = dailyQuests[i].description;
                rewardBoxes[i].isLast = false;
                rewardBoxes[i].onRewardBoxDelegateClicked = OnRewardBoxClick;
                EventQuestStatus status = ConsecutiveEventManager.getQuestStatus(dailyQuests[i]);
                rewardBoxes[i].BoxState = ToBoxState(status);
                if (status == EventQuestStatus.Collected || status == EventQuestStatus.Completed)
                {
                    completedCount++;
                }
            }
            else
            {
                rewardBoxes[i].BoxState = RewardBoxModule.RewardBoxState.Closed;
            }
        foreach (var rewardBox in rewardBoxes)
        {          
            rewardBox.setStringColor(new Color(0.97f, 0.97f, 0.84f));
        }
        // The next box to complete is highlighted, e.g. 2 completed highlights box 2; when every
        // box is done, the last one is.
        if (completedCount >= rewardBoxes.Length)
        {
            rewardBoxes[rewardBoxes.Length - 1].setStringColor(new Color(0.84f, 1f, 0f));
        } else
        {
            rewardBoxes[completedCount].setStringColor(new Color(0.84f, 1f, 0f));
        }

        if (progressBar != null)
        {
            // The bar reaches the last completed box, e.g. 3 completed of 7 gives 2/6 ≈ 0.33, and
            // 0 completed clamps -1/6 to 0.
            progressBar.value = Mathf.Max(0f, (float)(completedCount - 1) / (float)(dailyQuests.Length - 1));
        }

        for (var i = 0; i < topupMissions.Length; i++)
            if (i < otherQuests.Length)
            {
                var quest = otherQuests[i];
                // questId must be numeric, since int.Parse throws otherwise; the cell is marked
                // claimed only for Collected.
                topupMissions[i].data = new SpendingRewardElement.SpendingRewardData(int.Parse(quest.questId), quest.targetScore, quest.description, quest.rewardList, ConsecutiveEventManager.getQuestStatus(quest) == EventQuestStatus.Collected,
                    ConsecutiveEventManager.getProgressCount(quest), 0);
                topupMissions[i].UpdateCell();
                // AddMissingComponent reuses an existing trigger and EventDelegate.Set replaces
                // its onClick, so each refresh leaves one handler. Each handler captures its own
                // quest.
                UIEventTrigger go = NGUITools.AddMissingComponent<UIEventTrigger>(topupMissions[i].m_BtnModule.Btn.gameObject);
                EventDelegate.Set(go.onClick, () =>
                {
                    StartCoroutine(ConsecutiveEventManager.ClaimQuestReward(quest.eventId, quest.questId, success =>
                    {
                        RefreshPage();
                    }));
                });
            }
            else
            {
                // Cells beyond the other-quest count are hidden, and nothing in this class
                // reactivates them.
                topupMissions[i].gameObject.SetActive(false);
            }
    }

    public override IEnumerator PageOut()
    {
        content.gameObject.SetActive(false);
        if (timeSlotGroup != null)
        {
            timeSlotGroup.gameObject.SetActive(false);
        }
        // Resets the nav bar to its mode with all function buttons hidden, undoing the rules
        // button set up in PageIn.
        NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._0HiddenAllFunButton, null, string.Empty, true);
        return base.PageOut();
    }

    /// <summary>
    /// Collected maps to Opened and Completed maps to Reached; every other status shows a closed
    /// box.
    /// </summary>
    private RewardBoxModule.RewardBoxState ToBoxState(EventQuestStatus questState)
    {
        switch (questState)
        {
            case EventQuestStatus.Collected:
                return RewardBoxModule.RewardBoxState.Opened;
            case EventQuestStatus.Completed:
                return RewardBoxModule.RewardBoxState.Reached;
            default:
                return RewardBoxModule.RewardBoxState.Closed;
        }
    }

    void OnGUI()
    {
    }
    public override bool IsNewEvent() { return !PlayerPrefs.HasKey("Welfare_DailyTopup"); }

    /// <summary>
    /// Reports a notification when any quest of the current event is Completed, i.e. claimable. An
    /// event with an empty id reports none. This call also replaces currentEvent.
    /// </summary>
    public override bool HadNewNotification()
    {
        currentEvent = ConsecutiveEventManager.getCurrentEvent();
        if (!string.IsNullOrEmpty(currentEvent.id)) {
            return ConsecutiveEventManager.getQuestList(currentEvent).Any(x => ConsecutiveEventManager.getQuestStatus(x) == EventQuestStatus.Completed);
        } else {
            return false;
        }
    }
    #endregion

}
