using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A chest of the death match total-win bar: claimable once the player's total wins reach
/// winCount, once.
/// </summary>
public class DeathMatchTotalWinReward
{
	public int id;
	public int winCount;
	public List<RewardData> rewards = new List<RewardData>();

	public DeathMatchTotalWinReward(JSONNode node)
	{
		id = node["id"].AsInt;
		winCount = node["win_count"].AsInt;
		foreach (JSONNode reward in node["rewards"].AsArray)
		{
			rewards.Add(new RewardData(reward));
		}
	}

	public bool isAvailable
	{
		get { return DeathMatchManager.instance.ownPlayer.totalWin >= winCount; }
	}

	public bool isClaimed
	{
		get { return DeathMatchManager.instance.ownPlayer.claimedTotalWinRewards.Contains(id); }
	}
}
