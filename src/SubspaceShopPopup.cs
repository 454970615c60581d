/*
 * Shows an event shop popup: a grid of gem package cells, a stacked list of package bars, the
 * player's gem count and the event item count. The opener sets eventId, the item fields and both
 * package lists before Start runs. Start subscribes to player info updates, builds one cell per
 * package and sizes the background. After a purchase, AfterPurchase reloads both lists from
 * SubspaceManager and rebinds the existing cells in place. OnClose removes the update
 * subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SubspaceShopPopup : PopupPageContainer {

    /// <summary>
    /// -1 means no event: Start then sets only the header, icon and labels and builds no cells.
    /// </summary>
    public int eventId = -1;
    public RewardType eventItemType;
    public string eventItemId;
    /// <summary>
    /// Shown as given in the gift label; SetPlayerInfoLabel does not refresh it from player data.
    /// </summary>
    public string playerGiftQty;

    public List<object> gemPackages;
    public List<object> goldPackages;

    public UILabel gemQtyLabel;
    public AssetIconModule giftIcon;
    public UILabel giftQtyLabel;
    public UILabel packageTitle;

    public GameObject shopItemCell;
    public GameObject packageBar;
    private List<GameObject> shopPool = new List<GameObject>();
    private List<GameObject> packagePool = new List<GameObject>();

    public UIGrid shopPoolGrid;
    public UIGrid packageGrid;
    public UISprite packageBG;
    public UITable table;

    public UIPanel packageViewPanel;
    public UIScrollView scrollView;

    protected override void Start() {
        base.Start();

        TitleLabel.text = Localization.Get("shop");
        packageTitle.text        = Localization.Get("EventPackageShop");

        this.giftIcon.SetAsset(eventItemType, eventItemId);
        SetPlayerInfoLabel();
        // Subscribed before the eventId check, so the gem label follows updates even without
        // cells. OnClose must unsubscribe, or the event keeps calling into this closed popup.
        MainGameController.RunningGame.playerInfo.OnUpdateInfo += SetPlayerInfoLabel;

        if (eventId == -1) {
            return;
        }

        // init panel
        shopItemCell = Resources.Load("Prefabs/Event/EventShopCell") as GameObject;
        foreach (var packageData in gemPackages) {
            GameObject go = UnityEngine.Object.Instantiate(shopItemCell, shopPoolGrid.transform);
            UpdateShopCell(go, packageData);
            shopPoolGrid.Reposition();

            shopPool.Add(go);
        }

        packageBar = Resources.Load("Prefabs/Event/EventPackageBar") as GameObject;
        foreach (var packageData in goldPackages) {
            GameObject go = UnityEngine.Object.Instantiate(packageBar, packageGrid.transform);
            UpdatePackageBar(go, packageData);
            packageGrid.Reposition();

            packagePool.Add(go);
        }
        // Each bar takes 120 units plus a 40-unit margin, so 3 bars give 400. The table and scroll
        // view are then laid out again to fit.
        packageBG.height = (120 * packagePool.Count) + 40;
        table.Reposition();
        scrollView.ResetPosition();
    }

    public override void OnClose() {
        base.OnClose();

        MainGameController.RunningGame.playerInfo.OnUpdateInfo -= SetPlayerInfoLabel;
    }

    public void SetPlayerInfoLabel() {
        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
        
        this.gemQtyLabel.text = playerInfo.GemsAmount.ToString();
        this.giftQtyLabel.text = playerGiftQty;
    }

    private void UpdateShopCell(GameObject go, object data) {
        EventShopItemCell cell = go.GetComponent<EventShopItemCell>();
        cell.SetData((MallPackageSetting)data, AfterPurchase);
    }

    private void UpdatePackageBar(GameObject go, object data) {
        EventPackageBar cell = go.GetComponent<EventPackageBar>();
        cell.SetData((MallPackageSetting)data, AfterPurchase, packageViewPanel);
    }

    public void OnAddGemButtonClick() {
        NavBar.Instance.navTopBar.OnClick_BuyGems();
    }

    public void AfterPurchase() {
        this.gemPackages  = SubspaceManager.GetGemPackage();
        this.goldPackages = SubspaceManager.GetNutakuGoldPackage();
        SetPlayerInfoLabel();

        // Cells are reused by index, so each refreshed list must hold at least as many packages as
        // its pool.
        for (int i = 0; i < shopPool.Count; i++) {
            UpdateShopCell(shopPool[i], gemPackages[i]);
        }

        for (int i = 0; i < packagePool.Count; i++) {
            UpdatePackageBar(packagePool[i], goldPackages[i]);
        }
    }
}
