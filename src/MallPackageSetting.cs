using System;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A package of rewards sold in the mall, for gems, gold, energy or real money. Its purchase
/// record is kept by MainGameController under the package id.
/// </summary>
public class MallPackageSetting : PackageSetting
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
	public int progressionLevel;
	public int extraValue;
	public int oriCost;
	public string bgPath = string.Empty;
	public string bannerPath = string.Empty;

	public MallPackageSetting(JSONNode node) : base(node)
	{
		packageType = (PackageType)node["package_type"].AsInt;
		eventId = node["event_id"].Value;
		progressionLevel = node["progression_level"].AsInt;
		extraValue = node["extra_value"].AsInt;
		oriCost = node["ori_cost"].AsInt;
		bgPath = node["bg_path"].Value;
		bannerPath = node["banner_path"].Value;
	}

	/// <summary>
	/// The player's record for a package id from any of the daily, normal, weekly or monthly
	/// records; null when it was never bought.
	/// </summary>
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
