/*
 * Lists the exchange offers of the first exchange setting whose time slot is current, in a pooled
 * scroll view. CheckAvail picks that setting and derives from, to and duration. PageIn then shows
 * the countdown, which Update drives, and fills the list through SetupExchangeSettingsData. Cells
 * set up by UpdateQuestCellFunction report claims to ClaimLevelRewardCallback, which re-sorts the
 * list and refreshes every kept cell and the notification. HadNew and NewEvent answer badge checks
 * statically from server settings and a PlayerPrefs key.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class Welfare_ExchangeItem : WelfareSub
{
    public UIScrollModule scrollModule;
    private ExchangeItemSetting currnetExchangeItemSettings;

    /// <summary>
    /// These defaults mean no event window; PageIn shows the countdown only after CheckAvail has
    /// moved to off MaxValue.
    /// </summary>
    public System.DateTime from = System.DateTime.MinValue;
    public System.DateTime to = System.DateTime.MaxValue;
    public System.TimeSpan duration = System.TimeSpan.MaxValue;
    private List<PlayerData.Timeslot> timeslot = new List<PlayerData.Timeslot>();

    /// <summary>
    /// Every cell the pool sets up is kept here so a claim can refresh all of them; only Init
    /// clears it.
    /// </summary>
    private List<ExchangeItemElement> exchangeItemEleList = new List<ExchangeItemElement>();
    private static bool queryRecord = false;

    public override string Title
    {
        get {  return Localization.Get("collectAndExchangeItem"); }
    }

    public override string FileBanner
    {
        // Empty when no setting is current or when the setting has no banner URL.
        get { return (currnetExchangeItemSettings == null) ? string.Empty : currnetExchangeItemSettings.ExchangeSettings.GetBannerUrl ?? string.Empty; }
    }

    public override string FileCatalog
    {
        get { return "Welfare_9.png"; }
    }

    /// <summary>
    /// Time left until to by the server clock, clamped to zero once to has passed.
    /// </summary>
    public System.TimeSpan GetRemainTime()
    {
        System.DateTime now = GameTime.Instance.ServerTime;
        if (now.CompareTo(to) < 0) return to.Subtract(now);
        return System.TimeSpan.Zero;
    }

    protected override IEnumerator Init()
    {
        isDLBanner = true;
        exchangeItemEleList.Clear();
        yield return StartCoroutine(base.Init());
        scrollModule.scrollViewPanel.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
        yield return StartCoroutine(scrollModule.initPool(UIScrollModule.ColumnType.Size_Xs, UpdateQuestCellFunction));
    }

    void QueryUserRecord()
    {
        // Until CheckAvail has picked a setting there are no offers to update.
        if (currnetExchangeItemSettings == null) return;
        Hashtable postData = new Hashtable();
        postData.Add("setting_id", 0);

        APIRequest.APICall(
            "exchange/getUserRecord",
            NetworkHandler.HTTP_METHOD_POST,
            postData,
            (JSONNode response) =>
            {
                // Each returned record is matched to an offer by setting_id and overwrites that
                // offer's bought count and status. A record that matches no offer is ignored, and
                // the list is rebuilt only when user_record is present.
                JSONNode user_record = response["user_record"];
                if (user_record != null)
                {
                    foreach (JSONNode temp in user_record.AsArray)
                    {
                        foreach (ExchangeItemData eid in currnetExchangeItemSettings.ExchangeItemDataList)
                        {
                            if (eid.SettingId == temp["setting_id"].AsInt)
                            {
                                eid.BoughtCount = temp["count"].AsInt;
                                eid.Status = (ExchangeItemElement.StatusType)temp["status"].AsInt;
                            }
                        }
                    }
                    queryRecord = true;
                    SetupExchangeSettingsData();
                }
            });
    }

    public override IEnumerator PageIn()
    {
        if (!PlayerPrefs.HasKey("Welfare9"))
        {
            PlayerPrefs.SetString("Welfare9", "9");
            PlayerPrefs.Save();
        }

        yield return StartCoroutine(base.PageIn());

        // to keeps MaxValue unless CheckAvail found a current event, so otherwise the countdown
        // row stays hidden and Update stays off.
        if (to != System.DateTime.MaxValue)
        {
            page.timeLeftLabel.transform.parent.gameObject.SetActive(true);
            page.TimeSlotLabelUpdate(from, to);
            this.enabled = true;
        }

        scrollModule.gameObject.SetActive(true);
        page.contentGrid.gameObject.SetActive(true);

        // Waits one frame after turning on the scroll view and grid before handing them data.
        yield return null;

        // Needs CheckAvail to have set a current setting, because SetupExchangeSettingsData reads
        // it without a null check.
        SetupExchangeSettingsData(); 
    }

    public override IEnumerator PageOut()
    {
        scrollModule.ClearGrid();
        scrollModule.gameObject.SetActive(false);
        return base.PageOut();
    }

    protected internal override IEnumerator CheckAvail()
    {
        yield return StartCoroutine(base.CheckAvail());

        // Resets first so that a setting or event id from an earlier run never survives when no
        // slot is current.
        isAvail = false;
        EventId = string.Empty;
        currnetExchangeItemSettings = null;
        // Takes the first setting, in dictionary enumeration order, whose slot is in time; later
        // overlapping settings are ignored.
        foreach (KeyValuePair<int, ExchangeItemSetting> kpExchange in ServerSettingManager.Instance.dict_AllExchangeItemSettings)
        {
            ExchangeItemSetting c = kpExchange.Value;
            if (c.ExchangeSettings.ExchangeSettingTimeSlot.inTime(0, false, false))
            {
                currnetExchangeItemSettings = c;
                break;
            }
        }

        if (currnetExchangeItemSettings != null)
        {
            EventId = currnetExchangeItemSettings.ExchangeSettings.EventId;
            isAvail = !string.IsNullOrEmpty(EventId);
            PlayerData.Timeslot timeSlot = currnetExchangeItemSettings.ExchangeSettings.ExchangeSettingTimeSlot;
            if (isAvail)
            {
                // Starting from the inverted extremes, the two comparisons always end up copying
                // the slot's bounds. For example, a slot from 10:00 to 12:00 gives from 10:00, to
                // 12:00 and a duration of 2 hours; a to at or before from gives a duration of
                // zero.
                from = System.DateTime.MaxValue;
                to = System.DateTime.MinValue;
                if (timeSlot.from.CompareTo(from) < 0) from = timeSlot.from;
                if (timeSlot.to.CompareTo(to) > 0) to = timeSlot.to;

                if (to.CompareTo(from) <= 0)
                    duration = System.TimeSpan.Zero;
                else
                    duration = to.Subtract(from);
            }
        }
    }

    /// <summary>
    /// Only PageIn enables this, and only when the event has an end. Each frame it refreshes the
    /// countdown and switches itself off when the countdown reaches zero.
    /// </summary>
    void Update()
    {
        System.TimeSpan remain = GetRemainTime();
        page.TimeLeftLabelUpdate(remain);

        if (remain == System.TimeSpan.Zero)
        {
            this.enabled = false;
        }
    }

    void UpdateQuestCellFunction(GameObject go, object data)
    {
        ExchangeItemElement iee = go.GetComponent<ExchangeItemElement>();
        if (iee != null)
        {
            // Kept before setup so that ClaimLevelRewardCallback can refresh this cell as well.
            exchangeItemEleList.Add(iee);
            iee.SetupQuestCell((ExchangeItemData)data);

            iee.ClaimLevelRewardCallback = ClaimLevelRewardCallback;
        }
    }

    void OnItemConfirm(UIAlert alert)
    {
        // Destroys the reward icon object the alert holds and clears the reference, so the alert
        // no longer points at it.
        if (alert.rewardIcon != null)
        {
            Destroy(alert.rewardIcon.gameObject);
            alert.rewardIcon = null;
        }
    }

    void ClaimLevelRewardCallback(SimpleJSON.JSONNode responseNode, RewardData[] rewardDataArray, bool isClaimed)
    {
        // The list is re-sorted and rebound only when something was claimed. Every kept cell still
        // gets a light refresh, and then the badge state and the reward popup are updated.
        Utility.hideHalfLoadingIndicator();

        if (isClaimed)
        {
            SetupExchangeSettingsData();
        }

        foreach (ExchangeItemElement Ee in exchangeItemEleList)
        {
            Ee.MinorUpdateCell();
        }

        UpdateNotification();

        Utility.ShowRewardListPopup(rewardDataArray, false, RewardType.NONE, 0, string.Empty);
    }

    /// <summary>
    /// Claimed offers go last, and within each group the offers the player has enough items for
    /// come first; for example: unclaimed and affordable, then unclaimed and short, then claimed.
    /// Ties return 0, and List.Sort is unstable, so tied offers can change order between rebuilds.
    /// </summary>
    private int SortExchangeData(object a, object b)
    {
        ExchangeItemData aa = (ExchangeItemData)a;
        ExchangeItemData bb = (ExchangeItemData)b;

        bool aClaimed = aa.IsClaimed();
        bool bClaimed = bb.IsClaimed();

        bool aEnough = aa.IsEnoughExchangeItems();
        bool bEnough = bb.IsEnoughExchangeItems();

        if (aClaimed && !bClaimed) return 1;
        if (!aClaimed && bClaimed) return -1;

        if (!aEnough && bEnough) return 1;
        if (aEnough && !bEnough) return -1;

        return 0;
    }

    void SetupExchangeSettingsData()
    {
        // Copies the current setting's offers into an object list for the scroll module.
        List<object> dataSources = new List<object>();

        foreach (ExchangeItemData eid in currnetExchangeItemSettings.ExchangeItemDataList)
        {
            dataSources.Add(eid);
        }

        dataSources.Sort(SortExchangeData);

        scrollModule.SetDataList(dataSources, true, -300);
    }

    /// <summary>
    /// Makes the same choice as CheckAvail: only the first in-time setting is checked. It returns
    /// true if any offer there is buyable, affordable and unclaimed.
    /// </summary>
    public static bool HadNew()
    {
        foreach (KeyValuePair<int, ExchangeItemSetting> kpExchange in ServerSettingManager.Instance.dict_AllExchangeItemSettings)
        {
            ExchangeItemSetting c = kpExchange.Value;
            if (c.ExchangeSettings.ExchangeSettingTimeSlot.inTime(0, false, false))
            {
                foreach (ExchangeItemData eid in c.ExchangeItemDataList)
                {
                    if (eid.CanBuy() && eid.IsEnoughExchangeItems() && !eid.IsClaimed())
                    {
                        return true;
                    }
                }

                break;
            }
        }
        
        return false;
    }

    public override bool HadNewNotification()
    {
        return HadNew();
    }

    /// <summary>
    /// True until this page has been opened once, because PageIn stores the Welfare9 key.
    /// </summary>
    public static bool NewEvent()
    {
        return !PlayerPrefs.HasKey("Welfare9");
    }

    public override bool IsNewEvent()
    {
        return NewEvent();
    }
}
