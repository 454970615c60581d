using System;
using UnityEngine;

/// <summary>
/// A mall package banner of the shop (carousel or package list): its picture, name, price, time left
/// and purchase limit; a tap buys the package, shows its rewards and then runs the update callback.
/// </summary>
public class PackageBanner : MonoBehaviour
{
	[HideInInspector]
	public Payable payItem;
	public ImageFromFile bannerLoader;
	public UILabel nameLabel;
	public UILabel priceLabel;
	public UISprite costIcon;
	public UILabel remainTimeLabel;
	public UILabel buyLimitLabel;
	public GameObject soldOutBlock;

	MallPackageSetting package;
	Action updatePackage;
	bool isPurchase = false;

	public void Setup(MallPackageSetting mallPackageSetting, Action updatePackage, bool isCarousel)
	{
		package = mallPackageSetting;
		this.updatePackage = updatePackage;

		bannerLoader.LoadTex(isCarousel || string.IsNullOrEmpty(package.bgPath) ? package.bannerPath : package.bgPath);
		nameLabel.text = package.name;

		if (package.costType == RewardType.Gem) {
			costIcon.spriteName = "UI_PVP_Diamond_Big";
			priceLabel.text = package.assetValue.ToString();
		} else if (package.costType == RewardType.Gold) {
			costIcon.spriteName = "SystemIcon_Coin_big";
			priceLabel.text = package.assetValue.ToString();
		} else {
			costIcon.spriteName = "nutaku-gold-coin";
			priceLabel.text = package.price.ToString();
		}

		TimeSpan remain = package.GetRemainTime(false);
		remainTimeLabel.gameObject.SetActive(remain != TimeSpan.MaxValue);
		if (remain != TimeSpan.MaxValue)
			remainTimeLabel.text = Utility.TimeLeftStringShort((long)remain.TotalSeconds);

		buyLimitLabel.gameObject.SetActive(package.purchaseLimit > 0);
		if (package.purchaseLimit > 0) {
			PurchasedPackage record = package.FindPurchaseRecord();
			int count = record == null ? 0 : record.purchaseCount;
			buyLimitLabel.text = Localization.Format("purchaseLimitLeft", count, package.purchaseLimit);
			soldOutBlock.SetActive(package.purchaseLimit - count <= 0);
		} else {
			soldOutBlock.SetActive(false);
		}

		payItem = new PayPack() {
			id = package.id,
			name = package.name,
			price = package.price,
			productId = package.productId,
			adjustTrackToken = package.adjustToken,
			adjustPrice = package.adjustPrice,
			iconPath = package.iconUrl,
			isPayCash = package.costType == RewardType.RealMoney,
			currencyType = package.currencyType
		};
	}

	public void OnBannerClick()
	{
		// The flag stops a second tap from starting another payment before the first one ends.
		if (isPurchase || soldOutBlock.activeSelf)
			return;
		isPurchase = true;
		PayKit.PayForIt(payItem, (response) => {
			MainGameController.GetUserPackageRecord(PurchasePackageAfter);
			isPurchase = false;
		}, () => {
			isPurchase = false;
		});
	}

	public void PurchasePackageAfter()
	{
		GameObject newPopGo = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/MailBox/MailClaimAllPopup") as GameObject, MainSceneController.Instance == null);
		MailClaimAllPopup mailClaimAllPopup = newPopGo.GetComponent<MailClaimAllPopup>();
		mailClaimAllPopup.InitPage();
		mailClaimAllPopup.SetAllMailRewards(package.node, "reward_list");
		// The list is refreshed after the player closes the reward popup.
		mailClaimAllPopup.onCloseDelegate = () => {
			if (updatePackage != null)
				updatePackage();
		};
	}
}
