/*
 * Drives the shop hub page and the cells used in shop item lists. ShopController keeps itself in a
 * static instance. When the page appears it refreshes the player's package and progression records
 * from the server, fills a carousel of buyable packages sorted by remaining time, sets up
 * subscription banners, and greys out the guild and PvP shop buttons whose unlock conditions fail.
 * A menu view and a gem shop view sit side by side in one container; the controller slides between
 * them, and atShopMenu records which one shows and steers the back button, while the other shop
 * buttons push new navigation pages built from prefabs. ShopItemCell renders one item's name,
 * icon, stock, price and affordability, and forwards clicks to an assigned callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Beebyte.Obfuscator;
using SimpleJSON;
using System;
using System.Linq;

/// <summary>
/// Awake overwrites the static instance, so ShopController.instance points at the most recently
/// awakened copy.
/// </summary>
[Skip]
public class ShopController : PageControllerBase
{
    public ProgressionBar progressionBar;
    public static ShopController instance;

    [SerializeField]
    protected CarouselSlider m_CarouselSlide;
    [SerializeField]
    protected UIGrid m_Grid;

    [SerializeField]
    protected List<GemShopElement> m_ShopElements;

    public LoopCarouselSlider carouselSlide;
    public GameObject contentContainer;
    public GameObject addonBanner;
    public UIGrid monthlyGrid;
    public UIGrid shopButtonGrid;
    public UIButton guildShopButton;
    public UIButton pvpShopButton;
    public UIButton storeButton;
    public GemShopPage gemShop;
    public UITexture carouselSliderBg;
    public SubscribeBanner[] subscribeBanner;
    /// <summary>
    /// True while the menu view is showing and false while the container sits at the gem shop.
    /// MoveToGemShop and MoveToShopMenu flip it, and didDisappear resets it to true.
    /// </summary>
    public bool atShopMenu = true;
    public GameObject guildShopPrefab;
    public GameObject pvpMainPanelPrefab;
    public GameObject packageListPagePrefab;
    public GameObject storePagePrefab;
    public GameObject storeRefreshNotice;

    /// <summary>
    /// When true, WillBeBack rebuilds the package carousel and clears the flag; didAppear also
    /// clears it.
    /// </summary>
    public bool bannerHadUpdate = false;
    public PackageDetailPopup packagePopup;

    /// <summary>
    /// Holds the running AreaMoveTo coroutine and is set back to null when the slide ends, so a
    /// non-null value means a slide is in progress.
    /// </summary>
    public Coroutine coSwap;

    public override void pageSignature()
    {
        signature = PageSignature.GemShopController;
    }


    /// <summary>
    /// Item callback that binds one GemShopBundleData to the GemShopElement on the given object;
    /// the cast throws if the data is another type.
    /// </summary>
    void UpdateBundleCellFunction(GameObject go, object data)
    {
        GemShopElement cell = go.GetComponent<GemShopElement>();
        cell.SetupEleData((GemShopBundleData)data);
    }

    public override void Awake()
    {
        instance = this;

        base.Awake();
        //添加隐藏
        if (storeButton != null && ServerSettingManager.Instance.dict_StoreSetting.Count == 0) {
            Destroy(storeButton.gameObject);
        }
    }

    public override void Start()
    {
        base.Start();

        title = Localization.Get("gemShop");

        carouselSlide.ScrollForce = 0.0005f;

        gemShop.Setup();

        addonBanner.SetActive(ServerSettingManager.Instance.showAddonBanner);
    }

    void OnEnable()
    {
        // Runs on every enable, so each enable sends a fresh progression request and shows the
        // loading indicator.
        UpdateProgressBar();
        gemShop.updateFirstPurchaseTips();
    }

    public override IEnumerator willAppear()
    {
        // The back button runs MoveToShopMenu, which closes an open package popup, else slides
        // back to the menu, else leaves for the main page.
        backButtonHandler = () => { MoveToShopMenu(); };
        // x 0 is the menu position that the slides return to, so the page always opens on the menu
        // view.
        contentContainer.transform.localPosition = new Vector3(0, -247, 0);
        
        List<BannerData> bannerDataList = new List<BannerData>();

        UpdateButtonTweenColor();
        ShowStoreNotice();

        Utility.showLoadingIndicator(false, 0.5f);

        // The coroutine spins on this flag until the package record request answers. Both the
        // success and the error callbacks clear it, so the page goes on even when the request
        // fails.
        bool wait = true;
        // Update playerInfo.packageData info here
        APIRequest request = new APIRequest(APIPath.GetUserPackageRecord, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(request,
            (json) =>
            {
                MainGameController.GetUserPackageRecordCallBack(json);
                wait = false;
            },
            (www, apiError) =>
            {
                wait = false;
            });

        while (wait)
            yield return null;

        Utility.hideHalfLoadingIndicator();

        // The carousel is built only after the record request has finished, whether it succeeded
        // or failed.
        SetPackageBanner();

        //set subscribe banner
        for (int i = 0; i < subscribeBanner.Length; i++) {
            if (ServerSettingManager.Instance.dict_MallSubscribeSetting.ContainsKey(i + 1)) {
                subscribeBanner[i].Setup(i + 1);
            }
            else {
                subscribeBanner[i].transform.parent.gameObject.SetActive(false);
            }
        }
        monthlyGrid.Reposition();

        yield return StartCoroutine(base.willAppear());

        shopButtonGrid.Reposition();//reCalculate sore buys width
        UserActivityStream.Instance.ViewPage("Shop_View");
    }

    public void UpdateButtonTweenColor()
    {
        Color greyScale = new Color(0.5f, 0.5f, 0.5f, 1.0f);
        // White only when there is no guild lock object and the player has guild data. These are
        // the same checks GuildShopOnClick uses to refuse entry.
        guildShopButton.GetComponent<UISprite>().color = MainSceneController.Instance.lockGuild == null && MainGameController.RunningGame.playerInfo.guildData != null ? Color.white : greyScale;
        // White only when all of these hold: no PvP blocker exists, battle "1016" is complete, the
        // PVPBattle1 tutorial step is true, and the ELO score is above 0.1. They mirror the two
        // gates in PvPShopOnClick.
        pvpShopButton.GetComponent<UISprite>().color = MainPageController.instance.PVPBlocker == null && MainGameController.RunningGame.playerInfo.IsCompleteBattle("1016") && TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PVPBattle1).AsBool() && MainGameController.RunningGame.playerInfo.PvPInfo.ELOScore > 0.1 ? Color.white : greyScale;

        var tweenColor = guildShopButton.GetComponent<TweenColor>();
        if (tweenColor != null)
        {
            // Setting both ends of the tween to the colour just chosen keeps any running colour
            // tween from replacing the grey or white.
            tweenColor.to = tweenColor.from = guildShopButton.GetComponent<UISprite>().color;
        }
        var tweenColor2 = pvpShopButton.GetComponent<TweenColor>();
        if (tweenColor2 != null)
        {
            tweenColor2.to = tweenColor2.from = pvpShopButton.GetComponent<UISprite>().color;
        }
    }

    public void SetPackageBanner()
    {
        // The carousel takes a list of objects. It keeps every package GetCanBuyPackage returns
        // except the three excluded types and any package that has an event id.
        List<object> packages = new List<object>();
        foreach (var p in MainGameController.GetCanBuyPackage(false))
        {
            if (p.packageType != MallPackageSetting.PackageType.FristPurchase && p.packageType != MallPackageSetting.PackageType.Subspace && p.packageType != MallPackageSetting.PackageType.WhatSex && string.IsNullOrEmpty(p.eventId))
            {
                packages.Add(p);
            }
        }

        packages.Sort(SortPackage);

        // Resets the scroll view's x to 0 while keeping its current y, before the items are
        // replaced.
        carouselSlide.ReSet(new Vector3(0, carouselSlide.scrollView.transform.localPosition.y, 0));
        // Each banner gets SetPackageBanner as its callback, so a single banner can trigger a
        // rebuild of the whole carousel.
        carouselSlide.Setup(packages, UpdatePackageBanner);
        carouselSlide.OnCenterUpdate();
    }

    /// <summary>
    /// Comparator for the carousel. Packages with a finite remaining time come first, ending
    /// soonest first. Packages whose GetRemainTime is TimeSpan.MaxValue come after them, ordered by
    /// id. Example: 2h, Max with id 7, 30min, Max with id 3 sorts to 30min, 2h, id 3, id 7.
    /// </summary>
    public int SortPackage(object x, object y)
    {
        TimeSpan ts1 = ((MallPackageSetting)x).GetRemainTime(false);
        TimeSpan ts2 = ((MallPackageSetting)y).GetRemainTime(false);

        if(ts1 != TimeSpan.MaxValue && ts2 != TimeSpan.MaxValue)
        {
            return ts1.CompareTo(ts2);
        }
        else if(ts1 != TimeSpan.MaxValue)
        {
            return -1;
        }
        else if(ts2 != TimeSpan.MaxValue)
        {
            return 1;
        }

        return ((MallPackageSetting)x).id.CompareTo(((MallPackageSetting)y).id);
    }

    public void UpdatePackageBanner(GameObject go, object data)
    {
        PackageBanner banner = go.GetComponent<PackageBanner>();
        banner.Setup((MallPackageSetting)data, SetPackageBanner, true);
    }

    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        // Hides the back button before the base class handles leaving.
        NavBar.Instance.navBackButton.Visible(false, true);

        base.willDisappear(isPageIn, nextPage);
    }

    public override void didDisappear()
    {
        // Going back to the menu state matches willAppear placing the container at the menu, so
        // the next visit starts consistent.
        if(!atShopMenu)
        {
            atShopMenu = true;
        }

        base.didDisappear();
    }

    public override void didAppear()
    {
        base.didAppear();

        bannerHadUpdate = false;
        // The back button is shown only while the gem shop view is out. The chat button is always
        // shown.
        if (!atShopMenu)
        {
            NavBar.Instance.navBackButton.Visible(true, true);
        }
        NavBar.Instance.navChatButton.Visible(true, true);
    }

    public void MoveToShopMenu()
    {
        if (packagePopup != null) {
            packagePopup.OnClose();
        }
        else if (!atShopMenu) {
            atShopMenu = true;

            // which = -1 makes AreaMoveTo also reset the gem shop's vertical scroll bar once the
            // container reaches x 0.
            coSwap = StartCoroutine(AreaMoveTo(-640f, 0f, -1));
            NavBar.Instance.navBackButton.Visible(false, true);
        }
        else {
            MainSceneController.Instance.OnClick_PageMain();
        }
    }

    public void MoveToGemShop()
    {
        // A second call while the gem shop view is already out does nothing, so no extra slide
        // starts.
        if (atShopMenu == false)
            return;
        atShopMenu = false;

        coSwap = StartCoroutine(AreaMoveTo(0f, -640f, 1));

        NavBar.Instance.navBackButton.Visible(true, true);
        MainGameController.RunningGame.pageManager.ForceSetBackButton();

        UserActivityStream.Instance.ViewPage("GemShop_View");
    }

    IEnumerator AreaMoveTo(float from, float to, int which)
    {
        // The navigation blocker stays on for the whole slide and is turned off only at the end,
        // so navigation input is held while the container moves.
        NavBar.Instance.EnableBlocker();

        WaitForEndOfFrame frame = new WaitForEndOfFrame();
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_changeTeam);

        // The start fraction comes from the container's current x, so a slide that starts partway
        // resumes from there instead of jumping. Example: at x -320 on a 0 to -640 slide, f is
        // 0.5, baseTime is 0.15 of the 0.3 s total, and 0.15 s remain.
        float f = Mathf.InverseLerp(from, to, contentContainer.transform.localPosition.x);
        float baseTime = Mathf.Clamp01(Mathf.Lerp(0, 0.3f, f));
        float beginTime = Time.time;
        // Each frame adds the real time elapsed to baseTime and maps it back to a fraction of 0.3
        // s, until the fraction reaches 1.
        while (f.CompareTo(1f) < 0)
        {
            baseTime += Time.time - beginTime;
            beginTime = Time.time;
            f = Mathf.Clamp01(Mathf.InverseLerp(0, 0.3f, baseTime));
            float x = Mathf.Lerp(from, to, f);
            contentContainer.transform.localPosition = new Vector3(x, contentContainer.transform.localPosition.y, 0);
            yield return frame;
        }
        // Snaps to the exact end x so no interpolation remainder is left.
        contentContainer.transform.localPosition = new Vector3(to, contentContainer.transform.localPosition.y, 0);
        yield return frame;

        // Only the return to the menu resets the gem shop's vertical scroll bar value to 0.
        if(which == -1)
        {
            gemShop.shopCellGroup.scrollModule._scrollView.verticalScrollBar.value = 0.0f;
        }

        yield return frame;

        // Clearing coSwap before turning off the blocker marks the slide as finished.
        coSwap = null;
        NavBar.Instance.DisableBlocker();
    }

    

    /// <summary>
    /// Each time this runs it recolours the shop buttons and updates the store notice, and it
    /// rebuilds the package carousel only when bannerHadUpdate was set.
    /// </summary>
    public override void WillBeBack()
    {
        base.WillBeBack();
        UpdateButtonTweenColor();
        if (bannerHadUpdate)
        {
            SetPackageBanner();
            bannerHadUpdate = false;
        }

        ShowStoreNotice();
    }

    public void SetupShopData(SimpleJSON.JSONNode node)
    {
    }

    void ShowStoreNotice()
    {
        // No notice to show once the store button has been destroyed in Awake.
        if (storeButton == null)
            return;

        bool showStoreNotice = Utility.CheckStoreRefreshed();
        storeRefreshNotice.SetActive(showStoreNotice);
    }

    public void OnBtnPrevillageClicked()
    {
        PopupAlert.ShowAlertMessage(Localization.Get("functionInactivate"), 2.0f, "FFFFFFFF", 10002, false);
    }

    public void GemShopOnClick()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        MoveToGemShop();
    }

    public void PackageShopOnClick()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        // Each click instantiates a new page from the prefab and pushes it under this page's
        // parent.
        GameObject go = Instantiate(packageListPagePrefab) as GameObject;
        PackageListPage page = go.GetComponent<PackageListPage>();
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, gameObject.transform.parent, true);

        UserActivityStream.Instance.ViewPage("PackShop_View");
    }

    public void GuildShopOnClick()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        // Blocked when a guild lock exists or the player has no guild data. The alert shows the
        // lock's tips when a lock exists, otherwise the "noGuild" text.
        if (MainSceneController.Instance.lockGuild != null || MainGameController.RunningGame.playerInfo.guildData == null)
        {
            string message = MainSceneController.Instance.lockGuild == null ? Localization.Get("noGuild") : MainSceneController.Instance.lockGuild.Tips;
            PopupAlert.ShowAlertMessage(message, 2.0f, "eb3b1e", 10002, false);
            return;
        }

        GameObject go = Instantiate(guildShopPrefab) as GameObject;
        GuildShopNavPage page = go.GetComponent<GuildShopNavPage>();

        UserActivityStream.Instance.ViewPage("GuildShop_View");
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, gameObject.transform.parent, true);
    }

    public void PvPShopOnClick()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        // The first gate shares one unlock message. The ELO check below gives its own message, so
        // players past the unlock still see why the shop is blocked.
        if(MainPageController.instance.PVPBlocker != null || !MainGameController.RunningGame.playerInfo.IsCompleteBattle("1016") || !TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PVPBattle1).AsBool())
        {
            string message = Localization.Get("unlock_require_22");
            PopupAlert.ShowAlertMessage(message, 2.0f, "eb3b1e", 10002, false);
            return;
        }
        if(MainGameController.RunningGame.playerInfo.PvPInfo.ELOScore <= 0.1)
		{
            PopupAlert.ShowAlertMessage(Localization.Get("pvp_shop_block"), 2.0f, "eb3b1e", 10002, false);
			return;
		}
        GameObject tempParent = MainSceneController.Instance._controllerContainer;
        // With no controller container, the click does nothing beyond the sound; no alert is
        // shown.
        if (tempParent != null)
        {
            Utility.showLoadingIndicator(false, 0.5f);
            // The PvP page is built and pushed only from the success callback of PVP_Init. The
            // failure callback only hides the loading indicator.
            APIRequest.APICall(APIPath.PVP_Init, NetworkHandler.HTTP_METHOD_GET, null, (JSONNode jsonNode) =>
            {
                Utility.hideHalfLoadingIndicator();
                Transform parent = tempParent.transform;
                GameObject go = Instantiate(pvpMainPanelPrefab) as GameObject;
                PVPMainNavPage page = go.GetComponent<PVPMainNavPage>();
                page.UpdateStartIndex(2);

                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, parent, true);

                UserActivityStream.Instance.ViewPage("PVP_Shop_View");
            }, 
            () => {
                Utility.hideHalfLoadingIndicator();
            }, 10f, false, false, false, null);
        }
    }

    public void StoreOnClick()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        GameObject go = Instantiate(storePagePrefab) as GameObject;
        StorePage page = go.GetComponent<StorePage>();
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, gameObject.transform.parent, true);
    }

    public void UpdateProgressBar()
    {
        // Both callbacks hide the half loading indicator, so it never stays up after an answer.
        APIRequest request = new APIRequest(APIPath.GetUserProgressionRecord, NetworkHandler.HTTP_METHOD_GET);
        Utility.showLoadingIndicator(false, 0.5f);
        APIRequester.Instance.SendAPIRequestWithResponse(
            request,
            (JSONNode responseJSONNode) =>
            {
                Utility.hideHalfLoadingIndicator();
                _progressionRecord = responseJSONNode;
                // Only when a ProgressionBar component is found on that object does it get the new
                // record.
                var bar = progressionBar.GetComponent<ProgressionBar>();
                if(bar != null)
                {
                    bar.SetData(_progressionRecord);
                }
            },
            (WWW www, APIError apiError) =>
            {
                Utility.hideHalfLoadingIndicator();
            });
    }
    /// <summary>
    /// The last successful progression response; it is set only in UpdateProgressBar.
    /// </summary>
    private JSONNode _progressionRecord = null;
}

#region class ShopItemCell
/// <summary>
/// Renders one ShopItemData and reports clicks. SetData must run first, because both click paths
/// pass the stored _itemData to the callback.
/// </summary>
public class ShopItemCell : MonoBehaviour
{
    public UIWidget widget;
    public UILabel itemNameLabel;
    public UILabel extraDescritionLabel;
    public RewardIconController rewardIcon;
    public UISprite gemIcon;
    public UILabel priceLabel;
    public UILabel pointLabel;
    public UILabel amountLabel;
    public UILabel firstPurchaseGemLabel;
    public UILabel discountLabel;
    public AssetIconModule m_AssetIcon;
    public UI2DSprite pointIcon;
    public UISprite blackMask;
    public UISprite soldOutSprite;

    /// <summary>
    /// Receives the cell and its data. Both click paths check it for null before calling.
    /// </summary>
    public OnClickCallBack onClickCallBack;

    private ShopItemData _itemData;
    [SerializeField]
    public Payable payItem;

    /// <summary>
    /// A mini cell places its reward icon at scale 0.8 and y 20, instead of scale 1 and y 10.
    /// </summary>
    public bool isMini;

    public UILabel vipExpLabel;

    public void SetData(ShopItemData itemData)
    {
        _itemData = itemData;

        itemNameLabel.text = _itemData.name;

        // Mall items show a gem icon picked by gem count. Every other item hides the gem icon and
        // shows a reward icon.
        if (_itemData.oriDataObject is MallItemSetting)
        {
            var oriData = (MallItemSetting)_itemData.oriDataObject;
            gemIcon.gameObject.SetActive(true);

            // Thresholds are inclusive: up to 90 gives Diamond_1, 91 to 300 Diamond_2, 301 to 890
            // Diamond_Bag, 891 to 1490 Diamond_Box_1, and above that Diamond_Box_2. For example,
            // 500 gems gives Diamond_Bag.
            if (oriData.gems <= 90)
                gemIcon.spriteName = "Diamond_1";
            else if (oriData.gems <= 300)
                gemIcon.spriteName = "Diamond_2";
            else if (oriData.gems <= 890)
                gemIcon.spriteName = "Diamond_Bag";
            else if (oriData.gems <= 1490)
                gemIcon.spriteName = "Diamond_Box_1";
            else
                gemIcon.spriteName = "Diamond_Box_2";

            if (vipExpLabel != null) {
                vipExpLabel.text = "VIP EXP +" + oriData.vipExp;
                vipExpLabel.gameObject.SetActive(true);
            }
            
            SetFirstPurchaseGemLabel();
        }
        else
        {            
            if (firstPurchaseGemLabel != null)
            {
                firstPurchaseGemLabel.gameObject.SetActive(false);
            }
            gemIcon.gameObject.SetActive(false);

            // The reward icon is created once from the Resources prefab and reused; later calls
            // only reactivate it. Its depth is the widget depth plus 3, and a click on it goes to
            // OnCellClick2.
            if (rewardIcon == null)
            {
                GameObject icon = Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject;
                rewardIcon = icon.GetComponent<RewardIconController>();
                rewardIcon.transform.parent = transform;
                rewardIcon.transform.localScale = isMini ? new Vector3(0.8f, 0.8f, 0.8f) : Vector3.one;
                rewardIcon.transform.localPosition = new Vector3(0, isMini ? 20 : 10, 0);
                rewardIcon.setDepth(widget.depth + 3);
                rewardIcon._iconClicked = OnCellClick2;
            }
            else
                rewardIcon.gameObject.SetActive(true);

            rewardIcon.SetupRewardData(itemData.rewardData);
        }

        // The extra description label is visible only when the description differs from an empty
        // string.
        extraDescritionLabel.gameObject.SetActive(_itemData.extraDescription != String.Empty);
        extraDescritionLabel.text = _itemData.extraDescription;

        // The stock count shows only for limited items that have no extra description.
        amountLabel.gameObject.SetActive(_itemData.limit > 0 && _itemData.extraDescription == String.Empty);

        if (itemData.limit > 0)
        {
            // A count of zero gets colour markup around the number, as in 0/5, while counts above
            // zero stay plain.
            if (itemData.currentAmount > 0)
            {
                amountLabel.text = itemData.currentAmount + "/" + itemData.limit;
            }
            else
            {
                amountLabel.text = "[AF090F]" + itemData.currentAmount + "[-][4E3D33]/" + itemData.limit + "[-]";
            }
        }
        // Cash items show the price label; every other payment shows the point label.
        priceLabel.gameObject.SetActive(_itemData.itemPayment == ShopItemData.ItemPayment.Cash);
        pointLabel.gameObject.SetActive(_itemData.itemPayment != ShopItemData.ItemPayment.Cash);
        m_AssetIcon.gameObject.SetActive(_itemData.itemPayment == ShopItemData.ItemPayment.GuildPoint || _itemData.itemPayment == ShopItemData.ItemPayment.PvPPoint);
        pointIcon.gameObject.SetActive(false);
        PlayerData playData = MainGameController.RunningGame.playerInfo;

        // Sold out means the item has a limit above 0 and none remain; the mask and the sold-out
        // sprite follow together.
        bool limitIsZero = (_itemData.limit > 0 && _itemData.currentAmount == 0);
        blackMask.gameObject.SetActive(limitIsZero);
        soldOutSprite.gameObject.SetActive(limitIsZero);

        // Affordability uses the discounted price whenever discount is above 0. Cash never sets
        // enough and shows the undiscounted price.
        float modifiedPrice = _itemData.discount > 0 ? _itemData.discountPrice : _itemData.price;
        bool enough = false;
        switch (_itemData.itemPayment)
        {
            case ShopItemData.ItemPayment.Cash:
                {
                    // "#0" rounds to a whole number, so a price of 4.99 shows as 5 after the
                    // currency sign.
                    priceLabel.text = Converter.GetCurrency() + _itemData.price.ToString("#0");
                }
                break;

            case ShopItemData.ItemPayment.Gem:
                m_AssetIcon.SetAsset(RewardType.Gem, "");
                enough = playData.GemsAmount >= modifiedPrice;
                break;

            case ShopItemData.ItemPayment.GuildPoint:
                m_AssetIcon.SetAsset(RewardType.GuildCoin, "");
                enough = playData.GuildCoin >= modifiedPrice;
                break;

            case ShopItemData.ItemPayment.PvPPoint:
                m_AssetIcon.SetAsset(RewardType.Honor, "");
                enough = playData.HonorCrystalAmout >= modifiedPrice;
                break;
            case ShopItemData.ItemPayment.EventPoint:
                pointIcon.gameObject.SetActive(true);
                pointIcon.sprite2D = Converter.GetEventPointIcon(_itemData.assetID);

                // A missing event point entry counts as 0 points, so the price shows as
                // unaffordable.
                int eventPoint = MainGameController.RunningGame.userEventShopData.eventPoints.ContainsKey(_itemData.assetID) ? MainGameController.RunningGame.userEventShopData.eventPoints[_itemData.assetID] : 0;
                enough = eventPoint >= modifiedPrice;
                break;
            case ShopItemData.ItemPayment.SpiritPoint:
                m_AssetIcon.SetAsset(RewardType.SpiritPoint, "");
                enough = playData.SpiritPoint >= modifiedPrice;
                break;
            case ShopItemData.ItemPayment.GodSpiritPoint:
                m_AssetIcon.SetAsset(RewardType.GodSpiritPoint, "");
                enough = playData.GodSpiritPoint >= modifiedPrice;
                break;
            case ShopItemData.ItemPayment.PVPTowerPoint:
                m_AssetIcon.SetAsset(RewardType.PVPTowerPoint, "");
                enough = playData.PVPTowerPoint >= modifiedPrice;
                break;
            case ShopItemData.ItemPayment.CarnivalPoint:
                pointIcon.gameObject.SetActive(true);
                pointIcon.sprite2D = AssetsManager.CreateSpriteFromDocumentPath(ServerSettingManager.Instance.dict_GameCurrencySetting[CarnivalManager.instance.setting.currencyId].iconPath, true);

                enough = CarnivalManager.instance.currency >= modifiedPrice;
                break;
            case ShopItemData.ItemPayment.WheelCoin:
                m_AssetIcon.SetAsset(RewardType.Wheel_Coin, _itemData.assetID);
                enough = playData.WheelRecord.coin.Value >= modifiedPrice;
                break;
            case ShopItemData.ItemPayment.DeathMatchPoint:
                m_AssetIcon.SetAsset(RewardType.DeathMatchPoint, "");
                enough = playData.DeathMatchPoint >= modifiedPrice;
                break;
            case ShopItemData.ItemPayment.Gold:
                m_AssetIcon.SetAsset(RewardType.Gold, "");
                enough = playData.Gold.Value >= modifiedPrice;
                break;
        }

        // A discounted item strikes through the old price, shows the new one, and moves the label
        // to x -30. The discount text receives (10 - discount) * 10, so a discount of 2 passes 80.
        if (_itemData.discount > 0)
        {
            UpdateCostLabel(pointLabel, "[s]" + _itemData.price.ToString("0") + "[/s] [AEFF00FF]" + _itemData.discountPrice.ToString("0") + "[-]", enough);
            pointLabel.transform.localPosition = new Vector3(-30f, pointLabel.transform.localPosition.y);

            discountLabel.gameObject.SetActive(true);
            discountLabel.text = Localization.Format("DiscountFormat2", (10 - itemData.discount) * 10);
        }else
        {
            UpdateCostLabel(pointLabel, _itemData.price.ToString("0"), enough);
            discountLabel.gameObject.SetActive(false);
        }

        if (_itemData.oriDataObject is MallItemSetting)
        {
            var item = _itemData.oriDataObject as MallItemSetting;
            // The payment record uses the mall setting's own price and gem count, and marks cash
            // payment from the item's payment type.
            this.payItem = new PayGems()
            {
                id = item.id,
                price = item.price,
                gems = item.gems,
                name = _itemData.name,
                desc = _itemData.extraDescription,
                iconPath = item.iconPath,
                productId = item.productId,
                adjustTrackToken = item.adjustToken,
                adjustPrice = item.adjustPrice,
                isPayCash = _itemData.itemPayment == ShopItemData.ItemPayment.Cash,
                currencyType = item.currencyType
            };
        }
    }

    void OnEnable()
    {
        // Reapplied each time the cell is enabled. It does nothing until SetData has given the
        // cell mall item data.
        SetFirstPurchaseGemLabel();
    }

    public void SetFirstPurchaseGemLabel()
    {
        if (firstPurchaseGemLabel != null && _itemData != null && _itemData.oriDataObject != null && _itemData.oriDataObject is MallItemSetting)
        {
            var oriData = (MallItemSetting)_itemData.oriDataObject;
            // The label shows, with the gem count, only when IndexOf finds no entry for the id's
            // string in firstPurchaseGemRecord.
            bool gemIsNotPurchased = ServerSettingManager.Instance.firstPurchaseGemRecord.IndexOf(oriData.id.ToString()) != -1;
            firstPurchaseGemLabel.gameObject.SetActive(!gemIsNotPurchased);
            if (!gemIsNotPurchased)
            {
                firstPurchaseGemLabel.text = Localization.Format("firstPurchaseGem", oriData.gems.ToString());
            }
        }
    }

    public void UpdateCostLabel(UILabel label, string text, bool isCurrencyEnough)
    {
        // White text when the currency is enough, light red otherwise.
        label.text = Converter.ColorString(text, isCurrencyEnough ?
            EColor.WHITE : EColor.LIGHT_RED);
    }

    /// <summary>
    /// Reward icon click path. It runs the callback at once, with none of the shared click delay.
    /// </summary>
    public void OnCellClick2(RewardIconController icon)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        if (onClickCallBack != null)
        {
            onClickCallBack(this, _itemData);
        }
    }

    public void OnCellClick()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        // IS_CLICKED is a shared static flag, so while any cell's delayed click is pending every
        // other click is ignored. The sound still plays before this check.
        if (Utility.IS_CLICKED)
        {
            return;
        }
        Utility.IS_CLICKED = true;
        // Invoke looks the method up by name, so this string must match DelayOnCellClick exactly.
        Invoke("DelayOnCellClick", 0.2f);
    }

    [SkipRename]
    void DelayOnCellClick()
    {
        // The flag is cleared before the callback runs, so new clicks are accepted again even if
        // the callback throws.
        Utility.IS_CLICKED = false;
        if (onClickCallBack != null)
        {
            onClickCallBack(this, _itemData);
        }
    }

    public delegate void OnClickCallBack(ShopItemCell cell, ShopItemData data);
}
#endregion
