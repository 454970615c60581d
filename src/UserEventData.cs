/*
 * Holds the player's event progress parsed from JSON. Exp and energy are ReactiveProperty values,
 * so subscribers see their changes. The constructor creates those properties, and
 * UpdateUserEventData sets their values in place, which keeps existing subscriptions. Server
 * tiers, including claimed ones, are stored 0-based, so tier 1 becomes level 0.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using UniRx;

public struct UserEventData
{
	public int level;
	public ReactiveProperty<int> exp;
	public int boosterLevel;
	public List<int> rewardLevel;
	public int enRefillCount;
	public long enLastRefillTime;
	public ReactiveProperty<int> energy;

	public UserEventData(JSONNode node)
	{
		level = node["tier"].AsInt - 1;
		exp = new ReactiveProperty<int>(node["exp"].AsInt);
		boosterLevel = node["intimacy_tier"].AsInt;

		rewardLevel = new List<int>();
		if (node["claimed_tiers"] != null && node["claimed_tiers"].Value != null) {
			foreach (JSONNode tier in node["claimed_tiers"].AsArray.Childs) {
				rewardLevel.Add(tier.AsInt - 1);
			}
		}

		enRefillCount = node["energy_purchased_count"].AsInt;
		enLastRefillTime = node["energy_refilled_at"].AsLong;
		energy = new ReactiveProperty<int>(node["energy"].AsInt);
	}

	/// <summary>
	/// Because this is a struct, calling this on a copy changes only that copy's plain fields,
	/// while exp and energy are references shared with the original.
	/// </summary>
	public void UpdateUserEventData(JSONNode node)
	{
		level = node["tier"].AsInt - 1;
		exp.Value = node["exp"].AsInt;
		boosterLevel = node["intimacy_tier"].AsInt;

		rewardLevel = new List<int>();
		if (node["claimed_tiers"] != null && node["claimed_tiers"].Value != null) {
			foreach (JSONNode tier in node["claimed_tiers"].AsArray.Childs) {
				rewardLevel.Add(tier.AsInt - 1);
			}
		}

		enRefillCount = node["energy_purchased_count"].AsInt;
		enLastRefillTime = node["energy_refilled_at"].AsLong;
		energy.Value = node["energy"].AsInt;
	}
}
