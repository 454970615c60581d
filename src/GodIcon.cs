/*
 * Fills one god icon's widgets: SetGodIcon sets the texture, the property sprite and either a
 * fragment count or stars, and SetStar shows the first stars inside the grid.
 */
using UnityEngine;
using GameEngine_Pet;
using SimpleJSON;

public class GodIcon : MonoBehaviour {

    public UIWidget widget;
    public UITexture icon;
    public UISprite board;
    public UISprite property;
    public UISprite fragment;
    public UILabel amount;
    public UISprite[] stars;
    public UIGrid starGrid;

    /// <summary>
    /// Assigns consecutive depths in draw order; with depth 10 the widget gets 10, icon 11 through
    /// amount 15, and every star 16.
    /// </summary>
    public void SetDepth(int depth)
    {
        widget.depth = depth++;
        icon.depth = depth++;
        board.depth = depth++;
        property.depth = depth++;
        fragment.depth = depth++;
        amount.depth = depth++;
        foreach (var star in stars)
        {
            star.depth = depth;
        }
    }

    public void SetGodIcon(GodBaseInfo god , bool isFragment = true , int fragment = 1, bool forceShowFrag = false)
    {
        amount.gameObject.SetActive(isFragment);
        BlockType type = BlockType.ANY_COLOR;
        // The property sprite follows the first entry of PropertyList; with none it falls back to
        // ANY_COLOR.
        if (god.PropertyList != null && god.PropertyList.Count > 0)
        {
            type = (BlockType)god.PropertyList[0].ID;
        }
        icon.mainTexture = AssetsManager.CreateGodIconTexture(god.pet_id);
        property.spriteName = Utility.getPropertySpriteName(type);
        if (isFragment)
        {
            this.fragment.gameObject.SetActive(forceShowFrag || fragment > 1);
            // Overrides the activation above: the count label shows only for more than one
            // fragment.
            amount.gameObject.SetActive(fragment > 1);
            amount.text = "x" + fragment.ToString();
            SetStar(0);
        }
        else
        {
            this.fragment.gameObject.SetActive(false);
            if (god.SerialGodData != null && god.SerialGodData.starData != null && god.SerialGodData.starData.Id >= 0)
            {
                // starData.Id counts from zero, so Id 2 shows three stars.
                SetStar(god.SerialGodData.starData.Id + 1);
            }
            else
            {
                SetStar(0);
            }
        }
    }

    public void SetStar(int count)
    {
        for (int i = 0; i < stars.Length && i < count; i++)
        {
            stars[i].gameObject.SetActive(true);
            stars[i].transform.parent = starGrid.transform;
        }
        // Hidden stars are moved out of the grid so repositioning lays out only the visible ones.
        for (int i = count; i < stars.Length; i++)
        {
            stars[i].gameObject.SetActive(false);
            stars[i].transform.parent = this.transform;
        }
        starGrid.repositionNow = true;
    }
}
