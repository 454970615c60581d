using System;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A package of rewards sold in the mall, for gems, gold, energy or real money. Its purchase
/// record is kept by MainGameController under the package id.
/// </summary>
public class MallPackageSetting : ProductSetting
{
	public enum PackageType
	{
		Normal = 0,
		FristPurchase = 1,
		Subspace = 2,
		WhatSex = 3,
	}

	public PackageType packageType;
	public string eventId = string.Empty;
	public RewardType costType;
	public int assetValue;
	public int purchaseLimit;
	public int vipExp;
	public int levelRequirement;
	public int progressionLevel;
	public int unlockPackageId;
	public bool needTrigger;
	public int extraValue;
	public int oriCost;
	public string iconUrl = string.Empty;
	public string bgPath = string.Empty;
	public string bannerPath = string.Empty;
	public List<PlayerData.Timeslot> timeslot = new List<PlayerData.Timeslot>();
	public List<RewardData> rewards = new List<RewardData>();
	/// <summary>
	/// The setting as the server sent it; the reward popup reads its "reward_list".
	/// </summary>
	public JSONNode node;

	public MallPackageSetting(JSONNode node) : base(node)
	{
		this.node = node;
		packageType = (PackageType)node["package_type"].AsInt;
		eventId = node["event_id"].Value;
		costType = (RewardType)node["cost_type"].AsInt;
		assetValue = node["asset_value"].AsInt;
		purchaseLimit = node["purchase_limit"].AsInt;
		vipExp = node["vip_exp"].AsInt;
		levelRequirement = node["level_requirement"].AsInt;
		progressionLevel = node["progression_level"].AsInt;
		unlockPackageId = node["unlock_package_id"].AsInt;
		needTrigger = node["need_trigger"].AsBool;
		extraValue = node["extra_value"].AsInt;
		oriCost = node["ori_cost"].AsInt;
		iconUrl = node["icon_url"].Value;
		bgPath = node["bg_path"].Value;
		bannerPath = node["banner_path"].Value;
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
	public PurchasedPackage FindPurchaseRecord()
	{
		return FindPurchaseRecord(id);
	}

	public static PurchasedPackage FindPurchaseRecord(int packageId)
	{
		MainGameController game = MainGameController.RunningGame;
		string key = packageId.ToString();
		foreach (Dictionary<string, PurchasedPackage> records in new[] { game.packageNormal, game.packageDaily, game.packageWeekly, game.packageMonthly })
		{
			PurchasedPackage record;
			if (records.TryGetValue(key, out record))
			{
				return record;
			}
		}
		return null;
	}

	/// <summary>
	/// Whether the player has bought this package at least once.
	/// </summary>
	public bool Bought()
	{
		PurchasedPackage record = FindPurchaseRecord();
		return record != null && record.purchaseCount > 0;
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
		PurchasedPackage record = FindPurchaseRecord(unlockPackageId);
		return record != null && record.purchaseCount > 0;
	}

	public bool HasEnd()
	{
		foreach (PlayerData.Timeslot ts in timeslot)
		{
			if (ts.HasEnd())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The period of the time slots that ends soonest; null without periods.
	/// </summary>
	public PlayerData.Timeslot.Period GetNext(bool forDisplayIcon = false)
	{
		PlayerData.Timeslot.Period result = null;
		TimeSpan min = TimeSpan.MaxValue;
		foreach (PlayerData.Timeslot ts in timeslot)
		{
			PlayerData.Timeslot.Period period = ts.GetNext();
			if (period != null && (result == null || period.GetRemain(forDisplayIcon).CompareTo(min) < 0))
			{
				min = period.GetRemain(forDisplayIcon);
				result = period;
			}
		}
		return result;
	}

	/// <summary>
	/// Time left in the period that ends soonest; TimeSpan.MaxValue without periods (no end), which
	/// the shop's sorts put last.
	/// </summary>
	public TimeSpan GetRemainTime(bool forDisplayIcon = false)
	{
		PlayerData.Timeslot.Period period = GetNext(forDisplayIcon);
		return period == null ? TimeSpan.MaxValue : period.GetRemain(forDisplayIcon);
	}
}
