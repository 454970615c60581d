/*
 * A filter popup that wraps a SortingFilterController, which works with plain integers.
 * importSortFilterData sets the chapter labels and passes the current choices in as ints. OnClose
 * casts the selections back to enums, fills in defaults, notifies the listener, plays the confirm
 * sound and then closes the page.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemFilterPopup:PopupPageContainer {

	/// <summary>
	/// End is never added as a default, so only the four values before it are real filters.
	/// </summary>
	public enum FilterEnum
	{
		Fragment,
		Item,
		Material,
		Glyph,
		End,
	}

	/// <summary>
	/// Selections travel through the controller as ints and are cast straight back, so these
	/// numeric values decide which option maps to which sort.
	/// </summary>
	public enum SortingEnum
	{
		CreateTime = 0,

		Property = 1,
		HP,
		ATK,
		RHP,
		Star,
		Quality,
		CharacterRanking,

		JoinDate = 20,
		LoginTime = 21,
		Distribution = 22,
		PVPRank = 23,
		Rank = 24,
		BossRaid = 25,
		PetID = 26,
	}

	public delegate void OnClosedDelegate(List<FilterEnum> filterList,
		List<SortingEnum> sortingList);
	public OnClosedDelegate OnSortingFilterColsed;

	public SortingFilterController sortingFilterController ;

	public UILabel chapter1;
	public UILabel chapter2;
	public UILabel chapter3;


	protected override void Start () {
		base.Start ();
		this.TitleLabel.text = Localization.Get ("Filter");
	}



	public override void OnClose()
	{
		List<FilterEnum> filterResult = new List<FilterEnum> ();
		List<SortingEnum> sortingResult = new List<SortingEnum> ();

		foreach (int filter in this.sortingFilterController.SelectedFilterList ()) {
			filterResult.Add ((FilterEnum)filter);
		}
		foreach (int sorting in this.sortingFilterController.SelectedSortingList ()) {
			sortingResult.Add ((SortingEnum) sorting);
		}

		// An empty filter choice means all four filters, so closing with nothing ticked shows
		// everything.
		if (filterResult.Count <= 0) {
			filterResult.Add (FilterEnum.Fragment);
			filterResult.Add (FilterEnum.Item);
			filterResult.Add (FilterEnum.Material);
			filterResult.Add (FilterEnum.Glyph);
		}

		// An empty sorting choice falls back to CreateTime.
		if(sortingResult.Count <= 0 ){
			sortingResult.Add (SortingEnum.CreateTime);
		}

		// The listener is notified before the base class closes the page.
		if (OnSortingFilterColsed != null)
			OnSortingFilterColsed (filterResult, sortingResult);


		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_confirm);

		base.OnClose();
	}

	public void importSortFilterData(List<FilterEnum> filterList,
									  List<SortingEnum> sortingList
									  )
	{
		UILocalize.Set(this.chapter1, "ChapterName", 1);
		UILocalize.Set(this.chapter2, "ChapterName", 2);
		UILocalize.Set(this.chapter3, "ChapterName", 3);

		List<int> selectedFilters = new List<int>();
		foreach (FilterEnum filter in filterList) {
			selectedFilters.Add ((int)filter);
		}

		List<int> selectedSorting = new List<int>();
		foreach (SortingEnum sorting in sortingList) {
			int _sortingInt = (int)sorting;
			selectedSorting.Add (_sortingInt);
		}

		this.sortingFilterController.importData (selectedFilters,
												selectedSorting
												);
	}
}
