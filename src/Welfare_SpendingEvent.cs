/*
 * Shows a spending event page inside the welfare screen, with one reward row per tier and each row
 * marked as reached or claimed from the server's record. CheckAvail decides whether the event is
 * running from its timeslots and, for trigger events, an unexpired purchase. Init builds the rows
 * through ApiSetting and then subscribes to recordVersion, so every record change re-runs
 * ApiRecord, which refreshes and reorders the rows. A claim posts to the server and then fetches
 * the record again, which bumps recordVersion and so also starts the subscribed refresh. HadNew
 * and NewEvent work out the notification badge from the same data without any UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UniRx;

public class Welfare_SpendingEvent : WelfareSub
{
   public UIWidget place;
   public UIWidget widget;
   public UITable table;
   public UIWidget descArea;
   public UILabel descLabel;
   public GameObject prefabBar;
   private List<PlayerData.Timeslot> timeslot = new List<PlayerData.Timeslot>();
   private readonly List<SpendingRewardElement> rows = new List<SpendingRewardElement>();
   /// <summary>
   /// Total spent score and the bitmask of claimed rewards from the last accepted record; both are
   /// reset to zero when the record belongs to another event or cannot be read.
   /// </summary>
   private SecretInt paid = 0;
   private SecretInt claim = 0;

   /// <summary>
   /// The defaults mean "no end"; PageIn shows the countdown only when CheckAvail has replaced `to`
   /// with a real slot end.
   /// </summary>
   public DateTime from = DateTime.MinValue;
   public DateTime to = DateTime.MaxValue;
   public TimeSpan duration = TimeSpan.MaxValue;

   public override string Title {
      get { return Localization.Get("welfare_spending"); }
   }

   public override string FileBanner {
      get { return MainGameController.RunningGame.currentSpendingEvent.banner; }
   }

   public override string FileCatalog {
      get { return MainGameController.RunningGame.currentSpendingEvent.catalog; }
   }

   /// <summary>
   /// Returns the time left until `to`, clamped to zero once server time reaches or passes it;
   /// Update stops ticking when this hits zero.
   /// </summary>
   public TimeSpan GetRemainTime()
   {
      DateTime currentDateTime = GameTime.Instance.ServerTime;
      return currentDateTime.CompareTo(to) < 0 ? to.Subtract(currentDateTime) : TimeSpan.Zero;
   }

   public override bool FileExist()
   {
      isDLBanner = true;
      String path = Config.PersistentAssetsDirectory;
      // The banner and catalog names are appended straight onto the directory path, and both files
      // must exist.
      return System.IO.File.Exists(path + FileBanner) && System.IO.File.Exists(path + FileCatalog);
   }

   protected internal override IEnumerator CheckAvail() {
      yield return StartCoroutine(base.CheckAvail());
      WelfareEventData eventData = MainGameController.RunningGame.currentSpendingEvent;
      EventId = String.Empty;
      isAvail = false;
      EventId = MainGameController.RunningGame.spendingEventId;
      // Both the running game's spending event id and the event data's own id must be non-empty.
      isAvail = !String.IsNullOrEmpty(EventId) && !String.IsNullOrEmpty(eventData.eventId);

      if (isAvail) {
         timeslot = eventData.timeslot;
      }

      // from and to start inverted so the loop can find the earliest start and the latest end. For
      // example, slots 1–3 and 5–8 give from 1, to 8, duration 7. The event stays available if any
      // one slot is currently in time.
      if (isAvail && timeslot.Count > 0) {
         from = DateTime.MaxValue;
         to = DateTime.MinValue;
         bool isRunningEvent = false;

         foreach (PlayerData.Timeslot slot in timeslot) {
            isRunningEvent |= slot.inTime();
            if (slot.from.CompareTo(from) < 0) { from = slot.from; }
            if (slot.to.CompareTo(to) > 0) { to = slot.to; }
         }

         isAvail &= isRunningEvent;

         // If the latest end is not after the earliest start, duration is zero rather than
         // negative.
         if (to.CompareTo(from) <= 0) {
            duration = TimeSpan.Zero;
         } else {
            duration = to.Subtract(from);
         }
      }

      try {
         // A missing description key or any other failure clears the label instead of aborting the
         // availability check.
         descLabel.text = eventData.setting["description"].Value.ReplaceNewLine();
      } catch {
         descLabel.text = String.Empty;
      }

      // Trigger events also need a purchased package keyed by the event id whose expiryTime is
      // still ahead of server time.
      if (isAvail && eventData.needTrigger) {
         bool purchased = false;
         Dictionary<String, PurchasedPackage> dic = MainGameController.RunningGame.packageNormal;
         if (dic != null && dic.ContainsKey(EventId)) {
            PurchasedPackage pp = dic[EventId];
            purchased = GameTime.Instance.ServerUnixForCountDown < pp.expiryTime;
         }

         isAvail &= purchased;
      }
   }

   /// <summary>
   /// Parses every reward entry except the key "me", with the other keys taken as integer ids.
   /// Entries that Anaysis rejects are dropped, the rest are sorted by ascending id and
   /// instantiated as rows. The rows are only parented to the table later, in ApiRecord.
   /// </summary>
   IEnumerator ApiSetting()
   {
      WelfareEventData eventData = MainGameController.RunningGame.currentSpendingEvent;
      JSONNode node = eventData.rewardSetting;
      if (node != null)
      {
         List<SpendingRewardElement.SpendingRewardData> tempData = new List<SpendingRewardElement.SpendingRewardData>();
         foreach (string id in node.Keys)
         {
            if (id.Equals("me"))
            {
               continue;
            }
            var spendingRewardData = Anaysis(node[id]);
            if (spendingRewardData != null)
            {
               spendingRewardData.id = int.Parse(id);
               tempData.Add(spendingRewardData);
            }
         }
         tempData.Sort((x, y) => x.id.CompareTo(y.id));

         foreach (SpendingRewardElement.SpendingRewardData data in tempData)
         {
            GameObject go = Instantiate(prefabBar) as GameObject;
            go.name = data.id.ToString();
            go.transform.Reset();
            SpendingRewardElement spendingRewardElement = go.GetComponent<SpendingRewardElement>();
            spendingRewardElement.page = this;
            spendingRewardElement.data = data;
            spendingRewardElement.UpdateCell();
            rows.Add(spendingRewardElement);
         }
      }
      yield break;
   }

   /// <summary>
   /// Uses the given record or fetches one. If the fetch fails, node stays null and the previous
   /// paid and claim values are kept.
   /// </summary>
   IEnumerator ApiRecord(SimpleJSON.JSONNode recoredNode = null)
   {
      WelfareEventData eventData = MainGameController.RunningGame.currentSpendingEvent;
      SimpleJSON.JSONNode node = null;

      if (recoredNode != null)
      {
         node = recoredNode;
      }
      else
      {
         Hashtable postData = new Hashtable();
         postData["event_id"] = EventId;
         var wait = true;

         APIRequest.APICall(APIPath.GetSpendingEventRecord, NetworkHandler.HTTP_METHOD_GET, postData,
            response =>
            {
               // The increment notifies the subscription made in Init, which runs ApiRecord again
               // with this stored record.
               eventData.record = node = response;
               eventData.recordVersion.Value += 1;
               wait = false;
            },
            () =>
            {
               wait = false;
            }
         );

         // Polls once per frame until either the success or the failure callback clears the flag.
         while (wait)
         {
            yield return null;
         }
      }

      var reset = false;

      if (node != null)
      {
         try
         {
            // A record for a different event or a malformed record zeroes all progress.
            reset = !node["event_id"].Value.Equals(EventId);
            paid.Value = node["current_score"].AsInt;
            claim.Value = node["record_stream"].AsInt;
         }
         catch
         {
            reset = true;
         }
      }

      if (reset)
      {
         paid.Value = 0;
         claim.Value = 0;
      }

      foreach (SpendingRewardElement s in rows)
      {
         // The reward id picks its bit in the claim mask: id 1 uses bit 0 and id 3 uses bit 2, so
         // a claim value of 5 (binary 101) marks ids 1 and 3 as claimed.
         int bit = s.data.id % 32 - 1;
         s.data.isClaimed = ((claim.Value & (1 << bit)) != 0);
         s.data.paid.Value = paid;
         s.UpdateCell();
         // Rows are detached before sorting and then reattached in sorted order.
         s.transform.parent = null;
      }

      rows.Sort(SortData);

      foreach (SpendingRewardElement s in rows)
      {
         s.transform.parent = table.transform;
         // Layer 5 is Unity's built-in UI layer.
         NGUITools.SetLayer(s.gameObject, 5);
      }
      table.enabled = true;
      table.Reposition();
      // Sizes the table widget at 177 units per child, then re-anchors the description area to the
      // new height.
      table.GetComponent<UIWidget>().height = table.transform.childCount * 177;
      descArea.UpdateAnchors();
   }

   /// <summary>
   /// Puts unclaimed rows before claimed ones, then orders by ascending id; for example, unclaimed
   /// 3 comes before claimed 1, and unclaimed 2 comes before unclaimed 5.
   /// </summary>
   private int SortData(object a, object b) {
      SpendingRewardElement x = (SpendingRewardElement)a;
      SpendingRewardElement y = (SpendingRewardElement)b;
      if (x.data.isClaimed && !y.data.isClaimed) {
         return 1;
      }
      if (!x.data.isClaimed && y.data.isClaimed) {
         return -1;
      }
      if (x.data.id > y.data.id) {
         return 1;
      }
      if (x.data.id < y.data.id) {
         return -1;
      }


      return 0;
   }

   /// <summary>
   /// Shows loading while the claim request runs. On success it reloads the record, updates the
   /// badge, alerts the player and fetches mail; on error it only hides the loading indicator.
   /// </summary>
   IEnumerator ApiClaim(string rewardId) {
      Utility.showLoadingIndicator(false, 0.5f);
      Hashtable postData = new Hashtable();
      postData["event_id"] = EventId;
      postData["reward_id"] = rewardId;
      bool wait = true;
      bool isSuccess = false;
      APIRequest apiRequest = new APIRequest(APIPath.ClaimSpendingEventReward, NetworkHandler.HTTP_METHOD_POST, postData);
      APIRequester.Instance.SendAPIRequestWithResponse(
         apiRequest,
         response =>
         {
            isSuccess = true;
            wait = false;
         },
         (www, apiError) =>
         {
            wait = false;
         }
      );

      while (wait) {
         yield return null;
      }

      if (isSuccess) {
         yield return StartCoroutine(ApiRecord());
         UpdateNotification();
         PopupAlert.ShowAlertMessage(Localization.Get("popup_collect_success"), 1.5f, "FFFFFFFF", 10002, false);
         MainSceneController.GetMails();
      }

      Utility.hideHalfLoadingIndicator();
   }

   /// <summary>
   /// Builds one tier from its required score, a localized title and its reward list. Any exception
   /// returns null so that callers skip the entry.
   /// </summary>
   private static SpendingRewardElement.SpendingRewardData Anaysis(SimpleJSON.JSONNode node) {
      try
      {
         SpendingRewardElement.SpendingRewardData data = new SpendingRewardElement.SpendingRewardData();
         data.howMuch.Value = node["required_score"].AsInt;
         data.title = Localization.Format("welfare_spend_reach", data.howMuch);

         data.rewardList.Clear();
         foreach (SimpleJSON.JSONNode reward in node["reward_list"].AsArray)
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
   /// ApiSetting must finish before the subscription so that ApiRecord has rows to update; AddTo
   /// ties the subscription to this component's lifetime.
   /// </summary>
   protected override IEnumerator Init()
   {
      yield return StartCoroutine(base.Init());
      yield return StartCoroutine(ApiSetting());
      MainGameController.RunningGame.currentSpendingEvent.recordVersion.Subscribe(ver =>
      {
         StartCoroutine(ApiRecord(MainGameController.RunningGame.currentSpendingEvent.record));
      }).AddTo(this);

      table.repositionNow = true;
   }

   public override IEnumerator PageIn()
   {
      // Records the event as seen under a per-event key, after which NewEvent returns false for
      // it.
      if (MainGameController.RunningGame.spendingEventId != null && !PlayerPrefs.HasKey("Welfare5_" + MainGameController.RunningGame.spendingEventId))
      {
         PlayerPrefs.SetString("Welfare5_" + MainGameController.RunningGame.spendingEventId, "1");
         PlayerPrefs.Save();
      }

      yield return StartCoroutine(base.PageIn());
      // Enabling the component turns on Update, which drives the countdown label.
      if (to != DateTime.MaxValue)
      {
         page.timeLeftLabel.transform.parent.gameObject.SetActive(true);
         page.TimeSlotLabelUpdate(from, to);
         enabled = true;
      }

      // The widget is moved under place while the page is shown and back under this object in
      // PageOut.
      widget.transform.parent = place.transform;
      widget.transform.Reset();
      widget.gameObject.SetActive(true);
      page.contentWidget.gameObject.SetActive(true);
   }

   public override IEnumerator PageOut()
   {
      widget.gameObject.SetActive(false);
      widget.transform.parent = transform;

      enabled = false;
      return base.PageOut();
   }

   /// <summary>
   /// Disables itself at zero so the label stays at the final zero value.
   /// </summary>
   void Update()
   {
      TimeSpan remainTime = GetRemainTime();
      page.TimeLeftLabelUpdate(remainTime);

      if (remainTime == TimeSpan.Zero)
      {
         enabled = false;
      }
   }

   #region Button Event
   public void OnClick_Claim(string id) {
      StartCoroutine(ApiClaim(id));
   }
   #endregion
   #region Utils

   /// <summary>
   /// Repeats ApiSetting's parsing without any UI and returns true as soon as a tier is reached but
   /// not yet claimed. For example, a paid score of 500 against an unclaimed tier needing 300
   /// returns true. Otherwise it falls back to NewEvent.
   /// </summary>
   public static bool HadNew() {
      WelfareEventData event_ = MainGameController.RunningGame.currentSpendingEvent;

      JSONNode rewardSetting = event_.rewardSetting;
      JSONNode record = event_.record;

      if (rewardSetting != null && record != null)
      {
         List<SpendingRewardElement.SpendingRewardData> tempData = new List<SpendingRewardElement.SpendingRewardData>();
         foreach (string id in rewardSetting.Keys)
         {
            if (id.Equals("me"))
            {
               continue;
            }
            var spendingRewardData = Anaysis(rewardSetting[id]);
            if (spendingRewardData != null)
            {
               spendingRewardData.id = int.Parse(id);
               tempData.Add(spendingRewardData);
            }
         }
         tempData.Sort((x, y) => x.id.CompareTo(y.id));

         int paid = record["current_score"].AsInt;
         int claim = record["record_stream"].AsInt;
         foreach (SpendingRewardElement.SpendingRewardData data in tempData)
         {
            int bit = data.id % 32 - 1;
            data.isClaimed = ((claim & (1 << bit)) != 0);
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
   /// True for a current event id until PageIn writes its seen key.
   /// </summary>
   public static bool NewEvent()
   {
      return MainGameController.RunningGame.spendingEventId != null
          && !PlayerPrefs.HasKey("Welfare5_" + MainGameController.RunningGame.spendingEventId);
   }

   public override bool IsNewEvent()
   {
      return NewEvent();
   }
   #endregion
}
