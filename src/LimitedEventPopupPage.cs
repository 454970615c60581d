/*
 * Popup for one limited event. The today tick toggle flips isTicktoTodayTick, and closing the
 * popup writes that choice, stamped with the current day, into the owning MainPageLimitedEvent's
 * saveNode and saves it to PlayerPrefs; the manager later reads it to skip ticked events.
 */
using System;
using System.Collections;
using UnityEngine;
using SimpleJSON;

public class LimitedEventPopupPage : PopupPageContainer
{
    public int popupId;
    public MainPageLimitedEvent LimitedEventManager;

    public ImageFromFile PackageTexture;
    public GameObject todayTickGo;
    public GameObject packageListPagePrefab;

    public bool isTicktoTodayTick;
    protected override void Start()
    {
        base.Start();

        PagesManager.RecycleFinger();
    }

    public override void OnClose()
    {
        base.OnClose();
        // This runs on every close, so closing without the tick also writes a record with tick 0.
        SetShowAgain(isTicktoTodayTick);
    }

    protected override IEnumerator openPopup()
    {
        return base.openPopup();
    }

    public void OnClickTodayTick()
    {
        isTicktoTodayTick = !isTicktoTodayTick;
        todayTickGo.SetActive(isTicktoTodayTick);
    }

    public void SetShowAgain(bool isShowToday)
    {
        PlayerData p = MainGameController.RunningGame.playerInfo;
        SimpleJSON.JSONNode Node = JSON.Parse("{}");
        // Values are stored as strings: "1" when ticked, otherwise "0".
        Node["tick"] = (isShowToday ? 1 : 0).ToString();
        Node["time"] = GameTime.Instance.DailyResetTimeOf(MainGameController.RunningGame.playerInfo.LastLoginTime, 18000f, false).Day.ToString();
        // The key joins user ID and popup ID as text, e.g. "abc" and 12 give "abc12"; the manager
        // builds its keys the same way.
        string savekey = p.UserID + popupId;
        if (String.IsNullOrEmpty(LimitedEventManager.saveNode[savekey]))
        {
            LimitedEventManager.saveNode.Remove(savekey);
        }
        LimitedEventManager.saveNode.Add(savekey, Node);

        PlayerPrefs.SetString("LimitedEventSave", LimitedEventManager.saveNode.ToString());
        PlayerPrefs.Save();
    }
}
