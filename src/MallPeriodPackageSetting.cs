using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A package sold again every day, week or month; its purchase count is kept in the player's
/// period package records and resets at the package's reset time.
/// </summary>
public class MallPeriodPackageSetting : ProductSetting
{
	/// <summary>
	/// The number is the tab index of the period package page.
	/// </summary>
	public enum PackageType
	{
		Daily = 0,
		Weekly = 1,
		Monthly = 2,
	}

	public PackageType packageType;
	public RewardType costType;
	public int assetValue;
	public int purchaseLimit;
	public int vipExp;
	public int levelRequirement;
	public int unlockPackageId;
	public bool needTrigger;
	public bool isFree;
	public string iconUrl = string.Empty;
	/// <summary>
	/// Seconds after midnight at which the period resets.
	/// </summary>
	public float dailyResetTime;
	public int weeklyResetDay;
	public int monthlyResetDay;
	public List<PlayerData.Timeslot> timeslot = new List<PlayerData.Timeslot>();
	public List<RewardData> rewards = new List<RewardData>();
	/// <summary>
	/// The setting as the server sent it; the reward popup reads its "reward_list".
	/// </summary>
	public JSONNode node;

	public MallPeriodPackageSetting(JSONNode node) : base(node)
	{
		this.node = node;
		packageType = (PackageType)node["package_type"].AsInt;
		costType = (RewardType)node["cost_type"].AsInt;
		assetValue = node["asset_value"].AsInt;
		purchaseLimit = node["purchase_limit"].AsInt;
		vipExp = node["vip_exp"].AsInt;
		levelRequirement = node["level_requirement"].AsInt;
		unlockPackageId = node["unlock_package_id"].AsInt;
		needTrigger = node["need_trigger"].AsBool;
		isFree = node["is_free"].AsBool;
		iconUrl = node["icon_url"].Value;
		dailyResetTime = node["daily_reset_time"].AsFloat;
		weeklyResetDay = node["weekly_reset_day"].AsInt;
		monthlyResetDay = node["monthly_reset_day"].AsInt;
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
	/// The player's record for this package in the current period; null when not bought yet.
	/// </summary>
	public PurchasedPackage FindPurchaseRecord()
	{
		PurchasedPackage record;
		MainGameController.RunningGame.packagePeriod.TryGetValue(id.ToString(), out record);
		return record;
	}

	/// <summary>
	/// False once the purchase limit of the period is reached; a limit of 0 means no limit.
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
	/// A package that names another package to unlock it is offered only after that one was bought.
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
