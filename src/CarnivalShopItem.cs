/*
 * Parses one carnival shop entry from JSON and works out its remaining stock from the purchase
 * record held by CarnivalManager.
 */
using UnityEngine;
using SimpleJSON;

public class CarnivalShopItem
{
    public int id;
    public string eventId;
    public int limit;
    public int cost;
    public RewardData item;
    public int sort;
    public int starred;
    
    /// <summary>
    /// With a limit, remaining is the limit minus the recorded count for this event and gift, e.g.
    /// limit 5 with 2 bought gives 3, and no record gives the full limit; items without a limit
    /// report 999.
    /// </summary>
    public int currentAmmount
    {
        get{
            if(limit > 0)
            {
                var amount = 0;
                if(CarnivalManager.instance.shopRecordNode[eventId.ToString()][id.ToString()]["count"] != null)
                {
                    amount = CarnivalManager.instance.shopRecordNode[eventId.ToString()][id.ToString()]["count"].AsInt;
                }

                return limit - amount;
            }
            else{
                return 999;
            }
        }
    }

    public CarnivalShopItem(JSONNode nodeData)
    {
        if(nodeData != null)
        {
            id = nodeData["gift_id"].AsInt;
            eventId = nodeData["event_id"].Value;
            limit = nodeData["limit"].AsInt;
            cost = nodeData["cost"].AsInt;
            sort = nodeData["sort"].AsInt;
            item = new RewardData((RewardType)nodeData["asset_type"].AsInt, nodeData["asset_id"].Value, nodeData["value"].AsInt);
            starred = nodeData["starred"].AsInt;
        }
    }
}
