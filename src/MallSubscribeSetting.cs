using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A subscription (monthly card): rewards given at once and every day while it runs.
/// </summary>
public class MallSubscribeSetting : ProductSetting
{
	public string iconPath = string.Empty;
	public int vipExp;
	public List<RewardData> dailyReward = new List<RewardData>();
	public List<RewardData> bonusReward = new List<RewardData>();

	public MallSubscribeSetting(JSONNode node) : base(node)
	{
		iconPath = node["icon_path"].Value;
		vipExp = node["vip_exp"].AsInt;
		foreach (JSONNode reward in node["daily_reward"].AsArray)
		{
			dailyReward.Add(new RewardData(reward));
		}
		foreach (JSONNode reward in node["bonus_reward"].AsArray)
		{
			bonusReward.Add(new RewardData(reward));
		}
	}
}
