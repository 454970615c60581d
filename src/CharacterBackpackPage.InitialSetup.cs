/*
 * Prepares the character backpack page when it opens and keeps its pet icons ordered.
 * initialSetup_v2 first waits for SetPetSelectionMode to fill the list for the current mode. For
 * the four pet-list modes it then restores the saved sort order from PlayerPrefs, resets the
 * filter to all ten categories, shows the sort button and applies both through
 * setupPetListWithSortFilter. It ends with tutorialCheck. showupSelectedPetFlow rebuilds the
 * selected-team icons in team order, and SortingUpdate reorders the table's children with a
 * PetComparer built from the same current_sortList.
 */
using GameEngine_Pet;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public partial class CharacterBackpackPage : SharedPreloadPageLayer
{
	/// <summary>
	/// Only PetBackpack_summoned, PetSelectOne, BattleTeamSelection and PVPTowerPetPoolSelection
	/// get the sort and filter button and sorted lists in initialSetup_v2; every other mode hides
	/// the title bar buttons.
	/// </summary>
	public enum CharacterBackpackMode
	{
		PetBackpack_summoned,
		PetBackpack_nonSummoned,
		BattleTeamSelection,
		GodOneShootSelection,
		AllGodBackpack,
		PetSelectOne,
		PVPTowerPetPoolSelection
	}

	/// <summary>
	/// The list defaults to null, so callers can invoke the delegate without passing a selection.
	/// </summary>
	public delegate void ConfirmSelectionDelegate(List<CharacterBaseInfo_v2> selectedPetDatalist = null);

	private IEnumerator initialSetup_v2()
	{
		if (bgLoader != null)
		{
			bgLoader.LoadTex();
		}
		// The list has to be filled before the sort and filter below can be applied to it.
		yield return StartCoroutine(SetPetSelectionMode(isUpdateRuneSetting: false));
		NavBar.Instance.navBackButton.Visible();
		string secondButtonLabel_text = string.Empty;
		switch (mode)
		{
		case CharacterBackpackMode.PetBackpack_summoned:
		case CharacterBackpackMode.PetSelectOne:
		case CharacterBackpackMode.BattleTeamSelection:
		case CharacterBackpackMode.PVPTowerPetPoolSelection:
		{
			// Both lists are cleared here, so the filter always falls back to all ten categories
			// below, and the sort comes only from PlayerPrefs or the CreateTime default.
			current_filterList.Clear();
			current_sortList.Clear();
			TutorialManager tutorialManager = TutorialManager.CurrentTutorial;
			// During these tutorial steps the saved sort is deleted, so the list shows the default
			// CreateTime order the tutorial relies on.
			switch (tutorialManager.CurrentTutorialStep())
			{
			case TutorialStepID.SetRepresent:
			case TutorialStepID.TeamEdit:
			case TutorialStepID.LeavePetLevelUp:
			case TutorialStepID.GodPetSummon:
			case TutorialStepID.GodPetAddTeam:
			case TutorialStepID.PetStarUp:
			case TutorialStepID.BackMainPage:
				PlayerPrefs.DeleteKey("PetBackSort");
				break;
			}
			if (PlayerPrefs.HasKey("PetBackSort") && !isTutorial)
			{
				// The saved value is JSON with a "sort" array of ints, each cast to a SortingEnum
				// in stored order; for example [2,0] gives two entries, and the first one is the
				// primary key.
				JSONNode sortData = JSONNode.Parse(PlayerPrefs.GetString("PetBackSort", "{}"));
				if (sortData["sort"] != null)
				{
					JSONArray sort = sortData["sort"].AsArray;
					if (sort != null && sort.Count > 0)
					{
						current_sortList.Clear();
						foreach (JSONNode item in sort)
						{
							current_sortList.Add((SummonedPetFilterPopup.SortingEnum)item.AsInt);
						}
					}
				}
			}
			startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;
			// The button starts with the CreateTime label; it is replaced below with the label of
			// the first entry of current_sortList once that list is settled.
			secondButtonLabel_text = SummonedPetFilterPopup.StringBySortingEnum(SummonedPetFilterPopup.SortingEnum.CreateTime);
			NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, secondButtonLabel_text);
			NavBar.Instance.sortFilterButton.openSortFilter = OpenSortFilterPopup;
			if (current_sortList.Count == 0)
			{
				current_sortList.Add(SummonedPetFilterPopup.SortingEnum.CreateTime);
			}
			if (current_filterList.Count == 0)
			{
				current_filterList.Add(SummonedPetFilterPopup.FilterEnum.fire);
				current_filterList.Add(SummonedPetFilterPopup.FilterEnum.water);
				current_filterList.Add(SummonedPetFilterPopup.FilterEnum.wind);
				current_filterList.Add(SummonedPetFilterPopup.FilterEnum.thunder);
				current_filterList.Add(SummonedPetFilterPopup.FilterEnum.nihility);
				current_filterList.Add(SummonedPetFilterPopup.FilterEnum.god);
				current_filterList.Add(SummonedPetFilterPopup.FilterEnum.nature);
				current_filterList.Add(SummonedPetFilterPopup.FilterEnum.human);
				current_filterList.Add(SummonedPetFilterPopup.FilterEnum.machine);
				current_filterList.Add(SummonedPetFilterPopup.FilterEnum.unknown);
			}
			break;
		}
		default:
			startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
			NavBar.Instance.navTitleBar.sortBtn.shouldShow = false;
			break;
		}
		UpdateStartupUIMode();
		// The default branch never touches the list, so this guarantees current_sortList[0] exists
		// for the label below.
		if (current_sortList == null)
		{
			current_sortList = new List<SummonedPetFilterPopup.SortingEnum>();
		}
		if (current_sortList.Count <= 0)
		{
			current_sortList.Add(SummonedPetFilterPopup.SortingEnum.CreateTime);
		}
		NavTitleBar navBar = NavBar.Instance.navTitleBar;
		// The sort label is animated only while the sort button is actually active, which excludes
		// the hidden-button modes.
		if (navBar.sortBtn.button.gameObject.activeInHierarchy)
		{
			string sort2 = SummonedPetFilterPopup.StringBySortingEnum(current_sortList[0]);
			navBar.StartCoroutine(navBar.playSortFilter(sort2));
		}
		// These are the same four modes as the first switch, so only lists that got a sort and
		// filter are re-laid out with them.
		if (mode == CharacterBackpackMode.PetBackpack_summoned || mode == CharacterBackpackMode.PetSelectOne || mode == CharacterBackpackMode.BattleTeamSelection || mode == CharacterBackpackMode.PVPTowerPetPoolSelection)
		{
			setupPetListWithSortFilter(current_filterList, current_sortList);
		}
		tutorialCheck();
		yield return null;
	}

	private IEnumerator showupSelectedPetFlow()
	{
		// Custom sorting with repositioning off stops the grid from placing the icons while they
		// are still being created one a frame.
		selectedGrid.sorting = UIGrid.Sorting.Custom;
		selectedGrid.repositionNow = false;
		yield return StartCoroutine(switchSelectedPetIcon(currentTeamData, selectedGrid));
		foreach (PetIconController_v2 item in selectedPetList)
		{
			// Each icon gets a temporary x of 3000 plus 10 times its team index, for example index
			// 0 gives 3000 and index 2 gives 3020, so sorting by x gives team order; a pet not in
			// the team (IndexOf -1) would land at 2990, first.
			item.transform.localPosition = new Vector3(3000 + 10 * currentTeamData.IndexOf(item.PetData.SerialPetData), 3000f);
		}
		selectedPetList.Sort((PetIconController_v2 x, PetIconController_v2 y) => x.transform.localPosition.x.CompareTo(y.transform.localPosition.x));
		selectedGrid.repositionNow = true;
		// Horizontal sorting orders the grid children by x, so the temporary positions above set
		// the final left-to-right team order.
		selectedGrid.sorting = UIGrid.Sorting.Horizontal;
		selectedGrid.Reposition();
		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Fills the list for the page's mode (unsummoned pets, gods, or the player's pets) and lays it
	/// out. After a rune setting change only the pet data is renewed, not the icons shown.
	/// </summary>
	private IEnumerator SetPetSelectionMode(bool isUpdateRuneSetting)
	{
		switch (mode)
		{
		case CharacterBackpackMode.PetBackpack_nonSummoned:
			setupNonSummonedPetList();
			break;
		case CharacterBackpackMode.AllGodBackpack:
		case CharacterBackpackMode.GodOneShootSelection:
			setupPlayerGodList();
			break;
		default:
			setupPlayerPetList(isUpdateRuneSetting);
			break;
		}
		yield return StartCoroutine(setupPetListAppearance(dict_originData));
	}

	/// <summary>
	/// Replaces the selected icons with one icon for each pet of the team, one a frame, and lays
	/// the grid out again.
	/// </summary>
	private IEnumerator switchSelectedPetIcon(List<PetSerializedData_v2> teamData, UIGrid grid)
	{
		foreach (PetIconController_v2 icon in selectedPetList)
		{
			Destroy(icon.gameObject);
		}
		selectedPetList.Clear();
		// The loop iterates over a copy, so teamData can change during the yielded frames without
		// breaking enumeration.
		foreach (PetSerializedData_v2 pet in new List<PetSerializedData_v2>(teamData))
		{
			addSelectedIcon(pet, true);
			yield return null;
		}
		grid.repositionNow = true;
	}

	/// <summary>
	/// Puts the table's pet icons in the order of the current sort, ahead of the blank icons, and
	/// lays the table out again.
	/// </summary>
	private void SortingUpdate()
	{
		PetComparer comparer = new PetComparer(current_sortList);
		List<Transform> cells = new List<Transform>();
		foreach (Transform child in petTable.transform)
		{
			cells.Add(child);
		}
		// Only icons currently parented to the table are sorted.
		List<PetIconController_v2> icons = dict_tableIcons.Values.Where(x => x.transform.parent == petTable.transform).ToList();
		icons.Sort((x, y) => comparer.Compare(x.PetData, y.PetData));
		List<Transform> ordered = icons.Select(x => x.transform).ToList();
		// Except keeps the remaining cells, such as the blank icons, in their existing order after
		// the sorted pets.
		ordered.AddRange(cells.Except(ordered));
		// Taking each cell out and back in moves it to the end, so the table ends up in this order.
		foreach (Transform cell in ordered)
		{
			cell.SetParent(null, false);
			cell.SetParent(petTable.transform, false);
		}
		petTable.repositionNow = true;
	}

	/// <summary>
	/// Loads the page background of the main page decoration (prop) with the given id.
	/// </summary>
	private void loadBg(string propId)
	{
		// For example, propId "3" loads "/menu/main_bg_3.png".
		bgLoader.LoadTex(string.Format("/menu/main_bg_{0}.png", propId));
	}
}
