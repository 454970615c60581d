/*
 * Holds one event shop offer parsed from a JSON node: ids, purchase limit, cost, sort order, the
 * reward and its time slot. A null node leaves every field at its default, so item and timeSlot
 * stay null.
 */
using UnityEngine;

public class EventShopItemSetting  {
	
	public int settingId;
	public string eventId;
	public int limit;
	public int cost;
	public int sort;
	public RewardData item;
	public PlayerData.Timeslot.PeriodType timeSlotType;
	public PlayerData.Timeslot timeSlot;
	
	public EventShopItemSetting(SimpleJSON.JSONNode nodeData)
	{
		if (nodeData != null)
		{
			this.settingId = nodeData["setting_id"].AsInt;
			this.eventId = nodeData["event_id"].Value;
			this.limit = nodeData["limit"].AsInt;
			this.cost = nodeData["cost"].AsInt;
			this.sort = nodeData["sort"].AsInt;
			this.item = new RewardData((RewardType)nodeData["asset_type"].AsInt, nodeData["asset_id"].Value, nodeData["value"].AsInt);
			timeSlot = new PlayerData.Timeslot(nodeData["timeslot_detial"]);
			timeSlotType = (PlayerData.Timeslot.PeriodType)nodeData["timeslot_type"].AsInt;
		}
	}
	
}
