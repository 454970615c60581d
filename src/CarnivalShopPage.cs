/*
 * Shows the full carnival shop. SetupShop, called before the page is pushed, takes
 * CarnivalManager's purchase callback and lists every item of the current event that passes the
 * active category filters, ordered by each item's sort value. The nav bar's sort/filter button
 * opens ItemFilterPopup, whose close callback rebuilds the list with the chosen filters. Purchases
 * go through CarnivalManager.OnProductClicked, and on success the cells and the point label
 * refresh. Start also fetches the wheel record again when a wheel event is running.
 */
using Newtonsoft.Json.Linq;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarnivalShopPage : PageControllerBase
{
    public ShopCellGroup shopCellGroup;
    public UILabel resetTimeLabel;
    public UILabel pointLabel;

    public UI2DSprite currencyIcon;

    public GameObject sortFilterPrefab;
    private ShopItemCell _currentCell;
    private ShopItemData _currentShopItemData;

    /// <summary>
    /// Every category is on at first, so the first list shows all items.
    /// </summary>
    protected List<ItemFilterPopup.FilterEnum> current_filterList = new List<ItemFilterPopup.FilterEnum>
    {
        ItemFilterPopup.FilterEnum.Fragment,
        ItemFilterPopup.FilterEnum.Item,
        ItemFilterPopup.FilterEnum.Material,
        ItemFilterPopup.FilterEnum.Glyph
    };

    protected List<ItemFilterPopup.SortingEnum> current_sortList = new List<ItemFilterPopup.SortingEnum>();

    public override void pageSignature()
    {
        signature = PageSignature.CarnivalShopPage;
    }

    public override void Start()
    {
        base.Start();
        this.UpdatePointLabel();
        Title = Localization.Get("Carnival_Shop");
        // Set here and again in WillBeBack, since another page may have changed the shared nav
        // bar.
        NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, Localization.Get("Filter"));
        startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;
        NavBar.Instance.sortFilterButton.openSortFilter = OpenSortFilterPopup;
        currencyIcon.sprite2D = AssetsManager.CreateSpriteFromDocumentPath(ServerSettingManager.Instance.dict_GameCurrencySetting[CarnivalManager.instance.setting.currencyId].iconPath, true);

        var wheel = WheelEventManager.Instance.GetCurrentEvent();
        // Fetched only when a wheel event with an id is within its time slot; failures are
        // ignored.
        if(!string.IsNullOrEmpty(wheel.id) && wheel.timeSlot.inTime())
        {
            var param = new Hashtable();
            param["type"] = (int)WheelEventManager.Instance.GetCurrentEvent().wheelType;
            
            APIRequest.APICall(
                APIPath.QueryUserWheelRecord
                ,NetworkHandler.HTTP_METHOD_GET
                ,param
                , (response) =>
                {
                    MainGameController.RunningGame.playerInfo.WheelRecord = new UserWheelData(response["user_record"]);
                    
                }
                , () =>
                {
                    return;
                }
            );
        }
    }

    public override void didAppear()
    {
        base.didAppear();
        // Ends a pending restore action only when it targets PVP_Tower_Shop.
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PVP_Tower_Shop)
        {
            MainGameController.RunningGame.RestorePageActionEnd();
        }
    }


    public override void WillBeBack()
    {
        base.WillBeBack();
        NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton, sortFilterPrefab, Localization.Get("Filter"));
        startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;
        NavBar.Instance.sortFilterButton.openSortFilter = OpenSortFilterPopup;

        // Takes back the single purchase callback slot, which the main page reclaims whenever it
        // refreshes its mini shop.
        CarnivalManager.instance.successPurchaseCallBack = () =>
        {
            SuccessPurchase();
        };
    }

    public void SetupShop(JSONNode node)
    {
        Utility.hideHalfLoadingIndicator();

        CarnivalManager.instance.successPurchaseCallBack = () =>
        {
            SuccessPurchase();
        };

            SetupProductListWithSortFilter(current_filterList, null);
    }


    public void SetDataList(List<object> dataList)
    {
        // Sorted before the cell group is built; the cells send clicks to CarnivalManager.
        dataList.Sort(SortReward);
        shopCellGroup.Setup(dataList, CarnivalManager.instance.OnProductClicked);
    }

    public void OpenSortFilterPopup(PopupPageContainer popup)
    {
        {
            ItemFilterPopup sortFilterPopup = popup as ItemFilterPopup;
            sortFilterPopup.importSortFilterData(current_filterList, current_sortList);
            // Closing the popup rebuilds the list with whatever filters were chosen.
            sortFilterPopup.OnSortingFilterColsed = SetupProductListWithSortFilter;
        }
    }

    protected void SetupProductListWithSortFilter(List<ItemFilterPopup.FilterEnum> filterList, List<ItemFilterPopup.SortingEnum> sortList)
    {
        // Stored so the next popup opens with these filters preselected.
        current_filterList = filterList;

        var list = new List<object>();
        foreach(var shopDict in CarnivalManager.instance.GetShopDict())
        {
            
            var data = new ShopItemData(shopDict.Value);
            bool show = false;
            // Fragments map to Fragment, evolution and god level-up items to Material, other items
            // and any unlisted reward type to Item, and glyphs to Glyph.
            switch (data.rewardData.RewardType)
            {
                case RewardType.PetFragment:
                case RewardType.GodFragment:
                    show = current_filterList.Contains(ItemFilterPopup.FilterEnum.Fragment);
                    break;
                case RewardType.Item:
                    var itemdata = ServerSettingManager.Instance.dict_AllItemBaseInfo[data.assetID];
                    // Items without base info are always shown, whatever the filters.
                    if (itemdata == null)
                        show = true;
                    else if (itemdata.Item_Type == ItemData.ItemType.evolute_item || itemdata.Item_Type == ItemData.ItemType.god_level_up_item)
                    {
                        show = current_filterList.Contains(ItemFilterPopup.FilterEnum.Material);
                    }
                    else
                    {
                        show = current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
                    }
                    break;
                case RewardType.Glyph:
                    show = current_filterList.Contains(ItemFilterPopup.FilterEnum.Glyph);
                    break;
                default:
                    show = current_filterList.Contains(ItemFilterPopup.FilterEnum.Item);
                    break;
            }

            if (show)
                list.Add(data);

        }
        
        SetDataList(list);
    }

    private int SortReward(object a, object b)
    {
        ShopItemData item1 = (ShopItemData)a;
        ShopItemData item2 = (ShopItemData)b;

        var sort1 = (item1.oriDataObject as CarnivalShopItem).sort;
        var sort2 = (item2.oriDataObject as CarnivalShopItem).sort;

        // Ascending by sort value; equal values return 0, and List.Sort does not keep their
        // original order.
        if(sort1 > sort2)
        {
            return 1;
        }
        else if(sort1 < sort2)
        {
            return -1;
        }

        return 0;
    }

    private void SuccessPurchase()
    {
        // Refreshes the existing cells instead of rebuilding the list, then the currency balance.
        shopCellGroup.RefreshDisplay();
        this.UpdatePointLabel();
    }

    public void BackPage()
    {
        MainGameController.RunningGame.pageManager.OnBackButtonTapped();
    }

    public void UpdatePointLabel()
    {
        pointLabel.text = CarnivalManager.instance.currency.ToString();
    }

}
