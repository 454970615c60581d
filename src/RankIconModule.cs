/*
 * Shows a PvP rank badge as a texture loaded from file, a sprite, or both, depending on which
 * references are set. Setting Rank redraws only when the value changes, and Start draws the
 * current rank, so the badge is drawn even if Rank was never set.
 */
using UnityEngine;

public class RankIconModule : MonoBehaviour
{
    public ImageFromFile loader;
    public UISprite sprite;

    private PvPData.ERank m_Rank = PvPData.ERank.NONE;
    public PvPData.ERank Rank
    {
        get
        {
            return m_Rank;
        }
        set
        {
            if (m_Rank != value)
            {
                m_Rank = value;
                AdjustRankIcon(m_Rank);
            }
        }
    }
    private void AdjustRankIcon(PvPData.ERank rank)
    {
        string spriteName = string.Empty;
        // NONE and any rank outside S to D use the empty badge; rank B, for example, loads
        // /menu/pvp/PVPIcon_Back_B.png.
        switch (rank)
        {
            case PvPData.ERank.D:
                spriteName = "PVPIcon_Back_D";
                break;
            case PvPData.ERank.C:
                spriteName = "PVPIcon_Back_C";
                break;
            case PvPData.ERank.B:
                spriteName = "PVPIcon_Back_B";
                break;
            case PvPData.ERank.A:
                spriteName = "PVPIcon_Back_A";
                break;
            case PvPData.ERank.S:
                spriteName = "PVPIcon_Back_S";
                break;
            default:
                spriteName = "PVPIcon_Back_Empty";
                break;
        }
        if (loader != null)
        {
            loader.LoadTex(string.Format("/menu/pvp/{0}.png", spriteName));
        }
        if (sprite != null)
        {
            sprite.spriteName = spriteName;
        }
    }

    // Use this for initialization
    void Start()
    {
        AdjustRankIcon(m_Rank);
    }
}
