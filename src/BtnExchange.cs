/*
 * Shows an exchange price on a button: a label holding the cost amount and an icon whose sprite
 * follows the chosen reward type. Setting IconType copies the common atlas onto the icon when one
 * is assigned, then picks a fixed sprite for that type. ExchangeCost reads and writes the label as
 * an integer.
 */
using SimpleJSON;

using UnityEngine;

public class BtnExchange : UIButtonModule
{
    [SerializeField]
    protected UISprite m_IconCost;
    [SerializeField]
    protected UILabel m_LabCost;

    [SerializeField]
    protected UISprite m_CommonPrefb;
    [SerializeField]
    protected UISprite m_GuildPrefb;

    RewardType m_RewardType;
    public RewardType IconType
    {
        get
        {
            return m_RewardType;
        }
        set
        {
            m_RewardType = value;
            // Types other than Coin, Gem and Honor leave the icon as it was, though the stored
            // type still changes.
            switch (m_RewardType)
            {
                case RewardType.Coin:
                    if (m_CommonPrefb != null)
                    {
                        m_IconCost.atlas = m_CommonPrefb.atlas;
                    }
                    m_IconCost.spriteName = "UI_PVP_Coin";
                    break;
                case RewardType.Gem:
                    if (m_CommonPrefb != null)
                    {
                        m_IconCost.atlas = m_CommonPrefb.atlas;
                    }
                    m_IconCost.spriteName = "UI_PVP_Diamond";
                    break;
                case RewardType.Honor:
                    if (m_CommonPrefb != null)
                    {
                        m_IconCost.atlas = m_CommonPrefb.atlas;
                    }
                    m_IconCost.spriteName = "UI_PVP_HonorCrystal";
                    break;
            }
        }
    }

    public int ExchangeCost
    {
        get
        {
            // Parses the label text back, so the label must hold a plain integer; an empty label
            // makes int.Parse throw.
            return int.Parse(m_LabCost.text);
        }
        set
        {
            m_LabCost.text = value.ToString();
        }
    }
}
