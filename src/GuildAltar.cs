/*
 * Runs the guild altar page, where members donate and follow the guild's donation progress. Start
 * clears the progress view, then requests the reward-box settings, handled by SetupDonateReward.
 * It also requests the donation options, handled by SetupDonationDetail behind a loading
 * indicator. A completed donation reaches DonateCallback, which marks that option unavailable,
 * plays the points animation, adds guild experience to the cached lobby building and refreshes
 * progress from the same response. The tab bar switches between the altar and a donation ranking
 * fetched on demand, and leaving the page hands the cached donation data to GuildPageCotorller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class GuildAltar : GuildSubPage
{
    public TabBar TabBar;
    public GameObject altarGroup;
    public GuildDonateRankingPage donateRankingPage;
    public UILabel donateCountLabel;
    bool isTitleBarIn = false;

    /// <summary>
    /// Basic to Advance map to donation cells 0 to 2 by subtracting 1. Max only ends the loop in
    /// SetupDonationDetail.
    /// </summary>
    public enum DonationType
    {
        None    = 0,
        Basic   = 1,
        Normal  = 2,
        Advance = 3,
        Max     = 4,
    }

    [SerializeField]
    protected List<GuildDonateCell> m_DonateDetailList;

    [SerializeField]
    protected DonateProgressPage m_ProgressPage;

    JSONNode _nodeData;
    /// <summary>
    /// Last tab handled by onTabbarClicked. The starting value of -1 lets the first click on any
    /// tab act.
    /// </summary>
    int index = -1;

    public override void pageSignature()
    {
        signature = PageSignature.GuildAltar;
    }
    public override void Awake()
    {
        base.Awake();
        title = Localization.Get("guildAltar");
        TabBar.OnTabBarSelected = onTabbarClicked;
    }

    public override void Start()
    {
        base.Start();

        startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
        startupUIMode = NavBar.NavBarMode._0Normal;
        // Zeroes the bar and closes all boxes, so no old state shows before the reward request
        // answers.
        m_ProgressPage.CurrentDonationPoint = 0;
        m_ProgressPage.SetRewardBoxData(null);

        GetRewardBoxData();
        GetDonationPrizeData();
    }

    public override void didAppear()
    {
        base.didAppear();

        m_ProgressPage.DidAppear();
    }

    void RefreshLists()
    {

    }

    public void GetRewardBoxData()
    {
        APIRequest.APICall(APIPath.GuildDonateReward, NetworkHandler.HTTP_METHOD_GET, null, SetupDonateReward);
    }

    public void SetupDonateReward(JSONNode node)
    {
        if (node != null)
        {
            // Reward data goes in before the points, so the bar divides by the maximum taken from
            // the last reward stage.
            m_ProgressPage.SetRewardBoxData(node["guild_altar_reward_settings"]);
            m_ProgressPage.CurrentDonationPoint = node["oblation_point"].AsInt;
            UpdateDonateCount(node["daily_donate_count"].Value);
        }
    }

    public void UpdateDonateCount(string countStr)
    {
        // Puts the count in place of the @num placeholder. NGUI colour markup is opened just
        // before the count and closed by the [-] appended at the end of the text.
        donateCountLabel.text = Localization.Get("guildDonateCount").Replace("@num", "[B7FF00]" + countStr) + "[-]";
    }

    public void SetupDonationDetail(JSONNode node)
    {
        _nodeData = node;

        if (_nodeData != null)
        {
            // Walks Basic, Normal and Advance, filling cells 0, 1 and 2; a missing entry leaves
            // its cell untouched. The local index here shadows the tab field, so that field is not
            // changed.
            for (DonationType i = DonationType.Basic; i != DonationType.Max; ++i)
            {
                int index = (int)i - 1;
                if (_nodeData[index] != null)
                {
                    m_DonateDetailList[index].SetupEleData(_nodeData[index], i);
                    m_DonateDetailList[index].OnDonateCallback = DonateCallback;
                }
            }
            // The altar group appears only once option data exists, but the indicator is hidden in
            // either case.
            altarGroup.SetActive(true);
        }
        Utility.hideHalfLoadingIndicator();
    }

    public void GetDonationPrizeData()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest.APICall(APIPath.GuildDonationPrize, NetworkHandler.HTTP_METHOD_GET, null, SetupDonationDetail, Utility.hideHalfLoadingIndicator);
    }

    public void DonateCallback(JSONNode node)
    {
        // oblation_id is 1-based: id 2 updates entry 1 and sets up its cell as Normal. _nodeData
        // must already be loaded.
        int donateId = node["oblation_id"].AsInt;
        int index = donateId - 1;
        _nodeData[index]["available"] = "0";
        UpdateDonateCount(node["daily_donate_count"].Value);
        m_DonateDetailList[index].SetupEleData(_nodeData[index], (DonationType)donateId);

        int guildExp = 0;
        // Reward types other than oblation points and guild experience are ignored here.
        foreach (JSONNode reward in _nodeData[index]["rewards"].AsArray)
        {
            switch (reward["asset_type"].AsInt)
            {
                case (int)RewardType.OblationPoint:
                    m_ProgressPage.PointIncreaseAnimation(reward["value"].AsInt);
                    break;
                case (int)RewardType.GuildExp:
                    var lobbyBuilding = ServerSettingManager.Instance.dict_GuildBuildingsInfo[GuildBuildingItem.GUILD_BUILDING_LOBBY_ID];
                    lobbyBuilding.EXP += reward["value"].AsInt;                    
                    break;
            }
        }
        // Reuses the reward handler on the donation response, so boxes and points refresh from its
        // guild_altar_reward_settings and oblation_point fields.
        SetupDonateReward(node);
        PopupAlert.ShowAlertMessage(Localization.Get("popup_donate_success"), 2.0f);
    }

    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        base.willDisappear(isPageIn, nextPage);
        if (m_ProgressPage.rewardData != null && _nodeData != null)
        {
            // Stores the progress page's reward data, including claims made on this visit, into
            // the donation node before it is handed to GuildPageCotorller.
            _nodeData["guild_altar_reward_settings"] = m_ProgressPage.rewardData;
        }
        GuildPageCotorller.instance.donateNode = _nodeData;
    }

    Coroutine coChangeTitle = null;

    /// <summary>
    /// Moves the title bar out, sets both the bar label and this page's title, then moves the bar
    /// back in. Each step waits for the previous one to finish.
    /// </summary>
    public IEnumerator ChangeTitle(string title)
    {
        NavTitleBar bar = NavBar.Instance.navTitleBar;
        yield return StartCoroutine(bar.MoveOut());
        bar.title.text = this.title = title;
        yield return StartCoroutine(bar.MoveIn());
    }

    void onTabbarClicked(int index)
    {
        NavTitleBar titleBar = NavBar.Instance.navTitleBar;
        // Clicking the current tab again does nothing. The field is updated after the switch, even
        // while the ranking request is still pending.
        if (this.index != index)
        {
            switch (index)
            {
                case 0:
                    // The altar returns only if donation data has loaded, and any running title
                    // change is stopped before the new one starts.
                    altarGroup.SetActive(_nodeData != null);
                    donateRankingPage.gameObject.SetActive(false);
                    if (coChangeTitle != null)
                    {
                        StopCoroutine(coChangeTitle);
                    }

                    titleBar.rightBtn.shouldShow = true;
                    coChangeTitle = StartCoroutine(ChangeTitle(Localization.Get("guildAltar")));
                    break;
                case 1:
                    Utility.showLoadingIndicator(false, 0.5f);
                    APIRequest request = new APIRequest(APIPath.GetGuildDonateRanking, NetworkHandler.HTTP_METHOD_GET);
                    // The view switches only when the ranking arrives. On error only the indicator
                    // is hidden, and the current view stays.
                    APIRequester.Instance.SendAPIRequestWithResponse(request, responseJSONNode =>
                    {
                        Utility.hideHalfLoadingIndicator();
                        titleBar.rightBtn.shouldShow = false;
                        coChangeTitle = StartCoroutine(ChangeTitle(Localization.Get("guildDonateRanking")));
                        altarGroup.SetActive(false);
                        donateRankingPage.Setup(responseJSONNode["oblation_rank_list"]);
                        donateRankingPage.gameObject.SetActive(true);
                    }, (www, apiError) =>
                    {
                        Utility.hideHalfLoadingIndicator();
                    });
                    break;
            }
        }
        this.index = index;
    }

    public override void TitleBarAfterIn()
    {
        base.TitleBarAfterIn();
        isTitleBarIn = true;

        base.TitleBarAfterIn();
        
        NavTitleBar rankingBar = NavBar.Instance.navTitleBar;

        // Clearing listeners first keeps repeated entries from stacking several instruction
        // handlers on the shared button.
        rankingBar.rightBtn.onClick.RemoveAllListeners();
        rankingBar.rightBtn.onClick.AddListener(ShowSystemInstruction);
        rankingBar.rightBtn.btnLabel.text = Localization.Get("menu_rule");
        rankingBar.rightBtn.button.gameObject.SetActive(true);
    }

    public override void TitleBarAfterOut()
    {
        base.TitleBarAfterOut();
        isTitleBarIn = true;
    }

    void ShowSystemInstruction()
    {
        Utility.ShowScrollAlertMessageBox(Localization.Get("guildAltar"), Localization.Get("guildAltarInstruction"));
    }
}
