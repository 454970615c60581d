/*
 * Runs the page for a top-up event, where each reward tier unlocks once the player's total payment
 * reaches that tier's required score. CheckAvail decides whether the page shows by looking at the
 * event id, the timeslots and, for triggered events, a purchased package. Init builds one row per
 * tier from the event's reward settings, then marks the rows with the record. PageIn fetches a
 * fresh record and starts the countdown that Update drives. Claimed tiers come from the record's
 * bitmask, and the static HadNew repeats the same parsing without touching the UI, for
 * notification badges.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using System;

public class Welfare_PayRush : WelfareSub
{
    public UIWidget place;
    public UIWidget widget;
    public UITable table;
    public UIWidget descArea;
    public UILabel descLabel;
    public GameObject prefabBar;

    /// <summary>
    /// Replaced with the event's own timeslot list when CheckAvail finds the event available.
    /// </summary>
    List<PlayerData.Timeslot> timeslot = new List<PlayerData.Timeslot>();

    List<PayRushRewardElement> rows = new List<PayRushRewardElement>();
    /// <summary>
    /// claim holds the record_stream bitmask of claimed tiers and paid holds current_score.
    /// ApiRecord writes both and copies them into every row.
    /// </summary>
    SecretInt claim = 0;
    SecretFloat paid = 0f;

    public override string Title
    {
        get { return Localization.Get("welfare_payrush"); }
    }

    public override string FileBanner

    {

        get

        {
            return MainGameController.RunningGame.currentTopupEvent.banner;
        }

    }

    public override string FileCatalog

    {

        get

        {
            return MainGameController.RunningGame.currentTopupEvent.catalog;

        }

    }

    /// <summary>
    /// These defaults mean that when no timeslot is processed, to stays MaxValue and PageIn skips
    /// the countdown.
    /// </summary>
    public DateTime from = DateTime.MinValue;
    public DateTime to = DateTime.MaxValue;
    public TimeSpan duration = TimeSpan.MaxValue;

    /// <summary>
    /// Returns to minus the server time, or zero once the server time reaches or passes to.
    /// </summary>
    public TimeSpan GetRemainTime()
    {
        DateTime now = GameTime.Instance.ServerTime;
        if (now.CompareTo(to) < 0)
        {
            return to.Subtract(now);
        }
        return TimeSpan.Zero;
    }

    /// <summary>
    /// Sets isDLBanner, then joins the persistent assets directory and each file name directly and
    /// requires both files to exist.
    /// </summary>
    public override bool FileExist()

    {

        isDLBanner = true;

        string file_path = Config.PersistentAssetsDirectory;

        return System.IO.File.Exists(file_path + FileBanner) && System.IO.File.Exists(file_path + FileCatalog);

    }


    protected internal override System.Collections.IEnumerator CheckAvail()
    {
        yield return StartCoroutine(base.CheckAvail());

        WelfareEventData eventData = MainGameController.RunningGame.currentTopupEvent;

        isAvail = false;
        EventId = string.Empty;

        eventData = MainGameController.RunningGame.currentTopupEvent;
        EventId = MainGameController.RunningGame.topupEventId;
        isAvail = !string.IsNullOrEmpty(EventId) && !string.IsNullOrEmpty(eventData.eventId);

        if (isAvail)
        {
            timeslot = eventData.timeslot;
        }

        if (isAvail && timeslot.Count > 0)
        {
            // The start values are inverted so that the first timeslot replaces both. For slots
            // 1–3 and 5–9, from becomes 1 and to becomes 9, which spans the gap between them.
            from = DateTime.MaxValue;
            to = DateTime.MinValue;
            bool intime = false;


            foreach (PlayerData.Timeslot ts in timeslot)
            {
                // The event stays available only if at least one slot reports inTime.
                intime |= ts.inTime();

                if (ts.from.CompareTo(from) < 0)
                {
                    from = ts.from;
                }

                if (ts.to.CompareTo(to) > 0)
                {
                    to = ts.to;
                }
            }

            isAvail &= intime;

            // If to is not after from, duration is clamped to zero instead of becoming a negative
            // span.
            if (to.CompareTo(from) <= 0)
            {
                duration = TimeSpan.Zero;
            }
            else
            {
                duration = to.Subtract(from);
            }
        }

        // If the description key or its setting is missing, the lookup throws, and the catch
        // leaves the label empty.
        try
        {
            descLabel.text = eventData.setting["description"].Value.ReplaceNewLine();
        }
        catch
        {
            descLabel.text = string.Empty;
        }

        // Triggered events also need a purchased package stored under EventId whose expiryTime is
        // still later than the countdown clock. Without such a package the page stays unavailable.
        if (isAvail && eventData.needTrigger)
        {
            bool validity = false;
            Dictionary<string, PurchasedPackage> pp = MainGameController.RunningGame.packageNormal;
            if (pp != null && pp.ContainsKey(EventId))
            {
                PurchasedPackage p = pp[EventId];
                validity = GameTime.Instance.ServerUnixForCountDown < p.expiryTime;
            }
            isAvail &= validity;
        }
    }

    /// <summary>
    /// Reads every settings key except "me" as an integer tier id. Entries that Anaysis cannot
    /// parse are skipped. The tiers are sorted by ascending id, and a prefab row is created under
    /// the table for each one.
    /// </summary>
    System.Collections.IEnumerator ApiSetting()
    {
        WelfareEventData eventData = MainGameController.RunningGame.currentTopupEvent;

        SimpleJSON.JSONNode settings = eventData.rewardSetting;

        if (settings != null)
        {

            List<PayRushRewardElement.PayRushRewardData> settingList = new List<PayRushRewardElement.PayRushRewardData>();
            foreach (string key in settings.Keys)
            {
                if (key.Equals("me"))
                {
                    continue;
                }
                var data = Anaysis(settings[key]);
                if (data != null)
                {
                    data.id = int.Parse(key);
                    settingList.Add(data);
                }
            }
            settingList.Sort(delegate (PayRushRewardElement.PayRushRewardData x, PayRushRewardElement.PayRushRewardData y)
            {
                return x.id.CompareTo(y.id);
            });
            foreach (PayRushRewardElement.PayRushRewardData data in settingList)
            {
                GameObject row = Instantiate<GameObject>(prefabBar);
                row.name = data.id.ToString();
                row.transform.parent = table.transform;
                row.transform.Reset();

                PayRushRewardElement p = row.GetComponent<PayRushRewardElement>() as PayRushRewardElement;
                p.page = this;
                p.data = data;
                p.UpdateCell();
                rows.Add(p);
            }
        }
        yield break;
    }


    /// <summary>
    /// When a node is passed in, it is used with no request. Otherwise the record is posted for and
    /// cached on the event, and the coroutine polls each frame until a callback clears wait. If the
    /// request fails, node stays null, so paid and claim keep their previous values.
    /// </summary>
    System.Collections.IEnumerator ApiRecord(JSONNode recoredNode = null)
    {
        bool wait = true;
        JSONNode node = null;
        WelfareEventData eventData = MainGameController.RunningGame.currentTopupEvent;

        if (recoredNode != null)
        {
            node = recoredNode;
            wait = false;
        }
        else
        {
            System.Collections.Hashtable reqData = new System.Collections.Hashtable();

            reqData["event_id"] = EventId;

            APIRequest.APICall("event/get_topup_event_record", NetworkHandler.HTTP_METHOD_POST, reqData, response =>
            {
                eventData.record = node = response;
                wait = false;
            }, () =>
            {
                wait = false;
            });
        }

        while (wait)
        {
            yield return null;
        }

        bool validate = false;
        if (node != null)
        {
            try
            {
                // If the record belongs to another event or a field read throws, validate is set.
                // Both values are then reset to zero below.
                validate = !(node["event_id"].Value.Equals(EventId));
                paid.Value = node["current_score"].AsFloat;
                claim.Value = node["record_stream"].AsInt;
            }
            catch
            {
                validate = true;
            }
        }

        if (validate)
        {
            paid.Value = 0;
            claim.Value = 0;
        }

        foreach (var row in rows)
        {
            // Tier id n maps to bit n-1. For example, claim 5 (binary 101) marks tiers 1 and 3 as
            // claimed.
            int key = (row.data.id % 32) - 1;
            row.data.isClaimed = (claim.Value & (1 << key)) != 0;
            row.data.paid.Value = paid;
            row.UpdateCell();
            // Rows are detached here and reattached after sorting, so the table's children follow
            // the sorted order.
            row.transform.parent = null;
        }

        rows.Sort(SortData);

        foreach (var row in rows)
        {
            row.transform.parent = table.transform;
        }

        table.enabled = true;
        table.Reposition();
    }

    /// <summary>
    /// Puts unclaimed rows before claimed ones, then orders each group by ascending tier id.
    /// </summary>
    int SortData(System.Object a, System.Object b)
    {
        PayRushRewardElement ae = (PayRushRewardElement)a;
        PayRushRewardElement be = (PayRushRewardElement)b;

        if (ae.data.isClaimed && !be.data.isClaimed)
        {
            return 1;
        }
        else if (!ae.data.isClaimed && be.data.isClaimed)
        {
            return -1;
        }

        if (ae.data.id > be.data.id)
        {
            return 1;
        }
        else if (ae.data.id < be.data.id)
        {
            return -1;
        }

        return 0;
    }

    /// <summary>
    /// Shows the loading indicator and posts the claim, then waits for either callback. Only on
    /// success does it refresh the record from the server, update the notification, show an alert
    /// and fetch mails. The indicator is hidden in both cases.
    /// </summary>
    System.Collections.IEnumerator ApiClaim(string rewardId)
    {
        var reqData = new System.Collections.Hashtable();
        reqData["event_id"] = EventId;
        reqData["reward_id"] = rewardId;
        Utility.showLoadingIndicator(false, 0.5f);
        bool wait = true;
        bool isSuccess = false;
        APIRequest api = new APIRequest(APIPath.ClaimTopupEventReward, NetworkHandler.HTTP_METHOD_POST, reqData);
        APIRequester.Instance.SendAPIRequestWithResponse(api, response =>
        {
            isSuccess = true;
            wait = false;
        }, (error, apiError) =>
        {
            wait = false;
        });
        while (wait)
        {
            yield return null;
        }
        if (isSuccess)
        {
            yield return StartCoroutine(ApiRecord());
            UpdateNotification();
            PopupAlert.ShowAlertMessage(Localization.Get("popup_collect_success"), 1.5f, "FFFFFFFF", 10002, false);
            MainSceneController.GetMails();
        }
        Utility.hideHalfLoadingIndicator();
    }

    /// <summary>
    /// Builds one tier from its required score and reward list. The title combines the currency
    /// symbol with the score. Any parse exception returns null, so the callers drop that tier.
    /// </summary>
    static PayRushRewardElement.PayRushRewardData Anaysis(JSONNode node)
    {
        try
        {
            PayRushRewardElement.PayRushRewardData data = new PayRushRewardElement.PayRushRewardData();
            data.howMuch.Value = node["required_score"].AsFloat;
            data.title = Localization.Format("welfare_pay_reach", Converter.GetCurrency() + data.howMuch);
            data.rewardList.Clear();
            foreach (JSONNode reward in node["reward_list"].AsArray)
            {
                data.rewardList.Add(new RewardData(reward));
            }
            return data;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The settings must create the rows before ApiRecord can mark them. The cached event record is
    /// passed in, so a request is made only when that cache is null.
    /// </summary>
    protected override System.Collections.IEnumerator Init()
    {
        yield return StartCoroutine(base.Init());
        yield return StartCoroutine(ApiSetting());
        yield return StartCoroutine(ApiRecord(MainGameController.RunningGame.currentTopupEvent.record));
        table.repositionNow = true;
        // Sizes the table at 177 units per child row, so that descArea's anchors can follow below
        // it.
        table.GetComponent<UIWidget>().height = table.transform.childCount * 177;
        descArea.UpdateAnchors();
    }

    /// <summary>
    /// Stores a per-event marker on first entry, so NewEvent turns false from then on. It then
    /// reloads the record, and starts the countdown only when timeslots have set to.
    /// </summary>
    public override System.Collections.IEnumerator PageIn()
    {
        if (MainGameController.RunningGame.topupEventId != null
            && !PlayerPrefs.HasKey("Welfare4_" + MainGameController.RunningGame.topupEventId))
        {
            PlayerPrefs.SetString("Welfare4_" + MainGameController.RunningGame.topupEventId, "1");
            PlayerPrefs.Save();
        }

        yield return StartCoroutine(base.PageIn());
        yield return StartCoroutine(ApiRecord());
        table.repositionNow = true;


        if (to != DateTime.MaxValue)
        {
            page.timeLeftLabel.transform.parent.gameObject.SetActive(true);
            page.TimeSlotLabelUpdate(from, to);
            this.enabled = true;
        }

        widget.transform.parent = place.transform;
        widget.transform.Reset();

        widget.gameObject.SetActive(true);

        page.contentWidget.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the widget, moves it back under this component and stops Update before the base
    /// transition.
    /// </summary>
    public override System.Collections.IEnumerator PageOut()
    {
        widget.gameObject.SetActive(false);
        widget.transform.parent = this.transform;
        this.enabled = false;
        return base.PageOut();
    }

    /// <summary>
    /// Runs only while enabled. It refreshes the label each frame and disables itself once the
    /// remaining time reaches zero.
    /// </summary>
    void Update()
    {
        TimeSpan span = GetRemainTime();
        page.TimeLeftLabelUpdate(span);
        if (span == TimeSpan.Zero)
        {
            this.enabled = false;
        }
    }

    public void OnClick_Claim(string id)
    {
        StartCoroutine(ApiClaim(id));
    }

    /// <summary>
    /// Returns true if any parsed tier has been reached (paid &gt;= howMuch) but its bit in
    /// record_stream is unset. If settings or record is null, or no tier qualifies, the result
    /// falls back to NewEvent.
    /// </summary>
    public static bool HadNew()
    {
        WelfareEventData eventData = MainGameController.RunningGame.currentTopupEvent;

        JSONNode settings = eventData.rewardSetting;
        JSONNode record = eventData.record;

        if (settings != null && record != null)
        {
            List<PayRushRewardElement.PayRushRewardData> settingList = new List<PayRushRewardElement.PayRushRewardData>();
            foreach (string key in settings.Keys)
            {
                if (key.Equals("me"))
                {
                    continue;
                }
                var data = Anaysis(settings[key]);
                if (data != null)
                {
                    data.id = int.Parse(key);
                    settingList.Add(data);
                }
            }
            settingList.Sort(delegate (PayRushRewardElement.PayRushRewardData x, PayRushRewardElement.PayRushRewardData y)
            {
                return x.id.CompareTo(y.id);
            });

            float paid = record["current_score"].AsFloat;
            int claim = record["record_stream"].AsInt;

            foreach (var data in settingList)
            {
                int key = (data.id % 32) - 1;
                data.isClaimed = (claim & (1 << key)) != 0;

                if (paid >= data.howMuch && !data.isClaimed)
                {
                    return true;
                }
            }
        }
        return NewEvent();
    }

    public override bool HadNewNotification()
    {
        return HadNew();
    }

    /// <summary>
    /// True while an event id is set and PageIn has not yet stored its marker key.
    /// </summary>
    public static bool NewEvent()
    {
        return MainGameController.RunningGame.topupEventId != null && !PlayerPrefs.HasKey("Welfare4_" + MainGameController.RunningGame.topupEventId);
    }

    public override bool IsNewEvent()
    {
        return NewEvent();
    }
}
