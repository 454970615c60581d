/*
 * On Start, builds the gem shop page. It resets the VIP display, gives three local banner images
 * to the auto-playing carousel, and passes six hard-coded gem bundles to a pooled scroll list
 * whose cells are filled by UpdateBundleCellFunction. The shopkeeper sprite is also loaded on
 * Start, and OnDestroy releases its texture and its widget. The privilege button only shows a
 * localized notice.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SimpleJSON;

public class GemShopController : PageControllerBase {

    #region serializedField
    [SerializeField]
    protected CarouselSlider m_CarouselSlide;

    [SerializeField]
    protected UIButtonModule m_VIPDetail;
    [SerializeField]
    protected UILabel m_VIPLabel;
    [SerializeField]
    protected UILabel m_VIPLvl;
    [SerializeField]
    protected UIProgressBar m_PointBar;
    [SerializeField]
    protected UILabel m_PointLabel;

    [SerializeField]
    protected UIGrid m_Grid;
    [SerializeField]
    public UIScrollModule scrollModule;
    [SerializeField]
    protected List<GemShopElement> m_ShopElements;

    [SerializeField]
    protected UI2DSprite m_ShopKeeper;
    #endregion

    #region override function
    public override void pageSignature()
    {
        this.signature = PageSignature.GemShopController;
    }
    #endregion

    #region private function
    private void UpdateVipProgressBar(int current, int total)
    {
        // Multiplying by 1f forces float division, so 250 of 1000 gives 0.25 rather than the
        // integer result 0.
        m_PointBar.value = 1f * current / total;
        m_PointLabel.text = current + "/" + total;
    }
    #endregion

    void OnDestroy()
    {
        // The texture behind the sprite is destroyed along with the widget, because Unity keeps a
        // Texture object until it is destroyed or unloaded.
        UnityEngine.Object.Destroy(m_ShopKeeper.mainTexture);
        UnityEngine.Object.Destroy(m_ShopKeeper);
    }

    // Use this for initialization
    protected new void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Called by the scroll pool for each visible cell; the cast requires every item in the data
    /// list to be a GemShopBundleData.
    /// </summary>
    private void UpdateBundleCellFunction(GameObject go, object data)
    {
        GemShopElement item = go.GetComponent<GemShopElement>();
        item.SetupEleData((GemShopBundleData)data);
    }

    // Use this for initialization
    protected new void Start()
    {
        base.Start();

        this.title = Localization.Get("gemShop");
        UpdateVipProgressBar(0, 1000);
        UpdateVIPStatus();

        m_CarouselSlide.AutoPlay = true;
        m_CarouselSlide.ScrollForce = .000687f;
        List<BannerData> sliderData = new List<BannerData>();
        for (int i = 1; i <= 3; i++)
        {
            BannerData data = new BannerData();
            data.BannerLink = "file:///" + Config.PersistentAssetsDirectory + "/shop/Shop_ADBanner_Test" + i + ".png";
            sliderData.Add(data);
        }

        List<object> bundleList = new List<object>();
        // The last argument marks hot items, so only the 29.99 and 99.99 bundles show the hot
        // badge.
        bundleList.Add(new GemShopBundleData(1, "30粒寶石", 0.99f, "首儲額外獲得30寶石", GemShopBundleData.BundleType.Gem, false));
        bundleList.Add(new GemShopBundleData(1, "150粒寶石", 4.99f, "首儲額外獲得150寶石", GemShopBundleData.BundleType.Gem, false));
        bundleList.Add(new GemShopBundleData(1, "450粒寶石", 14.99f, "首儲額外獲得450寶石", GemShopBundleData.BundleType.Gem, false));
        bundleList.Add(new GemShopBundleData(1, "900粒寶石", 29.99f, "首儲額外獲得900寶石", GemShopBundleData.BundleType.Gem, true));
        bundleList.Add(new GemShopBundleData(1, "1500粒寶石", 49.99f, "首儲額外獲得1500寶石", GemShopBundleData.BundleType.Gem, false));
        bundleList.Add(new GemShopBundleData(1, "3000粒寶石", 99.99f, "首儲額外獲得3000寶石", GemShopBundleData.BundleType.Gem, true));
        
        // Pooled cells are filled through UpdateBundleCellFunction, which is why bundleList holds
        // only GemShopBundleData objects.
        StartCoroutine(this.scrollModule.initPool(4, UpdateBundleCellFunction, 1, 2));
        this.scrollModule.SetDataList(bundleList, false, 0);
        this.m_CarouselSlide.SetSliderContent(sliderData);
		this.m_ShopKeeper.sprite2D = AssetsManager.CreateSpriteFromDocumentPath("/shop/shopkeeper.png", true);

    }

    protected new void Update()
    {
        base.Update();
    }

    public void SetupShopData(JSONNode node)
    {
    }

    public void UpdateVIPStatus()
    {
        //VIP狀態
        this.m_VIPLvl.text = "0";
        this.m_VIPLabel.text = string.Empty;
    }

    public void OnBtnPrevillageClicked()
    {
        // Shows the localized notice for 2 seconds, tagged with this page's signature.
        PopupAlert.ShowAlertMessage(Localization.Get("functionInactivate"), 2f, "FFFFFFFF", (int)PageSignature.GemShopController, false);
    }
}
