/*
 * Provides toggle buttons and a controller that turns their pressed state into integer sort and
 * filter selections, and back again. Sort buttons act as a single-choice group. Filter buttons
 * form two groups: values below filterA, and the next filterB values. A group with no pressed
 * button stands for every value in that group. SelectedSortingList and SelectedFilterList read the
 * buttons, and importData restores them from lists in the same integer encoding.
 */
using UnityEngine;
using System.Collections.Generic;

public class SortFilterOnOffButton : MonoBehaviour {
    public UISprite sprite;
    public UILabel lb_text;
    /// <summary>
    /// The integer this button stands for. The controller compares it with filterA and returns it
    /// in the selection lists.
    /// </summary>
    public int EnumValue;

    public string spriteOn;
    public string spriteOff;
    public bool isPress = true;

    public Color colorOn = Color.white;
    public Color colorOff = new Color(0.3F, 0.3F, 0.3F, 1F);

    virtual protected Color OnColor()
    {
        return Color.white;
    }

    virtual protected Color OffColor()
    {
        return new Color(0.3F, 0.3F, 0.3F, 1F);
    }

    /// <summary>
    /// Reapplies the stored isPress, so the sprite matches the selection again after the object is
    /// re-enabled.
    /// </summary>
    void OnEnable()
    {
        turnOnButton(isPress);
    }
	
    virtual public void turnOnButton(bool isOn)
    {
        // The pressed state is stored even when no sprite is assigned, so the selection logic
        // still works without visuals.
        isPress = isOn;
        if (sprite != null)
        {
            sprite.spriteName = (isOn == true) ? spriteOn : spriteOff;
            sprite.color = (isOn == true) ? colorOn : colorOff;
        }
    }
	
    public void OnClick_Toggle()
    {
        turnOnButton(!isPress);
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
    }
}

public class SortingFilterController : MonoBehaviour {
    public List<SortFilterOnOffButton> sortButtonList = new List<SortFilterOnOffButton>();
    public List<SortFilterOnOffButton> filterButtonList = new List<SortFilterOnOffButton>();

    /// <summary>
    /// Sizes of the two filter groups. importData indexes filterButtonList by position from 0 up to
    /// filterA + filterB - 1, so the list needs at least that many buttons, in that order.
    /// </summary>
    public int filterA;
    public int filterB;

    void Awake()
    {
        resetAllButton();
    }
	
    /// <summary>
    /// Only the first pressed sort button counts. With none pressed, the result is [0].
    /// </summary>
    virtual public List<int> SelectedSortingList()
    {
        List<int> ret = new List<int> ();
		
        foreach (SortFilterOnOffButton btn in sortButtonList)
        {
            if (btn.isPress == true)
            {
                ret.Add(btn.EnumValue);
                break;
            }
        }
		
        if (ret.Count == 0)
            ret.Add(0);
		
        return ret;
    }
	
    virtual public List<int> SelectedFilterList()
    {
        bool isFilterAOn = false;
        bool isFilterBOn = false;
        int filterVal = 0;

        List<int> ret = new List<int>();
        foreach (SortFilterOnOffButton btn in filterButtonList)
        {
            if (btn.isPress == true)
            {
                filterVal = btn.EnumValue;

                ret.Add(filterVal);
                // Groups are decided by EnumValue. For example, with filterA 6 and filterB 4,
                // pressing only the button with value 2 yields [2], and then group B is filled in
                // below, giving [2,6,7,8,9].
                isFilterAOn |= (filterVal < filterA);
                isFilterBOn |= (filterVal >= filterA);
            }
        }
		
        if (isFilterAOn == false)
        {
            for (int i = 0; i < filterA; i++ )
            {
                ret.Add(i);
            }
        }

        if (isFilterBOn == false)
        {
            for (int i = filterA; i < (filterA + filterB); i++)
            {
                ret.Add(i);
            }
        }

        return ret;
    }
	
	
    /// <summary>
    /// Clears every button, then presses the first sort button, so a default sort is always shown
    /// after a reset.
    /// </summary>
    protected void resetAllButton()
    {
        foreach (SortFilterOnOffButton btn in sortButtonList)
        {
            btn.turnOnButton(false);
        }
		
        foreach (SortFilterOnOffButton btn in filterButtonList)
        {
            btn.turnOnButton(false);
			
        }
        if (sortButtonList.Count > 0)
        {
            sortButtonList[0].turnOnButton(true);
        }
    }

    public void sortButtonClicked(SortFilterOnOffButton sender)
    {
        // Clicking an already pressed sort button keeps it on, so a sort choice can be switched
        // but not cleared.
        if (sender.isPress == false)
        {
            foreach (SortFilterOnOffButton btn in sortButtonList)
            {
                btn.turnOnButton(false);
            }
			
            sender.turnOnButton(true);
        }
		
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		
    }

    virtual public void importData(List<int> filterDataList, List<int> sortingDataList)
    {
        resetAllButton();

        foreach (SortFilterOnOffButton btn in sortButtonList)
        {
            // A null sorting list turns off the first sort button that resetAllButton just
            // pressed.
            if (sortingDataList == null)
            {
                btn.turnOnButton(false);
            }
            else
            {
                btn.turnOnButton(sortingDataList.Contains(btn.EnumValue));
            }
        }

        System.Action<int, int> importFilterButton = delegate(int start, int end)
        {
            bool isAllOn = true;
            bool isAnyOn = false;
            bool isOn = false;

            // Membership is tested on the indices start..end-1, not on the buttons' EnumValue.
            for (int i = start; i < end; i++)
            {
                isOn = (filterDataList != null) && (filterDataList.Contains(i));
                isAllOn &= isOn;
                isAnyOn |= isOn;
            }

            for (int i = start; i < end; i++)
            {
                SortFilterOnOffButton btn = filterButtonList[i];

                // If all or none of a group's indices are present, the group was not narrowed, so
                // all its buttons are shown off. SelectedFilterList reads that back as the whole
                // group. For example, with filterA 6, a list holding 0–5 leaves group A all off,
                // while a list holding only 1 and 3 presses those two.
                if (isAllOn || (isAnyOn == false) || (filterDataList == null))
                {
                    btn.turnOnButton(false);
                }
                else
                {
                    btn.turnOnButton(filterDataList.Contains(btn.EnumValue));
                }
            }
        };

        importFilterButton(0, filterA);
        importFilterButton(filterA, filterA + filterB);
    }
}
