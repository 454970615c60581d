using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

/// <summary>
/// How the player can refill action points: with AP items they own (each item id gives a set
/// amount of AP), or by buying AP with gems a limited number of times a day, each purchase by its
/// own price.
/// </summary>
public class AP_Purchase_Setting
{
	public enum AP_Refill_Method
	{
		None,
		Gem,
		_30APItem,
		_FullAPItem,
	}

	/// <summary>The refill chosen: the method, the gem purchase, or the item and how many.</summary>
	public class RefillMethod
	{
		public AP_Refill_Method method = AP_Refill_Method.None;
		public AP_Purchase_Data apData;
		public RewardData item;
		public int QTY;
	}

	private static AP_Purchase_Setting _instance;

	public static AP_Purchase_Setting Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new AP_Purchase_Setting();
			}
			return _instance;
		}
	}

	public int PurchaseLimit;

	// AP item id to the AP one item gives.
	public Dictionary<string, int> APValue_dict = new Dictionary<string, int>();

	// Gem purchases by the number already bought today; the last one repeats.
	public List<AP_Purchase_Data> apDataList = new List<AP_Purchase_Data>();

	public static void getSettingFromServer()
	{
		APIRequest.APICall(APIPath.GetPurchaseAPSetting, NetworkHandler.HTTP_METHOD_GET, new Hashtable(), node =>
		{
			Instance.SetSetting(node["purchase_ap_setting"]);
		}, null, 10f, true);
	}

	private void SetSetting(JSONNode node)
	{
		if (node == null)
			return;
		PurchaseLimit = node["purchase_limit"].AsInt;
		apDataList = new List<AP_Purchase_Data>();
		foreach (JSONNode purchase in node["gem_purchase"].AsArray)
		{
			apDataList.Add(new AP_Purchase_Data(purchase));
		}
		APValue_dict = new Dictionary<string, int>();
		foreach (KeyValuePair<string, JSONNode> item in node["ap_items"].JSONDict)
		{
			APValue_dict[item.Key] = item.Value.AsInt;
		}
	}

	/// <summary>
	/// Chooses how to get ap_needed action points: small AP items used several at a time when
	/// the player owns enough, else one item that alone covers the need, else a gem purchase while
	/// today's purchases are below the limit, else none.
	/// </summary>
	public RefillMethod getRefillMethod(int ap_needed)
	{
		PlayerData player = MainGameController.RunningGame.playerInfo;
		RefillMethod result = new RefillMethod();

		var owned = APValue_dict
			.Where(x => x.Value > 0 && player.itemDict.ContainsKey(x.Key) && player.itemDict[x.Key].ItemQTY > 0)
			.OrderBy(x => x.Value)
			.ToList();

		foreach (var item in owned)
		{
			if (item.Value >= ap_needed)
				continue;
			int qty = (ap_needed + item.Value - 1) / item.Value;
			if (player.itemDict[item.Key].ItemQTY >= qty)
			{
				result.method = AP_Refill_Method._30APItem;
				result.item = new RewardData(RewardType.Item, item.Key, qty);
				result.QTY = qty;
				return result;
			}
		}

		foreach (var item in owned)
		{
			if (item.Value >= ap_needed)
			{
				result.method = AP_Refill_Method._FullAPItem;
				result.item = new RewardData(RewardType.Item, item.Key, 1);
				result.QTY = 1;
				return result;
			}
		}

		if (player.dailyAPPurchaseTimes < PurchaseLimit && apDataList.Count > 0)
		{
			result.method = AP_Refill_Method.Gem;
			result.apData = apDataList[System.Math.Min(player.dailyAPPurchaseTimes, apDataList.Count - 1)];
		}
		return result;
	}
}
