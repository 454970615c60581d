using GameEngine_Pet;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public partial class CharacterBackpackPage : PageControllerBase
{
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

	public delegate void ConfirmSelectionDelegate(List<CharacterBaseInfo_v2> selectedPetDatalist = null);

	private IEnumerator initialSetup_v2()
	{
		if (bgLoader != null)
		{
			bgLoader.LoadTex();
		}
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
			current_filterList.Clear();
			current_sortList.Clear();
			TutorialManager tutorialManager = TutorialManager.CurrentTutorial;
			switch (tutorialManager.CurrentTutorialStep())
			{
			case TutorialStepID.SetRepresent:
			case TutorialStepID.TeamEdit:
			case TutorialStepID.LeavePetLevelUp:
			case TutorialStepID.GodPetSummon:
			case TutorialStepID.GodPetAddTeam:
			case TutorialStepID.PetStarUp:
			case TutorialStepID.BackMainPage:
				// These tutorial steps drop the saved sort so the guided flow always starts from
				// the default CreateTime order the tutorial expects.
				PlayerPrefs.DeleteKey("PetBackSort");
				break;
			}
			// The saved sort is read only outside the tutorial. A missing or malformed "sort"
			// array leaves the list empty, and CreateTime is added below.
			if (PlayerPrefs.HasKey("PetBackSort") && !isTutorial)
			{
				JSONNode sortData = JSONNode.Parse(PlayerPrefs.GetString("PetBackSort", "{}"));
				if (sortData["sort"] != null)
				{
					JSONArray sort = sortData["sort"].AsArray;
					if (sort != null && sort.Count > 0)
					{
						current_sortList.Clear();
						foreach (JSONNode item in sort)
						{
							// Each stored integer is cast straight to SortingEnum, so the saved
							// order depends on the enum's numeric values staying stable.
							current_sortList.Add((SummonedPetFilterPopup.SortingEnum)item.AsInt);
						}
					}
				}
			}
			startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;
			secondButtonLabel_text = SummonedPetFilterPopup.StringBySortingEnum(SummonedPetFilterPopup.SortingEnum.CreateTime);
			NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, secondButtonLabel_text);
			NavBar.Instance.sortFilterButton.openSortFilter = OpenSortFilterPopup;
			// This is the default when nothing valid was restored. An empty filter list means
			// every element and race in the list below is shown.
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
		// This guard repeats the default for modes that skip the switch above, so
		// current_sortList[0] below always exists.
		if (current_sortList == null)
		{
			current_sortList = new List<SummonedPetFilterPopup.SortingEnum>();
		}
		if (current_sortList.Count <= 0)
		{
			current_sortList.Add(SummonedPetFilterPopup.SortingEnum.CreateTime);
		}
		NavTitleBar navBar = NavBar.Instance.navTitleBar;
		// The sort button label is animated only when the button is actually visible. In
		// hidden-button modes this is skipped.
		if (navBar.sortBtn.button.gameObject.activeInHierarchy)
		{
			string sort2 = SummonedPetFilterPopup.StringBySortingEnum(current_sortList[0]);
			navBar.StartCoroutine(navBar.playSortFilter(sort2));
		}
		if (mode == CharacterBackpackMode.PetBackpack_summoned || mode == CharacterBackpackMode.PetSelectOne || mode == CharacterBackpackMode.BattleTeamSelection || mode == CharacterBackpackMode.PVPTowerPetPoolSelection)
		{
			setupPetListWithSortFilter(current_filterList, current_sortList);
		}
		tutorialCheck();
		yield return null;
	}

	private IEnumerator showupSelectedPetFlow()
	{
		selectedGrid.sorting = UIGrid.Sorting.Custom;
		selectedGrid.repositionNow = false;
		yield return StartCoroutine(switchSelectedPetIcon(currentTeamData, selectedGrid));
		foreach (PetIconController_v2 item in selectedPetList)
		{
			// Each icon is parked far off-screen at x = 3000 + 10 × its team index, so team slot 2
			// sits at 3020. Sorting by x then puts the icons in team order before the grid lays
			// them out horizontally.
			item.transform.localPosition = new Vector3(3000 + 10 * currentTeamData.IndexOf(item.PetData.SerialPetData), 3000f);
		}
		// The custom sorting and repositionNow = false above keep the grid from moving the icons
		// until this order is set.
		selectedPetList.Sort((PetIconController_v2 x, PetIconController_v2 y) => x.transform.localPosition.x.CompareTo(y.transform.localPosition.x));
		selectedGrid.repositionNow = true;
		selectedGrid.sorting = UIGrid.Sorting.Horizontal;
		selectedGrid.Reposition();
		yield return new WaitForEndOfFrame();
	}
}
