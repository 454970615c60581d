/*
 * Reads a purchase option's id and its cost and "reward" arrays, converting every element to
 * RewardData.
 */
using System.Linq;
using SimpleJSON;

public struct GoldPurchaseSetting
{
	public int id;
	public RewardData[] cost;
	public RewardData[] rewards;

	public GoldPurchaseSetting(JSONNode node)
	{
		id = node["id"].AsInt;
		cost = node["cost"].AsArray.Childs.Select(x => new RewardData(x)).ToArray();
		rewards = node["reward"].AsArray.Childs.Select(x => new RewardData(x)).ToArray();
	}
}
