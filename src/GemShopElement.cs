/*
 * Fills one pooled gem shop cell from a GemShopBundleData: the name, the currency-prefixed price,
 * the message, the hot badge, and an icon. The icon's atlas and sprite depend on the bundle type
 * and, for gems, on the price tier. The JSON overload only stores the node, and clicking the cell
 * shows a localized notice.
 */
using UnityEngine;
using SimpleJSON;

public class GemShopElement : ListEleBase {

    #region serializedField
    [SerializeField]
    protected UISprite m_PackageIcon;
    [SerializeField]
    protected UISprite m_HotItem;
    [SerializeField]
    protected UILabel m_ItemName;
    [SerializeField]
    protected UILabel m_PriceTag;
    [SerializeField]
    protected UILabel m_Description;
    #endregion

    #region publicFiled
    public GemShopBundleData bundleData;

    public UIAtlas commonAtles;
    public UIAtlas gemIconAtles;
    #endregion


    #region privated
    JSONNode _nodeData = null;
    #endregion

    #region monoFunction
    void Awake() {
    }

    void Start() {
    }
    #endregion

    #region function
    public void SetupEleData(GemShopBundleData bundleData)
    {
        this.bundleData = bundleData;
        m_ItemName.text = bundleData.Name;
        // The price goes through float.ToString, so 0.99 appears after the currency prefix in the
        // current culture's number format.
        m_PriceTag.text = Converter.GetCurrency() + bundleData.Price.ToString();
        m_Description.text = bundleData.Message;
        m_HotItem.gameObject.SetActive(bundleData.IsHotItem);

        // The common atlas is set first as the default, and only the Gem case swaps in the gem
        // atlas, so the LoginGem and Packge sprite names are looked up in the common atlas.
        m_PackageIcon.atlas = commonAtles;
        switch (bundleData.Type)
        {
            case GemShopBundleData.BundleType.Gem:
                m_PackageIcon.atlas = gemIconAtles;
                // Tiers follow price: 4.99 gives tier1, 29.99 gives tier2 and 99.99 gives tier3. A
                // price above 1000 matches no branch and keeps whatever sprite name the widget
                // already had.
                if (bundleData.Price <= 5f)
                {
                    m_PackageIcon.spriteName = "tier1";
                }
                else if (bundleData.Price <= 30f)
                {
                    m_PackageIcon.spriteName = "tier2";
                }
                else if (bundleData.Price <= 1000f)
                {
                    m_PackageIcon.spriteName = "tier3";
                }
                break;
            case GemShopBundleData.BundleType.LoginGem:
                m_PackageIcon.spriteName = "tier_card";
                break;
            case GemShopBundleData.BundleType.Packge:
                m_PackageIcon.spriteName = "";
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Only keeps the node; the display is unchanged.
    /// </summary>
    public void SetupEleData(JSONNode node)
    {
        _nodeData = node;
        if (_nodeData != null)
        {
        }
    }
    #endregion

    #region event function
    public void OnElementClicked()
    {
        PopupAlert.ShowAlertMessage(Localization.Get("functionInactivate"), 2f, "FFFFFFFF", (int)PageSignature.GemShopController, false);
    }
    #endregion
}
