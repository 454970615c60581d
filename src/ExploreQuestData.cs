/*
 * Holds one player explore quest parsed from a server JSON node. Each field is set only when its
 * key is present, so absent keys leave null, 0 or false. questSetting resolves the static setting
 * through setting_id on every access.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using SimpleJSON;

public class ExploreQuestData
{

	public string quest_id;
	public string setting_id;
	public long start_time;
	public long end_time;
	public bool success;
	public bool bigSuccess;

	public List<RewardData> rewardList;
	public List<string> pet_id_list;
	public List<string> pet_god_id_list;
	public int bigSuccessBattleStatus;
	public JSONNode petsNode;
	public JSONNode godsNode;

	//0 = 未探索
	//1 = 探索中
	//2 = 已探索
	public int status;



	/// <summary>
	/// With a null node nothing is set and the three lists stay null; otherwise each list is
	/// created, possibly empty.
	/// </summary>
	public ExploreQuestData(JSONNode node)
	{
		if(node != null)
		{
			if(node["quest_id"] != null)
			{
				quest_id = node["quest_id"].Value;
			}

			if(node["setting_id"] != null)
			{
				setting_id = node["setting_id"].Value;
			}

			if(node["start_time"] != null)
			{
				start_time = node["start_time"].AsLong;
			}

			if(node["end_time"] != null)
			{
				end_time = node["end_time"].AsLong;
			}

            if (node["success"] != null)
            {
                // Flags arrive as integers, and any value above 0 counts as true.
                success = node["success"].AsInt > 0;
            }
            if (node["bigSuccess"] != null)
            {
                bigSuccess = node["bigSuccess"].AsInt > 0;
            }


			rewardList = new List<RewardData>();
			// The entry is read as an array only when its Value string is null or empty, so a
			// plain scalar value leaves the list empty.
			if(node["rewardList"] != null && string.IsNullOrEmpty(node["rewardList"].Value))
			{
				foreach (var reward in node["rewardList"].AsArray) {
					rewardList.Add(new RewardData(reward));
				}
			}

			pet_id_list = new List<string>();
			if(node["pet_id_list"] != null && string.IsNullOrEmpty(node["pet_id_list"].Value))
			{
				// The raw array is kept next to the id list; petsNode and godsNode stay null when
				// their list is skipped.
				petsNode = node["pet_id_list"];
				foreach (var pet in node["pet_id_list"].AsArray) {
					pet_id_list.Add(pet.Value);
				}
			}

			pet_god_id_list = new List<string>();
			if(node["pet_god_id_list"] != null && string.IsNullOrEmpty(node["pet_god_id_list"].Value))
			{
				godsNode = node["pet_god_id_list"];
				foreach (var pet in node["pet_god_id_list"].AsArray) {
					pet_god_id_list.Add(pet.Value);
				}
			}

			if(node["status"] != null)
			{
				status = node["status"].AsInt;
			}

			if(node["bigSuccessBattleStatus"] != null)
			{
				bigSuccessBattleStatus = node["bigSuccessBattleStatus"].AsInt;
			}

		}
	}

	public ExploreQuestSetting questSetting
	{
		get
		{
			// Returns null when setting_id is not among the server settings, so callers that read
			// its fields directly need the settings loaded.
			if(ServerSettingManager.Instance.dict_AllExploreQuestSetting.ContainsKey(setting_id))
			{
				return ServerSettingManager.Instance.dict_AllExploreQuestSetting[setting_id];
			}

			return null;
		}
	}

}
