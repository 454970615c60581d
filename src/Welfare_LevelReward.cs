/*
 * Shows the level-reward list in the welfare menu. Init sets up a pooled scroll list, PageIn marks
 * the page as opened in PlayerPrefs and fills the list, and PageOut clears it. SetupRewardData
 * refreshes every LevelMissionData held by ServerSettingManager, sorts the entries, and passes
 * them to the scroll module, which binds each cell through UpdateQuestCellFunction. A claim comes
 * back through ClaimLevelRewardCallback, which stores the returned status values and rebuilds the
 * list. The static HadNew and NewEvent work out the notification badge without an instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

public class Welfare_LevelReward : WelfareSub
{
    public UIScrollModule scrollModule;

    public override string Title
    {
        get
        {
            return Localization.Get("welfare_levelreward");
        }
    }

    public override string FileBanner
    {
        get
        {
            return "Welfare_TopBG_1.png";
        }
    }

    public override string FileCatalog
    {
        get
        {
            return "Welfare_1.png";
        }
    }

    protected override IEnumerator Init()
    {
        yield return StartCoroutine(base.Init());

        scrollModule.scrollViewPanel.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
        // UpdateQuestCellFunction is the callback the pool uses to bind each pooled cell to its
        // data object.
        yield return StartCoroutine(scrollModule.initPool(4, UpdateQuestCellFunction, 1, 2));
    }

    public override IEnumerator PageIn()
    {
        // Only the presence of the "Welfare1" key matters; its value is never read. NewEvent
        // reports a new event for as long as the key is missing.
        if (!PlayerPrefs.HasKey("Welfare1"))
        {
            PlayerPrefs.SetString("Welfare1", "1");
            PlayerPrefs.Save();
        }
        yield return StartCoroutine(base.PageIn());

        scrollModule.gameObject.SetActive(true);

        page.contentGrid.gameObject.SetActive(true);
        // SetupRewardData runs one frame after the scroll module and content grid are activated.
        yield return null;
        SetupRewardData();
    }

    public override IEnumerator PageOut()
    {
        scrollModule.ClearGrid();
        scrollModule.gameObject.SetActive(false);
        return base.PageOut();
    }

    private void UpdateQuestCellFunction(GameObject go, System.Object data)
    {
        LevelRewardElement element = go.GetComponent<LevelRewardElement>();
        if (element != null)
        {
            element.SetupQuestCell((LevelMissionData)data);
            // The callback is assigned every time a cell is bound, so a recycled cell always
            // reports claims back to this page.
            element.ClaimLevelRewardCallback = ClaimLevelRewardCallback;
        }
    }

    private void ClaimLevelRewardCallback(JSONNode responseNode)
    {
        Utility.hideHalfLoadingIndicator();

        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;

        // Each status field is overwritten only when the response has its key. uint.Parse throws
        // if the value is not an unsigned number.
        if (responseNode["reward_data_1"] != null)
            playerInfo.allLevelMissionStatus1 = uint.Parse(responseNode["reward_data_1"].Value);

        if (responseNode["reward_data_2"] != null)
            playerInfo.allLevelMissionStatus2 = uint.Parse(responseNode["reward_data_2"].Value);

        SetupRewardData();
        UpdateNotification();
        PopupAlert.ShowAlertMessage(Localization.Get("popup_collect_success"), 1.5f, "FFFFFFFF", 10002, false);
    }

    void SetupRewardData()
    {
        List<System.Object> list = new List<System.Object>();

        foreach (KeyValuePair<int, LevelMissionData> pair in ServerSettingManager.Instance.dict_AllLevelMissionData)
        {
            LevelMissionData data = pair.Value;
            // UpdateByLevelReward changes the shared entries in the dictionary in place, so the
            // sort below sees their current Status.
            data.UpdateByLevelReward();
            list.Add(data);
        }
        list.Sort(SortQuestData);
        scrollModule.SetDataList(list, true, -300);
    }

    /// <summary>
    /// Sorts by Status value first, then by ascending TotalCount. For example, two entries with
    /// equal Status and TotalCount 10 and 5 are ordered 5, then 10.
    /// </summary>
    private int SortQuestData(System.Object a, System.Object b)
    {
        LevelMissionData qa = (LevelMissionData)a;
        LevelMissionData qb = (LevelMissionData)b;

        if (qa.Status != qb.Status)
        {
            return qa.Status.CompareTo(qb.Status);
        }

        return qa.TotalCount.CompareTo(qb.TotalCount);
    }
    /// <summary>
    /// Refreshes only Active entries and returns true at the first Completed one, which also
    /// updates the shared data. With a null dictionary, or no completed mission, the result falls
    /// back to NewEvent.
    /// </summary>
    public static bool HadNew()
    {
        if (ServerSettingManager.Instance.dict_AllLevelMissionData != null)
        {
            List<LevelMissionData> list = ServerSettingManager.Instance.dict_AllLevelMissionData.Values.ToList();

            foreach (LevelMissionData data in list)
            {
                if (data.Status == LevelMissionData.MissionStatus.Active)
                {
                    data.UpdateByLevelReward();
                }
                if (data.Status == LevelMissionData.MissionStatus.Completed)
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

    public static bool NewEvent()
    {
        return !PlayerPrefs.HasKey("Welfare1");
    }

    public override bool IsNewEvent()
    {
        return NewEvent();
    }
}
