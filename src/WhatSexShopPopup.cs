using UnityEngine;

/// <summary>
/// WhatSex shop popup: the event mora shop without its event item, with one cell per gem package
/// and one bar per gold package, and the player's gem count.
/// </summary>
public class WhatSexShopPopup : EventMoraShopPopup
{
	protected override void Start()
	{
		StartPopup();
		TitleLabel.text = Localization.Get("shop");
		packageTitle.text = Localization.Get("EventPackageShop");
		this.SetPlayerInfoLabel();
		// OnClose removes this handler.
		MainGameController.RunningGame.playerInfo.OnUpdateInfo += SetPlayerInfoLabel;
		// The caller fills gemPackages and goldPackages before Start runs.
		BuildPackages();
	}

	public override void SetPlayerInfoLabel()
	{
		this.gemQtyLabel.text = MainGameController.RunningGame.playerInfo.GemsAmount.ToString();
	}

	/// <summary>Rebinds the existing cells by index to the refreshed package lists.</summary>
	public override void AfterPurchase()
	{
		gemPackages = WhatSexManager.GetGemPackage();
		goldPackages = WhatSexManager.GetNutakuGoldPackage();
		this.SetPlayerInfoLabel();
		for (int i = 0; i < this.shopPool.Count && i < gemPackages.Count; i++) {
			this.UpdateShopCell(this.shopPool[i], gemPackages[i]);
		}
		for (int i = 0; i < this.packagePool.Count && i < goldPackages.Count; i++) {
			this.UpdatePackageBar(this.packagePool[i], goldPackages[i]);
		}
	}
}
