/*
 * Shows one cost as an icon plus a number label. The properties pass straight through to the icon
 * and the label, and ShowCost fills both from a RewardData. HasEnoughAsset reads the label text
 * back as the amount to check.
 */
using UnityEngine;

public class GachaCost : MonoBehaviour 
{
    public AssetIconModule icon;
    public UILabel costLabel;

    public RewardType AssetType
    {
        get
        {
            return icon.AssetType;
        }

        set
        {
            icon.AssetType = value;
        }
    }

    public string AssetID
    {
        get
        {
            return icon.AssetID;
        }

        set
        {
            icon.AssetID = value;
        }
    }

    public string Value
    {
        get
        {
            return costLabel.text;
        }

        set
        {
            costLabel.text = value;
        }
    }

    /// <summary>
    /// Example: a label of "120" checks 120. Text that does not parse leaves amountRequire at 0, so
    /// the check runs for 0.
    /// </summary>
    public bool HasEnoughAsset()
    {
    	int amountRequire = 0;
    	bool bTryParse = int.TryParse(Value, out amountRequire);
        return MainGameController.RunningGame.playerInfo.HasEnoughAsset(AssetType, AssetID, amountRequire);
    }

    public void ShowCost(RewardData assetData)
    {
        this.icon.SetAsset(assetData.RewardType, assetData.AssetId);
        this.costLabel.text = assetData.Value.ToString();
    }

    public void SetActive(bool isActive)
    {
        costLabel.gameObject.SetActive(isActive);
        icon.gameObject.SetActive(isActive);
    }
}
