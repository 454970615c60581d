/*
 * Builds and orders the pet lists shown by the backpack page and keeps track of the pets picked
 * for a team. setupNonSummonedPetList collects candidate base infos and passes them to
 * importCharacterData. importCharacterData stores them as dict_originData and refreshes the scroll
 * module. setupPetListWithSortFilter filters and sorts dict_originData by the user's choices,
 * feeds the scroll module, re-marks the cells of pets already in selectedPetList and saves the
 * choices to PlayerPrefs; OpenSortFilterPopup registers it as the popup's close callback.
 * addSelectedIcon and removeSelectedIcon keep selectedPetList, its icons and currentTeamData in
 * step, and characterDataDefaultSorting gives a default ordering for each mode.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameEngine_Battle;
using GameEngine_Pet;
using LitJson;
using SimpleJSON;

public partial class CharacterBackpackPage : SharedPreloadPageLayer {

	/// <summary>
	/// Gathers every non-enemy pet that either has no serialized data, or has a star ID of -1 with
	/// starSoul below the PetSpiritNeeded of its rarity's -1 settings entry. The other pets are
	/// only counted. Each pet raises exactly one of the four counters, so their sum equals
	/// totalCount in the trace below.
	/// </summary>
	private void setupNonSummonedPetList()
	{
		PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
		Dictionary<string, CharacterBaseInfo_v2> petList = new Dictionary<string, CharacterBaseInfo_v2>();
		int totalCount = ServerSettingManager.Instance.dict_AllPetBaseInfo.Keys.Count;

		int count_enemy = 0; 
		int count_noSpitirSummoned = 0; 
		int count_hasSpiritSummoned = 0;
		int count_others = 0;

		foreach(KeyValuePair<string, CharacterBaseInfo_v2> element in ServerSettingManager.Instance.dict_AllPetBaseInfo)
		{
			if (element.Value.is_enemy) {
				count_enemy++;
			} else {
				if (element.Value.SerialPetData == null) {
					count_noSpitirSummoned++;
					// Dictionary.Add throws on a repeated key, so pet_id must be unique among the
					// included pets.
					petList.Add(element.Value.pet_id,element.Value);
				} else {


					// The rarity lookup followed by the -1 lookup throws KeyNotFoundException if
					// either key is absent, so each serialized pet's rarity needs a -1 entry.
					if (element.Value.SerialPetData.starData.ID == -1 &&
						element.Value.SerialPetData.starSoul < ServerSettingManager.Instance.dict_AllPetRaritySettings[element.Value.SerialPetData.rarity][-1].PetSpiritNeeded) {
						count_hasSpiritSummoned++;
						petList.Add(element.Value.pet_id,element.Value);
					} else {
						count_others++;
						Utility.Trace(element.ToString());
					}
				}
			}
        }

		Utility.Trace("總Pet數:"+totalCount+"\n敵人數:"+count_enemy+"\n無碎片未召喚數:"+count_noSpitirSummoned +
			"\n有碎片未召喚數:" +count_hasSpiritSummoned + "\n可能已召+可召數:"+ count_others);

		Utility.Trace("[NonSummoned] PetList Count: " + petList.Keys.Count);
		// Passing updateDataOnly as false makes sure the icon table exists and rebuilds the
		// visible list from this set.
		importCharacterData(petList, false);
    }

    /// <summary>
    /// Replaces dict_originData, which setupPetListWithSortFilter reads for filtering. With
    /// updateDataOnly true, only the data is swapped and the visible list is left as it is.
    /// </summary>
    protected void importCharacterData(Dictionary<string, CharacterBaseInfo_v2> dict_characterInfo, bool updateDataOnly = false)
    {
        dict_originData = dict_characterInfo;
        if (!updateDataOnly)
        {
            if (dict_tableIcons == null)
            {
                dict_tableIcons = new Dictionary<string, PetIconController_v2>();
            }
			_petScrollModule.RefreshList();
        }
    }

    /// <summary>
    /// Adds petData to the selection strip and to currentTeamData, and returns true on success. It
    /// returns false without changing anything for null data, for modes other than battle team or
    /// PVP tower pool selection, for a PVP tower pet that PVPTowerManager rejects (this case plays
    /// the blocked sound), and when selectedPetList already holds the mode's limit.
    /// </summary>
    private bool addSelectedIcon(PetSerializedData_v2 petData, bool isFirstTeamsetting = false)
    {
        if (petData != null)
        {
            if (mode == CharacterBackpackMode.BattleTeamSelection || mode == CharacterBackpackMode.PVPTowerPetPoolSelection)
            {

                if (isPVPTowerTeam && !PVPTowerManager.instance.PetCanJoinTeam(petData.SerialId))
                {
                    SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                    return false;
                }

                // Only the two modes that pass the check above reach this point, so one of these
                // cases always sets the limit.
                int selectedPetLimit = 0;
                switch (mode)
                {
                    case CharacterBackpackMode.BattleTeamSelection:
                        selectedPetLimit = teamSelectedLimit;
                        break;
                    case CharacterBackpackMode.PVPTowerPetPoolSelection:
                        selectedPetLimit = pvpTowerPetPoolSelectedLimit;
                        break;
                }

                // Example: with teamSelectedLimit 5 and four icons selected, the fifth pet is
                // added and a sixth call returns false.
                if (selectedPetList.Count < selectedPetLimit)
                {
                    int petIndex = -1;
                    if (isFirstTeamsetting)
                    {
                        petIndex = currentTeamData.IndexOf(petData);
                    }

                    PetIconController_v2 petIconController = Instantiate(petIconControllerPerfab).GetComponent<PetIconController_v2>();
                    petIconController.name = "TeamSelectionPetIcon " + selectedPetList.Count;
                    petIconController.transform.parent = selectedGrid.transform;
                    // The icon starts far outside the grid until the grid repositions its children
                    // once repositionNow is set below.
                    petIconController.transform.localPosition = new Vector3(3000, 3000, 0);

                    switch (mode)
                    {
                        case CharacterBackpackMode.BattleTeamSelection:
                            petIconController.transform.localScale = Vector3.one;
                            break;
                        case CharacterBackpackMode.PVPTowerPetPoolSelection:
                            petIconController.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
                            break;
                    }

                    // The icon is drawn ten depth units above selectionBaseSprite so that it
                    // renders over the selection background.
                    petIconController.defaultDepth = selectionBaseSprite.depth + 10;
                    petIconController.setDepth(petIconController.defaultDepth);
                    petIconController.promptRoot.gameObject.SetActive(false);

                    // Set Team Show Form Icon Position
                    petIconController.PetIconWidget.width = 80;
                    petIconController.PetIconWidget.height = 80;

                    // Clicks on the selected icon are routed to petClicked.
                    petIconController._iconClicked = petClicked;
                    petIconController.setupIcon(petData, PetIconController_v2.Mode.Normal, isPVPTeam);
                    {
                        selectedPetList.Add(petIconController);
                        // Star sprites are hidden for pets whose star ID is negative.
                        if (petData.SerialPetData.starData.ID < 0)
                        {
                            foreach (UISprite starIcon in petIconController.starList)
                            {
                                starIcon.gameObject.SetActive(false);
                            }
                        }

                        // 隱藏上陣標籤和選擇框
                        if (petIconController.promptRoot != null)
                            petIconController.promptRoot.gameObject.SetActive(false);
                        if (petIconController._isInUseLabel != null)
                            petIconController._isInUseLabel.gameObject.SetActive(false);

                        // team setting change
                        if (!currentTeamData.Contains(petData))
                        {
                                // The Contains check above keeps currentTeamData free of
                                // duplicates when the pet is already listed there.
                                currentTeamData.Add(petData);
                        }

                        selectedGrid.repositionNow = true;

                        //if in subspace, turn on subspace arrow or karma arrow, only for battle team
                        if (battleObject != null)
                        {
                            // Subspace bosses check both bonus kinds, 0 and 1. Subspace stages
                            // check only kind 0 and force the second arrow off.
                            if (BattleManager.GetCurrentBattle().IsSubspaceBoss)
                            {
                                petIconController.SetArrowOn(SubspaceManager.IsPetHaveBonus(petIconController.PetData.pet_id, 0), SubspaceManager.IsPetHaveBonus(petIconController.PetData.pet_id, 1));
                            }
                            else if (BattleManager.GetCurrentBattle().IsSubspaceStage)
                            {
                                petIconController.SetArrowOn(SubspaceManager.IsPetHaveBonus(petIconController.PetData.pet_id, 0), false);
                            }
                        }
                    }
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Removes the selected icon whose SerialId matches petData and drops its data from
    /// currentTeamData and, in death match, from the team's PetList. Returns false for null data or
    /// when no icon matches. In other modes it does nothing and returns true.
    /// </summary>
    private bool removeSelectedIcon(PetSerializedData_v2 petData)
    {
        if (petData != null)
        {
            if (mode == CharacterBackpackMode.BattleTeamSelection || mode == CharacterBackpackMode.PVPTowerPetPoolSelection)
            {
                PetIconController_v2 removedPet = null;

                foreach (PetIconController_v2 teamSelectionController in selectedPetList)
                {
                    if (teamSelectionController.SerializedPetData != null
                        && teamSelectionController.SerializedPetData.SerialId.Equals(petData.SerialId))
                    {
                        Utility.Trace("Find icon [" + teamSelectionController.name + "] to remove");
                        removedPet = teamSelectionController;
                        break;
                    }
                }

                if (removedPet != null)
                {
                    Utility.Trace("Try To remove [" + removedPet.name + "], list count:" + selectedPetList.Count);
                    // Unity's Destroy takes effect at the end of the frame, so removedPet and its
                    // SerializedPetData can still be read by the removals below.
                    Destroy(removedPet.gameObject);

                    selectedPetList.Remove(removedPet);
                    // Removal uses the icon's own SerializedPetData rather than petData. The two
                    // share a SerialId, but List.Remove matches by the object's equality.
                    currentTeamData.Remove(removedPet.SerializedPetData);

					if (isDeathMatchMode) {
						// Death match also keeps the player's PetList for teamID in step.
						DeathMatchManager.instance.ownPlayer.teams[teamID].PetList.Remove(removedPet.SerializedPetData);
					}

                    Utility.Trace("Selected Grid - Reposition:" + selectedPetList.Count);
                    selectedGrid.repositionNow = true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Joins the dictionaries in list order. When a key appears more than once, the first
    /// occurrence is kept. Example: [{a:1},{a:2,b:3}] yields a:1 followed by b:3.
    /// </summary>
    public Dictionary<string, CharacterBaseInfo_v2> MergeChatDictionary(List<Dictionary<string, CharacterBaseInfo_v2>> petDictList)
    {
        Dictionary<string, CharacterBaseInfo_v2> dstDict = new Dictionary<string, CharacterBaseInfo_v2>();

        foreach (Dictionary<string, CharacterBaseInfo_v2> currentDict in petDictList)
        {
            foreach (KeyValuePair<string, CharacterBaseInfo_v2> element in currentDict)
            {
                if (!dstDict.ContainsKey(element.Key))
                {
                    dstDict.Add(element.Key, element.Value);
                }
            }
        }
        return dstDict;
    }

    /// <summary>
    /// Returns a new dictionary holding a mode-specific subset of dict_petInfo, rebuilt in display
    /// order. Modes not handled below yield an empty dictionary.
    /// </summary>
    protected Dictionary<string, CharacterBaseInfo_v2> characterDataDefaultSorting(Dictionary<string, CharacterBaseInfo_v2> dict_petInfo)
    {
        Dictionary<string, CharacterBaseInfo_v2> result = new Dictionary<string, CharacterBaseInfo_v2>();

        if (mode == CharacterBackpackMode.PetBackpack_summoned || mode == CharacterBackpackMode.PetSelectOne)
        {
            Dictionary<string, CharacterBaseInfo_v2> dict_godSelfPet_canComposite = new Dictionary<string, CharacterBaseInfo_v2>();
            Dictionary<string, CharacterBaseInfo_v2> dict_sacrifice_self_inUse = new Dictionary<string, CharacterBaseInfo_v2>();
            Dictionary<string, CharacterBaseInfo_v2> dict_in_use = new Dictionary<string, CharacterBaseInfo_v2>();
            Dictionary<string, CharacterBaseInfo_v2> dict_normal_pet = new Dictionary<string, CharacterBaseInfo_v2>();

            foreach (KeyValuePair<string, CharacterBaseInfo_v2> element in dict_petInfo)
            {
                // The groups are tested in this order and each pet lands in at most one. A pet
                // with star ID -1, starSoul below the threshold, that is neither the leader nor a
                // team pet fits no group and is left out. Every entry needs SerialPetData set.
                if (element.Value.SerialPetData.starData.ID == -1 && element.Value.starSoul >= ServerSettingManager.Instance.dict_AllPetRaritySettings[element.Value.rarity][-1].PetSpiritNeeded)
                {
                    dict_godSelfPet_canComposite[element.Key] = element.Value;
                }
                else if (element.Value.SerialPetData.SerialId == MainGameController.RunningGame.playerInfo.leaderPetSerial)
                {
                    dict_sacrifice_self_inUse[element.Key] = element.Value;
                }
                else if (element.Value.SerialPetData.IsTeamPet == true)
                {
                    dict_in_use[element.Key] = element.Value;
                }
                else if (element.Value.SerialPetData.starData.ID != -1)
                {
                    dict_normal_pet[element.Key] = element.Value;
                }
            }

            List<KeyValuePair<string, CharacterBaseInfo_v2>> inUseList = dict_in_use.ToList();
            // In-use pets are ordered by create_time, ascending.
            inUseList.Sort((KeyValuePair<string, CharacterBaseInfo_v2> x, KeyValuePair<string, CharacterBaseInfo_v2> y)
                => x.Value.SerialPetData.create_time.CompareTo(y.Value.SerialPetData.create_time));
            dict_in_use = inUseList.ToDictionary(data => data.Key, data => data.Value);

            List<KeyValuePair<string, CharacterBaseInfo_v2>> normalPetList = dict_normal_pet.ToList();
            // The create_time comparison is scaled by ten and the pet_id comparison is added, so
            // with CompareTo results of -1, 0 or 1 create_time decides and pet_id only breaks
            // ties. Example: an older x with a larger pet_id gives -10 + 1 = -9, so x still comes
            // first.
            normalPetList.Sort((KeyValuePair<string, CharacterBaseInfo_v2> x, KeyValuePair<string, CharacterBaseInfo_v2> y)
                => (x.Value.SerialPetData.create_time.CompareTo(y.Value.SerialPetData.create_time) * 10 + x.Value.pet_id.CompareTo(y.Value.pet_id)));
            dict_normal_pet = normalPetList.ToDictionary(data => data.Key, data => data.Value);

            // Group order in the merged result is: pets meeting the soul threshold, then the
            // leader, then team pets, then the remaining pets.
            List<Dictionary<string, CharacterBaseInfo_v2>> dictsToMerge = new List<Dictionary<string, CharacterBaseInfo_v2>>();
            dictsToMerge.Add(dict_godSelfPet_canComposite);
            dictsToMerge.Add(dict_sacrifice_self_inUse);
            dictsToMerge.Add(dict_in_use);
            dictsToMerge.Add(dict_normal_pet);

            result = MergeChatDictionary(dictsToMerge);
        }
        else if (mode == CharacterBackpackMode.PetBackpack_nonSummoned)
        {
            Dictionary<string, CharacterBaseInfo_v2> dict_nonSummonedWithDebris = new Dictionary<string, CharacterBaseInfo_v2>();

            foreach (KeyValuePair<string, CharacterBaseInfo_v2> element in dict_petInfo)
            {
                // Keeps only pets whose starSoul is still below their rarity's threshold.
                if (element.Value.starSoul < ServerSettingManager.Instance.dict_AllPetRaritySettings[element.Value.rarity][-1].PetSpiritNeeded)
                {
                    dict_nonSummonedWithDebris[element.Key] = element.Value;
                }
            }

            List<KeyValuePair<string, CharacterBaseInfo_v2>> temp = dict_nonSummonedWithDebris.ToList();
            // Sorted by starSoul descending, then by pet_id ascending. Example: souls of 30 and 10
            // put the 30 first whatever the ids are.
            temp.Sort((KeyValuePair<string, CharacterBaseInfo_v2> x, KeyValuePair<string, CharacterBaseInfo_v2> y)
                => (y.Value.starSoul.CompareTo(x.Value.starSoul) * 10 + x.Value.pet_id.CompareTo(y.Value.pet_id)));

            result = temp.ToDictionary(data => data.Key, data => data.Value);
        }
        else if (mode == CharacterBackpackMode.BattleTeamSelection || mode == CharacterBackpackMode.PVPTowerPetPoolSelection)
        {
            Dictionary<string, CharacterBaseInfo_v2> godpetID = new Dictionary<string, CharacterBaseInfo_v2>();
            foreach (KeyValuePair<string, CharacterBaseInfo_v2> element in dict_petInfo)
            {
                // Team selection lists only pets whose star ID is not -1, ordered like normal pets
                // above.
                if (element.Value.SerialPetData.starData.ID != -1)
                {
                    godpetID[element.Key] = element.Value;
                }
            }

            List<KeyValuePair<string, CharacterBaseInfo_v2>> temp = godpetID.ToList();
            temp.Sort((KeyValuePair<string, CharacterBaseInfo_v2> x, KeyValuePair<string, CharacterBaseInfo_v2> y)
                => ((x.Value.SerialPetData.create_time.CompareTo(y.Value.SerialPetData.create_time) * 10 + x.Value.pet_id.CompareTo(y.Value.pet_id))));

            result = temp.ToDictionary(data => data.Key, data => data.Value);
        }
        else if (mode == CharacterBackpackMode.AllGodBackpack)
        {
            // Every entry is read through SerialGodData here with no null check, so each entry in
            // this mode needs it set.
            List<KeyValuePair<string, CharacterBaseInfo_v2>> temp = dict_petInfo.ToList();
            // bool.CompareTo orders false before true, so gods whose star Id equals -1 come first
            // and the others follow. Within each group, pet_id runs descending.
            temp.Sort((KeyValuePair<string, CharacterBaseInfo_v2> x, KeyValuePair<string, CharacterBaseInfo_v2> y)
                => ((!x.Value.SerialGodData.starData.Id.Equals(-1)).CompareTo(!y.Value.SerialGodData.starData.Id.Equals(-1)) * 10 + y.Value.pet_id.CompareTo(x.Value.pet_id)));

            result = temp.ToDictionary(data => data.Key, data => data.Value);
        }
        else if (mode == CharacterBackpackMode.GodOneShootSelection)
        {
            Dictionary<string, CharacterBaseInfo_v2> dict_godpetID = new Dictionary<string, CharacterBaseInfo_v2>();

            foreach (KeyValuePair<string, CharacterBaseInfo_v2> element in dict_petInfo)
            {
                // Unlike AllGodBackpack, this mode filters out entries without SerialGodData
                // before applying the same ordering.
                if (element.Value.SerialGodData != null)
                {
                    dict_godpetID[element.Key] = element.Value;
                }
            }

            List<KeyValuePair<string, CharacterBaseInfo_v2>> temp = dict_godpetID.ToList();
            temp.Sort((KeyValuePair<string, CharacterBaseInfo_v2> x, KeyValuePair<string, CharacterBaseInfo_v2> y)
                => ((!x.Value.SerialGodData.starData.Id.Equals(-1)).CompareTo(!y.Value.SerialGodData.starData.Id.Equals(-1)) * 10 + y.Value.pet_id.CompareTo(x.Value.pet_id)));

            result = temp.ToDictionary(data => data.Key, data => data.Value);
        }

        return result;
    }

    /// <summary>
    /// The popup must be a SummonedPetFilterPopup, because any other type makes the as cast yield
    /// null and the next call throw. It is seeded with the current choices and calls
    /// setupPetListWithSortFilter with the new choices when it closes.
    /// </summary>
    protected void OpenSortFilterPopup(PopupPageContainer popup)
    {
        SummonedPetFilterPopup p = popup as SummonedPetFilterPopup;
        p.importSortFilterData(current_filterList, current_sortList);
        p.OnSortingFilterColsed = setupPetListWithSortFilter;        
    }

    /// <summary>
    /// Rebuilds the visible list from dict_originData with the chosen filters and sort keys, then
    /// records those choices as current and in PlayerPrefs.
    /// </summary>
    protected void setupPetListWithSortFilter(List<SummonedPetFilterPopup.FilterEnum> filterList, List<SummonedPetFilterPopup.SortingEnum> sortList)
    {
        current_filterList = filterList;
        current_sortList = sortList;

        Dictionary<string, CharacterBaseInfo_v2> filterPetList = new Dictionary<string, CharacterBaseInfo_v2>();
        foreach(KeyValuePair<string, CharacterBaseInfo_v2> element in dict_originData)
        {
            // A pet passes only if the filter enums for both its first property and its first clan
            // are in filterList, so each pet needs at least one of each.
            if(filterList.Contains(getFilterEnumByPeopertyID(element.Value.PropertyList[0].ID))
                && filterList.Contains(getFilterEnumByClanID(element.Value.ClanList[0].ID)))
            {
                filterPetList.Add(element.Key, element.Value);
            }
        }

        List<CharacterBaseInfo_v2> dataList = new List<CharacterBaseInfo_v2>();
        dataList.AddRange(filterPetList.Values);

        PetComparer comparer = new PetComparer(sortList);
        dataList.Sort(comparer);

        List<object> records = new List<object>();
        foreach (CharacterBaseInfo_v2 data in dataList)
        {
            records.Add(data);
        }
        // When filtering leaves nothing, an outlined no_pet label is created on this object the
        // first time and reused afterwards. Otherwise any existing label is hidden.
        if (records.Count == 0)
        {
			if (lb_noPet == null) {
				lb_noPet = NGUITools.AddWidget<UILabel>(gameObject);
			}
			lb_noPet.gameObject.SetActive(true);
			lb_noPet.applyGradient = false;
			lb_noPet.effectStyle = UILabel.Effect.Outline;
			lb_noPet.width = 450;
			lb_noPet.height = 80;
			lb_noPet.trueTypeFont = AssetsManager.GetFontFromCache("MElleHK-Medium");
			lb_noPet.fontSize = 30;
			lb_noPet.text = Localization.Get("no_pet");           
            lb_noPet.alpha = 0.8f;
        } else {
			if (lb_noPet != null) {
				lb_noPet.gameObject.SetActive(false);
			}
		}

        PetScrollModuleSetDataList(records);
        // Re-marks grid cells whose pet SerialId matches a selected icon. Each non-matching
        // comparison sets IsSelected to false, and a match sets it to true and stops, so the final
        // flag shows whether a match exists. With no selected icons, the flag is left unchanged.
        foreach (Transform pet in petTable.GetComponent<UIBetterGrid>().AllCells)
        {
            PetIconController_v2 petIconcController = pet.GetComponent<PetIconController_v2>();
            foreach (PetIconController_v2 item in selectedPetList)
            {
                if (petIconcController.PetData.SerialPetData.SerialId.Equals(item.PetData.SerialPetData.SerialId))
                {
                    petIconcController.IsSelected = true;
                    break;
                }

                petIconcController.IsSelected = false;
            }
        }

        NavTitleBar bar = NavBar.Instance.navTitleBar;
        // sortList[0] supplies the key shown in the nav bar, so sortList must not be empty.
        string sortKey = SummonedPetFilterPopup.StringBySortingEnum(sortList[0]);
        bar.StartCoroutine(bar.playSortFilter(sortKey, true));

        // The scroll view is reset only after the page has appeared. God modes use godScrollView
        // and the other modes use petScrollView.
        if (alreadyAppear)
        {
            if (mode == CharacterBackpackMode.AllGodBackpack || mode == CharacterBackpackMode.GodOneShootSelection)
            {
                godScrollView.ResetScrollView();
            }
            else
            {
                petScrollView.ResetScrollView();
            }
        }

        // The choices are saved under PetBackSort as a JSON object whose filter and sort arrays
        // hold each enum's integer value, in list order.
        JSONArray jArray_filter = new JSONArray();
        JSONArray jArray_sort = new JSONArray();
        foreach (SummonedPetFilterPopup.FilterEnum item in current_filterList)
        {
            jArray_filter.Add(new JSONData((int)item));
        }
        foreach (SummonedPetFilterPopup.SortingEnum item in current_sortList)
        {
            jArray_sort.Add(new JSONData((int)item));
        }

        JSONNode pet_sort = JSONNode.Parse("{}");
        pet_sort["filter"] = jArray_filter;
        pet_sort["sort"] = jArray_sort;

        PlayerPrefs.SetString("PetBackSort", pet_sort.ToString());
        PlayerPrefs.Save();
    }
}
