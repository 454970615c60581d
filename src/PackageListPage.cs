/*
 * Lists the shop's purchasable packages in a pooled scroll list. Start sets up the pool with
 * UpdateQuestCellFunction as the cell callback and fills it from GetPackageData. GetPackageData
 * keeps the buyable packages that are not first-purchase, Subspace or WhatSex packages and carry
 * no event id, then orders them with Sort. Each banner gets SetupRewardData as its update
 * callback. After a purchase's reward popup closes, that callback rebuilds the list, flags
 * ShopController that banners changed and refreshes the empty-list label.
 */
using UnityEngine;

public class PackageListPage : PageControllerBase
{
	public delegate void OnQuestDataUpdateDelegate();

	public delegate void UpdateNotifiationDelegate();

	public UnityEngine.GameObject addonBanner;

	public OnQuestDataUpdateDelegate OnQuestDataUpdate;

	private UIScrollModule _scrollModule;

	public UpdateNotifiationDelegate UpdateNotification;

	private UILabel lb_NoPackage;

	private System.Collections.Generic.List<object> m_PackageDataList = new System.Collections.Generic.List<object>();

	public override void pageSignature()
	{
		signature = PageSignature.PackageListPage;
	}

	private void UpdateQuestCellFunction(UnityEngine.GameObject go, object data)
	{
		PackageBanner component = go.GetComponent<PackageBanner>();
		// Passing false as isCarousel makes the banner show the package's bgPath when it has one
		// and its bannerPath otherwise.
		component.Setup((MallPackageSetting)data, SetupRewardData, false);
	}

	private void SetupRewardData()
	{
		_scrollModule.SetDataList(GetPackageData(), false, 0);
		ShopController.instance.bannerHadUpdate = true;
		SetupNoPackageLabel();
	}

	private System.Collections.Generic.List<object> GetPackageData()
	{
		// The field is replaced rather than cleared, so each rebuild starts from an empty list.
		m_PackageDataList = new System.Collections.Generic.List<object>();
		System.Collections.Generic.List<MallPackageSetting> canBuyPackage = MainGameController.GetCanBuyPackage(false);
		foreach (MallPackageSetting item in canBuyPackage)
		{
			if (item.packageType != MallPackageSetting.PackageType.FristPurchase && item.packageType != MallPackageSetting.PackageType.Subspace && item.packageType != MallPackageSetting.PackageType.WhatSex && string.IsNullOrEmpty(item.eventId))
			{
				m_PackageDataList.Add(item);
			}
		}
		m_PackageDataList.Sort((System.Comparison<object>)Sort);
		return m_PackageDataList;
	}

	/// <summary>
	/// Packages with an end time come first, soonest to end first; packages whose remaining time is
	/// TimeSpan.MaxValue follow, ordered by id. Example: x ends in 2 hours and y never ends, so the
	/// result is -1 and x is listed first.
	/// </summary>
	public int Sort(object x, object y)
	{
		System.TimeSpan remainTime = ((MallPackageSetting)x).GetRemainTime(false);
		System.TimeSpan remainTime2 = ((MallPackageSetting)y).GetRemainTime(false);
		if (remainTime != System.TimeSpan.MaxValue && remainTime2 != System.TimeSpan.MaxValue)
		{
			return remainTime.CompareTo(remainTime2);
		}
		if (remainTime != System.TimeSpan.MaxValue)
		{
			return -1;
		}
		if (remainTime2 != System.TimeSpan.MaxValue)
		{
			return 1;
		}
		return ((MallPackageSetting)x).id.CompareTo(((MallPackageSetting)y).id);
	}

	public override void Start()
	{
		base.Start();
		base.title = Localization.Get("packageShop");
		addonBanner.SetActive(ServerSettingManager.Instance.showAddonBanner);
		_scrollModule = ((Component)this).GetComponent<UIScrollModule>();
		_scrollModule.scrollViewPanel.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
		((MonoBehaviour)this).StartCoroutine(_scrollModule.initPool(5, (UIScrollModule.OnCellUpdate)UpdateQuestCellFunction, 1, 2));
		_scrollModule.SetDataList(GetPackageData(), false, 0);
		SetupNoPackageLabel();
	}

	private void SetupNoPackageLabel()
	{
		// The label is created on the first empty list and reused after that; a non-empty list
		// hides it only if it already exists.
		if (_scrollModule.dataList.Count == 0)
		{
			if ((UnityEngine.Object)lb_NoPackage == (UnityEngine.Object)null)
			{
				lb_NoPackage = NGUITools.AddWidget<UILabel>(((Component)this).gameObject);
			}
			((Component)lb_NoPackage).gameObject.SetActive(true);
			lb_NoPackage.applyGradient = false;
			lb_NoPackage.effectStyle = UILabel.Effect.Outline;
			lb_NoPackage.width = 450;
			lb_NoPackage.height = 80;
			lb_NoPackage.trueTypeFont = AssetsManager.GetFontFromCache("MElleHK-Medium");
			lb_NoPackage.fontSize = 30;
			lb_NoPackage.text = Localization.Get("sellout");
			lb_NoPackage.alpha = 0.8f;
		}
		else if (_scrollModule.dataList.Count != 0 && (UnityEngine.Object)lb_NoPackage != (UnityEngine.Object)null)
		{
			((Component)lb_NoPackage).gameObject.SetActive(false);
		}
	}
}
