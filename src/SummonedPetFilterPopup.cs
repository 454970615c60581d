/*
 * Wraps SortingFilterController in a popup and converts its integer selections to and from
 * FilterEnum and SortingEnum values. importSortFilterData pushes the caller's lists into the
 * buttons. OnClose reads them back, fills defaults for an empty list and passes both lists to
 * OnSortingFilterColsed before closing. Static helpers filter, order and cap a pet dictionary by
 * these lists, and map a sort value to its display label.
 */
using UnityEngine;
using System.Collections.Generic;

public class SummonedPetFilterPopup : PopupPageContainer
{
    #region Enum and Event Delegates

    /// <summary>
    /// The integer values are what the buttons carry as EnumValue. The controller's filterA decides
    /// where one filter group ends and the next begins.
    /// </summary>
    public enum FilterEnum
    {
		fire = 0,
		water = 1,
		wind = 2,
		thunder = 3,
		nihility = 4,
		god = 5,

		nature = 6,
		human = 7,
		machine = 8,
		unknown = 9,
		
    }

    /// <summary>
    /// Cast directly to and from the sort buttons' EnumValue, so the numbers, including the jump
    /// from 8 to 20, must match the buttons' settings.
    /// </summary>
    public enum SortingEnum
    {
        CreateTime = 0,
        Property = 1,
        Level = 2,
        HP = 3,
        ATK = 4,
        RHP = 5,
        Star = 6,
		Quality = 7,
		CharacterRanking = 8,
		
		JoinDate = 20,
		LoginTime = 21,
		Distribution = 22,
		PVPRank = 23,
		Rank = 24,
		BossRaid = 25,
		PetID = 26,
        Soul = 27,
        BuildPoint = 28,
    }
    public delegate void OnClosedDelegate(List<FilterEnum> filterList, List<SortingEnum> sortingList);
    #endregion

	#region Event Object
    public OnClosedDelegate OnSortingFilterColsed;
    #endregion

    #region Property
    public SortingFilterController sortingFilterController;
	#endregion
	
	protected override void Start()
	{
        base.Start();
        // Set from a fixed text rather than through Localization.
        TitleLabel.text = "篩選/排序";
	}
	
    public override void OnClose()
    {
        List<FilterEnum> showingList = new List<FilterEnum>();
        List<SortingEnum> sortingList = new List<SortingEnum>();


        foreach (int enumVal in sortingFilterController.SelectedFilterList())
        {
            showingList.Add((FilterEnum)enumVal);
        }

        foreach (int enumVal in sortingFilterController.SelectedSortingList())
        {
            sortingList.Add((SortingEnum)enumVal);
        }

        // SelectedFilterList fills in any unpressed group, so this list is only empty when no
        // filter button is pressed and filterA and filterB are both zero or less.
        if (showingList.Count <= 0)
        {
            showingList.Add(FilterEnum.fire);
            showingList.Add(FilterEnum.water);
            showingList.Add(FilterEnum.wind);
            showingList.Add(FilterEnum.thunder);
            showingList.Add(FilterEnum.nihility);
            showingList.Add(FilterEnum.god);
            showingList.Add(FilterEnum.nature);
            showingList.Add(FilterEnum.human);
            showingList.Add(FilterEnum.machine);
            showingList.Add(FilterEnum.unknown);
        }

        // SelectedSortingList already falls back to 0, which is CreateTime as well.
        if (sortingList.Count <= 0)
        {
            sortingList.Add(SortingEnum.CreateTime);
        }
		
        if (OnSortingFilterColsed != null)
        {
            // Listeners get the lists before base.OnClose runs.
            OnSortingFilterColsed(showingList, sortingList);
        }

        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
        base.OnClose();
    }

    public void importSortFilterData(List<FilterEnum> filterList, List<SortingEnum> sortingList)
    {
        List<int> filterDataList = new List<int>();
        List<int> sortingDataList = new List<int>();

        foreach (FilterEnum filterEnum in filterList)
        {
            filterDataList.Add((int)filterEnum);
        }

        foreach (SortingEnum sortingEnum in sortingList)
        {
            sortingDataList.Add((int)sortingEnum);
        }
        
        sortingFilterController.importData(filterDataList, sortingDataList);
    }

    /// <summary>
    /// The pets whose first property and first clan are both in filterList (mapped as
    /// CharacterBackpackPage.getFilterEnumByPeopertyID and getFilterEnumByClanID do), ordered by
    /// PetComparer over sortList, and at most maxAmount of them.
    /// </summary>
    public static List<KeyValuePair<string, GameEngine_Pet.CharacterBaseInfo_v2>> SortByFilterAndSorting(CharacterBackpackPage.CharacterBackpackMode mode, Dictionary<string, GameEngine_Pet.CharacterBaseInfo_v2> petDict, List<FilterEnum> filterList, List<SortingEnum> sortList, Dictionary<string, List<string>> specialEffectList, int maxAmount)
    {
        List<KeyValuePair<string, GameEngine_Pet.CharacterBaseInfo_v2>> result = new List<KeyValuePair<string, GameEngine_Pet.CharacterBaseInfo_v2>>();
        foreach (KeyValuePair<string, GameEngine_Pet.CharacterBaseInfo_v2> element in petDict)
        {
            // Only the first property and first clan are read. Property IDs 1–5 map to
            // fire..nihility (ID 3 → wind), and any other ID counts as fire.
            int propertyID = element.Value.PropertyList[0].ID;
            FilterEnum property = (propertyID >= 1 && propertyID <= 5) ? (FilterEnum)(propertyID - 1) : FilterEnum.fire;
            FilterEnum clan;
            // Clan IDs 1–4 map to human, nature, god and machine, and any other ID maps to
            // unknown. A pet passes only when both its mapped values are in filterList.
            switch (element.Value.ClanList[0].ID)
            {
                case 1: clan = FilterEnum.human; break;
                case 2: clan = FilterEnum.nature; break;
                case 3: clan = FilterEnum.god; break;
                case 4: clan = FilterEnum.machine; break;
                default: clan = FilterEnum.unknown; break;
            }
            if (filterList.Contains(property) && filterList.Contains(clan))
            {
                result.Add(element);
            }
        }
        PetComparer comparer = new PetComparer(sortList);
        result.Sort((x, y) => comparer.Compare(x.Value, y.Value));
        // Trimming happens after sorting, so the first maxAmount pets in sort order are kept. For
        // example, 8 matches with maxAmount 5 removes 3 entries starting at index 5.
        if (result.Count > maxAmount)
        {
            result.RemoveRange(maxAmount, result.Count - maxAmount);
        }
        return result;
    }

    public static string StringBySortingEnum(SortingEnum enumValue)
    {
        string ret = string.Empty;
        switch (enumValue)
        {
            case SortingEnum.CreateTime:
                ret = Localization.Get("createTime");
				break;
            case SortingEnum.Property:
                ret = Localization.Get("property");
				break;
            case SortingEnum.Level:
                ret = Localization.Get("level");
				break;
            case SortingEnum.HP:
                ret = Localization.Get("hp");
				break;
            case SortingEnum.ATK:
                ret = Localization.Get("attack");
				break;
            case SortingEnum.RHP:
                ret = Localization.Get("recover");
				break;
            case SortingEnum.Star:
                ret = Localization.Get("starLvl");
                break;
            case SortingEnum.Quality:
			    ret = Localization.Get("quality");
                break;
            case SortingEnum.CharacterRanking:
			    ret = Localization.Get("rarity");
                break;
            case SortingEnum.JoinDate:
			    ret = Localization.Get("joinDate");
				break;
            case SortingEnum.LoginTime:
			    ret = Localization.Get("loginTime");
				break;
            case SortingEnum.Distribution:
			    ret = Localization.Get("guildDonate");
				break;
            case SortingEnum.PVPRank:
			    ret = Localization.Get("pvpRank");
				break;
            case SortingEnum.Rank:
			    // Rank uses a fixed label, and PetID falls through to an empty string.
			    ret = "RANK";
				break;
            case SortingEnum.BossRaid:
			    ret = Localization.Get("bossRaid");
				break;
            case SortingEnum.Soul:
				ret = Localization.Get("Fragment");
				break;
            case SortingEnum.BuildPoint:
				ret = Localization.Get("buildPoint");
				break;
			case SortingEnum.PetID:
				break;
        }
        return ret;
    }
}
