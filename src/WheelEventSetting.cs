/*
 * Defines setting records for the wheel feature, each built from a JSON node and exposing GenKey
 * as its key. WheelEventSetting describes one event, WheelRewardSetting one reward slot,
 * WheelSetting the per-type spin rules and WheelShopItemSetting one shop entry.
 */
using SimpleJSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;



public struct WheelEventSetting : IStructWithKey
{
	public string id;
	public PlayerData.Timeslot timeSlot;
	public WheelType wheelType;
    public int totalSlot;
    public string bannerUrl;
    public string shopId;

	public int spinCost;

	public int freeDraw;

    public WheelEventSetting(JSONNode node)
    {
        id = node["id"].Value;
        timeSlot = new PlayerData.Timeslot(node["timeslot_detail"]);
        wheelType = (WheelType)node["wheel_type"].AsInt;
        totalSlot = node["total_slots"].AsInt;
        bannerUrl = node["banner_path"].Value;
        shopId = node["shop_id"].Value;
		spinCost = node["spin_cost"].AsInt;
		freeDraw = node["free_draw"].AsInt;
    }

	public string GenKey()
	{
		return id;
	}


	/// <summary>
	/// Builds a placeholder event with id "Mock", which GetRewardList recognises; the numeric
	/// fields stay zero and shopId stays null.
	/// </summary>
	public static WheelEventSetting Mock()
	{
		return new WheelEventSetting{
			id = "Mock",
			bannerUrl = "/menu/Explore_BG_EnemyFound.png",
			timeSlot = new PlayerData.Timeslot(JSON.Parse("{}"))
		};
	}

}

public struct WheelRewardSetting : IStructWithKey
{
	public string eventId;
	public string rewardId;
	public int slot;
	public RewardData reward;
	public WheelReawrdType rewardType;

	public WheelRewardSetting(string eventId, JSONNode node)
	{
		this.eventId = eventId;
		this.rewardId = node["id"].Value;
		this.slot = node["slot"].AsInt;
		this.reward = new RewardData(node);
		this.rewardType = (WheelReawrdType)node["reward_type"].AsInt;
	}

	/// <summary>
	/// Used for mock rewards: reward id "0" and slot 0 are fixed, so every such entry for one event
	/// generates the same key.
	/// </summary>
	public WheelRewardSetting(string eventId, RewardData reward)
	{
		this.eventId = eventId;
		this.rewardId = "0";
		this.reward = reward;
		this.slot = 0;
		this.rewardType = WheelReawrdType.Normal;
	}

	public string GenKey(){
		return WheelRewardSetting.GenKey(eventId, rewardId);
	}

	/// <summary>
	/// Example: event "w1" with reward "3" gives "Ew1R3".
	/// </summary>
	public static string GenKey(string eventId, string rewardId)
	{
		return "E" + eventId + "R" + rewardId;
	}
}

public struct WheelSetting : IStructWithKey
{
	public int coin_refund;
	public int free_draw;
	public int multi_discount;
	public int spin_cost;
	public WheelType wheelType;
	public int tokenCost;

	public WheelSetting(JSONNode node)
	{
		// The JSON field crystal_refund feeds coin_refund, and chip_rate feeds tokenCost.
		coin_refund = node["crystal_refund"].AsInt;
		free_draw = node["free_draw"].AsInt;
		multi_discount = node["multi_discount"].AsInt;
		spin_cost = node["spin_cost"].AsInt;
		wheelType = (WheelType)node["wheel_type"].AsInt;
		tokenCost = node["chip_rate"].AsInt;
	}

	public string GenKey()
	{
		// The key is the enum name, matching the lookup in GetWheelSetting.
		return wheelType.ToString();
	}
}

public struct WheelShopItemSetting : IStructWithKey
{
	public string shopID;
	public ShopItemData shopItem;

	public WheelShopItemSetting(JSONNode node)
	{
		shopID = (string)node["shop_id"];
		shopItem = new ShopItemData(node);
	}

	public string GenKey()
	{
		// Example: shop "a" with item id 7 gives "sap7".
		return "s" + shopID + "p" + shopItem.itemId;
	}
}
