/*
 * Shows one summon reward as an icon and a name label; fragment rewards get a fixed suffix on the
 * name.
 */
using System;
using UnityEngine;

public class SummonResultIcon : MonoBehaviour
{

    [SerializeField]
    public RewardIconController m_RewardIcon;

    [SerializeField]
    protected UILabel m_PetName;

    public void SetResultData(RewardData data)
    {
        m_RewardIcon.SetupRewardData(data);
        string assetName = Converter.GetAssetName(data.RewardType, data.AssetId);
        if (data.RewardType == RewardType.PetFragment || data.RewardType == RewardType.GodFragment)
        {
            assetName += "(碎片)";
        }
        m_PetName.text = assetName;
    }

    /// <summary>
    /// Reads and writes the label directly, so setting it replaces the name chosen by
    /// `SetResultData`.
    /// </summary>
    public string RewardName
    {
        get
        {
            return m_PetName.text;
        }
        set
        {
            m_PetName.text = value;
        }
    }
}
