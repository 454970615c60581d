/*
 * Drives a pet list page that runs in several modes: summoned or unsummoned backpacks, god lists,
 * single pick, and team or PVP tower pool selection. Each setup method picks a mode through the
 * Mode property, which also sets the title and selector widgets, then builds a pet dictionary from
 * player data and passes it to importCharacterData. setupElenemts trims a pet dictionary through
 * the shared filter and sort, keeps icons whose data is unchanged, spawns the rest through
 * AssetsManager and pads the grid with blank icons. scrollingUpdate_PetCell configures each
 * spawned icon for the current mode and records it in dict_tableIcons. Lifecycle overrides load
 * and unload the background, lock the top page while loading, set up the title bar, and replay
 * restore actions and tutorial steps against the icons in dict_tableIcons.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using GameEngine_Battle;
using GameEngine_Pet;

public partial class CharacterBackpackPage : SharedPreloadPageLayer {
    /// <summary>
    /// Hides the base Mode member. Setting it stores the mode, picks a localized title and, only
    /// for the two selection modes, points selectionBaseSprite and selectedGrid at that mode's own
    /// widgets. Any mode not named in the switch keeps the previous title.
    /// </summary>
    public new CharacterBackpackMode Mode
    {
        get
        {
            return mode;
        }
        set
        {
            mode = value;
            // BattleTeamSelection and PVPTowerPetPoolSelection are the only cases that assign
            // selectionBaseSprite and selectedGrid. Every other mode keeps whatever an earlier
            // assignment left there.
            switch (mode)
            {
                case CharacterBackpackMode.PetBackpack_summoned:
                    title = Localization.Get("summonedPet");
                    break;
                case CharacterBackpackMode.PetBackpack_nonSummoned:
                    title = Localization.Get("nonSummonedPet");
                    break;
                case CharacterBackpackMode.PVPTowerPetPoolSelection:
                    title = Localization.Get("selectPet");
                    selectionBaseSprite = pvpTowerPetPoolSelectionBaseSprite;
                    selectedGrid = pvpTowerPetPoolSelectedGrid;
                    break;
                case CharacterBackpackMode.BattleTeamSelection:
                    title = Localization.Get("selectPet");
                    selectionBaseSprite = petSelectionBaseSprite;
                    selectedGrid = petSelectedGrid;
                    break;
                case CharacterBackpackMode.GodOneShootSelection:
                    title = Localization.Get("selectPetGod");
                    break;
                case CharacterBackpackMode.AllGodBackpack:
                    title = Localization.Get("petGod");
                    break;
                case CharacterBackpackMode.PetSelectOne:
                    title = Localization.Get("selectPet");
                    break;
            }
            // Each selector sprite is shown only in its own mode, so switching from team selection
            // to the tower pool hides one sprite and shows the other. The null checks let the
            // setter run before the widgets are wired.
            if (petSelectionBaseSprite != null)
                petSelectionBaseSprite.gameObject.SetActive(mode == CharacterBackpackMode.BattleTeamSelection);
            if (pvpTowerPetPoolSelectionBaseSprite != null)
                pvpTowerPetPoolSelectionBaseSprite.gameObject.SetActive(mode == CharacterBackpackMode.PVPTowerPetPoolSelection);
        }
    }
    /// <summary>
    /// Starts at -1 until setupTeamMode stores a real team id. SetupPVPTowerPetPoolMode sets it to
    /// 0.
    /// </summary>
    protected int teamID = -1;
	
	//! list for displaying pet in battle team
    protected List<PetIconController_v2> selectedPetList = new List<PetIconController_v2>();

    /// <summary>
    /// Holds these ten filters from the start. The list goes unchanged into
    /// SummonedPetFilterPopup.SortByFilterAndSorting every time setupElenemts rebuilds the grid.
    /// </summary>
    protected List<SummonedPetFilterPopup.FilterEnum> current_filterList = new List<SummonedPetFilterPopup.FilterEnum>() {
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
    
    /// <summary>
    /// Starts empty. WillBeBack reads index 0, so something must add a sorting entry before that
    /// method runs.
    /// </summary>
    protected List<SummonedPetFilterPopup.SortingEnum> current_sortList = new List<SummonedPetFilterPopup.SortingEnum>() {
    };


    /// <summary>
    /// Records the SerialId of each pet that was in the team or pool when setupTeamMode or
    /// SetupPVPTowerPetPoolMode was called.
    /// </summary>
    public List<string> initialPets = new List<string>();

    /// <summary>
    /// For restore inner data when switched among different taps.
    /// </summary>
    protected List<PetSerializedData_v2> currentTeamData = new List<PetSerializedData_v2>();
    public List<string> exceptPets = new List<string>();
    protected Dictionary<string, CharacterBaseInfo_v2> dict_originData = new Dictionary<string, CharacterBaseInfo_v2>();
    /// <summary>
    /// Used by setupElenemts as the set of pets shown before the rebuild. Each key in it is checked
    /// for an icon to keep or destroy.
    /// </summary>
    protected Dictionary<string, CharacterBaseInfo_v2> dict_displayedData = new Dictionary<string, CharacterBaseInfo_v2>();
    /// <summary>
    /// Maps pet_id to the live icon for that pet. scrollingUpdate_PetCell writes an entry for each
    /// configured icon. FindPetWithId, findNewestPet and the restore callbacks read it.
    /// </summary>
    public Dictionary<string, PetIconController_v2> dict_tableIcons = new Dictionary<string, PetIconController_v2>();
    protected Dictionary<string, long> dictUpdateTime = new Dictionary<string, long>();
    /// <summary>
    /// Passed as-is into the filter-and-sort call in setupElenemts, keyed by effect list name.
    /// </summary>
    public Dictionary<string, List<string>> specialEffectList = new Dictionary<string, List<string>>() {
        {"BuffList", new List<string>(){"1001"}},
        {"BonusList", new List<string>(){"1001", "1002"}}
    };
    public CharacterBackpackPage() {
        
    }
    public override void pageSignature() {
        signature = PageSignature.CharacterBackpackPage;
    }
    /// <summary>
    /// God assets are unloaded only when the page is destroyed while in AllGodBackpack mode. Other
    /// modes leave them loaded.
    /// </summary>
    void OnDestroy() {
        if (mode == CharacterBackpackMode.AllGodBackpack)
            AssetsManager.UnloadGods();
    }
    public override void Start() {
        
        base.Start();
        // The freeze layer is switched on after the base Start runs. Nothing in this part switches
        // it back off.
        if (pageManager != null) {
            pageManager.freezeLayer.SetActive(true);
        }
    }
    /// <summary>
    /// Chooses the nav bar mode used when the page starts. The bottom bar is hidden when a coop
    /// waiting room is anywhere in the nav stack; otherwise only chat is hidden. With no
    /// pageManager, hadCoopRoom and startupUIMode keep their previous values.
    /// </summary>
    public void UpdateStartupUIMode() {
        if (pageManager != null)
        {
            hadCoopRoom = false;
            foreach (var page in pageManager.navPagesList)
            {
                // An exact type comparison, so a subclass of CoopRoomWaitingNavPage in the stack
                // does not count as a coop room.
                if (page.GetType() == typeof(CoopRoomWaitingNavPage))
                {
                    hadCoopRoom = true;
                    break;
                }
            }
            if (hadCoopRoom)
                startupUIMode = NavBar.NavBarMode._1HiddenBottomBar;
            else
                startupUIMode = NavBar.NavBarMode._9HiddenChatOnly;
        }
    }

    /// <summary>
    /// Replays a saved navigation that ended on a pet detail or quality-up page by reopening the
    /// detail page for the saved pet_id on top of this page. A restore action with no Info, or with
    /// Info lacking pet_id, is ended at once. A pet id that is not in dict_AllPetBaseInfo opens
    /// nothing.
    /// </summary>
    public override void restorePageActionImplementation()
    {
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PetDetail_nonSummoned
            || MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PetDetail_Summoned
            || MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp
            || MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp_RedirectPopup)
        {
            if (MainGameController.RunningGame.RestorePageAction.Info != null)
            {
                if (MainGameController.RunningGame.RestorePageAction.Info.ContainsKey("pet_id"))
                {
                    // Unsummoned pets are opened from their base info. The close callback always
                    // refreshes the pet's icon, whatever hadUpdate says.
                    if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PetDetail_nonSummoned)
                    {
                        var petId = MainGameController.RunningGame.RestorePageAction.Info["pet_id"] as string;
                        if (ServerSettingManager.Instance.dict_AllPetBaseInfo.ContainsKey(petId))
                        {
                            var petData = ServerSettingManager.Instance.dict_AllPetBaseInfo[petId];
                            // The detail page is pushed before importData is called, so the data
                            // goes into a page that is already on the nav stack.
                            var petDetailPage = MainSceneController.Instance.GetPetDetail().GetComponent<PetDetailPage_v2>();
                            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(petDetailPage, transform, true);
                            petDetailPage.importData(petData);
                            petDetailPage.onPetDetailClose = (_petData, hadUpdate) =>
                            {
                                // The lookup uses the pet_id captured when the restore ran. A pet
                                // whose icon is not in dict_tableIcons is not refreshed.
                                if (dict_tableIcons.ContainsKey(petData.pet_id))
                                {
                                    dict_tableIcons[petData.pet_id].setupIcon(petData, dict_tableIcons[petData.pet_id].DisplayMode);
                                }
                            };
                        }
                    }
                    else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PetDetail_Summoned
                            || MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp
                            || MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp_RedirectPopup)
                    {
                        var petId = MainGameController.RunningGame.RestorePageAction.Info["pet_id"] as string;
                        if (ServerSettingManager.Instance.dict_AllPetBaseInfo.ContainsKey(petId))
                        {
                            var petData = ServerSettingManager.Instance.dict_AllPetBaseInfo[petId].SerialPetData;
                            if (petData != null)
                            {
                                var petDetailPage = MainSceneController.Instance.GetPetDetail().GetComponent<PetDetailPage_v2>();
                                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(petDetailPage, transform, true);
                                petDetailPage.importData(petData);
                                petDetailPage.onPetDetailClose = (_petData, hadUpdate) =>
                                {
                                    // Here the icon refresh and CheckPrompt run only when the
                                    // detail page reports a change.
                                    if (hadUpdate)
                                    {
                                        if (dict_tableIcons.ContainsKey(petData.pet_id))
                                        {
                                            dict_tableIcons[petData.pet_id].setupIcon(petData, dict_tableIcons[petData.pet_id].DisplayMode);
                                        }
                                        CheckPrompt();
                                    }
                                };
                            }
                        }
                    }
                }
                else
                {
                    MainGameController.RunningGame.RestorePageActionEnd();
                }
            }
            else
            {
                MainGameController.RunningGame.RestorePageActionEnd();
            }
        }
    }
    /// <summary>
    /// The left button is hidden in every mode. The sort button is hidden only in the unsummoned
    /// backpack and the two god modes, and shown in every other mode.
    /// </summary>
    public override void TitleBarBeforeIn() {
        base.TitleBarBeforeIn();

        NavTitleBar navTitleBar = NavBar.Instance.navTitleBar;

        if (mode == CharacterBackpackMode.PetBackpack_nonSummoned || mode == CharacterBackpackMode.AllGodBackpack || mode == CharacterBackpackMode.GodOneShootSelection) {
            navTitleBar.leftBtn.button.gameObject.SetActive(false);
            navTitleBar.sortBtn.button.gameObject.SetActive(false);
        } else {
            navTitleBar.leftBtn.button.gameObject.SetActive(false);
            navTitleBar.sortBtn.button.gameObject.SetActive(true);
        }

        
    }
    /// <summary>
    /// Fills the scroll pool before any cells are drawn. Each pooled cell is refreshed through
    /// scrollingUpdate_PetCell.
    /// </summary>
    protected override IEnumerator loading() {
        yield return StartCoroutine(_petScrollModule.initPool(petCellDisplatLimit, scrollingUpdate_PetCell, 5, 2));
    }
    /// <summary>
    /// Rebuilds the grid from tempDict. The method trims tempDict to the entries allowed on screen,
    /// keeps icons whose serial data is unchanged, destroys stale ones, spawns icons for the rest
    /// and pads the grid with blank icons. It changes the caller's dictionary in place, so after it
    /// runs the dictionary holds only pets that needed a new icon.
    /// </summary>
    protected IEnumerator setupElenemts(Dictionary<string, CharacterBaseInfo_v2> tempDict) {
        Utility.showLoadingIndicator();

        Utility.Trace("================== before =================");
        Utility.Trace("dict_data count: " + tempDict.Count);
        Utility.Trace("dict_display count: " + dict_displayedData.Count);
        Utility.Trace("current page type: " + mode.ToString());

        int maxAmount, displayAmount;
        // In the selection modes, the number of entries is the free team slots. For example,
        // petSlotAmount 5 with 2 pets already selected gives maxAmount and displayAmount 3. Other
        // modes use a fixed limit of 4 for the sort and 3 for display.
        if (mode == CharacterBackpackMode.BattleTeamSelection || mode == CharacterBackpackMode.PVPTowerPetPoolSelection) {
            var _selectedPetsCount = GetComponent<SelectTeamGrid>().SelectedPetsCount;
            var petSlotAmount = GetComponent<SelectTeamGrid>().petSlotAmount;
            maxAmount = petSlotAmount - _selectedPetsCount;
            displayAmount = petSlotAmount - _selectedPetsCount;
        } else {
            maxAmount = 4;
            displayAmount = 3;
        }
		
        var sortedDict = SummonedPetFilterPopup.SortByFilterAndSorting(mode, tempDict, current_filterList, current_sortList, specialEffectList, maxAmount);
        // Takes at most displayAmount entries. With 7 sorted pets and displayAmount 3, it takes
        // the first three. With 2 sorted pets it takes both, because GetRange would throw if asked
        // for more than the list holds.
        var displayedDict = sortedDict.GetRange(0, sortedDict.Count >= displayAmount ? displayAmount : sortedDict.Count);
        tempDict.Clear();
        foreach (var data in displayedDict) {
            tempDict.Add(data.Key, data.Value);
        }

        // Compares the earlier display with the new one. A pet shown before, and still wanted with
        // equal serial data, is dropped from tempDict so its icon is reused rather than rebuilt. A
        // pet whose data changed, or that is no longer wanted, loses its icon here.
        foreach (var data in dict_displayedData) {
            if (tempDict.ContainsKey(data.Key) && dict_tableIcons.ContainsKey(data.Key)) {
                if (tempDict[data.Key].SerialPetData.Equals(dict_tableIcons[data.Key].PetData.SerialPetData)) {
                    tempDict.Remove(data.Key);
                } else {
                    Destroy(dict_tableIcons[data.Key].gameObject);
                    dict_tableIcons.Remove(data.Key);
                }
            } else if (dict_tableIcons.ContainsKey(data.Key)) {
                Destroy(dict_tableIcons[data.Key].gameObject);
                dict_tableIcons.Remove(data.Key);
            }
        }

        Utility.Trace("================== after =================");
        Utility.Trace("dict_data count: " + tempDict.Count);
        Utility.Trace("tablepanel count: " + petTable.transform.GetChildCount());
        Utility.Trace("current page type: " + mode.ToString());

        // Works out how many blank placeholders to add. In the selection modes it is displayAmount
        // minus the new icons; for example, 3 minus 1 new icon gives 2 blanks. Other modes
        // subtract the table's current child count instead.
        int teamTermCount = 0;
        if (mode == CharacterBackpackMode.BattleTeamSelection || mode == CharacterBackpackMode.PVPTowerPetPoolSelection) {
            teamTermCount = displayAmount - tempDict.Count;
        } else {
            teamTermCount = displayAmount - petTable.transform.GetChildCount();
        }

        // Kept icons are set aside and the map is cleared, so that during spawning dict_tableIcons
        // fills only with icons that scrollingUpdate_PetCell configures.
        Dictionary<string, PetIconController_v2> tempDictTableIcons = new Dictionary<string, PetIconController_v2>(dict_tableIcons);
        dict_tableIcons.Clear();

        int index = 0;

        if (petTable != null) {
            
            // iconIdList and dataList stay parallel: position k in each describes the same icon to
            // spawn. index counts every entry looked at, including unsummoned pets that are
            // skipped.
            List<int> iconIdList = new List<int>();
            List<CharacterBaseInfo_v2> dataList = new List<CharacterBaseInfo_v2>();
            foreach (var data in tempDict) {
                if (data.Value.SerialPetData != null) {
                    // A starData ID of -1 marks an unsummoned pet; it only gets an icon once its
                    // star soul reaches the spirit needed for its rarity, but index still moves
                    // forward so the other positions stay in place. The icon keeps the pet's data:
                    // the cell shows it as one to summon and a tap summons it.
                    if (data.Value.SerialPetData.starData.ID == -1) {
                        if (data.Value.starSoul >= ServerSettingManager.Instance.dict_AllPetRaritySettings[data.Value.rarity][-1].PetSpiritNeeded) {
                            iconIdList.Add(index);
                            dataList.Add(data.Value);
                        }
                        ++index;
                    } else {
                        iconIdList.Add(index);
                        dataList.Add(data.Value);
                        ++index;
                    }
                } else if (data.Value.PetData != null) {
                    iconIdList.Add(index);
                    dataList.Add(data.Value);
                    ++index;
                } else {
                    // An entry with neither data gets a fresh CharacterBaseInfo_v2 built from only
                    // its PetID in PetNonSummon mode.
                    iconIdList.Add(index);
                    dataList.Add(new CharacterBaseInfo_v2(data.Value.PetID, PetIconController_v2.Mode.PetNonSummon));
                    ++index;
                }
            }
            // Waits until AssetsManager has spawned every requested PetIcon2 under petTable. Each
            // new icon is named by dataList's PetID and passed to scrollingUpdate_PetCell, which
            // registers it in dict_tableIcons.
            yield return StartCoroutine(
               AssetsManager.DistributeAddAssets<PetIcon2>(petTable.gameObject, iconIdList, (_idList,_index) => {
                    return dataList[_index].PetID;
                }, 
                scrollingUpdate_PetCell,
                true)
            );
            // Blank icons go in after the real icons, so they take the last grid positions.
            for (int i = 0; i < teamTermCount; ++i) {
                NGUITools.AddChild(petTable.gameObject, AssetsManager.GetNGUI("BlankPetIcon2"));
            }
        }
        // The icons set aside earlier go back into the map only after the new ones exist.
        foreach (KeyValuePair<string, PetIconController_v2> temp in tempDictTableIcons) {
            dict_tableIcons[temp.Key] = temp.Value;
        }
        tempDictTableIcons.Clear();

        // The sorting refresh and the table resize run only after all icons exist and the kept
        // icons are back in dict_tableIcons.
        SortingUpdate();
        resizeTableAndSelector(null);
        
        yield break;
    }
    /// <summary>
    /// Restores what didDisappear released: the background texture is loaded again, and the title
    /// bar is rebuilt with the sort-filter button labeled by the first sorting entry.
    /// </summary>
    public override void WillBeBack() {
        base.WillBeBack();
        if (bgLoader != null)
            bgLoader.LoadTex();

        string sortTitle = SummonedPetFilterPopup.StringBySortingEnum(current_sortList[0]);
        NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, sortTitle, false);
        NavBar.Instance.sortFilterButton.openSortFilter = OpenSortFilterPopup;
    }
    /// <summary>
    /// Locks the top nav page for the whole load and unlocks it only once the pool and initial
    /// setup have finished. Steps run in order: clear the data, load the background and wait for
    /// it, fill the pool, then run initialSetup_v2.
    /// </summary>
    public override IEnumerator willAppear() {
        ((PreloadPageLayer)pageManager.navPagesList[pageManager.navPagesList.Count-1]).inLock();

        //UI Setup
        importCharacterData(new Dictionary<string, CharacterBaseInfo_v2>());
        
        // The background is keyed by the selected id. The coroutine polls once per frame and goes
        // no further until bgLoader.tex is set.
        loadBg(MainTempPropController.SelectedId.ToString());
        while (bgLoader.tex == null) {
            yield return null;
        }
        
        yield return StartCoroutine(this.loading());
        yield return StartCoroutine(initialSetup_v2());

        ((SharedPreloadPageLayer)pageManager.navPagesList[pageManager.navPagesList.Count - 1]).OutLock();

        Utility.showLoadingIndicator();
    }
    /// <summary>
    /// Outside a coop room, going back resets the startup nav mode to chat-only, then the tutorial
    /// state is checked again.
    /// </summary>
    public void BackFromPagesBackButton() {
        if (!hadCoopRoom)
            startupUIMode = NavBar.NavBarMode._9HiddenChatOnly;
        tutorialCheck();
    }
    /// <summary>
    /// The chat button is hidden every time the page finishes appearing.
    /// </summary>
    public override void didAppear() {
        base.didAppear();
        NavBar.Instance.navChatButton.Visible(false);
    }
    /// <summary>
    /// Releases the background texture. The profile is reopened only when the page was used to
    /// select a leader and was left with the back button. The leader flag and profile reference are
    /// reset in every case.
    /// </summary>
    public override void didDisappear() {
        base.didDisappear();

        if (bgLoader != null)
            bgLoader.Unload();
        
        if (isSelectLeader && isPressBack) {
            MainSceneController.Instance.ShowProfile();
        }
        isSelectLeader = false;
        profile = null;

    }
    /// <summary>
    /// Looks at the current tutorial step and, for the steps it knows, points a forced finger at
    /// the widget the player must tap. isTutorial is reset first and becomes true only when a
    /// finger is shown for a god banner or the newest pet. Steps not listed do nothing.
    /// </summary>
    protected void tutorialCheck() {

        isTutorial = false;
        TutorialStepID tutorialStepID = TutorialManager.CurrentTutorial.CurrentTutorialStep();
        PagesManager _tagetPageManager = MainGameController.RunningGame.pageManager;
        PetIconController_v2 newestPet = null;
        PetIconController_v2 _targetPetIcon = null;
        switch (tutorialStepID) {
            case TutorialStepID.GodPetSummon:
            case TutorialStepID.GodPetAddTeam:
                if (_latestGodPetBanner != null) {
                    // destoryUnload is turned off only while the finger targets the banner, then
                    // turned back on.
                    _latestGodPetBanner.godLoader.destoryUnload = false;
                    _tagetPageManager.TutorialControl.ShowFingerOnTarget(_latestGodPetBanner.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, null);
                    _latestGodPetBanner.godLoader.destoryUnload = true;
                    isTutorial = true;
                }
                break;
            case TutorialStepID.SetRepresent:
                newestPet = findNewestPet();
                if (newestPet != null) {
                    isLeaderTut = true;
                    // The newest pet is looked up again inside the callback, because the icons may
                    // have changed between showing the finger and the tap. After the server
                    // confirms the step, the page goes back through the back button.
                    _tagetPageManager.TutorialControl.ShowFingerOnTarget(newestPet.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate {
                        Utility.showLoadingIndicator(false, 0.5f);
                        newestPet = findNewestPet();
                        TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.SetRepresent, true.ToString(), (success) => {
                            Utility.hideHalfLoadingIndicator();
                            MainGameController.RunningGame.pageManager.OnBackButtonTapped();
                            isLeaderTut = false;
                        });
                    });
                    isTutorial = true;
                }
                break;
            case TutorialStepID.PetStarUp:
                // The star-up step targets the third cell (index 2), and only when the grid has at
                // least three cells.
                if (petTable.GetComponent<UIBetterGrid>().AllCells.Count >= 3) {
                    _tagetPageManager.TutorialControl.ShowFingerOnTarget(petTable.GetComponent<UIBetterGrid>().AllCells[2].GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate {
                    });
                }
                break;
            case TutorialStepID.BackMainPage:
                // A clone of the main button is placed over the bottom bar's main icon for the
                // finger to target. The tap callback destroys it.
                var prefabTarget = MainSceneController.Instance.CloneForClone(MainSceneController.Instance.MainBtn.gameObject, NavBar.Instance.navBottomBar.iconMain.gameObject);
                _tagetPageManager.TutorialControl.ShowFingerOnTarget(prefabTarget.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate {
                    UnityEngine.Object.Destroy(prefabTarget);
                });
                break;
            case TutorialStepID.TeamEdit:
                // The team edit step chains two guide texts and three fingers: the pet with this
                // fixed id, then the newest pet, then a clone of the main button. The step moves
                // to PreStageBattle1 only on the last tap.
                PetIconController_v2 target = FindPetWithId("1016");
                if (target != null) {
                    GuideDialog.ShowGuideText(Localization.Get("tutorial_7"), GuideDialogPosition.Bottom, () => {
                        GuideDialog.DismissGuideText();
                        _tagetPageManager.TutorialControl.ShowFingerOnTarget(target.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate {
                            PetIconController_v2 target2 = findNewestPet();
                            MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(target2.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate {
                                GuideDialog.ShowGuideText(Localization.Get("tutorial_8"), GuideDialogPosition.Bottom, () => {
                                    var spawn = MainSceneController.Instance.CloneForClone(MainSceneController.Instance.MainBtn.gameObject, NavBar.Instance.navBottomBar.iconMain.gameObject);
                                    MainGameController.RunningGame.pageManager.TutorialControl.ShowFingerOnTarget(spawn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, delegate {
                                        TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.PreStageBattle1);
                                    });
                                });
                            });
                        });
                    });
                } else {
                    // With no such pet, the step moves to PreStageBattle1 as soon as the guide
                    // text closes, before the finger on the cloned main button is shown.
                    GuideDialog.ShowGuideText(Localization.Get("tutorial_8"), GuideDialogPosition.Bottom, () => {
                        var spawn = MainSceneController.Instance.CloneForClone(MainSceneController.Instance.MainBtn.gameObject, NavBar.Instance.navBottomBar.iconMain.gameObject);
                        TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.PreStageBattle1);
                        _tagetPageManager.TutorialControl.ShowFingerOnTarget(spawn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly);
                    });
                }
                break;
        }
    }

    /// <summary>
    /// Returns the registered icon for petId, or null when no icon is registered under that id.
    /// </summary>
    public PetIconController_v2 FindPetWithId(string petId)
    {
        if (dict_tableIcons.ContainsKey(petId))
            return dict_tableIcons[petId];

        return null;
    }

    /// <summary>
    /// Finds the icon whose pet has the latest create_time. The comparison is strict, so among
    /// equal times the first one enumerated is kept.
    /// </summary>
    private PetIconController_v2 findNewestPet() {
        DateTime _time = DateTime.MinValue;
        string petKey = string.Empty;
        foreach (var ele in dict_tableIcons) {
            if (ele.Value.PetData.create_time.CompareTo(_time) > 0) {
                _time = ele.Value.PetData.create_time;
                petKey = ele.Key;
            }
        }

        if (dict_tableIcons.ContainsKey(petKey)) {
            return dict_tableIcons[petKey];
        }
        return null;
    }

    /// <summary>
    /// Configures one spawned or recycled cell from its CharacterBaseInfo_v2: icon mode, click or
    /// select handler, size, team preselection and subspace bonus arrows. It then registers the
    /// cell in dict_tableIcons under the pet's id, replacing any earlier entry for that id.
    /// </summary>
    protected void scrollingUpdate_PetCell(GameObject go, object data) {
        var petData = (CharacterBaseInfo_v2)data;
        
        var component = go.GetComponent<PetIconController_v2>();
        
        if (petData.SerialPetData != null) {
            // Unsummoned Pet
            if (petData.SerialPetData.starData.ID == -1) {
                // An unsummoned pet shows as summonable once its starSoul reaches the spirit
                // needed for its rarity. With PetSpiritNeeded 50, starSoul 50 gives CanSummon and
                // 49 gives PetNonSummon.
                if (petData.starSoul >= ServerSettingManager.Instance.dict_AllPetRaritySettings[petData.rarity][-1].PetSpiritNeeded) {
                    component.setupIcon(petData, PetIconController_v2.Mode.CanSummon);
                } else {
                    component.setupIcon(petData, PetIconController_v2.Mode.PetNonSummon);
                }
            }
            // Summoned Pet
            else {
                component.isSelectMode = (mode == CharacterBackpackMode.BattleTeamSelection || mode == CharacterBackpackMode.PVPTowerPetPoolSelection);
                component.isSelectExploreTeam = isExploreTeam;
                PetIconController_v2.Mode iconMode = PetIconController_v2.Mode.Normal;
                // PVP tower display wins over death match: a cell in the tower pool mode or for a
                // tower team uses the tower icon mode even if isDeathMatchMode is set.
                if (this.mode == CharacterBackpackMode.PVPTowerPetPoolSelection || isPVPTowerTeam) {
                    iconMode = PetIconController_v2.Mode.PvpPowerPetPoolMode;
                } else if (isDeathMatchMode) {
                    iconMode = PetIconController_v2.Mode.DeathMatchMode;
                }

                component.setupIcon(petData, iconMode, isPVPTeam, true, isPVPTowerTeam);
                
                if (this.mode == CharacterBackpackMode.BattleTeamSelection || this.mode == CharacterBackpackMode.PVPTowerPetPoolSelection) {
                    component.longPressed = petIconLongPressed;
                }
            }
        }
        else {
            component.setupIcon(petData, PetIconController_v2.Mode.PetNonSummon);
        }


        // Backpack modes open details through _iconClicked and clear the select callback. Every
        // other mode selects through iconPetSelected and clears the click handler, so only one of
        // the two is ever set.
        if (mode == CharacterBackpackMode.PetBackpack_summoned || mode == CharacterBackpackMode.PetBackpack_nonSummoned) {
            component.selected = null;
            component._iconClicked = petClicked;
        } else {
            component.selected = iconPetSelected;
            component._iconClicked = null;
        }

        component.PetIconWidget.width = 100;
        component.PetIconWidget.height = 100;

        if (
            mode == CharacterBackpackMode.BattleTeamSelection || 
            mode == CharacterBackpackMode.PVPTowerPetPoolSelection
            ) {
           
            component.unlockSelectMode(true);

            if (selectedPetList == null)
                selectedPetList = new List<PetIconController_v2>();

            // If this pet is in the team data, the cell is marked selected when a selected icon
            // for it already exists. Otherwise iconPetSelected adds one, and the team grid is
            // repositioned on the next frame.
            if (currentTeamData != null) {
                foreach (var pet in currentTeamData) {
                    if (pet.pet_id.Equals(component.PetData.pet_id)) {
                        bool hadExist = false;
                        foreach (var selectedPet in selectedPetList) {
                            if (selectedPet.PetData.pet_id.Equals(component.PetData.pet_id)) {
                                hadExist = true;
                                if (!component.IsSelected)
                                    component.IsSelected = true;
                                break;
                            }
                        }

                        // Not exist, create extra icon
                        if (!hadExist) {
                            iconPetSelected(component, true, true);
                            StartCoroutine(repositionTeamImport());
                        }
                        break;
                    }
                }
            }
        }


        // Bonus arrows are set only when a battle is attached. A subspace boss checks both bonus
        // kinds, a subspace stage checks only the first, and other battles leave the arrows
        // unchanged.
        if(battleObject != null)
        {
            if (BattleManager.GetCurrentBattle().IsSubspaceBoss)
                component.SetArrowOn(SubspaceManager.IsPetHaveBonus(component.PetData.pet_id, 0), SubspaceManager.IsPetHaveBonus(component.PetData.pet_id, 1));
            else if (BattleManager.GetCurrentBattle().IsSubspaceStage)
                component.SetArrowOn(SubspaceManager.IsPetHaveBonus(component.PetData.pet_id, 0), false);
        }

        dict_tableIcons[component.PetData.pet_id] = component;
    }

    /// <summary>
    /// Waits one frame so icons added this frame are in the team grid before it is forced to
    /// reposition.
    /// </summary>
    protected IEnumerator repositionTeamImport() {
        yield return null;
        var grid = GetComponent<SelectTeamGrid>();
        grid.teamGrid.repositionNow = true;
        grid.teamGrid.Reposition();
    }

    /// <summary>
    /// Sizes the god scroll panel and moves the pet table to its fixed start position. The
    /// selection sprite is hidden first and shown again only in BattleTeamSelection.
    /// </summary>
    private void resizeTableAndSelector(RectOffset offsetZone) {

        float offsetDistance = 0f;
        float widthOfScrollView = 0f;
        float heightOfScrollView = 0f;
        float selfSelectionHeight = 0f;

        selectionBaseSprite.gameObject.SetActive(false);
        offsetDistance = ContentPanel.width;
        var tempPos = Vector3.zero;

        var tempPosTable = petTable.transform.localPosition;
        // Only the listed modes set a height. In any other mode heightOfScrollView stays 0, so the
        // god panel gets a zero height.
        switch (mode) {
            case CharacterBackpackMode.PetBackpack_summoned:
            case CharacterBackpackMode.PetBackpack_nonSummoned:
            case CharacterBackpackMode.GodOneShootSelection:
                
                heightOfScrollView = ContentPanel.height;
                break;
            case CharacterBackpackMode.BattleTeamSelection:
                selectionBaseSprite.gameObject.SetActive(true);
                heightOfScrollView = ContentPanel.height - selfSelectionHeight;
                heightOfScrollView = ContentPanel.height;
                break;
        }

        UIPanel _getGodPanel = godScrollView.GetComponent<UIPanel>();
        // Centers the panel on the content clip region. With a content height of 900 and a scroll
        // height of 900, the offset is 900/2 − 900/2 = 0, so y equals finalClipRegion.y. With a
        // scroll height of 0 the center moves up by 450.
        _getGodPanel.SetRect(0.0f, ContentPanel.finalClipRegion.y + (ContentPanel.height / 2.0f - heightOfScrollView / 2.0f), 640, heightOfScrollView);
        godScrollView.ResetPosition();
        petScrollView.ResetPosition();

        UIPanel _getTablePanel = petScrollView.GetComponent<UIPanel>();

        // The table is always placed at a fixed local position, whatever the mode.
        tempPosTable.y = 328;
        tempPosTable.x = -248;
        petTable.transform.localPosition = tempPosTable;

        Utility.Trace("[Scroll View Size: { W:" + _getGodPanel.width + " - H:" + _getGodPanel.height + "}");

    }

    /// <summary>
    /// Switches to god selection, softens the god panel's vertical clip edge, loads only the
    /// player's gods, then calls unlockAllIcon with false.
    /// </summary>
    public void setupGodOneShootMode() {
        Mode = CharacterBackpackMode.GodOneShootSelection;
        godScrollView.GetComponent<UIPanel>().clipSoftness = new Vector2(0, 75);
        setupPlayerGodList();
        unlockAllIcon(false);
    }
    /// <summary>
    /// Switches to the summoned or unsummoned backpack and loads the matching list. It clears the
    /// PVP team flag first so that icons are not set up in PVP form.
    /// </summary>
    public void setupPetListOutMode(bool isSummoned = true) {
        isPVPTeam = false;
        if (isSummoned) {
            Mode = CharacterBackpackMode.PetBackpack_summoned;
            setupPlayerPetList();
        } else {
            Mode = CharacterBackpackMode.PetBackpack_nonSummoned;
            setupNonSummonedPetList();
        }
        unlockAllIcon(false);
    }
    /// <summary>
    /// Prepares team selection. It stores the team flags, which scrollingUpdate_PetCell and
    /// setupPlayerPetList read later, destroys icons left from an earlier selection, and creates a
    /// selected icon for each pet already in the team. When currentTeamData is null, the stored
    /// team data and initialPets from the earlier call are kept.
    /// </summary>
    public void setupTeamMode(List<PetSerializedData_v2> currentTeamData, int teamID, bool isPVPTeam = false, bool isExploreTeam = false, bool isPVPTowerTeam = false, bool isDeathMatchMode = false) {
        this.teamID = teamID;
        this.isPVPTeam = isPVPTeam;
        this.isExploreTeam = isExploreTeam;
        this.isPVPTowerTeam = isPVPTowerTeam;
        this.isDeathMatchMode = isDeathMatchMode;
        Mode = CharacterBackpackMode.BattleTeamSelection;

        // Earlier selected icons must be destroyed before the list is cleared, or their
        // GameObjects would stay in the scene with nothing referencing them.
        foreach (var pet in selectedPetList) {
            Destroy(pet.gameObject);
        }
        
        selectedPetList.Clear();

        if (currentTeamData != null) {
            this.currentTeamData.Clear();

            initialPets.Clear();
            foreach (var pet in currentTeamData) {//clone data
                this.currentTeamData.Add(pet);
                initialPets.Add(pet.SerialId);
                addSelectedIcon(pet);
            }
        }

        setupPlayerPetList();
    }

    /// <summary>
    /// Same flow as setupTeamMode for the PVP tower pool, but every team flag is reset. That
    /// includes isPVPTowerTeam, so setupPlayerPetList reads the player's own pets, not the tower
    /// pool.
    /// </summary>
    public void SetupPVPTowerPetPoolMode(List<PetSerializedData_v2> currentTeamData) {
        teamID = 0;
        isPVPTeam = false;
        isExploreTeam = false;
        isPVPTowerTeam = false;
        isDeathMatchMode = false;
        Mode = CharacterBackpackMode.PVPTowerPetPoolSelection;

        foreach (var pet in selectedPetList) {
            Destroy(pet.gameObject);
        }
        
        selectedPetList.Clear();

        if (currentTeamData != null) {
            // 把 pvp tower pool 中的寵物資料全都複製到 currentTeamData 中
            this.currentTeamData.Clear();

            initialPets.Clear();

            foreach (var pet in currentTeamData) {
                this.currentTeamData.Add(pet);
                initialPets.Add(pet.SerialId);
                addSelectedIcon(pet);
            }
        }

        setupPlayerPetList();
    }

    /// <summary>
    /// A single pick uses PetSelectOne; otherwise the summoned backpack is shown. Either way
    /// unlockAllIcon is called with true.
    /// </summary>
    public void setupOnePetMode(bool onlyOne) {
        isPVPTeam = false;
        if (onlyOne) {
            Mode = CharacterBackpackMode.PetSelectOne;
        } else {
            Mode = CharacterBackpackMode.PetBackpack_summoned;
        }
        setupPlayerPetList();
        unlockAllIcon(true);
    }
    /// <summary>
    /// update data default
    /// </summary>
    /// <param name="updateDataOnly"></param>
    private void setupPlayerPetList(bool updateDataOnly = false) {
        PlayerData _playerInfo = MainGameController.RunningGame.playerInfo;
        Utility.Trace("[Player] PetList Count: " + _playerInfo.PetList.Count);
        Dictionary<string, CharacterBaseInfo_v2> pets = new Dictionary<string, CharacterBaseInfo_v2>();
        // A PVP tower team lists the tower's player pet pool instead of the player's own pets.
        if (isPVPTowerTeam) {
            foreach (var petData in PVPTowerManager.instance.playerPetPool) {
                pets[petData.Value.pet_id] = petData.Value;
            }
        } else {
            foreach (var each in _playerInfo.PetList) {
                // In the selection modes, pets whose starData ID is -1, which marks them as
                // unsummoned, are left out. Both loops write through the indexer, so a repeated
                // pet_id keeps the last entry.
                if (mode == CharacterBackpackMode.BattleTeamSelection || mode == CharacterBackpackMode.PetSelectOne || mode == CharacterBackpackMode.PVPTowerPetPoolSelection) {
                    if (each.Value.starData.ID == -1) {
                        continue;
                    }
                }
                pets[each.Value.pet_id] = each.Value;
            }
        }
		importCharacterData(pets, updateDataOnly);
    }

    private void setupPlayerGodList() {
        PlayerData _playerInfo = MainGameController.RunningGame.playerInfo;
        Dictionary<string, CharacterBaseInfo_v2> pets = new Dictionary<string, CharacterBaseInfo_v2>();
        // Only gods whose starData Id is not -1 are listed. Add is used here, so a repeated pet_id
        // would throw, unlike the indexer in setupPlayerPetList.
        foreach (var each in _playerInfo.GodPetList) {
            if (each.Value.starData.Id != -1) {
                pets.Add(each.Value.pet_id, each.Value);
            }
        }
        Utility.Trace("[Player] GodList Count: " + pets.Keys.Count);
		importCharacterData(pets, false);
    }
}
