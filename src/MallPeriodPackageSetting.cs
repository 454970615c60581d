using SimpleJSON;

/// <summary>
/// A package sold again every day, week or month; its purchase count is kept in the player's
/// period package records and resets at the package's reset time.
/// </summary>
public class MallPeriodPackageSetting : PackageSetting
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
	public bool isFree;
	/// <summary>
	/// Seconds after midnight at which the period resets.
	/// </summary>
	public float dailyResetTime;
	public int weeklyResetDay;
	public int monthlyResetDay;

	public MallPeriodPackageSetting(JSONNode node) : base(node)
	{
		packageType = (PackageType)node["package_type"].AsInt;
		isFree = node["is_free"].AsBool;
		dailyResetTime = node["daily_reset_time"].AsFloat;
		weeklyResetDay = node["weekly_reset_day"].AsInt;
		monthlyResetDay = node["monthly_reset_day"].AsInt;
	}

	/// <summary>
	/// The player's record for this package in the current period; null when not bought yet.
	/// </summary>
	public override PurchasedPackage FindPurchaseRecord()
	{
		PurchasedPackage record;
		MainGameController.RunningGame.packagePeriod.TryGetValue(id.ToString(), out record);
		return record;
	}
}
