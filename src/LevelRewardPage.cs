/*
 * Shows the level-mission rewards in a pooled scroll list. Start sets up the scroll module's pool
 * with UpdateQuestCellFunction as the cell binder, then SetupRewardData copies every mission held
 * by ServerSettingManager, sorts the copies and hands them to the module. Each bound cell gets
 * ClaimLevelRewardCallback. When the server replies to a claim, that callback stores the returned
 * status words on the player info and rebuilds the list, so the changed missions sort again. The
 * background and top images load on appear and on return, and unload on disappear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

public class LevelRewardPage : PageControllerBase
{
    public delegate void OnQuestDataUpdateDelegate();

    public ImageFromFile bgLoader;
    public ImageFromFile topLoader;
    public GameObject overleyPanel;
    public OnQuestDataUpdateDelegate OnQuestDataUpdate;
    private List<object> m_LevelMissionDataList = new List<object>();

    private UIScrollModule _scrollModule;
    public UpdateNotifiationDelegate UpdateNotification;

    public delegate void UpdateNotifiationDelegate();

    public override void pageSignature()
    {
        signature = PageSignature.LevelRewardPage;
    }

    /// <summary>
    /// Uncollected missions come before collected ones, and within each group missions sort by
    /// ascending TotalCount. For example, an uncollected mission needing 30 sorts ahead of a
    /// collected one needing 10. Two missions with the same collected state and equal TotalCount
    /// compare as 0.
    /// </summary>
    private int SortQuestData(object a, object b)
    {
        var a1 = (LevelMissionData) a;
        var b1 = (LevelMissionData) b;
        if (a1.Status == LevelMissionData.MissionStatus.Collected &&
            b1.Status != LevelMissionData.MissionStatus.Collected)
            return 1;
        if (a1.Status != LevelMissionData.MissionStatus.Collected &&
            b1.Status == LevelMissionData.MissionStatus.Collected)
            return -1;
        if (a1.TotalCount < b1.TotalCount) return -1;
        if (a1.TotalCount > b1.TotalCount) return 1;
        if (b1.TotalCount < a1.TotalCount) return 1;
        if (b1.TotalCount > a1.TotalCount) return -1;
        return 0;
    }


    /// <summary>
    /// The scroll module calls this whenever it binds a pooled cell to a mission, so the claim
    /// callback is set again on every rebind.
    /// </summary>
    private void UpdateQuestCellFunction(GameObject go, object data)
    {
        var cell = go.GetComponent<LevelRewardElement>();
        cell.SetupQuestCell((LevelMissionData) data);
        cell.ClaimLevelRewardCallback = ClaimLevelRewardCallback;
    }

    private void SetupRewardData()
    {
        _scrollModule.SetDataList(getRewardData());
    }

    private List<object> getRewardData()
    {
        // Each call builds a new list, so the list handed to the scroll module earlier is replaced
        // and not changed in place.
        m_LevelMissionDataList = new List<object>();

        foreach (var data in ServerSettingManager.Instance.dict_AllLevelMissionData.Values.ToList())
            m_LevelMissionDataList.Add(data);

        m_LevelMissionDataList.Sort(SortQuestData);

        return m_LevelMissionDataList;
    }

    public override void Start()
    {
        base.Start();

        title = "升級獎勵";

        _scrollModule = GetComponent<UIScrollModule>();
        // NGUI then re-evaluates the scroll panel's anchors every frame instead of once.
        _scrollModule.scrollViewPanel.updateAnchors = UIRect.AnchorUpdate.OnUpdate;

        StartCoroutine(_scrollModule.initPool(4, UpdateQuestCellFunction, 1, 2));

        SetupRewardData();
    }

    public override IEnumerator willAppear()
    {
        bgLoader.LoadTex();
        topLoader.LoadTex();
        return base.willAppear();
    }

    public override void didDisappear()
    {
        base.didDisappear();

        bgLoader.Unload();
        topLoader.Unload();
    }

    public override void WillBeBack()
    {
        // When open other quest page, reload this page fail.  So add this back reload.
        bgLoader.LoadTex();
        topLoader.LoadTex();
        base.WillBeBack();
    }

    private void ClaimLevelRewardCallback(JSONNode responseNode)
    {
        Utility.hideHalfLoadingIndicator();
        // The player's mission statuses must be updated before the list is rebuilt, because the
        // rebuild re-reads the missions and sorts them by status.
        RefreshQuestDataCallback(responseNode);
        SetupRewardData();

        PopupAlert.ShowAlertMessage(Localization.Get("popup_collect_success"), 1.5f, "FFFFFFFF");
    }

    private void RefreshQuestDataCallback(JSONNode responseNode)
    {
        var playerInfo = MainGameController.RunningGame.playerInfo;

        // Each status word is overwritten only when the reply carries it. uint.Parse throws if the
        // value is not non-negative integer text.
        if (responseNode["reward_data_1"] != null)
            playerInfo.allLevelMissionStatus1 = uint.Parse(responseNode["reward_data_1"].Value);
        if (responseNode["reward_data_2"] != null)
            playerInfo.allLevelMissionStatus2 = uint.Parse(responseNode["reward_data_2"].Value);
    }

    private void OnDisable()
    {
        // The delegate is invoked without a null check, so a handler must be assigned before this
        // page is disabled.
        UpdateNotification();
    }
}
