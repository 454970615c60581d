using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// WhatSex shop popup: one cell per gem package and one bar per gold package, with the player's gem count.
/// </summary>
public class WhatSexShopPopup : PopupPageContainer
{
	public List<object> gemPackages;
	public List<object> goldPackages;

	public UILabel gemQtyLabel;
	public UILabel packageTitle;

	public GameObject shopItemCell;
	public GameObject packageBar;

	public UIGrid shopPoolGrid;
	public UIGrid packageGrid;
	public UISprite packageBG;

	public UITable table;
	public UIPanel packageViewPanel;
	public UIScrollView scrollView;
	private List<GameObject> shopPool = new List<GameObject>();
	private List<GameObject> packagePool = new List<GameObject>();

	protected override void Start()
	{
		base.Start();
		TitleLabel.text = Localization.Get("shop");
		packageTitle.text = Localization.Get("EventPackageShop");
		this.SetPlayerInfoLabel();
		// OnClose removes this handler.
		MainGameController.RunningGame.playerInfo.OnUpdateInfo += SetPlayerInfoLabel;

		// The caller fills gemPackages and goldPackages before Start runs.
		this.shopItemCell = Resources.Load("Prefabs/Event/EventShopCell") as GameObject;
		foreach (object setting in gemPackages) {
			GameObject go = Instantiate(this.shopItemCell, this.shopPoolGrid.transform) as GameObject;
			this.UpdateShopCell(go, setting);
			shopPoolGrid.Reposition();
			shopPool.Add(go);
		}

		this.packageBar = Resources.Load("Prefabs/Event/EventPackageBar") as GameObject;
		foreach (object setting in goldPackages) {
			GameObject go = Instantiate(this.packageBar, this.packageGrid.transform) as GameObject;
			this.UpdatePackageBar(go, setting);
			packageGrid.Reposition();
			packagePool.Add(go);
		}

		// Each bar is 120 high plus a 40 margin.
		packageBG.height = packagePool.Count * 120 + 40;

		table.Reposition();
		scrollView.ResetPosition();
	}

	public override void OnClose()
	{
		base.OnClose();
		MainGameController.RunningGame.playerInfo.OnUpdateInfo -= SetPlayerInfoLabel;
	}

	public void SetPlayerInfoLabel()
	{
		this.gemQtyLabel.text = MainGameController.RunningGame.playerInfo.GemsAmount.ToString();
	}

	private void UpdateShopCell(GameObject go, object data)
	{
		go.GetComponent<EventShopItemCell>().SetData((MallPackageSetting)data, AfterPurchase);
	}

	private void UpdatePackageBar(GameObject go, object data)
	{
		go.GetComponent<EventPackageBar>().SetData((MallPackageSetting)data, AfterPurchase, this.packageViewPanel);
	}

	#region Buttons

	public void OnAddGemButtonClick()
	{
		NavBar.Instance.navTopBar.OnClick_BuyGems();
	}

	/// <summary>Rebinds the existing cells by index to the refreshed package lists.</summary>
	public void AfterPurchase()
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
	#endregion
}
