/*
 * Builds two lookups from the user event shop JSON: purchase counts keyed by setting id, and event
 * point amounts keyed by currency entry name. StageSelectionLayer reads these by stage id.
 */
using System.Collections.Generic;

public class UserEventShopData
{
	public Dictionary<int, int> purchaseRecord = new Dictionary<int, int>();
	public Dictionary<string, int> eventPoints = new Dictionary<string, int>();

	public UserEventShopData()
	{

	}

	public UserEventShopData(SimpleJSON.JSONNode nodeData)
	{
		if (nodeData["user_event_shop_record"] != null) {
			foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in nodeData["user_event_shop_record"].JSONDict) {
				// Dictionary.Add throws when two records share a setting_id.
				this.purchaseRecord.Add(item.Value["setting_id"].AsInt, item.Value["purchase_count"].AsInt);
			}
		}

		if (nodeData["user_event_shop_currency"] != null) {
			// Replaces the empty default map. Each entry's key becomes the lookup key and its
			// amount the value.
			this.eventPoints = new Dictionary<string, int>();
			foreach (KeyValuePair<string, SimpleJSON.JSONNode> item in nodeData["user_event_shop_currency"].JSONDict) {
				this.eventPoints.Add(item.Key, item.Value["amount"].AsInt);
			}
		}
	}
}
