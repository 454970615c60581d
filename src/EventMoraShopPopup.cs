/*
 * Shows an event shop with gem-priced cells and real-money package bars and keeps the gem and gift
 * counts current. Callers set eventId, the item type and id, the gift count text and both package
 * lists before Start runs. Start subscribes to player updates, which OnClose removes.
 * AfterPurchase refetches the packages and rebinds the cells already built.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Event mora shop popup.
/// </summary>
public class EventMoraShopPopup : PopupPageContainer
{
	public int eventId = -1;
	public RewardType eventItemType;
	public string eventItemId;
	/// <summary>
	/// Shown as given; this popup never recalculates it.
	/// </summary>
	public string playerGiftQty;

	public  List<object> gemPackages;
	public  List<object> goldPackages;

	public UILabel gemQtyLabel;
	public AssetIconModule giftIcon;
	public UILabel giftQtyLabel;
	public UILabel packageTitle;

	public GameObject shopItemCell;
	public GameObject packageBar;

	public UIGrid shopPoolGrid;
	public UIGrid packageGrid;
	public UISprite packageBG;

	public UITable table;
	public UIPanel packageViewPanel;
	public UIScrollView scrollView;
	protected List<GameObject> shopPool = new List<GameObject>();

	protected List<GameObject> packagePool = new List<GameObject>();

	protected override void Start ()
	{
		base.Start ();
		TitleLabel.text = Localization.Get ("shop");
		packageTitle.text = Localization.Get ("EventPackageShop");
		giftIcon.SetAsset (this.eventItemType, this.eventItemId);
		this.SetPlayerInfoLabel ();
		MainGameController.RunningGame.playerInfo.OnUpdateInfo += SetPlayerInfoLabel;
		// With eventId -1 only the header and counts are set, and no cells are built.
		if (eventId == -1) {
			return;
		}
		BuildPackages ();
	}

	/// <summary>
	/// The popup's own start alone, for a shop without an event item.
	/// </summary>
	protected void StartPopup ()
	{
		base.Start ();
	}

	/// <summary>
	/// Fills the cell and bar pools from gemPackages and goldPackages.
	/// </summary>
	protected void BuildPackages ()
	{

		this.shopItemCell = Resources.Load ("Prefabs/Event/EventShopCell") as GameObject;
		foreach (object setting in gemPackages) {
			GameObject go = Instantiate (this.shopItemCell, this.shopPoolGrid.transform);
			this.UpdateShopCell (go, setting);
			shopPoolGrid.Reposition ();
			shopPool.Add (go);
		}

		this.packageBar = Resources.Load ("Prefabs/Event/EventPackageBar") as GameObject;
		foreach (object setting in goldPackages) {
			GameObject go = Instantiate (this.packageBar, this.packageGrid.transform);
			this.UpdatePackageBar (go, setting);
			packageGrid.Reposition ();
			packagePool.Add (go);
		}

		// Each bar adds 120 units plus 40 of padding, so 3 bars give a height of 400.
		packageBG.height = packagePool.Count * 120 + 40;

		table.Reposition ();
		scrollView.ResetPosition ();
	}

	public override void OnClose ()
	{
		base.OnClose ();
		// Removes the handler added in Start so player updates stop reaching this popup once
		// closed.
		MainGameController.RunningGame.playerInfo.OnUpdateInfo -= SetPlayerInfoLabel;
	}

	public virtual void SetPlayerInfoLabel () {
		PlayerData playerData = MainGameController.RunningGame.playerInfo;
		this.gemQtyLabel.text = playerData.GemsAmount.ToString ();
		this.giftQtyLabel.text = playerGiftQty;
	}

	protected void UpdateShopCell(GameObject go, object data){
		EventShopItemCell cell = go.GetComponent<EventShopItemCell> ();
		cell.SetData ((MallPackageSetting)data, AfterPurchase);
	}

	protected void UpdatePackageBar(GameObject go, object data){
		EventPackageBar packageBar= go.GetComponent<EventPackageBar> ();
		packageBar.SetData ((MallPackageSetting)data, AfterPurchase, this.packageViewPanel);
	}



	#region Buttons

	public void OnAddGemButtonClick ()
	{
		NavBar.Instance.navTopBar.OnClick_BuyGems ();
	}

	/// <summary>
	/// Rebinds pooled objects by position without adding or removing any, so each refetched list
	/// needs at least as many entries as its pool.
	/// </summary>
	public virtual void AfterPurchase (){
		gemPackages = EventMoraManager.GetGemPackage ();
		goldPackages = EventMoraManager.GetNutakuGoldPackage ();
		this.SetPlayerInfoLabel ();
		for (int i = 0; i < this.shopPool.Count; i++) {
			this.UpdateShopCell (this.shopPool[i], gemPackages[i]);
		}
		for (int i = 0; i < this.packagePool.Count; i++) {
			this.UpdatePackageBar (this.packagePool[i], goldPackages[i]);
		}
	}
	#endregion
}
