using UnityEngine;

/// <summary>
/// The dialog that confirms an item exchange: it shows what is given and what is received, and
/// the exchange element hooks its two buttons.
/// </summary>
public class AddIcon : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel messageLabel;
	public UILabel confirmLabel;
	public UILabel cancelLabel;
	public UIGrid exchangeGrid;
	public UIGrid rewardGrid;
	public UIButton confimBtn;
	public UIButton cancelBtn;

	public ExchangeItemData m_exchangeItemData;

	/// <summary>
	/// One reward icon per cost and per reward of the exchange.
	/// </summary>
	public void CreateSprite()
	{
		exchangeGrid.RemoveAllChild();
		rewardGrid.RemoveAllChild();
		foreach (RewardData data in m_exchangeItemData.ExchangeDataList)
		{
			AddRewardIcon(exchangeGrid, data);
		}
		foreach (RewardData data in m_exchangeItemData.RewardDataList)
		{
			AddRewardIcon(rewardGrid, data);
		}
		exchangeGrid.Reposition();
		rewardGrid.Reposition();
	}

	private void AddRewardIcon(UIGrid grid, RewardData data)
	{
		GameObject iconObj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab"));
		RewardIconController icon = iconObj.GetComponent<RewardIconController>();
		icon.SetupRewardData(data);
		icon.transform.parent = grid.transform;
		icon.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
	}

	public void UpdateLocalization()
	{
		titleLabel.text = Localization.Get("notice");
		messageLabel.text = Localization.Get("exchange") + "?";
		confirmLabel.text = Localization.Get("confirm");
		cancelLabel.text = Localization.Get("cancel");
	}
}
