/*
 * Parses the WhatSex event's server JSON into plain objects and keeps them in a lazily created
 * manager singleton. Setting data nests the event group, its threads, their sub-threads and the
 * messages of each sub-thread, and each level is built by its constructor from a SimpleJSON node.
 * User data nests progress records by event, thread and sub-thread id and also carries the unlock
 * lists. WhatSexManager reads both kinds of data. It works out which sub-threads are unlocked from
 * the finished ones, checks hidden-event unlocks and filters mall packages for the shop. In
 * OnCheck it keeps a locally saved list of unlocked sub-threads that have no recorded messages.
 * Settings and user data must both be loaded before the manager's query methods run.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Settings for one event. whatsexGroupSetting stays null when the JSON has no group_setting, while
/// thread_setting is always created, and stays empty if the key is absent.
/// </summary>
public class WhatSexSettingData
{
	public WhatSexGroupSetting whatsexGroupSetting;
	public Dictionary<string, WhatSexThreadSetting> thread_setting;

	public WhatSexSettingData(SimpleJSON.JSONNode node)
	{
		if (node["group_setting"] != null)
		{
			whatsexGroupSetting = new WhatSexGroupSetting(node["group_setting"]);
		}

		thread_setting = new Dictionary<string, WhatSexThreadSetting>();
		if (node["thread_setting"] != null)
		{
			foreach (var list in node["thread_setting"].JSONDict)
			{
				// Keys come straight from the JSON object's property names, not from the parsed
				// thread_id.
				thread_setting.Add(list.Key, new WhatSexThreadSetting(list.Value));
			}
		}
	}
}

/// <summary>
/// Event-level settings; each flag is true only when its JSON value is exactly 1, and any other
/// number gives false.
/// </summary>
public class WhatSexGroupSetting
{
	public int		event_id; //活動ID
	public string name; //活動名稱
	public long start_time; //開始時間
	public long end_time; //結束時間
	public int event_type; //活動類型 0: 週期型活動 1: 固定期間型活動
	public string icon_path; //圖片路徑
	public string gray_icon_path; //灰色圖片路徑
	public bool active; //是否啟用
	public bool hidden; //是否為隱藏活動
	public int order; //順序
	public int is_replica; //否為複刻活動

	public WhatSexGroupSetting(SimpleJSON.JSONNode node)
	{
		active = node["active"].AsInt == 1 ? true : false;
		hidden = node["hidden"].AsInt == 1 ? true : false;
		event_id = node["event_id"].AsInt;
		name = node["name"];
		start_time = node["start_time"].AsLong;
		end_time = node["end_time"].AsLong;
		event_type = node["event_type"].AsInt;
		icon_path = node["icon_path"];
		gray_icon_path = node["gray_icon_path"];
		// The JSON key order_no is stored as order.
		order = node["order_no"].AsInt;
		is_replica = node["is_replica"].AsInt;
	}
}

/// <summary>
/// One thread of an event; as in the group, a flag needs the value 1, and sub-threads are keyed by
/// the JSON property names.
/// </summary>
public class WhatSexThreadSetting
{
	public int thread_id;
	public int event_id;
	public string name;
	public long start_time;
	public long end_time;
	public int thread_type;
	public bool hidden;
	public bool active;
	public int order;

	public Dictionary<string, WhatSexSubThreadSetting> sub_thread_setting;

	public WhatSexThreadSetting(SimpleJSON.JSONNode node)
	{
		thread_id = node["thread_id"].AsInt;
		event_id = node["event_id"].AsInt;
		name = node["name"];
		start_time = node["start_time"].AsLong;
		end_time = node["end_time"].AsLong;
		thread_type = node["thread_type"].AsInt;
		hidden = node["hidden"].AsInt == 1 ? true : false;
		active = node["active"].AsInt == 1 ? true : false;
		order = node["order_no"].AsInt;

		sub_thread_setting = new Dictionary<string, WhatSexSubThreadSetting>();
		if (node["sub_thread_setting"] != null)
		{
			foreach (var list in node["sub_thread_setting"].JSONDict)
			{
				sub_thread_setting.Add(list.Key, new WhatSexSubThreadSetting(list.Value));
			}
		}
	}
}

/// <summary>
/// One sub-thread within a thread. next_sub_thread_id names the sub-thread that opens once this one
/// is finished, and sub_thread_head marks a sub-thread that is open from the start;
/// GetSubTreadUnlock and OnCheck use both.
/// </summary>
public class WhatSexSubThreadSetting
{
	public int sub_thread_id;
	public int thread_id;
	public int event_id;
	public string name;
	public string icon_path;
	public List<string> pet_group;
	public int order;
	public int next_sub_thread_id;
	public bool sub_thread_head;


	public Dictionary<string, WhatSexMessageJson> message_json;

	public WhatSexSubThreadSetting(SimpleJSON.JSONNode node)
	{
		sub_thread_head = node["sub_thread_head"].AsInt == 1 ? true : false;
		next_sub_thread_id = node["next_sub_thread_id"].AsInt;
		icon_path = node["icon_path"];
		sub_thread_id = node["sub_thread_id"].AsInt;
		thread_id = node["thread_id"].AsInt;
		event_id = node["event_id"].AsInt;
		order = node["order_no"].AsInt;
		name = node["name"];

		pet_group = new List<string>();
		if (node["pet_group"] != null)
		{
			// Each array element is added as its string value.
			foreach (SimpleJSON.JSONNode list in node["pet_group"].AsArray)
			{
				pet_group.Add(list);
			}
		}

		message_json = new Dictionary<string, WhatSexMessageJson>();
		if (node["message_json"] != null)
		{
			foreach (var list in node["message_json"].JSONDict)
			{
				message_json.Add(list.Key, new WhatSexMessageJson(list.Value));
			}
		}
	}
}

/// <summary>
/// One chat message. cost is the energy needed to choose it, and item_collect lists the items or
/// gems it also needs; WhatSexChoseMessage checks both before sending the choice. The CG and voice
/// settings stay null when absent.
/// </summary>
public class WhatSexMessageJson
{
	public string id;
	public int message_type;
	public string message_text;
	public string sender;
	public List<int> post_message;
	public int cost;
	public List<RewardData> item_collect;
	public WhatSexBonusCGSetting bouns_cg_setting;
	public WhatSexVoiceSetting voice_setting;

	public WhatSexMessageJson(SimpleJSON.JSONNode node)
	{
		id = node["id"];
		message_type = node["message_type"].AsInt;
		message_text = node["message_text"];
		sender = node["sender"];
		post_message = new List<int>();
		if (node["post_message"] != null)
		{
			foreach (SimpleJSON.JSONNode list in node["post_message"].AsArray)
			{
				post_message.Add(list.AsInt);
			}
		}
		cost = node["cost"].AsInt;
		item_collect = new List<RewardData>();
		if (node["item_collect"] != null)
		{
			foreach (SimpleJSON.JSONNode list in node["item_collect"].AsArray)
			{
				item_collect.Add(new RewardData(list));
			}
		}

		if (node["bouns_cg_setting"] != null)
		{
			bouns_cg_setting = new WhatSexBonusCGSetting(node["bouns_cg_setting"]);
		}

		if (node["voice_setting"] != null)
		{
			voice_setting = new WhatSexVoiceSetting(node["voice_setting"]);
		}
	}
}

public class WhatSexBonusCGSetting
{
	public string cg_id; //cgID
	public string pet_id; //petId

	public WhatSexBonusCGSetting(SimpleJSON.JSONNode node)
	{
		cg_id = node["cg_id"];
		pet_id = node["pet_id"];
	}
}

public class WhatSexVoiceSetting
{
	public string voice_name; //語音名稱
	public int voice_size; //語音檔大小 (bytes)

	public WhatSexVoiceSetting(SimpleJSON.JSONNode node)
	{
		voice_name = node["voice_name"];
		voice_size = node["voice_size"].AsInt;
	}
}

/// <summary>
/// Energy rules, for example refill_period 300 with refill_unit 1 gives one point every five
/// minutes up to max_energy.
/// </summary>
public class WhatSexEnergySetting
{
	public int id; //設定ID
	public int max_energy; //体力上限值
	public int refill_period; //體力恢復間隔(sec.)
	public int refill_unit; //每次體力恢復量
	public List<WhatSexPurchaseData> purchase_data; //購買訊息
	public WhatSexEnergySetting(SimpleJSON.JSONNode node)
	{
		id = node["id"].AsInt;
		max_energy = node["max_energy"].AsInt;
		refill_period = node["refill_period"].AsInt;
		refill_unit = node["refill_unit"].AsInt;
		purchase_data = new List<WhatSexPurchaseData>();
		if (node["purchase_data"] != null)
		{
			foreach (SimpleJSON.JSONNode list in node["purchase_data"].AsArray)
			{
				purchase_data.Add(new WhatSexPurchaseData(list));
			}
		}
	}
}

public class WhatSexPurchaseData
{
	public int purchase_type; //購買次數
	public int purchase_energy; //體力購買量
	public List<RewardData> purchase_cost; //購買消費

	public WhatSexPurchaseData(SimpleJSON.JSONNode node)
	{
		purchase_type = node["purchase_type"].AsInt;
		purchase_energy = node["purchase_energy"].AsInt;
		purchase_cost = new List<RewardData>();
		if (node["purchase_cost"] != null)
		{
			foreach (SimpleJSON.JSONNode list in node["purchase_cost"].AsArray)
			{
				purchase_cost.Add(new RewardData(list));
			}
		}
	}
}

/// <summary>
/// Player state for the event as returned by the server, including the reply to each message
/// selection.
/// </summary>
public class WhatSexUserData
{
	public int energy;
	public long energy_refilled_at;
	public int energy_purchased_count;

	/// <summary>
	/// Indexed as user_records[event_id][thread_id][sub_thread_id], all with string keys, the same
	/// way OnCheck reads it.
	/// </summary>
	public Dictionary<string,		//event_id
		Dictionary<string,		//thread_id		
		Dictionary<string,		//sub_thread_id			
		WhatSexUserRecords>>> user_records;//進度資訊

	public WhatSexUserUnlockRecords user_unlock_records;

	public WhatSexUserData(SimpleJSON.JSONNode node)
	{
		energy = node["energy"].AsInt;
		energy_refilled_at = node["energy_refilled_at"].AsLong;
		energy_purchased_count = node["energy_purchased_count"].AsInt;

		user_records = new Dictionary<string, Dictionary<string, Dictionary<string, WhatSexUserRecords>>>();
		if (node["user_records"] != null)
		{
			foreach (var list in node["user_records"].JSONDict)
			{
				// The ContainsKey guards keep the first entry when a key repeats, instead of
				// letting Add throw.
				if (!user_records.ContainsKey(list.Key))
				{
					user_records.Add(list.Key, new Dictionary<string, Dictionary<string, WhatSexUserRecords>>());
				}

				foreach (var threadlist in list.Value.JSONDict)
				{
					if (!user_records[list.Key].ContainsKey(threadlist.Key))
					{
						user_records[list.Key].Add(threadlist.Key, new Dictionary<string, WhatSexUserRecords>());
					}

					foreach (var subthreadlist in threadlist.Value.JSONDict)
					{
						if (!user_records[list.Key][threadlist.Key].ContainsKey(subthreadlist.Key))
						{
							user_records[list.Key][threadlist.Key].Add(subthreadlist.Key, new WhatSexUserRecords(subthreadlist.Value));
						}
					}
				}
			}
		}

		// Built even when user_unlock_records is absent, so both unlock lists always exist, though
		// they may be empty.
		user_unlock_records = new WhatSexUserUnlockRecords(node["user_unlock_records"]);
	}
}


/// <summary>
/// Stored with JsonUtility under the "WhatSex" PlayerPrefs key; list holds "event_thread_sub"
/// strings such as "3_1_7".
/// </summary>
public class WhatSexPlayerPrefs
{
	public List<string> list;
}


/// <summary>
/// An empty message_record means no message of the sub-thread has been recorded yet; OnCheck relies
/// on this.
/// </summary>
public class WhatSexUserRecords
{
	public int event_id; //活動ID
	public int thread_id; //线馆ID
	public int sub_thread_id; //系列ID
	public List<string> sub_thread_data;

	public List<string> message_record;

	public WhatSexUserRecords(SimpleJSON.JSONNode node)
	{
		event_id = node["event_id"].AsInt;
		thread_id = node["thread_id"].AsInt;
		sub_thread_id = node["sub_thread_id"].AsInt;

		sub_thread_data = new List<string>();
		if (node["sub_thread_data"] != null)
		{
			foreach (SimpleJSON.JSONNode list in node["sub_thread_data"].AsArray)
			{
				sub_thread_data.Add(list);
			}
		}

		message_record = new List<string>();
		if (node["message_record"] != null)
		{
			foreach (SimpleJSON.JSONNode list in node["message_record"].AsArray)
			{
				message_record.Add(list);
			}
		}
	}
}

/// <summary>
/// sub_thread_finish_records holds finished sub-thread ids as strings; CheckUnlock searches
/// unlock_hidden_records by substring.
/// </summary>
public class WhatSexUserUnlockRecords
{
	public List<string> unlock_hidden_records;
	public List<string> sub_thread_finish_records;

	public WhatSexUserUnlockRecords(SimpleJSON.JSONNode node)
	{
		unlock_hidden_records = new List<string>();
		if (node["unlock_hidden_records"] != null)
		{
			foreach (SimpleJSON.JSONNode list in node["unlock_hidden_records"].AsArray)
			{
				unlock_hidden_records.Add(list);
			}
		}

		sub_thread_finish_records = new List<string>();
		if (node["sub_thread_finish_records"] != null)
		{
			foreach (SimpleJSON.JSONNode list in node["sub_thread_finish_records"].AsArray)
			{
				sub_thread_finish_records.Add(list);
			}
		}
	}
}

public class WhatSexManager
{
	/// <summary>
	/// Created on first access to Instance, and every caller then shares this one object.
	/// </summary>
	private static WhatSexManager _instance;


	public Dictionary<string, WhatSexSettingData> whatSexSettingDatas = new Dictionary<string, WhatSexSettingData>();

	public WhatSexUserData whatSexUserData;

	public WhatSexEnergySetting energy_settings;
	/// <summary>
	/// The energy that WhatSexChoseMessage compares against a message's cost; nothing in this class
	/// sets it, and it is kept apart from whatSexUserData.energy.
	/// </summary>
	public int curEnergy;

	public static WhatSexManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new WhatSexManager();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Returns true when keyID is the next_sub_thread_id of some finished sub-thread. It maps every
	/// sub-thread of every loaded event by its numeric id, then follows each finished id to its
	/// successor. For example, finishing "12", whose next_sub_thread_id is 13, makes
	/// GetSubTreadUnlock("13") true. Finished ids that have no setting are ignored. If two
	/// sub-threads in any events share an id, Add throws. The map is rebuilt on every call.
	/// </summary>
	public bool GetSubTreadUnlock(string keyID)
	{
		Dictionary<string, WhatSexSubThreadSetting> ColorFulDic = new Dictionary<string, WhatSexSubThreadSetting>();
		List<string> StoryFulDic = new List<string>();

		foreach (var list in WhatSexManager.Instance.whatSexSettingDatas)
		{
			foreach (var threadlist in list.Value.thread_setting)
			{
				foreach (var subthreadlist in threadlist.Value.sub_thread_setting)
				{
					ColorFulDic.Add(subthreadlist.Value.sub_thread_id.ToString(), subthreadlist.Value);
				}
			}
		}

		foreach (var list in WhatSexManager.Instance.whatSexUserData.user_unlock_records.sub_thread_finish_records)
		{
			if (ColorFulDic.ContainsKey(list))
			{
				StoryFulDic.Add(ColorFulDic[list].next_sub_thread_id.ToString());
			}
		}

		return StoryFulDic.Contains(keyID);
	}

	/// <summary>
	/// This is a substring match, not equality: a key such as "5_" matches any record that contains
	/// "5_". An empty list gives false.
	/// </summary>
	public bool CheckUnlock(string key)
	{
		bool result = false;
		foreach (var list in whatSexUserData.user_unlock_records.unlock_hidden_records)
		{
			if (list.Contains(key))
			{
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// WhatSex mall packages paid with gems, handed to the shop popup as gemPackages.
	/// </summary>
	public static List<System.Object> GetGemPackage()
	{
		List<System.Object> packages = new List<System.Object>();

		foreach (MallPackageSetting pkg in ServerSettingManager.Instance.dict_MallPackageSetting.Values)
		{
			if (pkg.packageType == MallPackageSetting.PackageType.WhatSex && pkg.costType == RewardType.Gem)
			{
				packages.Add(pkg);
			}
		}

		return packages;
	}


	/// <summary>
	/// The same filter for packages paid with real money, handed to the shop popup as goldPackages.
	/// </summary>
	public static List<System.Object> GetNutakuGoldPackage()
	{
		List<System.Object> packages = new List<System.Object>();

		foreach (MallPackageSetting pkg in ServerSettingManager.Instance.dict_MallPackageSetting.Values)
		{
			if (pkg.packageType == MallPackageSetting.PackageType.WhatSex && pkg.costType == RewardType.RealMoney)
			{
				packages.Add(pkg);
			}
		}
		return packages;
	}

	/// <summary>
	/// Maintains the saved list of sub-thread keys that are open but have no recorded messages.
	/// Only events that are not hidden, or whose id plus "_" is found by CheckUnlock, are visited.
	/// A key is added when the sub-thread is a head or follows a finished one, the server holds a
	/// record for it, and that record's message_record is empty; a key is never added twice. For
	/// events whose event_type is not 0, each sub-thread key is removed once the event's end_time
	/// has passed.
	/// </summary>
	public void OnCheck()
	{
		foreach (var whatSexGroupData in WhatSexManager.Instance.whatSexSettingDatas)
		{
			// whatsexGroupSetting is read here without a null check, so every settings entry needs
			// a group_setting.
			if (!whatSexGroupData.Value.whatsexGroupSetting.hidden || WhatSexManager.Instance.CheckUnlock(whatSexGroupData.Value.whatsexGroupSetting.event_id + "_"))
			{
				foreach (var list in whatSexGroupData.Value.thread_setting)
				{
					foreach (var subthread in list.Value.sub_thread_setting)
					{
						if (WhatSexManager.Instance.GetSubTreadUnlock(subthread.Value.sub_thread_id.ToString()) || subthread.Value.sub_thread_head)
						{
							WhatSexPlayerPrefs WhatSexPlayerPrefs = new WhatSexPlayerPrefs();
							WhatSexPlayerPrefs.list = new List<string>();

							// The list starts empty and is replaced by the stored one when a saved
							// value exists.
							if (PlayerPrefs.HasKey("WhatSex"))
							{
								WhatSexPlayerPrefs = JsonUtility.FromJson<WhatSexPlayerPrefs>(PlayerPrefs.GetString("WhatSex"));
							}

							if (!WhatSexPlayerPrefs.list.Contains(subthread.Value.event_id + "_" + subthread.Value.thread_id + "_" + subthread.Value.sub_thread_id) && WhatSexManager.Instance.whatSexUserData.user_records.ContainsKey(subthread.Value.event_id.ToString()) && WhatSexManager.Instance.whatSexUserData.user_records[subthread.Value.event_id.ToString()].ContainsKey(subthread.Value.thread_id.ToString()) &&
									  WhatSexManager.Instance.whatSexUserData.user_records[subthread.Value.event_id.ToString()][subthread.Value.thread_id.ToString()].ContainsKey(subthread.Value.sub_thread_id.ToString()) && WhatSexManager.Instance.whatSexUserData.user_records[subthread.Value.event_id.ToString()][subthread.Value.thread_id.ToString()][subthread.Value.sub_thread_id.ToString()].message_record.Count == 0)
							{
								WhatSexPlayerPrefs.list.Add(subthread.Value.event_id + "_" + subthread.Value.thread_id + "_" + subthread.Value.sub_thread_id);
							}

							// The list is written back even when nothing was added, re-read and
							// saved once per qualifying sub-thread.
							PlayerPrefs.SetString("WhatSex", JsonUtility.ToJson(WhatSexPlayerPrefs));
							PlayerPrefs.Save();
						}

						if (PlayerPrefs.HasKey("WhatSex") && whatSexGroupData.Value.whatsexGroupSetting.event_type != 0)
						{
							long lastTime = whatSexGroupData.Value.whatsexGroupSetting.end_time;
							// This value is negative once end_time is behind
							// ServerUnixForCountDown; for example, an end of 1000 and a server
							// time of 1010 give -10, so the event has ended.
							long curTime = lastTime - GameTime.Instance.ServerUnixForCountDown;
							if (curTime < 0)
							{
								WhatSexPlayerPrefs WhatSexPlayerPrefs = new WhatSexPlayerPrefs();
								WhatSexPlayerPrefs.list = new List<string>();

								WhatSexPlayerPrefs = JsonUtility.FromJson<WhatSexPlayerPrefs>(PlayerPrefs.GetString("WhatSex"));
								if (WhatSexPlayerPrefs.list.Contains(subthread.Value.event_id + "_" + subthread.Value.thread_id + "_" + subthread.Value.sub_thread_id))
								{
									WhatSexPlayerPrefs.list.Remove(subthread.Value.event_id + "_" + subthread.Value.thread_id + "_" + subthread.Value.sub_thread_id);
								}

								PlayerPrefs.SetString("WhatSex", JsonUtility.ToJson(WhatSexPlayerPrefs));
								PlayerPrefs.Save();
							}
						}
					}
				}
			}
		}
	}
}
