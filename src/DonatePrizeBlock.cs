/*
 * Displays one prize as an asset icon plus an amount label; setting Amount also rewrites the
 * label, and AssetType reads and writes straight through to the icon module.
 */
using UnityEngine;

public class DonatePrizeBlock : MonoBehaviour
{
    [SerializeField]
    protected AssetIconModule     m_AssetIcon;
    [SerializeField]
    protected UILabel             m_LabAmount;

    private int _amount;

    public int Amount
    {
        get
        {
            return _amount;
        }
        set
        {
            _amount = value;
            m_LabAmount.text = _amount.ToString();
        }
    }

    public RewardType AssetType
    {
        get
        {
            return m_AssetIcon.AssetType;
        }
        set 
        {
            m_AssetIcon.AssetType = value;
        }
    }

}
