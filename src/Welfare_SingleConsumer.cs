/*
 * Drives one welfare page for a single-top-up event: it decides whether the event is running,
 * lists the reward tiers and shows the player's progress on each. CheckAvail reads the current
 * event's timeslots to work out availability and the from/to window, and Init then runs ApiSetting
 * to build one row per tier before ApiRecord fills those rows with the player's record. A claim
 * posts to the server, reloads the record and re-sorts the rows. PageIn and PageOut move the
 * shared widget in and out of the page and switch the per-frame countdown in Update on and off.
 * The static HadNew and NewEvent compute the notification state without needing an instance.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

/// <summary> 門市單筆儲值 </summary>
public class Welfare_SingleConsumer : WelfareSub {
    public UIWidget place;
    public UIWidget widget;
    public UITable table;
    public UIWidget descArea;
    public UILabel descLabel;
    /* 可領取獎勵列表  For Sort */
    public GameObject prefabBar;
    /// <summary>
    /// Replaced with the event's timeslots only when CheckAvail finds the event available.
    /// </summary>
    private List<PlayerData.Timeslot> timeslot = new List<PlayerData.Timeslot>(); // Last timeslot
    /// <summary>
    /// Row components built by ApiSetting, in the order they were created. ApiRecord re-sorts this
    /// list in place.
    /// </summary>
    private List<SingleConsumerRewardElement> rows = new List<SingleConsumerRewardElement>();
    /// <summary>
    /// Set only by ApiRecord, from current_score. It is reset to 0 when the record belongs to
    /// another event or cannot be read.
    /// </summary>
    private SecretFloat paid = 0.0f; // dollars
    private SecretInt claim = 0;
    /// <summary>
    /// from, to and duration start as open bounds. CheckAvail narrows them only when there is at
    /// least one timeslot.
    /// </summary>
    public DateTime from = DateTime.MinValue;
    public DateTime to = DateTime.MaxValue;
    public TimeSpan duration = TimeSpan.MaxValue;
    public override string Title { get { return Localization.Get("welfare_singleconsumer"); } }
    public override string FileBanner { get { return MainGameController.RunningGame.currentSingleConsumerEvent.banner; } }
    public override string FileCatalog { get { return MainGameController.RunningGame.currentSingleConsumerEvent.catalog; } }

    public TimeSpan GetRemainTime() {
        DateTime now = GameTime.Instance.ServerTime;
        // Once the server time reaches or passes the end, this returns zero rather than a negative
        // span.
        return now.CompareTo(to) < 0 ? to.Subtract(now) : TimeSpan.Zero;
    }
    public override bool FileExist() {
        isDLBanner = true;
        string dir = Config.PersistentAssetsDirectory;
        // Both the banner file and the catalog file must exist under the persistent assets
        // directory.
        return System.IO.File.Exists(dir + FileBanner) && System.IO.File.Exists(dir + FileCatalog);
    }
    protected internal override IEnumerator CheckAvail() {
        yield return StartCoroutine(base.CheckAvail());

        isAvail = false;
        this.EventId = string.Empty;
        WelfareEventData eventData = MainGameController.RunningGame.currentSingleConsumerEvent;
        this.EventId = MainGameController.RunningGame.singleConsumerEventId;
        isAvail = !string.IsNullOrEmpty(this.EventId) && !string.IsNullOrEmpty(eventData.eventId);
        if (isAvail) {
            timeslot = eventData.timeslot;
        }
        
        // The second check keeps the eventData.eventId result, so a blank event record does not
        // count as available here and its timeslot is not used.
        isAvail &= !string.IsNullOrEmpty(this.EventId);
        if (isAvail && timeslot.Count > 0) {
            // Starting from the opposite extremes lets the loop keep the earliest start and the
            // latest end. For example, slots 1–5 and 3–10 give from = 1 and to = 10.
            from = DateTime.MaxValue; to = DateTime.MinValue;
            bool intime = false;
            foreach (PlayerData.Timeslot slot in timeslot) {
                // The event counts as being in time if any one slot is active.
                intime |= slot.inTime(0);
                if (slot.from.CompareTo(from) < 0) { from = slot.from; }
                if (slot.to.CompareTo(to) > 0) { to = slot.to; }
            }
            isAvail &= intime;
            // A window that ends at or before its start gives zero instead of a negative span.
            duration = to.CompareTo(from) <= 0 ? TimeSpan.Zero : to.Subtract(from);
        }
        // If the description is missing or unreadable, the label is left empty.
        try { descLabel.text = eventData.setting["description"].Value.ReplaceNewLine(); }
        catch { descLabel.text = string.Empty; }
    }
    private IEnumerator ApiSetting() {
        WelfareEventData eventData = MainGameController.RunningGame.currentSingleConsumerEvent;
        JSONNode setting = eventData.rewardSetting;
        if (setting != null) {
            /* sort */
            List<SingleConsumerRewardElement.SingleConsumerRewardData> temp = new List<SingleConsumerRewardElement.SingleConsumerRewardData>();
            // Every key except "me" must be a numeric tier id. Entries that Anaysis rejects are
            // skipped.
            foreach (string key in setting.Keys) {
                if (key.Equals("me")) { continue; }
                var i = Anaysis(setting[key]);
                if (i != null) {
                    i.id = int.Parse(key);
                    temp.Add(i);
                }
            }
            // Rows are created in ascending id order.
            temp.Sort((x, y) => { return x.id.CompareTo(y.id); });
            /* instantiate */
            foreach (var i in temp) {
                var go = GameObject.Instantiate(prefabBar) as GameObject;
                go.name = i.id.ToString();
                go.transform.parent = table.transform;
                // Reset after reparenting so the new row sits at the table's local origin.
                go.transform.Reset();
                var data = go.GetComponent<SingleConsumerRewardElement>();
                // Gives the row a link back to this page, where OnClick_Claim handles its claims.
                data.page = this;
                data.data = i;
                data.UpdateCell();
                rows.Add(data);
            }
        }
        yield break;
    }
    private IEnumerator ApiRecord(JSONNode recoredNode = null) {
        /* Load */
        bool wait = true; JSONNode node = null; WelfareEventData eventData = MainGameController.RunningGame.currentSingleConsumerEvent;
        // A record that is already cached is used directly. Otherwise the loop below waits for the
        // GET call to finish.
        if (recoredNode != null) { node = recoredNode; wait = false; }
        else {
            Hashtable postData = new Hashtable();
            postData["event_id"] = EventId;
            /***/ APIRequest.APICall(APIPath.GetSingleConsumerEventRecord, NetworkHandler.HTTP_METHOD_GET, postData, delegate(SimpleJSON.JSONNode response) {
                // The response is also stored on the event data, so HadNew sees the fresh record.
                eventData.record = node = response; wait = false;
            }, delegate() {
                wait = false;
            });
        }
        // The coroutine polls once per frame until either callback clears wait.
        while (wait) { yield return null; }
        /* Reset */
        bool unMatch = false;
        if (node != null) {
            try {
                // A record for a different event, or one that throws while being read, counts as a
                // mismatch. If node is null, paid and claim keep their earlier values.
                unMatch = !node["event_id"].Value.Equals(EventId);
                paid.Value = node["current_score"].AsFloat;
                claim.Value = node["record_stream"].AsInt;
            }
            catch { unMatch = true; }
        }
        if (unMatch) {
            paid.Value = 0;
            claim.Value = 0;
        }
        /* Water*/
        var recordDict = new Dictionary<string, SimpleJSON.JSONNode>();
        if (node != null) {
            foreach (var i in node["reward_list"].JSONDict) { recordDict.Add(i.Key, i.Value); }
        }
        foreach (var i in rows) {
            if (recordDict.ContainsKey(i.data.id.ToString())) {
                // current_score becomes the tier's purchase count and claimed_count its claim
                // count. Tiers with no record entry are zeroed.
                i.data.buyCount = recordDict[i.data.id.ToString()]["current_score"].AsInt;
                i.data.claimCount = recordDict[i.data.id.ToString()]["claimed_count"].AsInt;
            }
            else {
                i.data.buyCount = i.data.claimCount = 0;
            }
            i.UpdateCell();
            // Each row is unparented and then reattached below in sorted order. Unity appends a
            // reparented child at the end, so the table's children follow the sort.
            i.transform.parent = null; // 脫離 Table
        }
        /* Wakeup */
        rows.Sort(SortData);
        foreach (var i in rows) {
            /* 重新掛回 Table */
            i.transform.parent = table.transform;
        }
        // Repositioning runs only after every row is back under the table.
        table.enabled = true;
        table.Reposition();
        yield break;
    }
    private int SortData(object a, object b) {
        var x = (SingleConsumerRewardElement)a;
        var y = (SingleConsumerRewardElement)b;
        // Tiers that have reached their claim limit go after the others, and ties are ordered by
        // ascending id. For example, ids 1 (at limit), 2 and 3 sort as 2, 3, 1.
        if (x.data.isClaimLimit && !y.data.isClaimLimit) { return 1; }
        if (!x.data.isClaimLimit && y.data.isClaimLimit) { return -1; }
        if (x.data.id > y.data.id) { return 1; }
        if (x.data.id < y.data.id) { return -1; }
        return 0;
    }
    private IEnumerator ApiClaim(string rewardId) {
        APIRequest request;    Hashtable postData;     bool wait = true, isSuccess = false;
        // The loading indicator stays visible from here until the hide call at the end, which runs
        // on success and on failure alike.
        Utility.showLoadingIndicator(false, 0.5f);
        /* Request */
        postData = new Hashtable();
        postData["event_id"] = EventId;
        postData["reward_id"] = rewardId;
        request = new APIRequest(APIPath.ClaimSingleConsumerEventReward, NetworkHandler.HTTP_METHOD_POST, postData);
        isSuccess = false;
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode response) {
            isSuccess = true;
            wait = false;
        }, delegate(WWW www, APIError apiError) {
            wait = false;
        });
        while (wait) { yield return null; }
        /* Success */
        if (isSuccess) {
            // Calling ApiRecord without a node forces a server fetch, so counts and order reflect
            // the claim just made.
            yield return StartCoroutine(ApiRecord());
            UpdateNotification();
            PopupAlert.ShowAlertMessage(Localization.Get("popup_collect_success"), 1.5f);
            // Mail is refreshed after a successful claim.
            MainSceneController.GetMails();
        }
        /* Final */
        Utility.hideHalfLoadingIndicator();
        yield break;
    }
    /// <summary>
    /// Turns one tier's JSON into row data. Any exception gives null, and callers drop that tier.
    /// </summary>
    private static SingleConsumerRewardElement.SingleConsumerRewardData Anaysis(JSONNode node) {
        try {
            var data = new SingleConsumerRewardElement.SingleConsumerRewardData();
            data.howMuch.Value = node["required_score"].AsFloat;
            // The title shows the required score with the currency text in front.
            data.title = Localization.Format("welfare_singleconsumer_reach", Converter.GetCurrency() + data.howMuch);
            data.rewardList.Clear();
            foreach (JSONNode i in node["reward_list"].AsArray) {
                data.rewardList.Add(new RewardData(i));
            }
            data.claimLimit = node["claim_limit"].AsInt;
            return data;
        }
        catch { return null; }
    }
    protected override IEnumerator Init() {
        yield return StartCoroutine(base.Init());
        // Order matters here: ApiSetting must build the rows before ApiRecord fills them. The
        // record passed in is the cached one, so no request is made when it is present.
        yield return StartCoroutine(ApiSetting());
        yield return StartCoroutine(ApiRecord(MainGameController.RunningGame.currentSingleConsumerEvent.record));
        /* Final */
        table.repositionNow = true;
        // The table height is set to 177 for each child row.
        table.GetComponent<UIWidget>().height = table.transform.childCount * 177;
        descArea.UpdateAnchors();
    }
    public override IEnumerator PageIn() {
        /* New Mark */
        if (MainGameController.RunningGame.singleConsumerEventId != null &&
            !PlayerPrefs.HasKey("Welfare7_" + MainGameController.RunningGame.singleConsumerEventId)) {
            PlayerPrefs.SetString("Welfare7_" + MainGameController.RunningGame.singleConsumerEventId, "1");
            PlayerPrefs.Save();
        }
        yield return StartCoroutine(base.PageIn());
        // The countdown is shown and Update is enabled only when CheckAvail set an end time from
        // the timeslots.
        if (to != DateTime.MaxValue) {
            page.timeLeftLabel.transform.parent.gameObject.SetActive(true);
            page.TimeSlotLabelUpdate(from, to);
            this.enabled = true;
        }
        widget.transform.parent = place.transform;
        widget.transform.Reset();
        widget.gameObject.SetActive(true);
        page.contentWidget.gameObject.SetActive(true);
        yield break;
    }
    public override IEnumerator PageOut() {
        widget.gameObject.SetActive(false);
        // The widget goes back under this component, undoing the move made in PageIn.
        widget.transform.parent = this.transform;
        this.enabled = false;
        return base.PageOut();
    }
    private void Update() {
        TimeSpan time = GetRemainTime();
        page.TimeLeftLabelUpdate(time);
        // Update turns itself off once the countdown reaches zero.
        if (time == TimeSpan.Zero) { this.enabled = false; }
    }
    public void OnClick_Claim(string id) {
        StartCoroutine(ApiClaim(id));
    }
    /// <summary>
    /// Parses the cached setting and record the same way ApiSetting and ApiRecord do, but without
    /// building any rows.
    /// </summary>
    public static bool HadNew() {
        WelfareEventData eventData = MainGameController.RunningGame.currentSingleConsumerEvent;
        var setting = eventData.rewardSetting;
        var record = eventData.record;
        if (setting != null && record != null) {
            var temp = new List<SingleConsumerRewardElement.SingleConsumerRewardData>();
            foreach (var key in setting.Keys) {
                if (key.Equals("me")) { continue; }
                var i = Anaysis(setting[key]);
                if (i != null) {
                    i.id = int.Parse(key);
                    temp.Add(i);
                }
            }
            temp.Sort((x, y) => { return x.id.CompareTo(y.id); });
            {
                var recordDict = new Dictionary<string, SimpleJSON.JSONNode>();
                foreach (var i in record["reward_list"].JSONDict) { recordDict.Add(i.Key, i.Value); }
                foreach (var i in temp) {
                    if (recordDict.ContainsKey(i.id.ToString())) {
                        i.buyCount = recordDict[i.id.ToString()]["current_score"].AsInt;
                        i.claimCount = recordDict[i.id.ToString()]["claimed_count"].AsInt;
                        // Returns true as soon as any tier with a record entry can be claimed.
                        // Tiers without a record entry cannot cause a true result here.
                        if (i.CouldClaim()) {
                            return true;
                        }
                    }
                    else {
                        i.buyCount = i.claimCount = 0;
                    }
                }
            }
        }
        // With nothing claimable, or with setting or record missing, the result falls back to
        // whether the event is still unseen.
        return NewEvent();
    }
    public override bool HadNewNotification() {
        return HadNew();
    }
    public static bool NewEvent() {
        return MainGameController.RunningGame.singleConsumerEventId != null &&
            !PlayerPrefs.HasKey("Welfare7_" + MainGameController.RunningGame.singleConsumerEventId);
    }
    public override bool IsNewEvent() {
        return NewEvent();
    }
}
