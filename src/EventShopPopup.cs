/*
 * Event shop popup with two scroll lists, gem packages and gold packages, plus labels for the
 * player's gems and event gift items. Start closes the popup at once when no event is running.
 * Otherwise it subscribes the labels to player info updates, loads each list's cell prefab, pools
 * three cells per list and binds the package data. Both cell types receive AfterPurchase, which
 * refreshes the labels and rebinds both lists.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class EventShopPopup : PopupPageContainer
{
	public UILabel gemQtyLabel;
	public AssetIconModule giftIcon;
	public UILabel giftQtyLabel;
	
	public List<object> gemPackages;
	public UIScrollModule shopItemCellScrollModule;
	
	public UILabel packageTitle;
	
	public List<object> goldPackages;
	public UIScrollModule packageBarScrollModule;
	
	protected override void Start()
	{
		base.Start();

		TitleLabel.text = Localization.Get("shop");
		packageTitle.text = Localization.Get("EventPackageShop");
		
		// A value of -1 means there is no current event. Returning here also skips the
		// OnUpdateInfo subscription, and removing a handler that was never added in OnClose does
		// nothing.
		if (EventManager.CurrentEventId() == -1) {
			OnClose();
			return;
		}
		
		giftIcon.SetAsset((RewardType) EventManager.CurrentEventSetting().eventExpItemType, EventManager.CurrentEventSetting().eventExpItemId.ToString());
		
		SetPlayerInfoLabel();
		// This subscription is paired with the removal in OnClose, so the handler stops firing
		// once the popup closes.
		MainGameController.RunningGame.playerInfo.OnUpdateInfo += SetPlayerInfoLabel;
		
		gemPackages = EventManager.GetGemPackage();

		shopItemCellScrollModule.ElementPrefab = Resources.Load("Prefabs/Event/EventShopCell") as GameObject;
		StartCoroutine(shopItemCellScrollModule.initPool(3, UpdateShopCell, 1, 2));

		SetShopItemData();
		
		goldPackages = EventManager.GetNutakuGoldPackage();
		
		packageBarScrollModule.ElementPrefab = Resources.Load("Prefabs/Event/EventPackageBar") as GameObject;
		StartCoroutine(packageBarScrollModule.initPool(3, UpdatePackageBar, 1, 2));
		
		SetPackageData();
	}
	
	public void SetPlayerInfoLabel() {
		PlayerData pdata = MainGameController.RunningGame.playerInfo;
		
		gemQtyLabel.text = pdata.GemsAmount.ToString();
		giftQtyLabel.text = EventManager.Instance.PlayerGiftQty().ToString();
	}

	public void SetShopItemData ()
	{
		shopItemCellScrollModule.SetDataList(gemPackages, false);
	}
	
	public void SetPackageData() {
		packageBarScrollModule.SetDataList(goldPackages, false);
	}
	
	private void UpdateShopCell (GameObject go, object data)
	{
		var iemCell = go.GetComponent<EventShopItemCell> ();
		iemCell.SetData ((MallPackageSetting)data, AfterPurchase);
	}
	
	private void UpdatePackageBar(GameObject go, object data) {
		var iemCell = go.GetComponent<EventPackageBar> ();
		iemCell.SetData ((MallPackageSetting)data, AfterPurchase);
	}
	
	public void OnAddGemButtonClick() {
		NavBar.Instance.navTopBar.OnClick_BuyGems();
	}
	
	/// <summary>
	/// Called by both cell types after a purchase, once the rewards popup has closed.
	/// </summary>
	public void AfterPurchase() {
		SetPlayerInfoLabel();
		SetShopItemData ();
		SetPackageData();
	}
	
	public override void OnClose()
	{
		base.OnClose();
		MainGameController.RunningGame.playerInfo.OnUpdateInfo -= SetPlayerInfoLabel;
	}
}
