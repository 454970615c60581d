/*
 * Builds the gem shop list from the server's mall item settings and handles purchases. Setup wraps
 * each setting in a ShopItemData and hands the list, with the purchase handler, to the cell group.
 * A tips object stays visible while any item id is missing from the first-purchase record. A
 * purchase flag blocks new purchases until the payment call reports success or failure.
 */
using SimpleJSON;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GemShopPage : MonoBehaviour
{
	public ShopCellGroup shopCellGroup;

	public GameObject firstPurchaseTips;

	public bool isPurchase;

	public void Setup()
	{
		List<object> list = new List<object>();
		foreach (MallItemSetting item in ServerSettingManager.Instance.dict_MallItemSetting.Values.ToList())
		{
			list.Add(new ShopItemData(item));
		}
		updateFirstPurchaseTips();
		shopCellGroup.Setup(list, OnBtnPurhcaseClicked);
	}

	public void updateFirstPurchaseTips()
	{
		int num = 0;
		foreach (MallItemSetting item in ServerSettingManager.Instance.dict_MallItemSetting.Values.ToList())
		{
			// Counts items not yet bought once; for example, three items with two of their ids in
			// the record gives 1, so the tips stay visible.
			if (ServerSettingManager.Instance.firstPurchaseGemRecord.IndexOf(item.id.ToString()) == -1)
			{
				num++;
			}
		}
		if (firstPurchaseTips != null)
		{
			firstPurchaseTips.SetActive(num > 0);
		}
	}

	public void OnBtnPurhcaseClicked(ShopItemCell cell, ShopItemData data)
	{
		if (!(cell.payItem != null) || isPurchase)
		{
			return;
		}
		// Set before the payment call and cleared in both callbacks, so a second tap during a
		// payment returns early.
		isPurchase = true;
		PayKit.PayForIt<Payable>(cell.payItem, delegate(JSONNode response)
		{
			int num = 0;
			if (MainGameController.RunningGame.playerInfo.MetaNode["purchase_gem_count"] != null)
			{
				num = MainGameController.RunningGame.playerInfo.MetaNode["purchase_gem_count"].ToObject<int>();
			}
			if (firstPurchaseTips != null)
			{
				updateFirstPurchaseTips();
			}
			if (ServerSettingManager.Instance.firstPurchaseGemRecord.IndexOf(cell.payItem.id.ToString()) == -1)
			{
				ServerSettingManager.Instance.firstPurchaseGemRecord.Add(cell.payItem.id.ToString());
			}
			if (cell != null && cell.firstPurchaseGemLabel != null)
			{
				cell.firstPurchaseGemLabel.gameObject.SetActive(false);
			}
			isPurchase = false;
			if (!MainGameController.CheckFirstPurchasePackageRecord())
			{
				APIRequest request = new APIRequest(APIPath.GetUserPackageRecord, NetworkHandler.HTTP_METHOD_GET);
				request.isBackground = true;
				APIRequester.Instance.SendAPIRequestWithResponse(request, delegate { }, null);
			}
			ShopController.instance.UpdateProgressBar();
		}, delegate
		{
			isPurchase = false;
		}, !cell.payItem.isPayCash);
	}
}
