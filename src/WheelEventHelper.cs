/*
 * Extension methods that read wheel data from shared info tables: rewards for an event sorted by
 * slot, the wheel setting keyed by wheel type name, shop items for the event's shop sorted by item
 * id, and the user record for a wheel type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

public static class WheelEventHelper 
{
    public static WheelRewardSetting[] GetRewardList(this WheelEventSetting info)
    {
		// The "Mock" id, as produced by WheelEventSetting.Mock, builds rewards from the PVP tower
		// shop entries instead, each with slot 0.
		if(info.id == "Mock")
		{
			return ServerSettingManager.Instance.dict_PVPTowerShopSetting.Select(x =>
				{return new WheelRewardSetting(info.id, x.Value.rewardData);}).ToArray();
		}
        return InfoManagerOf<WheelRewardSetting>.instance.InfoMap.Values.Where(x => x.eventId == info.id).OrderBy(x => x.slot).ToArray();

    }

	public static WheelSetting GetWheelSetting(this WheelType wheelType)
	{
		return InfoManagerOf<WheelSetting>.instance.Get(wheelType.ToString());
	}

	public static List<ShopItemData> GetShopList(this WheelEventSetting info)
   	{
		Debug.Log(InfoManagerOf<WheelShopItemSetting>.instance.InfoMap.Count);

		return InfoManagerOf<WheelShopItemSetting>.instance.InfoMap.Values
			.Where(x => x.shopID == info.shopId)
			.OrderBy(x => x.shopItem.itemId)
			.Select(x => x.shopItem).ToList();
   	}

    public static UserWheelData GetUserRecord(this WheelType wheelType)
    {
        switch (wheelType)
        {
            case WheelType.Normal:
                return WheelEventManager.Instance.normalRecord;
            case WheelType.Rich:
                return WheelEventManager.Instance.richRecord;
            // Any type other than Rich, Normal included, maps to the normal record.
            default:
                return WheelEventManager.Instance.normalRecord;
        }
    }
}
