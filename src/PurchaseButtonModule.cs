using UnityEngine;

/// <summary>
/// A buy button that also shows its price: the cost asset's icon and the amount, written after
/// CostTag (for example "x10").
/// </summary>
public class PurchaseButtonModule : UIButtonModule
{
	[SerializeField]
	protected AssetIconModule m_AssetIcon;
	[SerializeField]
	protected UILabel m_CostLabel;

	private int m_Value;
	private string m_CostTag = string.Empty;

	public AssetIconModule AssetIcon
	{
		get { return m_AssetIcon; }
	}

	public RewardType AssetType
	{
		get { return m_AssetIcon.AssetType; }
		set { m_AssetIcon.AssetType = value; }
	}

	public string AssetID
	{
		get { return m_AssetIcon.AssetID; }
		set { m_AssetIcon.AssetID = value; }
	}

	public int Value
	{
		get { return m_Value; }
		set
		{
			m_Value = value;
			UpdateCostLabel();
		}
	}

	public string CostTag
	{
		get { return m_CostTag; }
		set
		{
			m_CostTag = value;
			UpdateCostLabel();
		}
	}

	private void UpdateCostLabel()
	{
		if (m_CostLabel != null)
		{
			m_CostLabel.text = m_CostTag + m_Value.ToString();
		}
	}

	/// <summary>
	/// Shows or hides the price amount.
	/// </summary>
	public void ActivateUIElements(bool enable)
	{
		if (m_CostLabel != null)
		{
			m_CostLabel.gameObject.SetActive(enable);
		}
	}

	public bool HasEnoughAsset()
	{
		return MainGameController.RunningGame.playerInfo.HasEnoughAsset(AssetType, AssetID, Value);
	}
}
