/*
 * Shows two leaderboards, a PvP ranking and a general ranking, and switches between them from a
 * tab bar. Selecting a tab sets Mode, whose setter prepares that tab's scroll pool and starts a
 * fetch coroutine. The fetch blocks the back button and waits on the API request. GetListCallBack
 * then passes the response to GenerateList, which builds row data over several frames, hands it to
 * the scroll module and calls onChangePage to show the matching view and the player's own rank.
 * Rows are drawn by PVPEleUpdate or RankEleUpdate, and a tapped row opens a player detail popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System;

public class LeaderBoardPage : PageControllerBase {

	public UIScrollView PVPScrollView;
	public UIScrollView RankScrollView;
	public UIGrid PVPGrid;
	public UIGrid RankGrid;
    [SerializeField]
    protected UIScrollModule PVPScrollModule;
    [SerializeField]
    protected UIScrollModule RankScrollModule;
    [SerializeField]
    protected PvPTopPlayers TopPlayerPanel;
    [SerializeField]
    protected Transform Indicator;
    [SerializeField]
    protected UILabel MyRankLabel;
    public TabBar _TabBar;
    /// <summary>
    /// Row data for each tab; each successful response replaces it with a new list, which is then
    /// given to the matching scroll module.
    /// </summary>
    protected List<object> PVPDataList;
    protected List<object> RankDataList;
    /// <summary>
    /// The player's own rank for each tab, taken from the response's "my_rank"; 0 means no rank was
    /// received and is shown as "-".
    /// </summary>
    protected int myRank = 0;
    protected int myPVPRank = 0;
    public enum leaderBoardMode
    {
        PVP = 0,
        Rank = 1,
    }
    public leaderBoardMode mode;
    /// <summary>
    /// While true, selecting the tab that is already current still reloads it, and the PvP fetch
    /// also requests the "previous" list once; only GetPVPList clears it.
    /// </summary>
    protected bool FirstTimeEnter = true;

    public override void pageSignature()
	{
		signature = PageSignature.LeaderBoardPage;
	}

    public leaderBoardMode Mode
    {
        get
        {
            return this.mode;
        }
        // Setting the mode, even to its current value, rebuilds that tab's pool and starts a new
        // fetch; the visible view does not switch until the data arrives.
        protected set
        {
            this.mode = value;
            switch (this.mode)
            {
                case leaderBoardMode.PVP:
                    StartCoroutine(this.PVPScrollModule.initPool(5, PVPEleUpdate, 1, 2));
                    StartCoroutine(GetPVPList());
                    break;
                case leaderBoardMode.Rank:
                    StartCoroutine(this.RankScrollModule.initPool(5, RankEleUpdate, 1, 2));
                    StartCoroutine(GetRankList());
                    break;
            }
        }
    }

    public override void Start () 
	{
        base.Start();

        Title = Localization.Get("leaderBoard");
        // From here on, all loading is driven by tab selection through onTabBarSelected.
        _TabBar.OnTabBarSelected = onTabBarSelected;

        if (pageManager != null)
        {
            pageManager.freezeLayer.SetActive(true);
        }
	}

	void Update ()
	{
        
	}

    IEnumerator GenerateList(JSONNode userListNode)
    {
        // Parsing starts at the end of the frame, and each row below yields another frame, so a
        // long list is built over many frames instead of in one.
        yield return new WaitForEndOfFrame();
        // Reads the current mode when the coroutine runs; a response for a tab that is no longer
        // selected is dropped by its request callback before reaching here.
        switch (mode)
        {
            case leaderBoardMode.PVP:
                if (userListNode["ranks"] != null)
                {
                    PVPDataList = new List<object>();
                    foreach (JSONNode userNode in userListNode["ranks"].AsArray)
                    {
                        TeamateData battleData = new TeamateData();
                        battleData.importServerData(userNode);
                        // Positions are 1-based in response order, e.g. the third entry in "ranks"
                        // gets Position 3; the ranking row uses this to choose between a medal and
                        // a number.
                        battleData.PvPInfo.Position = PVPDataList.Count + 1;
                        PVPDataList.Add(battleData);
                        yield return new WaitForEndOfFrame();
                    }
                    PVPScrollModule.SetDataList(PVPDataList);

                    // When "my_rank" is absent, the previous value is kept.
                    if (userListNode["my_rank"] != null)
                    {
                        myPVPRank = userListNode["my_rank"].AsInt;
                    }
                    // The view switches only here, so a response without "ranks" neither shows a
                    // list nor changes the tab layout.
                    onChangePage();
                }
                break;
            case leaderBoardMode.Rank:
                if(userListNode["ranks"] != null)
                {
                    RankDataList = new List<object>();
                    foreach (JSONNode userNode in userListNode["ranks"].AsArray)
                    {
                        TeamateData battleData = new TeamateData();
                        battleData.importServerData(userNode);
                        battleData.PvPInfo.Position = RankDataList.Count + 1;
                        RankDataList.Add(battleData);
                        yield return new WaitForEndOfFrame();
                    }
                    RankScrollModule.SetDataList(RankDataList);

                    if(userListNode["my_rank"] != null)
                    {
                        myRank = userListNode["my_rank"].AsInt;
                    }

                    onChangePage();
                }
                break;
        }
    }

    public IEnumerator GetPVPList()
    {
        // The request lambda sets wait, and either callback clears it; the loops below poll it
        // each frame, so the requests run one after another.
        bool wait = false;
        Hashtable param = new Hashtable();

        PagesManager pageManager = MainGameController.RunningGame.pageManager;
        if (pageManager != null)
        {
            // Back navigation stays blocked until every request of this fetch has finished,
            // whether it succeeded or failed.
            pageManager.disableBackButton = true;
        }

        System.Action<string> action = (key) =>
        {
            wait = true;
            Utility.showLoadingIndicator(false);
            param["type"] = key;

            APIRequest.APICall(APIPath.PVP_rankingList, NetworkHandler.HTTP_METHOD_GET, param, (jsonNode) =>
            {
                // A response that arrives after the player moved to the other tab is ignored here,
                // but it still clears wait.
                if (mode == leaderBoardMode.PVP)
                {
                    GetListCallBack(jsonNode);
                }
                wait = false;
            },
            () => {
                //Get server data error.
                Utility.hideHalfLoadingIndicator();
                // Clearing wait on error lets the coroutine finish and re-enable the back button.
                wait = false;
            });
        };

        action.Invoke("current");
        while (wait)
        {
            yield return null;
        }

        // On the first entry only, a second request with type "previous" follows once the
        // "current" one completes, and its response goes through the same callback.
        if (FirstTimeEnter)
        {
            FirstTimeEnter = false;
            action.Invoke("previous");
            while (wait)
            {
                yield return null;
            }
        }

        if (pageManager != null)
        {
            pageManager.disableBackButton = false;
        }
    }


    public IEnumerator GetRankList()
    {
        bool wait = false;

        PagesManager pageManager = MainGameController.RunningGame.pageManager;
        if (pageManager != null)
        {
            pageManager.disableBackButton = true;
        }

        // This is a single request with no parameters; the wait loop below works as it does in
        // GetPVPList.
        wait = true;
        Utility.showLoadingIndicator(false);

        APIRequest.APICall(APIPath.GetLeaderBoradRankList, NetworkHandler.HTTP_METHOD_GET, null, (jsonNode) =>
        {
            if (mode == leaderBoardMode.Rank)
            {
                GetListCallBack(jsonNode);
            }
            wait = false;
        },
        () => {
            //Get server data error.
            Utility.hideHalfLoadingIndicator();
            wait = false;
        });

        while (wait)
        {
            yield return null;
        }

        if (pageManager != null)
        {
            pageManager.disableBackButton = false;
        }
    }

    void GetListCallBack(JSONNode responseJSONNode)
    {
        // Unity does not allow starting a coroutine on an inactive object, so a response that
        // arrives after the page is hidden is dropped.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(GenerateList(responseJSONNode));
        }
    }

    protected void onTabBarSelected(int selectedIndex)
    {
        // The tab index maps directly to leaderBoardMode (0 is PvP, 1 is Rank); any other index
        // falls through the switch and does nothing.
        if ((leaderBoardMode)selectedIndex == this.mode && !this.FirstTimeEnter)
        {
            return;
        }

        switch (selectedIndex)
        {
            case (int)leaderBoardMode.PVP:
                Mode = leaderBoardMode.PVP;
                break;
            case (int)leaderBoardMode.Rank:
                Mode = leaderBoardMode.Rank;
                // The top player panel is hidden on the Rank tab, so an expanded panel is first
                // collapsed through its own toggle.
                if (TopPlayerPanel._panelOpening)
                {
                    TopPlayerPanel.OnBtnExpandTopPanelClick();
                }
                break;
        }
    }

    // iTween didAppear initial position bug fix 2016/02/15
    public override void didAppear()
    {
        base.didAppear();
        TopPlayerPanel.transform.localPosition = new Vector3(0f, 396f, 0f);
        TopPlayerPanel.transform.localPosition = new Vector3(0f, 395f, 0f);
    }

    protected void onChangePage()
    {
        // Any mode other than PvP takes the default branch, which is the Rank layout.
        switch (this.mode)
        {
            case leaderBoardMode.PVP:
                PVPScrollView.gameObject.SetActive(true);
                RankScrollView.gameObject.SetActive(false);
                TopPlayerPanel.gameObject.SetActive(true);

                // The rank indicator and the own-rank label are placed at y 154 on the PvP tab and
                // at y 378 on the Rank tab.
                Indicator.localPosition = new Vector3(-199f, 154f, 0f);
                MyRankLabel.transform.localPosition = new Vector3(290f, 154f, 0f);

                // Both tabs use the same "pvp_myrank" text, and a rank of 0 prints "-".
                if (myPVPRank == 0) { UILocalize.Set(MyRankLabel, "pvp_myrank", "-"); }
                else { UILocalize.Set(MyRankLabel, "pvp_myrank", myPVPRank); }
                break;
            default:
                PVPScrollView.gameObject.SetActive(false);
                RankScrollView.gameObject.SetActive(true);
                TopPlayerPanel.gameObject.SetActive(false);

                Indicator.localPosition = new Vector3(-199f, 378f, 0f);
                MyRankLabel.transform.localPosition = new Vector3(290f, 378f, 0f);

                if (myRank == 0) { UILocalize.Set(MyRankLabel, "pvp_myrank", "-"); }
                else { UILocalize.Set(MyRankLabel, "pvp_myrank", myRank); }
                break;
        }
    }

    void PVPEleUpdate(GameObject go, object data)
    {
        PvPRankingElement ele = go.GetComponent<PvPRankingElement>();
        TeamateData ele_data = (TeamateData)data;
        // Both tabs take the row position from PvPInfo.Position, the row's place in "ranks".
        ele.SetupPlayerData(ele_data, ele_data.PvPInfo.Position);
        ele.EleClicked = onListEleClicked;

    }

    void RankEleUpdate(GameObject go, object data)
    {
        // Each tab's pool uses its own row component, but both row types report taps to
        // onListEleClicked.
        LeaderBoardRankingEle ele = go.GetComponent<LeaderBoardRankingEle>();
        TeamateData ele_data = (TeamateData)data;
        ele.SetupPlayerData(ele_data, ele_data.PvPInfo.Position);
        ele.EleClicked = onListEleClicked;
    }

    void onListEleClicked(ListEleBase sender)
    {
        // The detail popup is loaded from Resources and shown anew on each tap.
        GameObject fdDetailPanelObj = (Resources.Load("Prefabs/PageControllers/FriendPage/FDDetailPanel") as GameObject);
        fdDetailPanelObj = CommonMethod.ShowPopUpPage(fdDetailPanelObj);
        if (fdDetailPanelObj.GetComponent<FdDetailPage>() != null)
        {
            TeamateData playerData;

            // The sender's concrete type follows the current tab, since the two pools use
            // different row components.
            if(mode == leaderBoardMode.PVP)
            {
                playerData = ((PvPRankingElement)sender).GetPlayerData;
            }
            else
            {
                playerData = ((LeaderBoardRankingEle)sender).GetPlayerData;
            }

            // Friend status is worked out from the local friend ID list each time the popup opens,
            // so the detail page gets the current status.
            playerData.playerType = MainGameController.RunningGame.playerInfo.FriendIDList.Contains(playerData.UserID) ? PlayerData.PlayerDataType.Friend : PlayerData.PlayerDataType.NotFriend;
            FdDetailPage fdDetailPage = fdDetailPanelObj.GetComponent<FdDetailPage>();
            fdDetailPage.importTeamateData(playerData, FdDetailPage.DetailPageMode.Friend);
        }
    }
}
