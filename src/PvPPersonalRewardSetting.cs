/*
 * Builds one PVP reward setting from a JSON node, copying id, name, description and pvp group when
 * each key is present. Rewards are collected into a list: the exploits entry first if present,
 * then each element of the others array in order. With a null node, every field, including
 * rewards, stays at its default.
 */
using System.Collections.Generic;
using SimpleJSON;

public class PvPPersonalRewardSetting 
{
	public int  id;
	public string name;
	public string description;
	public string pvpGroup;

	public List<RewardData> rewards;
	
	public PvPPersonalRewardSetting(JSONNode node)
	{
		if (node != null)
		{
			if (node["id"] != null)
			{
				id = node["id"].AsInt;
			}

			if (node["name"] != null)
			{
				name = node["name"].Value;
			}

			if (node["description"] != null)
			{
				description = node["description"].Value;
			}

			if (node["pvp_group"] != null)
			{
				pvpGroup = node["pvp_group"].Value;
			}

			// Created before checking for a reward key, so a non-null node always yields a list,
			// empty when no rewards are given.
			rewards = new List<RewardData>();
			if (node["reward"] != null)
			{
				if (node ["reward"] ["exploits"] != null) 
				{
					rewards.Add(new RewardData(node["reward"]["exploits"]));
				}

				if (node["reward"]["others"] != null)
				{
					foreach (JSONNode jsonNode in node["reward"]["others"].AsArray)
						rewards.Add(new RewardData(jsonNode));
				}
			}
		}
	}
}
