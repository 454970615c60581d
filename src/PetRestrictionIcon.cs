/*
 * Picks the restriction icon sprite by joining a prefix for the restricted color or clan with a
 * suffix letter for the kind of restriction. For stat changes the suffix is "A" when param is zero
 * or more and "D" when it is negative; cooldown changes use "C" and disables use "B". A
 * restriction of any other type hides the whole icon.
 */
using UnityEngine;
using GameEngine_Battle;
using GameEngine_Pet;

public class PetRestrictionIcon : MonoBehaviour {

    public UISprite typeIcon;

    /// <summary>
    /// Reactivates the object first, because an earlier call may have hidden it in the default
    /// branch, and stops the alpha tween on every call.
    /// </summary>
    public void setRestriction(PetRestriction restriction)
    {
        this.gameObject.SetActive(true);
        typeIcon.GetComponent<TweenAlpha>().enabled = false;
        string resourcePath = string.Empty;
        switch (PetRestrictionHelper.getRestrictionType(restriction))
        {
            case PetRestrictionType.ClanStatModify:
                resourcePath = this.getClanSpritePreix((PetClanEnum) restriction.value);
                // Example: clan restriction on PetClan2 with param -10 becomes "Icon_Restrict6D".
                if (restriction.param < 0)
                {
                    resourcePath += "D";
                }
                else
                {
                    resourcePath += "A";
                }
                typeIcon.spriteName = resourcePath;
                break;
            case PetRestrictionType.ClanCDModify:
                // For a clan cooldown change, e.g. PetClan1, the result is "Icon_Restrict5C".
                resourcePath = this.getClanSpritePreix((PetClanEnum)restriction.value) + "C";
                typeIcon.spriteName = resourcePath;
                break;
            case PetRestrictionType.ColorStatModify:
                // The value field is read as a block color here, but as a clan in the clan cases.
                resourcePath = this.getPropertyPrefix((BlockType)restriction.value);
                if (restriction.param < 0)
                {
                    resourcePath += "D";
                }
                else
                {
                    resourcePath += "A";
                }
                typeIcon.spriteName = resourcePath;
                break;
            case PetRestrictionType.ColorCDMOdify:
                resourcePath = this.getPropertyPrefix((BlockType)restriction.value) + "C";
                typeIcon.spriteName = resourcePath;
                break;
            case PetRestrictionType.ClanDisable:
                resourcePath = this.getClanSpritePreix((PetClanEnum)restriction.value) + "B";
                typeIcon.spriteName = resourcePath;
                break;
            case PetRestrictionType.ColorDisable:
                resourcePath = this.getPropertyPrefix((BlockType)restriction.value) + "B";
                typeIcon.spriteName = resourcePath;
                break;
            default:
                this.gameObject.SetActive(false);
                typeIcon.spriteName = string.Empty;
                break;
        }
    }

    /// <summary>
    /// Maps the four block colors to prefixes 1 to 4; any other color yields an empty prefix,
    /// leaving only the suffix letter as the sprite name.
    /// </summary>
    private string getPropertyPrefix(BlockType blockType)
    {
        switch (blockType)
        {
            case BlockType.COLOR_RED:
                {
                    return "Icon_Restrict1";
                }
                
            case BlockType.COLOR_BLUE:
                return "Icon_Restrict2";
                
            case BlockType.COLOR_GREEN:
                {
                    return "Icon_Restrict3";
                }
                
            case BlockType.COLOR_YELLOW:
                {
                    return "Icon_Restrict4";
                }
        }
        return string.Empty;
    }

    /// <summary>
    /// Maps the four clans to prefixes 5 to 8; any other clan yields an empty prefix.
    /// </summary>
    private string getClanSpritePreix(PetClanEnum clan)
    {
        switch (clan)
        {
            case PetClanEnum.PetClan1:
                {
                    return "Icon_Restrict5";
                }
                
            case PetClanEnum.PetClan2:
                {
                    return "Icon_Restrict6";
                }
                
            case PetClanEnum.PetClan3:
                {
                    return "Icon_Restrict7";
                }
                
            case PetClanEnum.PetClan4:
                {
                    return "Icon_Restrict8";
                }
        }
        return string.Empty;
    }

    public void disableTween()
    {
        typeIcon.GetComponent<TweenAlpha>().enabled = false;
    }

    /// <summary>
    /// Unlike setRestriction, this only swaps the sprite; it neither reactivates the object nor
    /// stops the tween.
    /// </summary>
    public void setTeamRestriction()
    {
        typeIcon.spriteName = "StageList_LimitedPetID";
    }
}
