/*
 * Shows one event's quests day by day. SetUp collects every quest setting whose eventId matches
 * the event and groups them by eventCat into dailyQuestDic, with category 0 as the header quest
 * that tracks the claim-all reward. A strip of seven day buttons shows a window that starts at
 * showDayFrom. Picking a button sets selectedDay, and showDay fills the scroll module with that
 * day's quests. Cells report a claim through claimFinsh, which redraws the progress bar and the
 * day strip. Day helpers take a zero-based index and look up the key index + 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SevenDayMissionPage: PageControllerBase 
{
	public UIButton claimAllMissionDoneButton;
    public UILabel claimAllProgressLabel;
    public UISprite claimAllCollectedIcon;
    public UISprite[] sevenDayProgressBar;
	public UIButton[] DaySelectButtons;
	public UILabel[] DaySelectLabels;
	public UISprite[] DaySelectMask;
    public UISprite[] DayNotice;
    public UIButton NextDayButton; 
	public UIButton PreviousDayButton;
	public RewardIconController RewardICon;
	public UIScrollView scrollView;
	public UIScrollModule scrollModule;
    public UIGrid MissionGrid;
    public SevenDayQuestCell_v2 SevenDayQuestCellPrefab;
    public UILabel DurationTimeSlot;
    public UILabel DurationRemain;
    public UITexture banner;
    public GameObject headerQuestObj;

    int showDayFrom;
    int selectedDay;
	List<EventQuestSetting> eventQuests = new List<EventQuestSetting>();
    Dictionary<int, List<EventQuestSetting>> dailyQuestDic;
    EventQuestSetting headerSetting;
    QuestEventSetting questEventSetting;

    /// <summary>
    /// Callback for each pooled cell. Assigning claimFinsh with = replaces any handler left on a
    /// reused cell, so a claim triggers only one refresh.
    /// </summary>
    private void OnCellUpdate(GameObject go, object data)
    {
        SevenDayQuestCell_v2 sc = go.GetComponent<SevenDayQuestCell_v2>();
        sc.SetupQuestCell(data);
        sc.claimFinsh = () =>
        {
            UpdateprogressBar();
            AddjustDayBar();
        };
    }

    public void SetUp(QuestEventSetting questEventSetting)
    {
        // The pool is filled by a coroutine, so cells may appear after SetUp has returned.
        StartCoroutine(scrollModule.initPool(4, OnCellUpdate, 1, 2));
        this.questEventSetting = questEventSetting;
        // set banner texture
        var tex = AssetsManager.CreateTextureFromDocumentPath(questEventSetting.bannerUrl, TextureWrapMode.Clamp, FilterMode.Bilinear, 4);
        if (tex != null)
        {
            banner.mainTexture = tex;
        }
        // cat of 0 is header. cat of 1 to 7 is day Quests
        eventQuests = ServerSettingManager.Instance.dict_EventQuestSettings.SelectMany(x => x.Value.Where(v => v.Value.eventId == questEventSetting.id).Select(q => q.Value)).ToList();
        // A category with no quests gets no key, which is why the lookups below check ContainsKey
        // first. For example, categories 0, 1, 2 and 3 give four keys.
        dailyQuestDic = eventQuests.GroupBy(e => e.eventCat).ToDictionary(k => k.Key, v => v.Select(x => x).ToList());
        headerSetting = eventQuests.FirstOrDefault(x => x.eventCat == 0);
        if (headerQuestObj != null)
        {
            if (headerSetting == null)
            {
                headerQuestObj.gameObject.SetActive(false);
            }
            else
            {
                headerQuestObj.gameObject.SetActive(true);
            }
        }
		if (claimAllProgressLabel != null)
		{	
            //如果任務未完成
			if (!IsAllQuestDone())
			{
                // For example, a header count of 5 on the third day of the event gives min(5, 3) =
                // 3, which reads "3/7" when there are seven day categories.
                claimAllProgressLabel.text = finishedDayCount() + "/" + allQuestDay();
                claimAllMissionDoneButton.isEnabled = false;
			}
            //如果任務已完成且已領獎
            else if (headerSetting.Status == QuestStatus.Collected)
			{
				// IsAllQuestDone returns false when there is no header, so headerSetting is
				// non-null in this branch.
				claimAllMissionDoneButton.isEnabled = false;
                claimAllCollectedIcon.gameObject.SetActive(true);
                claimAllProgressLabel.text = Localization.Get("claim_reward");
            }
            else
			{
                claimAllProgressLabel.text = Localization.Get("claim_reward");
                claimAllMissionDoneButton.isEnabled = true;
                claimAllCollectedIcon.gameObject.SetActive(false);
            }

		}		
        // A day that has quests shows at full alpha once it is finished and dimmed to 0.3 until
        // then. A day without a category is hidden.
        if (sevenDayProgressBar.Length > 0)
        {
            for (int i = 0; i < 7; i++)
            {
                if (dailyQuestDic.ContainsKey(i+1) && dailyQuestDic[i+1].Count > 0)
                {
                    if (IsFinishQuestIn(i))
                    {

                        sevenDayProgressBar[i].alpha = 1f;
                    }
                    else
                    {

                        sevenDayProgressBar[i].alpha = 0.3f;
                    }
                }
                else
                {
                    sevenDayProgressBar[i].gameObject.SetActive(false);
                }

            }
        }

        // Only the header's first reward is shown.
        if (RewardICon != null && headerSetting != null)
        {
            if (headerSetting.rewardList.Count > 0)
            {
                RewardICon.SetupRewardData(headerSetting.rewardList[0]);
            }
            else
            {
                RewardICon.gameObject.SetActive(false);
            }
        }

        AddjustDayBar();
        ShowTimeSlot();

        
    }

    float time;

    /// <summary>
    /// Once more than a second has built up, the labels are refreshed and the counter resets to 0,
    /// dropping the leftover fraction.
    /// </summary>
    private void Update()
    {
        time += Time.deltaTime;
        if (time > 1)
        {
            ShowTimeSlot();
            time = 0;
        }
    }

    /// <summary>
    /// The remaining time is measured against ServerTimeUTC. The slot's start and end are shifted
    /// by serverTimezone hours before they are formatted.
    /// </summary>
    public void ShowTimeSlot(bool countDown=false)
    {        
        TimeSpan durationRemain = questEventSetting.timeSlot.to - GameTime.Instance.ServerTimeUTC;
        DurationRemain.text = Localization.Get("endTime") + ":" + Utility.TimeLeftString((long)durationRemain.TotalSeconds).Replace(" ", string.Empty);
        //left slot        
        string formatfrom = Localization.Get("MddHHFormat");

        DateTime from = DateTime.SpecifyKind(questEventSetting.timeSlot.from.AddHours(GameTime.Instance.serverTimezone), DateTimeKind.Local);
        DateTime to = DateTime.SpecifyKind(questEventSetting.timeSlot.to.AddHours(GameTime.Instance.serverTimezone), DateTimeKind.Local);
        DurationTimeSlot.text = from.ToString(formatfrom) + " - " + to.ToString(formatfrom);
    }

    /// <summary>
    /// Needs all seven bar sprites. With fewer it does nothing.
    /// </summary>
    public void UpdateprogressBar()
    {
        if(sevenDayProgressBar.Length < 7)
        {
            return;
        }
        for (int i = 0; i < 7; i++)
        {
            if (dailyQuestDic.ContainsKey(i + 1) && dailyQuestDic[i + 1].Count > 0)
            {
                if (IsFinishQuestIn(i))
                {

                    sevenDayProgressBar[i].alpha = 1f;
                }
                else
                {

                    sevenDayProgressBar[i].alpha = 0.3f;
                }
            }
            else
            {
                sevenDayProgressBar[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Waits until the end of the frame before it builds the list. The sort puts Completed first
    /// (0), then Active (1), then Collected (2), and any other status sorts with Completed. OrderBy
    /// is stable, so quests with the same status keep their settings order.
    /// </summary>
    IEnumerator showDay(int index)
	{
		yield return new WaitForEndOfFrame ();
		int day = index + 1;
		var selectedQuestsByStatus = eventQuests
			.Where(x => x.eventCat == day)
			.OrderBy(x => {
				switch (x.Status)
				{
				case QuestStatus.Completed:
					return 0;
				case QuestStatus.Active:
					return 1;
				case QuestStatus.Collected:
					return 2;
				default:
					return 0;
				}
			});

		var questList = new List<object> ();
		foreach (EventQuestSetting q in selectedQuestsByStatus) 
		{
			questList.AddUnqiue (q);
		}
        // After new data is loaded, ResetPosition brings the view back to its start.
        scrollModule.SetDataList(questList, true, -140);
        if (scrollView != null)
        {
            scrollView.ResetPosition();
        }
	}

    /// <summary>
    /// True when the day has a Completed quest, meaning one that can be claimed. The dictionary
    /// lookup throws for a missing day, so callers check HasQuest first; the &amp;&amp; in
    /// AddjustDayBar short-circuits for this.
    /// </summary>
    private bool HasRewardIn(int index)
    {
        int day = index + 1;
        var list = dailyQuestDic[day];
        return list.Any(q => q.Status == QuestStatus.Completed);
    }

	/// <summary>
	/// Button i shows absolute day i + showDayFrom. For example, with showDayFrom 2, button 0 is
	/// labelled day 3 and is disabled when selectedDay is 2. A mask covers days that have not
	/// opened or have no quests. The notice marks open days that have a claimable quest.
	/// </summary>
	private void AddjustDayBar()
	{
		if (DaySelectButtons.Length < 7)
		{
			return;
		}

		for (int i = 0; i < 7; i++) 
		{
			UIButton button = DaySelectButtons [i];
			int day = i + showDayFrom;
			if (day == selectedDay)
			{
				button.isEnabled = false;
			} 
			else
			{
				button.isEnabled = true;
			}
            
			DaySelectLabels [i].text = Localization.Format("WhichDay", (day + 1));
			if (!IsOpen (day) || !HasQuest(day)) 
			{
				DaySelectMask [i].gameObject.SetActive (true);
			} 
			else 
			{
				DaySelectMask [i].gameObject.SetActive (false);
			}
            
            if (DayNotice.Length > i)
            {
                if (IsOpen(day) && HasQuest(day) && HasRewardIn(day))
                {
                    DayNotice[i].gameObject.SetActive(true);
                }
                else
                {
                    DayNotice[i].gameObject.SetActive(false);
                }
            }
		}

		NextDayButton.gameObject.SetActive (true);
		PreviousDayButton.gameObject.SetActive (true);

		// For example, with 9 quest days and showDayFrom 2, 2 + 7 >= 9 hides Next. Previous is
		// hidden only when the window starts at day 0.
		if(showDayFrom + 7 >= allQuestDay())
		{
			NextDayButton.gameObject.SetActive (false);
		}
		if (showDayFrom == 0)
		{
			PreviousDayButton.gameObject.SetActive (false);
		}
	}

    /// <summary>
    /// Day 0 opens once server time passes midnight of the start date, and day 6 opens six days
    /// later.
    /// </summary>
    private bool IsOpen (int day)
	{
		return GameTime.Instance.ServerTime > questEventSetting.timeSlot.from.Date.AddDays (day);
	}

	private bool HasQuest(int dayIndex)
    {
        return dailyQuestDic.ContainsKey(dayIndex + 1);
	}

	public void PreviousDay ()
	{
		if (showDayFrom > 0)
		{
			showDayFrom--;
		}
		AddjustDayBar ();
	}

	public void NextDay ()
	{
		// With seven or fewer quest days the bound is zero or less, so the window never scrolls.
		if (showDayFrom < allQuestDay () - 7)
		{
			showDayFrom++;
		}
		AddjustDayBar ();
	}

	/// <summary>
	/// The button's GameObject name must parse as its index in DaySelectButtons, or int.Parse
	/// throws.
	/// </summary>
	public void SelectDay (GameObject btn)
	{
		int selectedIndex = int.Parse(btn.name);
		for (int i = 0; i < DaySelectButtons.Length; i++)
		{
			if(i != selectedIndex){
				DaySelectButtons [i].isEnabled = true;
			}
		}
		DaySelectButtons [selectedIndex].isEnabled = false;
		// Converts the button index into an absolute day within the scrolled window.
		selectedDay = selectedIndex + showDayFrom;
		StartCoroutine (showDay (selectedDay));
	}

    /// <summary>
    /// False without a header. True once the day has opened and every quest in it is Completed or
    /// Collected.
    /// </summary>
    private bool IsFinishQuestIn (int index)
    {
        if (headerSetting == null)
        {
            return false;
        }
        int day = index + 1;
        var questList = dailyQuestDic[day];
        var now = GameTime.Instance.ServerTime;
        return now.CompareTo(questEventSetting.timeSlot.from.Date.AddDays(index)) > 0 && questList.All(x => x.Status == QuestStatus.Completed || x.Status == QuestStatus.Collected);
    }

    /// <summary>
    /// The header adds key 0, so it is left out of the count. For example, keys 0 to 7 give 7.
    /// </summary>
    private int allQuestDay()
    {
        if (headerSetting != null)
        {
            return dailyQuestDic.Count - 1;
        }
        return dailyQuestDic.Count;
    }

    /// <summary>
    /// The header count is capped by the days passed since the start date, counting that day. For
    /// example, two full days after start gives 2 + 1 = 3.
    /// </summary>
    private int finishedDayCount()
    {
        if (headerSetting != null)
        {
            if(headerSetting.Data != null)
            {
                DateTime now = GameTime.Instance.ServerTime;
                int dayPast = (now - questEventSetting.timeSlot.from.Date).Days + 1;
                return Mathf.Min(headerSetting.Data.count, dayPast);
            }
        }
        return 0;
    }

	/// <summary>
	/// Needs the seventh day to be open and the header to be Completed or Collected.
	/// </summary>
	private bool IsAllQuestDone()
	{
		if (headerSetting == null)
		{
			return false;
		}
		return IsOpen (6) && (headerSetting.Status == QuestStatus.Completed || headerSetting.Status == QuestStatus.Collected);
	}

	/// <summary>
	/// Claims the header reward. The UI changes to its collected state only inside the success
	/// callback.
	/// </summary>
	public void OnFinalFinshClaim()
	{
		if (headerSetting == null)
		{
			return;
		}
		ManagerQuest.Instance.ClaimEventQuest (headerSetting, () => 
		{
            claimAllProgressLabel.text = Localization.Get("claim_reward");
            claimAllMissionDoneButton.isEnabled = false;
            claimAllCollectedIcon.gameObject.SetActive(true);
        });
	}

		

	public void SetSignature(PageSignature signature)
	{
		this.signature = signature;
	}

	public override void pageSignature ()
	{
		signature = PageSignature.SevenDayQuestPage;
	}

	public override void TitleBarBeforeIn ()
	{
		Title = Localization.Get (title);
		base.TitleBarBeforeIn();
		NavTitleBar navbar = NavBar.Instance.navTitleBar;
		navbar.leftBtn.button.gameObject.SetActive (false);
		navbar.sortBtn.button.gameObject.SetActive (false);
	}

	/// <summary>
	/// Event quest data is refreshed before base.didAppear and the day list run, so statuses are
	/// current when cells are drawn.
	/// </summary>
	override public void didAppear ()
	{
		if(gameObject)
		{
			Utility.showLoadingIndicator (false);
            // Check Quest is Exist or Finish
            ManagerQuest.Instance.UpdateEventQuestData(()=>
            {
                base.didAppear();
                StartCoroutine(showDay(selectedDay));
                UpdateprogressBar();
                Utility.hideHalfLoadingIndicator();
                NavBar.Instance.navBackButton.Visible(true, true);
                NavBar.Instance.navChatButton.Visible(true, true);
            });
		}
	}

    public override void didDisappear()
    {
        base.didDisappear();
    }

    void OnDestory()
    {
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Sets the title bar mode after base.Start.
    /// </summary>
    public override void Start()
	{
		base.Start ();
		startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
	}

	public override void WillBeBack ()
	{
		base.WillBeBack ();

		NavBar.Instance.ShowChatButton(true, true);

		NavTitleBar navbar = NavBar.Instance.navTitleBar;
		navbar.sortBtn.button.gameObject.SetActive (false);
	}
}
