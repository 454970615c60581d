using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// What the mall's packages and period packages share: cost, limits, unlock, time slots and
/// rewards.
/// </summary>
public class PackageSetting : ProductSetting
{
	public RewardType costType;
	public int assetValue;
	public int purchaseLimit;
	public int vipExp;
	public int levelRequirement;
	public int unlockPackageId;
	public bool needTrigger;
	public string iconUrl = string.Empty;
	public List<PlayerData.Timeslot> timeslot = new List<PlayerData.Timeslot>();
	public List<RewardData> rewards = new List<RewardData>();
	/// <summary>
	/// The setting as the server sent it; the reward popup reads its "reward_list".
	/// </summary>
	public JSONNode node;

	public PackageSetting(JSONNode node) : base(node)
	{
		this.node = node;
		costType = (RewardType)node["cost_type"].AsInt;
		assetValue = node["asset_value"].AsInt;
		purchaseLimit = node["purchase_limit"].AsInt;
		vipExp = node["vip_exp"].AsInt;
		levelRequirement = node["level_requirement"].AsInt;
		unlockPackageId = node["unlock_package_id"].AsInt;
		needTrigger = node["need_trigger"].AsBool;
		iconUrl = node["icon_url"].Value;
		if (node["timeslot_detail"] != null && node["timeslot_detail"].Count > 0)
		{
			timeslot.Add(new PlayerData.Timeslot(id.ToString(), node["timeslot_detail"]));
		}
		foreach (JSONNode reward in node["reward_list"].AsArray)
		{
			rewards.Add(new RewardData(reward));
		}
	}

	/// <summary>
	/// The player's record for this package from any of the daily, normal, weekly or monthly
	/// records; null when it was never bought.
	/// </summary>
	public virtual PurchasedPackage FindPurchaseRecord()
	{
		return MallPackageSetting.FindPurchaseRecord(id);
	}

	/// <summary>
	/// False once the purchase limit is reached; a limit of 0 means no limit.
	/// </summary>
	public bool CouldBuy()
	{
		if (purchaseLimit <= 0)
		{
			return true;
		}
		PurchasedPackage record = FindPurchaseRecord();
		return record == null || record.purchaseCount < purchaseLimit;
	}

	/// <summary>
	/// A package that names another package to unlock it is shown only after that one was bought.
	/// </summary>
	public bool UnlockByPackage()
	{
		if (unlockPackageId == 0)
		{
			return true;
		}
		PurchasedPackage record = MallPackageSetting.FindPurchaseRecord(unlockPackageId);
		return record != null && record.purchaseCount > 0;
	}
}
