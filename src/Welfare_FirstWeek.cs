/*
 * Shows a sign-in reward calendar for the event keyed "99" in a pooled scroll view, with one row
 * per day that has rewards plus a final row. CheckAvail requires both the player's record and the
 * server event for that key, and Init caches both. SetupRewardData builds and sorts the rows from
 * the record's count string. Each row's button calls OnClick_Claim, which posts the claim, updates
 * the cached record from the response and rebuilds the rows. HadNew and NewEvent answer badge
 * checks statically.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class Welfare_FirstWeek : WelfareSub
{
    public UIScrollModule scrollModule;
    private SignInRecord record;
    private SignInEventData evnt;
    /// <summary>
    /// Replaced by the localized title in Init.
    /// </summary>
    public string title = "七天活動";
    List<object> rows = new List<object>();
    private static APIRequester.OnAPIFailedResponse apiFailedFunc;

    public override string Title
    {
        get { return title; }
    }

    public override string FileBanner
    {
        get { return "Welfare_TopBG_3.png"; }
    }

    public override string FileCatalog
    {
        get { return "Welfare_3.png"; }
    }

    protected internal override IEnumerator CheckAvail()
    {
        yield return StartCoroutine(base.CheckAvail());
        isAvail = MainGameController.RunningGame.playerInfo.signInRecord.ContainsKey("99");
        isAvail &= ServerSettingManager.Instance.dict_AllSignInEventInfo.ContainsKey("99");
    }

    protected override IEnumerator Init()
    {
        title = Localization.Get("welfare_firstweek");
        yield return StartCoroutine(base.Init());

        // Dictionary indexers throw if a key is absent, so this depends on both entries existing,
        // which is what CheckAvail checks.
        record = MainGameController.RunningGame.playerInfo.signInRecord["99"];
        evnt = ServerSettingManager.Instance.dict_AllSignInEventInfo["99"];
        title = Localization.Get("welfare_firstweek");

        scrollModule.scrollViewPanel.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
        yield return StartCoroutine(scrollModule.initPool(UIScrollModule.ColumnType.Size_Xs, UpdateCellFunction));
    }

    public override IEnumerator PageIn()
    {
        // Marks the page as seen so that NewEvent returns false from then on.
        if (!PlayerPrefs.HasKey("Welfare3"))
        {
            PlayerPrefs.SetString("Welfare3", "1");
            PlayerPrefs.Save();
        }

        yield return StartCoroutine(base.PageIn());
        scrollModule.gameObject.SetActive(true);
        page.contentGrid.gameObject.SetActive(true);
        yield return null;
        SetupRewardData();
    }

    public override IEnumerator PageOut()
    {
        scrollModule.ClearGrid();
        scrollModule.gameObject.SetActive(false);
        yield return StartCoroutine(base.PageOut());
    }

    void UpdateCellFunction(GameObject go, object data)
    {
        SignRewardElement signElement = go.GetComponent<SignRewardElement>();
        if (signElement != null)
        {
            signElement.data = data as SignRewardElement.SignRewardData;
            signElement.UpdateCell();
            // Set replaces the click list, so a reused pooled cell does not stack handlers. Every
            // row's button sends the same claim request.
            EventDelegate.Set(signElement.m_BtnModule.Btn.gameObject.AddMissingComponent<UIEventTrigger>().onClick, OnClick_Claim);
        }
    }

    void ClaimRewardCallback(SimpleJSON.JSONNode responseNode)
    {
        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
        SetupRewardData();
        PopupAlert.ShowAlertMessage(Localization.Get("popup_collect_success"), 1.5f);
    }

    void SetupRewardData()
    {
        // Rows are rebuilt from scratch on each call, and the final rewards row is appended after
        // all normal days.
        SignInEventData sign = ServerSettingManager.Instance.dict_AllSignInEventInfo["99"];
        
        rows.Clear();
        foreach (List<RewardData> reward in sign.normalRewards)
        {
            AddRow(reward);
        }
        
        AddRow(sign.finalRewards);

        rows.Sort(SortData);

        scrollModule.SetDataList(rows, true, -300);
    }

    void AddRow(List<RewardData> reward)
    {
        // Empty or null reward lists add no row, so day numbers count only the rows actually
        // added.
        if (reward != null && reward.Count > 0)
        {
            // record.count holds one character per signed day, with '1' meaning claimed. For
            // example, with count "11" and two rows already added, the third row gets day 3 and
            // isClaimed false (2 > 2 fails), and isNext is true if the record can sign now.
            int signedLength = record.count.Length;
            SignRewardElement.SignRewardData data = new SignRewardElement.SignRewardData();
            data.day.Value = rows.Count + 1;
            data.daySign.Value = signedLength;
            data.title = Localization.Format("welfare_day", data.day);
            data.isClaimed = signedLength > rows.Count && record.count[rows.Count].Equals('1');
            data.isNext = (signedLength == rows.Count && record.canSign(GameTime.Instance.ServerTime));
            data.rewardList.AddRange(reward);
            rows.Add(data);
        }
    }

    int SortData(object a, object b)
    {
        SignRewardElement.SignRewardData aa = (SignRewardElement.SignRewardData)a;
        SignRewardElement.SignRewardData bb = (SignRewardElement.SignRewardData)b;
        // Unclaimed rows come first, because false sorts before true, and each group is in day
        // order.
        return (aa.isClaimed != bb.isClaimed) ? aa.isClaimed.CompareTo(bb.isClaimed) : aa.day.Value.CompareTo(bb.day.Value);
    }

    public void OnClick_Claim()
    {
        Utility.showLoadingIndicator();

        Hashtable postData = new Hashtable();
        postData.Add("group_id", evnt.signInGroup);

        APIRequest request = new APIRequest(APIPath.SiginGetReward, NetworkHandler.HTTP_METHOD_POST, postData);
        APIRequester.Instance.SendAPIRequestWithResponse(request,
            (response) =>
            {
                Utility.hideHalfLoadingIndicator();

                if (response["sign_in_reward"] != null && response["sign_in_reward"][evnt.ID] != null)
                {
                    JSONNode node = response["sign_in_reward"][evnt.ID];
                    // Falls back to the current server time when update_time is missing or cannot
                    // be parsed. When no count is returned, one '1' is appended for one more
                    // signed day.
                    if (node["update_time"] == null || !DateTime.TryParse(node["update_time"].Value, out record.updateTime))
                        record.updateTime = GameTime.Instance.ServerTime;
                    if (node["count"] != null)
                        record.count = node["count"].Value;
                    else
                        record.count += "1";
                    SetupRewardData();
                    PopupAlert.ShowAlertMessage(Localization.Get("popup_collect_success"), 1.5f);
                    MainSceneController.GetMails();
                }

                // Runs even when the response carries no reward for this event; the failure
                // handler only hides the indicator.
                UpdateNotification();
            },
            (www, apiError) =>
            {
                Utility.hideHalfLoadingIndicator();
            }
        );
    }

    /// <summary>
    /// True when the record can sign now and some non-empty normal reward sits at an index no
    /// greater than the count length. Index 0 always qualifies, so a non-empty first day is enough.
    /// With no normal rewards at all, the seen flag from NewEvent decides.
    /// </summary>
    public static bool HadNew()
    {
        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
        
        Dictionary<string, SignInEventData> dict_SignInEventData = ServerSettingManager.Instance.dict_AllSignInEventInfo;

        if (playerInfo.signInRecord.ContainsKey("99") && dict_SignInEventData.ContainsKey("99"))
        {
            SignInRecord record = playerInfo.signInRecord["99"];
            SignInEventData evnt = dict_SignInEventData["99"];
            int day = 0;

            foreach (List<RewardData> reward in evnt.normalRewards)
            {
                if (reward != null && reward.Count > 0)
                {
                    if (record.canSign(GameTime.Instance.ServerTime) && day <= record.count.Length)
                        return true;
                }
                day++;
            }

            if (day == 0) return NewEvent();
        }

        return false;
    }

    public override bool HadNewNotification()
    {
        return HadNew();
    }

    public static bool NewEvent()
    {
        return !PlayerPrefs.HasKey("Welfare3");
    }

    public override bool IsNewEvent()
    {
        return NewEvent();
    }
}
