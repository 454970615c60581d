/*
 * Builds and manages a scrollable list of helper teammates (friends plus bot teams) that the
 * player picks one from before a battle. The list can be filtered by the leader pet's element and
 * clan and sorted by a chosen key. PushPage either reuses the scene's shared friend list object
 * or, when a battle supplies bots, instantiates a fresh page and hands it the bot JSON before it
 * starts. Start or loading runs CreateCells once, which builds one cell per frame and then applies
 * the current filter and sort. The filter and sort choices are saved to PlayerPrefs under
 * "FriendSort". Choosing a cell stores its teammate on the player info and opens the team
 * arrangement page.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SimpleJSON;
public class FriendSelectionPage : PageControllerBase
{
    /// <summary>
    /// Cell presentation mode pushed to every cell. willAppear resets it to Normal and
    /// OnSwitchModeClick toggles it.
    /// </summary>
    public enum DisplayMode
    {
        Normal,
        Skills
    }

    /// <summary>
    /// Every cell created by CreateCells, including ones hidden by the current filter. Its order is
    /// never changed by sorting.
    /// </summary>
    public List<FriendSelectionBase> friendList = new List<FriendSelectionBase>();
    public UIScrollView mainScrollView;
    public UIGrid fdListTable;
    public GameObject fdSelecionBasePerfab;
    public GameObject fdSpriteAtlasPerfab;
    [SerializeField]
    private GameObject _petTeamsSelectionPrefab;
    [SerializeField]
    private GameObject _fingerObj;
    private DisplayMode _currentDisplayMode;
    
    /// <summary>
    /// Bot entries from the battle. CreateCells matches them to bot teammates by player_id. Stays
    /// null when the page is reused without bots.
    /// </summary>
    private JSONArray botList;
    /// <summary>
    /// Set only after CreateCells has built all cells and applied the filter, so code waiting on it
    /// sees a finished list.
    /// </summary>
    public bool isCreatedCells = false;
    /// <summary>
    /// Set when a CreateCells run begins, so a second concurrent run waits instead of building
    /// duplicate cells.
    /// </summary>
    private bool isCreatingCells = false;
    /// <summary>
    /// Number of cells left visible by the last filter pass.
    /// </summary>
    public int displayAmount = 0;

	#region sortfilter
	/// <summary>
	/// Replaced wholesale by the popup callback and reset to all ten filters by Start and
	/// willAppear.
	/// </summary>
	private List<SummonedPetFilterPopup.FilterEnum> current_filterList = new List<SummonedPetFilterPopup.FilterEnum>();
	/// <summary>
	/// Must stay non-empty, because its first entry supplies the title-bar text. Start guarantees
	/// this by seeding Property.
	/// </summary>
	private List<SummonedPetFilterPopup.SortingEnum> current_sortList = new List<SummonedPetFilterPopup.SortingEnum>();
	[SerializeField]
	private GameObject sortFilterPrefab;
	#endregion

    /// <summary>
    /// Created lazily the first time a filter leaves no cells, then reused and only shown or
    /// hidden.
    /// </summary>
    private UILabel lb_nofriend;

    public override void pageSignature()
    {
        signature = PageSignature.FriendSelectionPage;
    }

    public UIWidget Container;
    /// <summary>
    /// Showing sets the title and nav-bar modes that the page manager reads on push. Hiding moves
    /// the page under the main scene's controller container.
    /// </summary>
    public void Visible(bool show=true)
    {
        Container.gameObject.SetActive(show);
        if (show == true)
        {
            Title = Localization.Get ("chooseAlly");
            startupUIMode = NavBar.NavBarMode._0Normal;
            startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;
        }
        else
        {
            gameObject.transform.parent = MainSceneController.Instance._controllerContainer.transform;
        }
    }

    /// <summary>
    /// Reuses the component on the scene's shared friend list object. destroyWhenPop is false so
    /// the object and its built cells survive a pop and are not rebuilt next time.
    /// </summary>
    internal static FriendSelectionPage PushPage()
    {
        var mainScene = MainSceneController.Instance;
        FriendSelectionPage fscontrol = mainScene.GetFriendList().GetComponent<FriendSelectionPage>();
        fscontrol.destroyWhenPop = false;
        fscontrol.enabled = true;
        fscontrol.StartupUIMode = NavBar.NavBarMode._0Normal;
        fscontrol.Visible (true);

        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(fscontrol);

        return fscontrol;
    }

    /// <summary>
    /// With no bots, this defers to the shared page. Otherwise it creates a separate page from
    /// prefabFriends that is destroyed on pop, so bot-specific data does not leak into the shared
    /// list.
    /// </summary>
    internal static FriendSelectionPage PushPage(GameEngine_Battle.BattleObject battle)
    {
        if (battle.BotList == null || battle.BotList.Count <= 0)
        {
            return FriendSelectionPage.PushPage();
        }

        var mainScene = MainSceneController.Instance;
        GameObject FriendsInstance = UnityEngine.Object.Instantiate<GameObject>(mainScene.prefabFriends);
        FriendSelectionPage fscontrol = FriendsInstance.GetComponent<FriendSelectionPage>();
        fscontrol.destroyWhenPop= true;
        fscontrol.enabled = true;
        fscontrol.StartupUIMode = NavBar.NavBarMode._0Normal;
        // Called in the same frame as Instantiate, before Unity runs Start on the new object, so
        // botList is in place before CreateCells reads it.
        fscontrol.SetBotList(battle.BotList);
        fscontrol.Visible (true);

        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(fscontrol);

        return fscontrol;
    }

    /// <summary>
    /// A null or empty list is ignored, and any earlier botList is kept.
    /// </summary>
    public void SetBotList(JSONArray list)
    {
        if (list != null && list.Count > 0)
        {
            botList = list;
        }
    }

    // Use this for initialization
    IEnumerator Start()
    {
        base.Start();

		// The saved sort below only replaces this default when it holds at least one entry, so
		// current_sortList[0] is always readable afterwards.
		if (current_sortList.Count <= 0) {
			current_sortList.Add(SummonedPetFilterPopup.SortingEnum.Property);
		}
		// Every Start begins with all ten filters enabled. Only the sort part of the saved
		// settings is restored.
		current_filterList = new List<SummonedPetFilterPopup.FilterEnum>() {
			SummonedPetFilterPopup.FilterEnum.fire,
			SummonedPetFilterPopup.FilterEnum.water,
			SummonedPetFilterPopup.FilterEnum.wind,
			SummonedPetFilterPopup.FilterEnum.thunder,
			SummonedPetFilterPopup.FilterEnum.nihility,
                SummonedPetFilterPopup.FilterEnum.god,
                SummonedPetFilterPopup.FilterEnum.nature,
                SummonedPetFilterPopup.FilterEnum.human,
                SummonedPetFilterPopup.FilterEnum.machine,
                SummonedPetFilterPopup.FilterEnum.unknown,
        };
		if (PlayerPrefs.HasKey("FriendSort")) {
			// The saved value is the object written by setupPetListWithSortFilter, for example
			// {"filter":[...],"sort":[2,0]}. Each sort int is cast straight back to the enum.
			JSONNode sort_obj = JSONNode.Parse(PlayerPrefs.GetString("FriendSort", "{}"));
			if (sort_obj["sort"] != null) {
				JSONArray sortlist = sort_obj["sort"].AsArray;
				if (sortlist != null && sortlist.Count > 0) {
					current_sortList.Clear();
					foreach (JSONNode int_item in sortlist) {
						current_sortList.Add((SummonedPetFilterPopup.SortingEnum)int_item.AsInt);
					}
				}
			}
		}
		string title = string.Empty;
		title = SummonedPetFilterPopup.StringBySortingEnum(current_sortList[0]);
		NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, title, false);
		NavBar.Instance.sortFilterButton.openSortFilter = OpenSortFilterPopup;

        // Skipped if loading already built the cells. CreateCells itself also guards against
        // running twice at once.
        if (isCreatedCells == false)
        {
            yield return StartCoroutine(CreateCells());
        }
        yield break;
    }
    /// <summary>
    /// Runs each time the title bar comes in. It re-installs the sort title and the popup callback
    /// so they point at this page's current lists.
    /// </summary>
    public override void TitleBarBeforeIn()
    {
        base.TitleBarBeforeIn();
        
        NavTitleBar navTitleBar = NavBar.Instance.navTitleBar;
		navTitleBar.title.text = title;
		navTitleBar.leftBtn.button.gameObject.SetActive(false);
		navTitleBar.sortBtn.button.gameObject.SetActive(true);
		string sortTitle = SummonedPetFilterPopup.StringBySortingEnum(current_sortList[0]);
		NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, sortTitle, false);

		NavBar.Instance.sortFilterButton.openSortFilter = OpenSortFilterPopup;
    }
    public override IEnumerator willAppear()
    {
        fdListTable.Reposition();
        // If the player had narrowed the filter on a previous visit, all ten filters are restored
        // and the list is refiltered. Fewer than ten entries means at least one filter was off.
        if (isCreatedCells == true && current_filterList.Count < 10) {
            current_filterList = new List<SummonedPetFilterPopup.FilterEnum>() {
                SummonedPetFilterPopup.FilterEnum.fire,
                SummonedPetFilterPopup.FilterEnum.water,
                SummonedPetFilterPopup.FilterEnum.wind,
                SummonedPetFilterPopup.FilterEnum.thunder,
                SummonedPetFilterPopup.FilterEnum.nihility,
                SummonedPetFilterPopup.FilterEnum.god,
                SummonedPetFilterPopup.FilterEnum.nature,
                SummonedPetFilterPopup.FilterEnum.human,
                SummonedPetFilterPopup.FilterEnum.machine,
                SummonedPetFilterPopup.FilterEnum.unknown,
            };
            setupPetListWithSortFilter (current_filterList, current_sortList);
        }
        // Each appearance starts in Normal mode, whatever mode was left by OnSwitchModeClick.
        _currentDisplayMode = DisplayMode.Normal;
        foreach (FriendSelectionBase item in friendList)
        {
            item.SetDisplayMode(_currentDisplayMode);
        }
        return base.willAppear ();
    }

    public override void didAppear()
    {
        base.didAppear();
        // A pending restore action marked as a retry is ended here, once the page has appeared.
        if (MainGameController.RunningGame.RestorePageAction.Info != null && MainGameController.RunningGame.RestorePageAction.Info.ContainsKey("isRetry"))
        {
            MainGameController.RunningGame.RestorePageActionEnd();
        }
        // Resets the scroll bar on every appearance.
        mainScrollView.verticalScrollBar.value = 0f;
        TutorialCheck();
    }

    /// <summary>
    /// Points the tutorial finger at the grid's first child, so it needs at least one child in
    /// fdListTable. Three steps first show guide text and point only after it is dismissed.
    /// CompanionAnimationUnlocked points immediately.
    /// </summary>
    public void TutorialCheck()
    {
        TutorialStepID step = TutorialManager.CurrentTutorial.CurrentTutorialStep();
        PagesManager page = MainGameController.RunningGame.pageManager;
        switch (step)
        {
            case TutorialStepID.Stage1Battle1:
            case TutorialStepID.PreStageBattle1:
            case TutorialStepID.DifficultModeIntro:
                GuideDialog.ShowGuideText(Localization.Get("tutorial_15"), GuideDialogPosition.Center, () =>
                {
                    GuideDialog.DismissGuideText();
                    page.TutorialControl.ShowFingerOnTarget(fdListTable.GetChildList()[0].GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
                });
                break;
            case TutorialStepID.CompanionAnimationUnlocked:
                page.TutorialControl.ShowFingerOnTarget(fdListTable.GetChildList()[0].GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
                break;
        }
    }

    /// <summary>
    /// Hands the popup the current lists. When it closes, its result goes through
    /// setupPetListWithSortFilter, which applies and saves it.
    /// </summary>
    protected void OpenSortFilterPopup(PopupPageContainer popup) {
		SummonedPetFilterPopup filterPopup = popup as SummonedPetFilterPopup;
		filterPopup.importSortFilterData(current_filterList, current_sortList);
		filterPopup.OnSortingFilterColsed = setupPetListWithSortFilter;
    }

	/// <summary>
	/// Central refresh: updates the title, stores the lists, shows or hides each cell, names
	/// visible cells by sorted rank, toggles the empty label, saves the settings and repositions
	/// the grid. CreateCells, willAppear and the popup callback all route through here.
	/// </summary>
	protected void setupPetListWithSortFilter(List<SummonedPetFilterPopup.FilterEnum> filterList, List<SummonedPetFilterPopup.SortingEnum> sortList) {
		NavTitleBar navTitleBar = NavBar.Instance.navTitleBar;
		string title = SummonedPetFilterPopup.StringBySortingEnum(sortList[0]);
        // The title animation runs as a coroutine on the title bar object rather than on this
        // page.
        navTitleBar.StartCoroutine(navTitleBar.playSortFilter(title));
		current_filterList = filterList;
		current_sortList = sortList;

        var newFDlist = new List<FriendSelectionBase>();
        foreach (FriendSelectionBase item in friendList)
        {
            var tempPetData = item.teamateData.LeaderPetData;
            // A cell stays visible only if its leader pet has at least one property and one clan,
            // and both mapped filters are enabled. Example: property 2 and clan 3 map to water and
            // god, so unchecking either one hides the cell.
            if (tempPetData.PropertyList.Count > 0 && tempPetData.ClanList.Count > 0 && filterList.Contains(getFilterEnumByPeopertyID(tempPetData.PropertyList[0].ID)) && filterList.Contains(getFilterEnumByClanID(tempPetData.ClanList[0].ID)))
            {
                item.gameObject.SetActive(true);
                newFDlist.Add(item);
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }

        displayAmount = newFDlist.Count;

        // Sorting works on a copy, so friendList keeps its creation order. The sorted rank is
        // recorded only through the cell names below.
        List<FriendSelectionBase> orderFDlist = new List<FriendSelectionBase>(newFDlist);

        FriendComparer comparer = new FriendComparer(sortList);
        orderFDlist.Sort(comparer);
        for (int i = 0; i < orderFDlist.Count; i++)
        {
            FriendSelectionBase item = orderFDlist[i];
            item.name = "Friend_" + i;
        }

        if (orderFDlist.Count == 0)
        {
            if (lb_nofriend == null)
            {
                lb_nofriend = NGUITools.AddWidget<UILabel>(gameObject);
            }
            lb_nofriend.gameObject.SetActive(true);
            lb_nofriend.applyGradient = false;
            lb_nofriend.effectStyle = UILabel.Effect.Outline;
            lb_nofriend.width = 450;
            lb_nofriend.height = 80;
            lb_nofriend.trueTypeFont = AssetsManager.GetFontFromCache("MElleHK-Medium");
            lb_nofriend.fontSize = 30;
            lb_nofriend.text = Localization.Get("no_friend");
            lb_nofriend.alpha = 0.8f;
        }
        else if (orderFDlist.Count != 0 && lb_nofriend != null)
        {
            lb_nofriend.gameObject.SetActive(false);
        }

        // Both lists are stored as arrays of enum ints. Start reads back only "sort".
        JSONArray filteringJSON = new JSONArray();
        JSONArray sortingJSON = new JSONArray();
        foreach (SummonedPetFilterPopup.FilterEnum item in current_filterList)
        {
            filteringJSON.Add(new JSONData((int)item));
        }
        foreach (SummonedPetFilterPopup.SortingEnum item in current_sortList)
        {
            sortingJSON.Add(new JSONData((int)item));
        }


        JSONNode filterSortObj = JSONNode.Parse("{}");
        filterSortObj["filter"] = filteringJSON;
        filterSortObj["sort"] = sortingJSON;

        PlayerPrefs.SetString("FriendSort", filterSortObj.ToString());
        // PlayerPrefs.Save writes to disk right away, rather than waiting for the application to
        // quit.
        PlayerPrefs.Save();

        fdListTable.Reposition();
        mainScrollView.ResetPosition();
	}
    /// <summary>
    /// Orders by the chosen key, descending for stats, star, quality and create time. Ties break on
    /// property ID, then clan ID, then pet_id, except CreateTime, which breaks straight on pet_id.
    /// Every entry's SerialPetData needs non-empty PropertyList and ClanList. A sort type not
    /// listed yields an empty list.
    /// </summary>
    protected List<FriendSelectionBase> petOrderby(SummonedPetFilterPopup.SortingEnum sortType, List<FriendSelectionBase> FDlist)
    {
        List<FriendSelectionBase> newOrderFDList = new List<FriendSelectionBase>();
        switch (sortType)
        {
            case SummonedPetFilterPopup.SortingEnum.CreateTime:
                foreach (FriendSelectionBase item in FDlist.OrderByDescending(key => key.teamateData.LeaderPetData.SerialPetData.create_time).ThenBy(key => key.teamateData.LeaderPetData.SerialPetData.pet_id))
                {
                    newOrderFDList.Add(item);
                }
                break;
            case SummonedPetFilterPopup.SortingEnum.Property:
                foreach (FriendSelectionBase item in FDlist.OrderBy(key => key.teamateData.LeaderPetData.SerialPetData.PropertyList[0].ID).ThenBy(key => key.teamateData.LeaderPetData.SerialPetData.ClanList[0].ID).ThenBy(key=>key.teamateData.LeaderPetData.SerialPetData.pet_id))
                {
                    newOrderFDList.Add(item);
                }
                break;
            case SummonedPetFilterPopup.SortingEnum.HP:
                foreach (FriendSelectionBase item in FDlist.OrderByDescending(key => key.teamateData.LeaderPetData.FullHP).ThenBy(key => key.teamateData.LeaderPetData.SerialPetData.PropertyList[0].ID).ThenBy(key => key.teamateData.LeaderPetData.SerialPetData.ClanList[0].ID).ThenBy(key=>key.teamateData.LeaderPetData.SerialPetData.pet_id))
                {
                    newOrderFDList.Add(item);
                }
                break;
            case SummonedPetFilterPopup.SortingEnum.ATK:
                foreach (FriendSelectionBase item in FDlist.OrderByDescending(key => key.teamateData.LeaderPetData.Attack).ThenBy(key => key.teamateData.LeaderPetData.SerialPetData.PropertyList[0].ID).ThenBy(key => key.teamateData.LeaderPetData.SerialPetData.ClanList[0].ID).ThenBy(key=>key.teamateData.LeaderPetData.SerialPetData.pet_id))
                {
                    newOrderFDList.Add(item);
                }
                break;
            case SummonedPetFilterPopup.SortingEnum.RHP:
                foreach (FriendSelectionBase item in FDlist.OrderByDescending(key => key.teamateData.LeaderPetData.RecoveryHP).ThenBy(key => key.teamateData.LeaderPetData.SerialPetData.PropertyList[0].ID).ThenBy(key => key.teamateData.LeaderPetData.SerialPetData.ClanList[0].ID).ThenBy(key=>key.teamateData.LeaderPetData.SerialPetData.pet_id))
                {
                    newOrderFDList.Add(item);
                }
                break;
            case SummonedPetFilterPopup.SortingEnum.Star:
                foreach (FriendSelectionBase item in FDlist.OrderByDescending(key => key.teamateData.LeaderPetData.SerialPetData.starData.ID).ThenBy(key => key.teamateData.LeaderPetData.SerialPetData.PropertyList[0].ID).ThenBy(key => key.teamateData.LeaderPetData.SerialPetData.ClanList[0].ID).ThenBy(key=>key.teamateData.LeaderPetData.SerialPetData.pet_id))
                {
                    newOrderFDList.Add(item);
                }
                break;
            case SummonedPetFilterPopup.SortingEnum.Quality:
                foreach (FriendSelectionBase item in FDlist.OrderByDescending(key => key.teamateData.LeaderPetData.SerialPetData.QualityData.Id).ThenBy(key => key.teamateData.LeaderPetData.SerialPetData.PropertyList[0].ID).ThenBy(key => key.teamateData.LeaderPetData.SerialPetData.ClanList[0].ID).ThenBy(key=>key.teamateData.LeaderPetData.SerialPetData.pet_id))
                {
                    newOrderFDList.Add(item);
                }
                break;
        }
        // Regroups the result so Friend-type players come before all others.
        newOrderFDList.Sort(SortFriendList);

        return newOrderFDList;
    }

    /// <summary>
    /// Returns -1 when only a is a Friend-type player and 1 when only b is. It returns 0 when both
    /// or neither are, so other orderings are not expressed here.
    /// </summary>
    int SortFriendList(object a, object b)
    {
        TeamateData playerA = (a as FriendSelectionBase).teamateData;
        TeamateData playerB = (b as FriendSelectionBase).teamateData;

        if (playerA.playerType == PlayerData.PlayerDataType.Friend && playerB.playerType != PlayerData.PlayerDataType.Friend)
            return -1;

        if (playerA.playerType != PlayerData.PlayerDataType.Friend && playerB.playerType == PlayerData.PlayerDataType.Friend)
            return 1;

        if (playerB.playerType == PlayerData.PlayerDataType.Friend && playerA.playerType != PlayerData.PlayerDataType.Friend)
            return 1;

        if (playerB.playerType != PlayerData.PlayerDataType.Friend && playerA.playerType == PlayerData.PlayerDataType.Friend)
            return -1;

        return 0;
    }

    /// <summary>
    /// Reverse of getFilterEnumByPeopertyID for the five element filters: fire gives 1 and nihility
    /// gives 5. Clan filters and unknown give -1.
    /// </summary>
    public int getPropertyIDByFilterType(SummonedPetFilterPopup.FilterEnum type)
    {
        int returnint = -1;

        switch (type)
        {
            case SummonedPetFilterPopup.FilterEnum.fire:
                returnint = 1;
                break;
            case SummonedPetFilterPopup.FilterEnum.water:
                returnint = 2;
                break;
            case SummonedPetFilterPopup.FilterEnum.wind:
                returnint = 3;
                break;
            case SummonedPetFilterPopup.FilterEnum.thunder:
                returnint = 4;
                break;
            case SummonedPetFilterPopup.FilterEnum.nihility:
                returnint = 5;
                break;
            default:
                returnint = -1;
                break;
        }

        return returnint;
    }

    /// <summary>
    /// Maps property IDs 1 to 5 onto the element filters. Any other ID falls back to fire. For
    /// example, property 9 is shown or hidden together with fire.
    /// </summary>
    public SummonedPetFilterPopup.FilterEnum getFilterEnumByPeopertyID(int propertyID)
    {
        SummonedPetFilterPopup.FilterEnum returnint = SummonedPetFilterPopup.FilterEnum.fire;
        switch (propertyID)
        {
            case 1:
                returnint = SummonedPetFilterPopup.FilterEnum.fire;
                break;
            case 2:
                returnint = SummonedPetFilterPopup.FilterEnum.water;
                break;
            case 3:
                returnint = SummonedPetFilterPopup.FilterEnum.wind;
                break;
            case 4:
                returnint = SummonedPetFilterPopup.FilterEnum.thunder;
                break;
            case 5:
                returnint = SummonedPetFilterPopup.FilterEnum.nihility;
                break;
            default: break; ;
        }
        return returnint;
    }

    /// <summary>
    /// Clan IDs 1 to 4 map to human, nature, god and machine. Any other ID, for example 7, maps to
    /// unknown, so those pets are shown only while the unknown filter is enabled.
    /// </summary>
    public SummonedPetFilterPopup.FilterEnum getFilterEnumByClanID(int clanID)
    {
        SummonedPetFilterPopup.FilterEnum returnint = SummonedPetFilterPopup.FilterEnum.fire;
        switch (clanID)
        {
            case 1:
                returnint = SummonedPetFilterPopup.FilterEnum.human;
                break;
            case 2:
                returnint = SummonedPetFilterPopup.FilterEnum.nature;
                break;
            case 3:
                returnint = SummonedPetFilterPopup.FilterEnum.god;
                break;
            case 4:
                returnint = SummonedPetFilterPopup.FilterEnum.machine;
                break;
            default:
                returnint = SummonedPetFilterPopup.FilterEnum.unknown;
                break;
        }
        return returnint;
    }
    /// <summary>
    /// Returning to this page shows the container again and reapplies the title and nav-bar modes.
    /// </summary>
    public override void WillBeBack()
    {
        base.WillBeBack();
        Visible(true);
    }

	/// <summary>
	/// Leaving the page hides the container and moves the page back under the controller container.
	/// </summary>
	public override void didDisappear() {
        base.didDisappear();
        Visible (false);
	}

    /// <summary>
    /// Coroutine that builds the cells. A concurrent second call just waits for the first to
    /// finish. Friend helpers come first, then bot teams if BotManager exists. It yields one frame
    /// per cell to spread instantiation out, then applies the filter before marking the cells
    /// created.
    /// </summary>
    IEnumerator CreateCells()
    {
        if (isCreatingCells)
        {
            while (!isCreatedCells)
            {
                yield return null;
            }
            yield break;
        }
        isCreatingCells = true;
        WaitForEndOfFrame waitAFrame = new WaitForEndOfFrame();
        List<TeamateData> FDlist = new List<TeamateData>();
        foreach(TeamateData item in APIBattleFriends.Share.friendHelperList)
        {
            FDlist.Add(item);
        }

        if (BotManager.Instance != null)
        {
            foreach (BotTeamInfoData info in BotManager.Instance.BotTeamList)
            {
                // Bot team entries are TeamateData and share the friends' cell path. They are told
                // apart later only by type.
                FDlist.Add(info);
            }
        }

        foreach (TeamateData teammate in FDlist)
        {
            UnityEngine.GameObject friendCellObject = UnityEngine.Object.Instantiate(fdSelecionBasePerfab, Vector3.zero, Quaternion.identity);
            FriendSelectionBase fd = friendCellObject.GetComponent<FriendSelectionBase>();
            fd.init(fdSpriteAtlasPerfab, fdListTable.gameObject);
            fd.mainPage = this;
            // A bot teammate takes the JSON entry whose player_id equals its playerID; only the
            // first match is used, and friends are never matched.
            if (botList != null)
            {
                foreach (JSONNode item in botList)
                {
                    if (teammate is BotTeamInfoData && teammate.playerID == item["player_id"].AsInt)
                    {
                        teammate.teamSelectorData = (item as JSONClass);
                        break;
                    }
                }
            }
            // Runs after the bot match, so the cell is built from the teammate with its
            // teamSelectorData already attached.
            fd.importTeamateData(teammate);

            (friendCellObject.transform as RectTransform).localPosition = new Vector3(0f, 0f, 0f);
            (friendCellObject.transform as RectTransform).localScale = new Vector3(1f, 1f, 1f);
            friendList.Add(fd);

            yield return waitAFrame;
        }

        // Applying the filter and sort here, before setting isCreatedCells, means a waiting caller
        // never sees an unsorted list.
        setupPetListWithSortFilter(current_filterList, current_sortList);
        isCreatedCells = true;
    }

    /// <summary>
    /// Page manager loading step. It ensures the cells exist, then sets up the sort/filter title
    /// bar with the current primary sort's title.
    /// </summary>
    protected override IEnumerator loading()
    {
        if (!isCreatedCells)
        {
            yield return StartCoroutine(CreateCells());
        }

        #region sortfilter
        NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, SummonedPetFilterPopup.StringBySortingEnum(current_sortList[0]), true);
        startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;
        yield return null;
        #endregion
    }

    /// <summary>
    /// A null sender clears the selected teammate. Either way the team arrangement page opens in
    /// teammate-battle mode.
    /// </summary>
    public void teamateSelected(FriendSelectionBase sender)
    {
        if (sender != null)
        {
            Utility.Trace("Friend selected - [" + sender.teamateData.PlayerName + "] pet: " + sender.teamateData.LeaderPetData.pet_id);
            MainGameController.RunningGame.playerInfo.selectedTeamateData = sender.teamateData;
        }

        else
        {
            MainGameController.RunningGame.playerInfo.selectedTeamateData = null;
        }

        TeamArrangementPage.PushPage(TeamArrangementPage.TeamPageMode.BattleWithTeamate, true);
    }

    /// <summary>
    /// Toggles between Normal and Skills and applies the new mode to every cell in friendList,
    /// including ones hidden by the filter.
    /// </summary>
    public void OnSwitchModeClick()
    {
        if (_currentDisplayMode == DisplayMode.Normal)
            _currentDisplayMode = DisplayMode.Skills;
        else
            _currentDisplayMode = DisplayMode.Normal;

        foreach (FriendSelectionBase item in friendList)
        {
            item.SetDisplayMode(_currentDisplayMode);
        }
    }
}
