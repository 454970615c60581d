/*
 * Reads one draw machine's configuration from a SimpleJSON node in the constructor and exposes it
 * through properties. Nothing is set unless the node has an id. Most keys are read only when
 * present, leaving field defaults otherwise, while can_use_item, start_time and expiry_time are
 * read without a presence check. The two cost arrays hold up to two RewardData entries each, which
 * SingleCost, SingleExtraCost, MultiCost and MultiExtraCost pick out by position, returning null
 * when an entry is missing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

public class DataDrawMachine {

	int m_MachineID;
	List<string> m_PoolList;
	List<BannerData> m_BannerDataList;
	bool m_CanUseTicket;
	bool m_CanMultiDraw;
	int m_StartTime;
	int m_ExpiryTime;
	bool m_CanUseFreeDraw;
	int sorting;
	string menuBannerPath;
	PlayerData.Timeslot.PeriodType m_timeslottype;
	PlayerData.Timeslot m_timeslot;
	string description = string.Empty;

	public RewardData[] DrawOnceCostList;
	public RewardData[] DrawTenCostList;

	public DataDrawMachine(JSONNode nodeData)
	{
		// With a null node or no id, every field keeps its default and BannerDataList stays null.
		if (nodeData != null && nodeData["id"] != null) {
			MachineID = nodeData["id"].AsInt;
			if (nodeData["type_id"] != null) {
				// The numeric type_id is cast directly to the GachaPool enum.
				poolType = (GachaPool)nodeData["type_id"].AsInt;
			}

			m_BannerDataList = new List<BannerData>();
			// banner_details is skipped when it is missing or when its value is the text null,
			// leaving an empty list.
			if (nodeData["banner_details"] != null && nodeData["banner_details"].Value != "null") {
				foreach (JSONNode bannerNode in nodeData["banner_details"].AsArray) {
					BannerData banner = new BannerData();
					banner.BannerLink = bannerNode["path"].Value;
					// A banner with animation_pet_id gets the PetAnimation addon with that id as
					// its Data; other banners keep the BannerData defaults.
					if (bannerNode["animation_pet_id"] != null) {
						banner.AddonType = BannerData.EAddon.PetAnimation;
						banner.Data = bannerNode["animation_pet_id"].Value;
					}
					m_BannerDataList.Add(banner);
				}
			}

			if (nodeData["draw_once_cost"] != null) {
				// Each JSON entry becomes one RewardData, and its position decides which cost
				// property returns it.
				DrawOnceCostList = nodeData["draw_once_cost"].AsArray.Childs.Select(x => new RewardData(x)).ToArray();
			}

			// Any non-zero value turns this flag on, and the same rule applies to the other
			// int-to-bool keys; for example, 2 counts as true.
			CanUseTicket = nodeData["can_use_item"].AsInt != 0;

			if (nodeData["can_draw_ten_times"] != null) {
				CanMultiDraw = nodeData["can_draw_ten_times"].AsInt != 0;
			}

			if (nodeData["draw_ten_times_cost"] != null) {
				DrawTenCostList = nodeData["draw_ten_times_cost"].AsArray.Childs.Select(x => new RewardData(x)).ToArray();
			}

			if (nodeData["free_draw"] != null) {
				m_CanUseFreeDraw = nodeData["free_draw"].AsInt != 0;
			}

			if (nodeData["sorting"] != null) {
				sorting = nodeData["sorting"].AsInt;
			}

			if (nodeData["menu_banner_path"] != null) {
				menuBannerPath = nodeData["menu_banner_path"].Value;
			}

			StartTime = nodeData["start_time"].AsInt;
			ExpireTime = nodeData["expiry_time"].AsInt;

			if (nodeData["timeslot_type"] != null) {
				m_timeslottype = (PlayerData.Timeslot.PeriodType)nodeData["timeslot_type"].AsInt;
			}

			if (nodeData["opening_time_slot"] != null) {
				// The machine id, as a string, is passed together with the slot node to build the
				// Timeslot.
				timeslot = new PlayerData.Timeslot(MachineID.ToString(), nodeData["opening_time_slot"]);
			}

			if (nodeData["description"] != null) {
				description = nodeData["description"].Value;
			}

			if (nodeData["guarantee_reward_required_point"] != null) {
				guaranteePointRequire = nodeData["guarantee_reward_required_point"].AsInt;
			}

			if (nodeData["guarantee_reward_vip_only"] != null) {
				guaranteeRewardVipOnly = nodeData["guarantee_reward_vip_only"].AsInt != 0;
			}
		}
	}

	/// <summary>
	/// Points required for the guarantee reward; this stays 0 when the key is absent.
	/// </summary>
	public int guaranteePointRequire { get; set; }

	public bool guaranteeRewardVipOnly { get; set; }

	public GachaPool poolType { get; set; }

	public int MachineID
	{
		get{return m_MachineID;}
		set{m_MachineID = value;}
	}

	public List<BannerData> BannerDataList
	{
		get{return m_BannerDataList;}
	}

	public bool CanUseTicket
	{
		get{return m_CanUseTicket;}
		set{m_CanUseTicket = value;}
	}

	public bool CanMultiDraw
	{
		get{return m_CanMultiDraw;}
		set{m_CanMultiDraw = value;}
	}

	public int StartTime
	{
		get{return m_StartTime;}
		set{m_StartTime = value;}
	}

	public int ExpireTime
	{
		get{return m_ExpiryTime;}
		set{m_ExpiryTime = value;}
	}

	public PlayerData.Timeslot.PeriodType timeslottype
	{
		get{return m_timeslottype;}
		set{m_timeslottype = value;}
	}

	public PlayerData.Timeslot timeslot
	{
		get{return m_timeslot;}
		set{m_timeslot = value;}
	}

	/// <summary>
	/// Returns element 0 of the once-cost list, or null when the list is absent or empty. Example:
	/// with a two-entry list, this returns the first entry and SingleExtraCost returns the second.
	/// </summary>
	public RewardData SingleCost
	{
		get
		{
			if (DrawOnceCostList != null && DrawOnceCostList.Length > 0)
				return DrawOnceCostList[0];
			return null;
		}
	}

	/// <summary>
	/// Needs at least two entries, so a one-entry list yields null.
	/// </summary>
	public RewardData SingleExtraCost
	{
		get
		{
			if (DrawOnceCostList != null && DrawOnceCostList.Length > 1)
				return DrawOnceCostList[1];
			return null;
		}
	}

	/// <summary>
	/// MultiCost and MultiExtraCost apply the same rule (element 0, then element 1) to the ten-draw
	/// cost list.
	/// </summary>
	public RewardData MultiCost
	{
		get
		{
			if (DrawTenCostList != null && DrawTenCostList.Length > 0)
				return DrawTenCostList[0];
			return null;
		}
	}

	public RewardData MultiExtraCost
	{
		get
		{
			if (DrawTenCostList != null && DrawTenCostList.Length > 1)
				return DrawTenCostList[1];
			return null;
		}
	}

	/// <summary>
	/// False unless free_draw was present and non-zero.
	/// </summary>
	public bool CanFreeDraw
	{
		get{return m_CanUseFreeDraw;}
	}

	public int Sorting
	{
		get{return sorting;}
	}

	/// <summary>
	/// Null when menu_banner_path was absent, unlike Description.
	/// </summary>
	public string MenuBannerPath
	{
		get{return menuBannerPath;}
	}

	/// <summary>
	/// Returns an empty string, not null, when the node had no description.
	/// </summary>
	public string Description
	{
		get{return description;}
	}
}
