/*
 * Shows the guild's member list in a recycled scroll view, ordered by the first key of a sort
 * list. That list is restored from PlayerPrefs in Setup and saved again whenever the sort popup
 * closes. Setup configures the nav bar and starts LoadList. LoadList keeps only members with a
 * leader pet, fills the scroll module and updates the member count. Once per page instance it may
 * then offer to take over leadership from an inactive leader. Refresh requests made while the page
 * is disabled are stored as flags and replayed by the next Setup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;

public class GuildMemberPage : GuildSubPage {

	[SerializeField] protected UILabel _memberCountLabel;

	/// <summary>
	/// Set by Setup; LoadList, the sort callback and UpdateMemberCount all read it.
	/// </summary>
	private GuildData _guildaData;

	private UIScrollModule _scrollModule = null;
	protected List<FriendSelectionBase> _memberCells = new List<FriendSelectionBase>();

	public List<SummonedPetFilterPopup.FilterEnum> current_filterList = new List<SummonedPetFilterPopup.FilterEnum>();

	/// <summary>
	/// Only element 0 drives ordering and cell layout, so this list must hold at least one entry
	/// before any cell is drawn.
	/// </summary>
	public List<SummonedPetFilterPopup.SortingEnum> current_sortList = new List<SummonedPetFilterPopup.SortingEnum>();

	[SerializeField] private GameObject sortFilterPrefab;

	/// <summary>
	/// Set by RefreshUI and RefreshDisplayList while the page is inactive, then consumed in Setup.
	/// </summary>
	private bool _refreshOnEnabled = false;
	private bool _refrehDisplayOnEnabled = false;

	private bool askedAcceptGuildMaster = false;

	/// <summary>
	/// Higher Position numbers come first, so Member (5) sorts before CoLeader (2), and CoLeader
	/// before Leader (1). Equal ranks fall back to ascending LastLoginTime.
	/// </summary>
	int SortMemberList(object a, object b)
	{
		TeamateData dataA = (TeamateData)a;
		TeamateData dataB = (TeamateData)b;

		int posA = (int)dataA.DataGuildMember.Position;
		int posB = (int)dataB.DataGuildMember.Position;

		if (posA != posB)
		{
			return posA.CompareTo(posB) * -1;
		}
		else
		{
			return dataA.LastLoginTime.CompareTo(dataB.LastLoginTime);
		}
	}

	/// <summary>
	/// The scroll module calls this for each pooled cell it fills. displayDonatePoint picks between
	/// the donation/build columns and the login/rank columns. In the second mode the first sort key
	/// picks one detail label: PVPRank shows the PVP score, JoinDate shows the join date, and
	/// anything else shows the last login.
	/// </summary>
	void MemberCellUpdate(GameObject go, object data)
	{
		FriendSelectionBase _selection = go.GetComponent<FriendSelectionBase>();
		_selection.SelectionType = FriendSelectionBase.PlayerSelectionType.GuildMember;
		
		_selection._FDClicked = onPlayerSelected;
		_selection.importTeamateData((TeamateData)data);
        _selection.m_LabelBuildPoint.transform.parent.gameObject.SetActive(displayDonatePoint);
        _selection.m_LabelDonatePoint.transform.parent.gameObject.SetActive(displayDonatePoint);
        _selection.lb_lastLogin.transform.parent.gameObject.SetActive(!displayDonatePoint);
	    _selection.lb_lastLogin.gameObject.SetActive(!displayDonatePoint && current_sortList[0] != SummonedPetFilterPopup.SortingEnum.PVPRank && current_sortList[0] != SummonedPetFilterPopup.SortingEnum.JoinDate);
        _selection.lb_PVPScore.gameObject.SetActive(!displayDonatePoint && current_sortList[0] == SummonedPetFilterPopup.SortingEnum.PVPRank);
        _selection.lb_joinDate.gameObject.SetActive(!displayDonatePoint && current_sortList[0] == SummonedPetFilterPopup.SortingEnum.JoinDate);
	    _selection.m_GuildRank.transform.parent.gameObject.SetActive(!displayDonatePoint);
        _selection.FdPetIcon._isInUseLabel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Toggled by SwitchDisplay; it is read only in MemberCellUpdate.
	/// </summary>
	private bool displayDonatePoint;

	public void Setup (GuildData data) {
		_guildaData = data;

		if (current_sortList == null) {
			current_sortList = new List<SummonedPetFilterPopup.SortingEnum>();
		}

		// Ensures element 0 exists, because LoadList and MemberCellUpdate index it directly.
		if (current_sortList.Count <= 0) {
			current_sortList.Add (SummonedPetFilterPopup.SortingEnum.JoinDate);
		}
		string sortString = SummonedPetFilterPopup.StringBySortingEnum (SummonedPetFilterPopup.SortingEnum.JoinDate);
		
		NavBar.Instance.setupTitleBarMode (NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, sortString);
		NavBar.Instance.sortFilterButton.openSortFilter = OpenSortFilterPopup;

		// Replays refreshes that were requested while the page was disabled.
		if (_refreshOnEnabled) {
		    RefreshUI();
            _refreshOnEnabled = false;
		}

		if (_refrehDisplayOnEnabled) {
			_refrehDisplayOnEnabled = false;
            RefreshDisplayList();
        }

        // Only the "sort" array is read back. A missing or empty array leaves the default in
        // place.
        if (PlayerPrefs.HasKey("GuildMemberSort"))
        {
            var memData = SimpleJSON.JSONNode.Parse(PlayerPrefs.GetString("GuildMemberSort", "{}"));
            if (memData["sort"] != null)
            {
                var sort = memData["sort"].AsArray;
                if (sort != null && sort.Count > 0)
                {
                    current_sortList.Clear();
                    foreach (SimpleJSON.JSONNode item in sort)
                    {
                        current_sortList.Add((SummonedPetFilterPopup.SortingEnum)item.AsInt);
                    }
                }
            }
        }

        StartCoroutine (LoadList ());

	}

	/// <summary>
	/// Builds the data list before the pool exists, so the first call waits for initPool and only
	/// then assigns the data.
	/// </summary>
	IEnumerator LoadList()
	{
		List<object> dataList = new List<object>();
		if (_guildaData != null)
		{
			foreach (KeyValuePair<string, TeamateData> pair in memberOrderBy(current_sortList[0], _guildaData.MemberList))
			{
				// Members without a leader pet are left out of the list, although
				// UpdateMemberCount still reports the guild's full count.
				if (pair.Value.LeaderPetData != null) {
					dataList.Add (pair.Value);
				}
			}
		}

        if (_scrollModule == null)
        {
			_scrollModule = GetComponent<UIScrollModule>();
            yield return StartCoroutine(_scrollModule.initPool(7, MemberCellUpdate, 1, 2));
        }

        _scrollModule.SetDataList(dataList, false);
		
		UpdateMemberCount ();


        // The takeover prompt is delayed 0.5 seconds after the list is shown.
        yield return new WaitForSeconds(0.5f);

        // 檢查團長是否7天以上沒登入，只詢問一次是否要接收團長
	    if (!askedAcceptGuildMaster)
	    {
	        // The flag is set before the check, so the question is considered at most once per
	        // component, even if no dialog appears.
	        askedAcceptGuildMaster = true;
            TeamateData myself = null,
                guildMaster = null;
            // Because of the else-if, guildMaster stays null when the current player is the
            // leader, and no prompt is shown.
            foreach (var teammate in _guildaData.MemberList.Values.ToList())
            {
                if (teammate.UserID == MainGameController.RunningGame.playerInfo.UserID)
                {
                    myself = teammate;
                } else if (teammate.DataGuildMember.Position == GuildMemberData.GuildPos.Leader)
                {
                    guildMaster = teammate;
                }
            }
            // 有團長且7天以上沒上線
            if (guildMaster != null && myself != null && guildMaster.LastLoginTimeDays() >= 7)
            {
                Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get("askAcceptGuildMasterPosition"), () =>
                {
                    Utility.showLoadingIndicator(false, 0.5f);
                    var request = new APIRequest(APIPath.AccpetGuildMasterPositionMission, NetworkHandler.HTTP_METHOD_GET);
                    request.dontShowError = true;
                    
                    // On success, the local models are updated to match the new ranks without
                    // reloading the guild. The player's own record and their list entry both
                    // become Leader, and the old leader becomes Member. RefreshUI then rebuilds
                    // the list. A failure only shows a message.
                    APIRequester.Instance.SendAPIRequestWithResponse(request,
                        node =>
                        {
                            var me = MainGameController.RunningGame.playerInfo.DataGuildMember;
                            var meT = myself.DataGuildMember;
                            // meT refers to the same GuildMemberData object as
                            // myself.DataGuildMember, so this chained assignment sets a single
                            // Position.
                            myself.DataGuildMember.Position = meT.Position = GuildMemberData.GuildPos.Leader;
                            me.Position = GuildMemberData.GuildPos.Leader;
                            guildMaster.DataGuildMember.Position = GuildMemberData.GuildPos.Member;
                            RefreshUI();
                            Utility.hideHalfLoadingIndicator();
                            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("transferToGuildMaster"), string.Empty, null, NGUIText.Alignment.Center);
                        },
                        ((www, apiError) =>
                        {
                            // fails
                            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("acceptGuildMasterFail"), string.Empty, null, NGUIText.Alignment.Center);
                            Utility.hideHalfLoadingIndicator();
                        }), null, 10.0f, false);
                });
            }
        }
	}
	
	void onPlayerSelected(FriendSelectionBase sender)
	{
	    // The detail page opens in GuildControl mode when HasGuildControl accepts the current
	    // player's position, and in plain GuildMember mode otherwise.
	    var popupGO = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/PageControllers/FriendPage/FDDetailPanel") as GameObject, false);
	    if (popupGO.GetComponent<FdDetailPage>() != null)
	    {
	        FdDetailPage detailPage = popupGO.GetComponent<FdDetailPage>();
            var mode = GuildHelper.HasGuildControl(MainGameController.RunningGame.playerInfo.DataGuildMember.Position) ? FdDetailPage.DetailPageMode.GuildControl : FdDetailPage.DetailPageMode.GuildMember;
			detailPage.importTeamateData(sender.teamateData, mode);

            // Lets actions taken in the popup, such as kicking or promoting, reload this list.
            detailPage.OnTeamdateChanged = OnGuildActionDelegate;
	    }
	}

	//refresh when entering this page.
	public void RefreshUI()
	{
		// If the page is hidden, the reload is deferred until Setup runs next.
		if (isActiveAndEnabled)
		{
            StartCoroutine(LoadList ());
		}
		else
		{
			_refreshOnEnabled = true;
		}
	}

	/// <summary>
	/// Redraws the existing cells without re-sorting. When active, it needs _scrollModule, which is
	/// created by the first LoadList.
	/// </summary>
	public void RefreshDisplayList()
	{
		if (isActiveAndEnabled)
		{
			_scrollModule.RefreshDisplayData();
		}
		else
		{
			_refrehDisplayOnEnabled = true;
		}
	}

	protected void OpenSortFilterPopup(PopupPageContainer popup)
	{
		SummonedPetFilterPopup sortFilterPopup = popup as SummonedPetFilterPopup;
		// The current lists are passed in, and the popup hands back its result through
		// setupPetListWithSortFilter.
		sortFilterPopup.importSortFilterData(current_filterList,current_sortList);
		sortFilterPopup.OnSortingFilterColsed = setupPetListWithSortFilter;
	}

	/// <summary>
	/// Keeps the popup's lists as they are given and reorders the leader-pet members by
	/// sortList[0]. It also retitles the nav bar and saves both lists as
	/// {"filter":[...],"sort":[...]} under GuildMemberSort, which Setup reads back.
	/// </summary>
	protected void setupPetListWithSortFilter(List<SummonedPetFilterPopup.FilterEnum> filterList,List<SummonedPetFilterPopup.SortingEnum> sortList)
	{
		current_filterList = filterList;
		current_sortList = sortList;

        Dictionary<string,TeamateData> havePetMember = new Dictionary<string, TeamateData>();
        foreach (var member in _guildaData.MemberList)
        {
            if (member.Value.LeaderPetData != null)
            {
                // Entries are keyed by UserID, so two members with the same UserID would make Add
                // throw.
                havePetMember.Add(member.Value.UserID, member.Value);
            }
        }
		
		List<object> dataList = new List<object>();
		foreach (KeyValuePair<string,TeamateData> member in memberOrderBy(sortList[0], havePetMember)) {
            dataList.Add(member.Value);
		}

		_scrollModule.SetDataList(dataList, false);

        NavBar.Instance.setupTitleBarMode (NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, SummonedPetFilterPopup.StringBySortingEnum(sortList[0]));

        JSONArray jFilterList = new JSONArray ();
        JSONArray jSortList = new JSONArray ();
        foreach(SummonedPetFilterPopup.FilterEnum filter in current_filterList){
            jFilterList.Add(new JSONData((int)filter));
        }
        foreach(SummonedPetFilterPopup.SortingEnum sorting in current_sortList){
            jSortList.Add(new JSONData((int)sorting));
        }
        var obj = JSONNode.Parse("{}");
        obj["filter"] = jFilterList;
        obj["sort"] = jSortList;
        PlayerPrefs.SetString("GuildMemberSort", obj.ToString());
        PlayerPrefs.Save();

	    
	}

	/// <summary>
	/// Sorts the pairs and then rebuilds a Dictionary, so callers depend on the dictionary
	/// enumerating in insertion order. JoinDate sorts ascending. Every other key sorts its value
	/// descending: the primary comparison is multiplied by 10 and the join-date comparison is
	/// added. When each CompareTo returns -1, 0 or 1, the primary key always wins. For example, x
	/// has more build points (-10) but joined later (+1), giving -9, so x still comes first. Equal
	/// values (0) leave ascending join date to decide.
	/// </summary>
	private Dictionary<string, TeamateData> memberOrderBy(SummonedPetFilterPopup.SortingEnum sortType, Dictionary<string, TeamateData> dictInfo)
	{
	    Dictionary<string, TeamateData> resultDict = new Dictionary<string, TeamateData>();


        List<KeyValuePair<string, TeamateData>> listInfo = dictInfo.ToList ();
        listInfo.Sort (delegate(KeyValuePair<string, TeamateData> x, KeyValuePair<string, TeamateData> y) {
            switch (sortType) {
                case SummonedPetFilterPopup.SortingEnum.JoinDate:
                    return x.Value.joinGuildDate.CompareTo(y.Value.joinGuildDate);
                case SummonedPetFilterPopup.SortingEnum.LoginTime:
                    return ((y.Value.LastLoginTime.CompareTo(x.Value.LastLoginTime)*10) + x.Value.joinGuildDate.CompareTo(y.Value.joinGuildDate));
                case SummonedPetFilterPopup.SortingEnum.BuildPoint:
                    return ((y.Value.DataGuildMember.BuildAmount.CompareTo(x.Value.DataGuildMember.BuildAmount) * 10) + x.Value.joinGuildDate.CompareTo(y.Value.joinGuildDate));
                case SummonedPetFilterPopup.SortingEnum.PVPRank:
                    return ((y.Value.PvPInfo.ELOScore.CompareTo(x.Value.PvPInfo.ELOScore) * 10) + x.Value.joinGuildDate.CompareTo(y.Value.joinGuildDate));
                case SummonedPetFilterPopup.SortingEnum.Rank:
                    return ((y.Value.Level.CompareTo(x.Value.Level) * 10) + x.Value.joinGuildDate.CompareTo(y.Value.joinGuildDate));
                case SummonedPetFilterPopup.SortingEnum.Distribution:
                    return  ((y.Value.DataGuildMember.DonateAmount.CompareTo(x.Value.DataGuildMember.DonateAmount) * 10) + x.Value.joinGuildDate.CompareTo(y.Value.joinGuildDate));
                // Any other sort key compares everything as equal, so the resulting order is not
                // defined.
                default:
                    return 0;
            }
        });
        resultDict = listInfo.ToDictionary (data => data.Key, data => data.Value);

	    return resultDict;
	}
	
	public void OnGuildActionDelegate(FdDetailPage sender)
	{
		// A kicked member is also removed from _guildaData, so the reload and the member count
		// reflect the removal. The other two actions only reload, and any other action is ignored.
		if (sender.LastAction == "KickMember") {
			_guildaData.RemoveMember(sender.GetTeamateData.UserID);
			RefreshUI ();
		} else if (sender.LastAction == "promoteLeader") {
			//GM upgrade
			RefreshUI ();
		} else if (sender.LastAction == "adjustPosition") {
			//adjust rank
			RefreshUI ();
		}
	}

	/// <summary>
	/// UpdateAllItems runs MemberCellUpdate again on every visible cell so the new column
	/// visibility takes effect. _scrollModule must already be initialised.
	/// </summary>
	public void SwitchDisplay(){
	    displayDonatePoint = !displayDonatePoint;
        _scrollModule._listGrid.UpdateAllItems();
	}

	public void UpdateMemberCount()
	{
		// Produces text such as "18/30", the member count over the limit.
		_memberCountLabel.text = "" + _guildaData.MemberCount + "/" + _guildaData.MemberLimit;
	}

}
