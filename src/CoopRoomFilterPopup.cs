/*
 * Lets the player choose which co-op rooms to list by story, event and chapter, keeping the
 * chapter buttons tied to the Story button. importSortFilterData labels the chapter entries and
 * loads the current selection into the shared sortingFilterController, and Start then lights the
 * selected buttons again. OnClose turns the selected button indices back into FilterEnum values
 * and hands them to OnSortingFilterColsed.
 */
using System.Collections.Generic;

public class CoopRoomFilterPopup : PopupPageContainer
{
    /// <summary>
    /// Values double as indices into filterButtonList: Story is 0, Event is 1, and Chapter1 to
    /// Chapter9 are 2 to 10, so any index above 1 is a chapter.
    /// </summary>
    public enum FilterEnum
    {
        Story = 0,
        Event,
        Chapter1,
        Chapter2,
        Chapter3,
        Chapter4,
        Chapter5,
        Chapter6,
        Chapter7,
        Chapter8,
        Chapter9,
        End
    }
    public delegate void OnClosedDelegate(List<FilterEnum> filterList, List<SortingEnum> sortingList);
    public OnClosedDelegate OnSortingFilterColsed;

    public SortingFilterController sortingFilterController;
    public List<UILabel> chapterList;

    public enum SortingEnum
    {
        CreateTime = 0,  
        Property, 
        HP,
        ATK,
        RHP,
        Star, 
        Quality,
        CharacterRanking,
        /// <summary>
        /// The explicit 20 restarts the numbering, so LoginTime is 21 and the rest run up to PetID
        /// at 26.
        /// </summary>
        JoinDate=20,
        LoginTime,
        Distribution,
        PVPRank,
        Rank,
        BossRaid,
        PetID
    } 

    protected override void Start()
    {
        base.Start();
        TitleLabel.text = Localization.Get("Filter");
        foreach (int i in sortingFilterController.SelectedFilterList())
        {
            if (i > 1)
            {
                // A selected chapter is lit again only while the Story button is pressed, but
                // Story and Event themselves are always lit again.
                if (!sortingFilterController.filterButtonList[(int)FilterEnum.Story].isPress)
                    continue;
            }
            sortingFilterController.filterButtonList[i].turnOnButton(true);
        }
    }

    public void OnStoryClick()
    {
        bool IsOn = sortingFilterController.filterButtonList[(int)FilterEnum.Story].isPress;
        foreach(int id in sortingFilterController.SelectedFilterList())
        {
            // Only selected chapter buttons (index above 1) follow Story's state, and Event is
            // left as it is.
            if (id > 1 )
                sortingFilterController.filterButtonList[id].turnOnButton(IsOn);
        }
    }

    public void OnChapterClick()
    {
        sortingFilterController.filterButtonList[(int)FilterEnum.Story].turnOnButton(true);
        if (!sortingFilterController.filterButtonList[(int)FilterEnum.Story].isPress)
            sortingFilterController.filterButtonList[(int)FilterEnum.Story].turnOnButton(false);
    }

    public void OnEventClick()
    {
    }

    public override void OnClose()
    {
        List<FilterEnum> filterList = new List<FilterEnum>();
        foreach (int i in sortingFilterController.SelectedFilterList())
        {
            filterList.Add((FilterEnum)i);
        }
        // With nothing selected, both Story and Event are reported. No sorting list is sent, so
        // the callback receives null for it.
        if (filterList.Count <= 0)
        {          
            filterList.Add(FilterEnum.Story);
            filterList.Add(FilterEnum.Event);
        }

        if (OnSortingFilterColsed != null)
            OnSortingFilterColsed(filterList, null);
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
        base.OnClose();
    }

    public void importSortFilterData(List<FilterEnum> filterList, List<SortingEnum> sortingList)
    {
        for (int i = 0; i < chapterList.Count;++i )
        {
            // Labels use the 1-based chapter number, so the first entry shows chapter 1.
            UILocalize.Set(chapterList[i], "ChapterName", (i + 1));
        }
        List<int> indexList = new List<int>();
        foreach (FilterEnum num in filterList)
        {
            indexList.Add((int)num);
        }

        sortingFilterController.importData(indexList, null);
    }
}
