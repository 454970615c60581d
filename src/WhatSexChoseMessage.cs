/*
 * Shows one selectable chat message in the WhatSex event and sends the player's choice to the
 * server. Setup runs first with the message and its event, thread and sub-thread ids. It fills in
 * the energy cost, shows either the plain label or the cost label, and builds one reward icon per
 * required item showing needed/owned. OnClickMessage then checks energy, items and gems in that
 * order, and sends any shortage to a shop popup or dialog; otherwise it posts the selection. A
 * successful reply replaces the user data in WhatSexManager.Instance and then invokes
 * _OnClickApiDone, so that delegate must be assigned before a click.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using UniRx;
using SimpleJSON;

public class WhatSexChoseMessage : MonoBehaviour
{
	public UILabel energyCount;
	public UILabel needCostMessageContent;
	public UILabel commonMessageContent;
	public UIGrid rewardGrid;

	private WhatSexMessageJson _sexMessageJson;
	private int _event_id;
	private int _thread_id;
	private int _sub_thread_id;
	/// <summary>
	/// Invoked only after a successful select-message request, and called without a null check, so
	/// it must be set before a click can succeed.
	/// </summary>
	public OnClickApiDone _OnClickApiDone;

	public WhatSexPage whatSexPage;
	/// <summary>
	/// Run when a shop, gem shop or redirect popup opened from this message is closed; each of
	/// those close paths calls it directly.
	/// </summary>
	public UnityEngine.Events.UnityAction shopaction;

	public delegate void OnClickApiDone();

	public void Setup(WhatSexMessageJson sexMessageJson, int event_id, int thread_id, int sub_thread_id)
	{
		_sexMessageJson = sexMessageJson;
		_event_id = event_id;
		_thread_id = thread_id;
		_sub_thread_id = sub_thread_id;
		// Both labels start hidden so that exactly one is shown below, depending on whether the
		// message needs any items.
		needCostMessageContent.gameObject.SetActive(false);
		commonMessageContent.gameObject.SetActive(false);

		energyCount.text = sexMessageJson.cost.ToString();

		//需要消耗
		if (sexMessageJson.item_collect.Count > 0)
		{
			needCostMessageContent.gameObject.SetActive(true);
			needCostMessageContent.text = sexMessageJson.message_text;
			//刪除重複創建的Child
			for (int i = 0; i < rewardGrid.transform.childCount; i++)
			{
				// Destroy is deferred to the end of the frame, so childCount stays fixed during
				// the loop and every icon left from an earlier Setup is removed while the new ones
				// are added.
				GameObject.Destroy(rewardGrid.transform.GetChild(i).gameObject);
			}

			foreach (RewardData list in sexMessageJson.item_collect)
			{
				GameObject icon = Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab"), rewardGrid.transform) as GameObject;
				RewardIconController controller = icon.GetComponent<RewardIconController>();
				controller.SetupRewardData(list);
				// Each icon's click handler captures its own RewardData, so tapping an icon opens
				// the redirect popup for that item.
				controller._iconClicked = (RewardIconController clickedIcon) =>
				{
					showRedirectPopup(list);
				};
				// The owned amount stays 0 when the player has no inventory entry for the asset.
				string QtyText = "0";
				int QtyNumber = 0;
				if (MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(list.AssetId))
				{
					// Only the display is capped: owning 12000 shows "9999+", while QtyNumber
					// keeps 12000 for the colour test below.
					QtyText = MainGameController.RunningGame.playerInfo.itemDict[list.AssetId].ItemQTY <= 9999 ?
						MainGameController.RunningGame.playerInfo.itemDict[list.AssetId].ItemQTY.ToString() : "9999+";
					QtyNumber = MainGameController.RunningGame.playerInfo.itemDict[list.AssetId].ItemQTY;
				}
				// Gem costs are counted from the player's gem total, replacing any item-dictionary
				// value found for the same asset id.
				if (list.RewardType == RewardType.Gem)
				{
					QtyText = MainGameController.RunningGame.playerInfo.GemsAmount <= 9999 ?
						MainGameController.RunningGame.playerInfo.GemsAmount.ToString() : "9999+";
					QtyNumber = MainGameController.RunningGame.playerInfo.GemsAmount;
				}
				controller.CommonAmountLabel.gameObject.SetActive(false);
				controller.lb_QTY.gameObject.SetActive(true);
				controller.lb_QTY.text = list.Value + "/" + QtyText;
				// Example: needing 5 with 3 owned shows "5/3" in red; owning 5 or more shows it in
				// white.
				controller.lb_QTY.color = QtyNumber < list.Value ? Color.red : Color.white;
			}
		}
		else
		{
			commonMessageContent.gameObject.SetActive(true);
			commonMessageContent.text = sexMessageJson.message_text;
		}
	}

	/// <summary>
	/// Opens the item redirect popup for an item cost; other reward types, or items without
	/// redirect data, do nothing. The popup receives the item data and the required amount, and
	/// closing it runs shopaction.
	/// </summary>
	void showRedirectPopup(RewardData rewardData)
	{
		if (rewardData.RewardType != RewardType.Item)
			return;

		RedirectData redirectPageData = RedirectSetting.Instance.getRedirectDataBy(RewardType.Item, rewardData.AssetId);
		ItemData itemData = ServerSettingManager.Instance.dict_AllItemBaseInfo[rewardData.AssetId];
		if (redirectPageData != null)
		{
			GameObject ItemRedirectPopupGo = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/RedirectSys/ItemRedirectPopup") as GameObject, false);
			RedirectPopup ItemRedirectPopup = ItemRedirectPopupGo.GetComponent<RedirectPopup>();

			if (ItemRedirectPopup != null)
			{
				Hashtable extraData = new Hashtable();
				extraData.Add("item_data", itemData);
				extraData.Add("item_request_Amount", rewardData.Value);
				ItemRedirectPopup.setupPopup(redirectPageData, extraData);
				ItemRedirectPopup.onCloseDelegate = () => {
					shopaction();
				};
			}
		}
	}

	/// <summary>
	/// Checks run in a fixed order and stop at the first shortage: energy first, then each item or
	/// gem cost in item_collect order. The choice is sent only when every check passes.
	/// </summary>
	public void OnClickMessage()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.popup_show_normal);

		//判斷能量是否足夠
		if (_sexMessageJson.cost > WhatSexManager.Instance.curEnergy)
		{
			PopupAlert.ShowAlertMessage(Localization.Get("WhatSex_NoEnoughEnergy"), 2, "ff0000", 10002);
			// The shop popup opens one second after the alert; AddTo ties the timer to this
			// component, so the timer is disposed if the component is destroyed first.
			Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(x =>
			{
				GameObject WhatSexShopPopupGo = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Event/WhatSex/WhatSexShopPopup") as GameObject, false);
				WhatSexShopPopup whatSexShopPopup = WhatSexShopPopupGo.GetComponent<WhatSexShopPopup>();

				whatSexShopPopup.gemPackages = WhatSexManager.GetGemPackage();
				whatSexShopPopup.goldPackages = WhatSexManager.GetNutakuGoldPackage();

				whatSexShopPopup.onCloseDelegate = () =>
				{
					shopaction();
				};
			}).AddTo(this);

			return;
		}

		//判斷物品是否足夠
		foreach (RewardData reward in _sexMessageJson.item_collect)
		{
			if (reward.RewardType == RewardType.Item)
			{
				// A missing inventory entry counts as owning none.
				if (!MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(reward.AssetId) ||
				MainGameController.RunningGame.playerInfo.itemDict[reward.AssetId].ItemQTY < reward.Value)
				{
					PopupAlert.ShowAlertMessage(Localization.Get("WhatSex_NoEnoughItem"), 2, "ff0000", 10002);
					Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(x =>
					{
						GameObject WhatSexShopPopupGo = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Event/WhatSex/WhatSexShopPopup") as GameObject, false);
						WhatSexShopPopup whatSexShopPopup = WhatSexShopPopupGo.GetComponent<WhatSexShopPopup>();

						whatSexShopPopup.gemPackages = WhatSexManager.GetGemPackage();
						whatSexShopPopup.goldPackages = WhatSexManager.GetNutakuGoldPackage();

						whatSexShopPopup.onCloseDelegate = () =>
						{
							shopaction();
						};
					}).AddTo(this);
					return;
				}
			}

			// A gem shortage asks for confirmation first; the gem shop opens only if the player
			// accepts, and closing it runs shopaction.
			if (reward.RewardType == RewardType.Gem && MainGameController.RunningGame.playerInfo.GemsAmount < reward.Value)
			{
				Utility.ShowConfirmDialog(Localization.Get("GemNoEnoughTitle"), Localization.Get("GemNoEnoughAndAskMessage"), () =>
				{
					Utility.ShowGemShopDialog(false, () => {
						shopaction();
					});
				}, null, true);
				return;
			}

		}


		// The request identifies the message by its string id together with the ids stored by
		// Setup.
		Hashtable postData = new Hashtable();
		postData.Add("message_id", _sexMessageJson.id);
		postData.Add("event_id", _event_id);
		postData.Add("thread_id", _thread_id);
		postData.Add("sub_thread_id", _sub_thread_id);

		var request = new APIRequest(APIPath.WhatSexSelectMessage, NetworkHandler.HTTP_METHOD_POST, postData);

		APIRequester.Instance.SendAPIRequestWithResponse(request,
			(JSONNode node) =>
			{
				// The reply replaces the whole user data object, so progress records and unlock
				// lists come fresh from the server before the callback runs.
				WhatSexManager.Instance.whatSexUserData = new WhatSexUserData(node);

				_OnClickApiDone();
			},
			(WWW www, APIError apiError) =>
			{
			});
	}
}
