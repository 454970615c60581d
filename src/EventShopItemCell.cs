/*
 * A shop cell bound to one mall package. SetData fills the labels, the sold-out state and the
 * artwork, and stores the callback. OnCellClick opens a quantity dialog, pays for the chosen
 * amount, applies the returned record and event energy, shows the rewards popup, and runs the
 * callback when that popup closes.
 */
using System;
using UnityEngine;
using SimpleJSON;

public class EventShopItemCell : MonoBehaviour
{
	private Action AfterPurchase;
	
	public Payable payItem;
	public MallPackageSetting package;
	public UILabel packageNameLabel;
	public UILabel priceLabel;
	public UILabel limitLabel;
	public ImageFromFile imageLoader;
	public RewardIconController rewardIconController;
	
	bool isPurchase;
	
	public GameObject soldOut;
	private bool isSoldOut;

	public void SetData (MallPackageSetting mallPackageSetting, Action AfterPurchase)
	{
		package = mallPackageSetting;
		this.AfterPurchase = AfterPurchase;

		PurchasedPackage purchasedPackage = package.FindPurchaseRecord ();
		packageNameLabel.text = package.name;
		priceLabel.text = package.price.ToString();
		soldOut.SetActive(false);
		isSoldOut = false;
		
		// A limit of 0 means unlimited, so the counter is hidden. For example, a limit of 3 with 1
		// bought shows "Limit: 1/3".
		if (package.purchaseLimit != 0) {
			limitLabel.text = string.Format("Limit: {0}/{1}", purchasedPackage == null ? 0 : purchasedPackage.purchaseCount, package.purchaseLimit);
			// Sold-out is cleared on every bind above and set here only when the limit is reached,
			// so a pooled cell reflects the package it is currently bound to.
			if (purchasedPackage != null && purchasedPackage.purchaseCount >= package.purchaseLimit) {
				soldOut.SetActive(true);
				isSoldOut = true;
			}
		} else {
			limitLabel.gameObject.SetActive(false);
		}
		
		// The banner path counts as absent when it is null, empty or the literal text "null"; in
		// that case the first reward's icon is shown instead.
		if (package.bannerPath != null && package.bannerPath != string.Empty && package.bannerPath != "null") {
			imageLoader.LoadTex(package.bannerPath);
		} else if (package.rewards.Count > 0) {
			rewardIconController.SetupRewardData(package.rewards[0]);
			rewardIconController.gameObject.SetActive(true);
		}
	}
	
	public void OnCellClick ()
	{
		if (isSoldOut) {
			return;
		}

		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

		PurchasedPackage purchasedPackage = package.FindPurchaseRecord ();
		// The dialog's maximum is the number of purchases left, or 9999 when the package is
		// unlimited; a limit of 5 with 2 bought allows 3. The dialog reads rewards[0], so the
		// package needs at least one reward.
		Utility.ShowMultiPurchaseDialog (package.bannerPath, RewardType.Gem, (int)package.price, package.rewards [0], package.purchaseLimit == 0 ? 9999 : package.purchaseLimit - (purchasedPackage == null ? 0 : purchasedPackage.purchaseCount),
		delegate (int amount)
		{
			// The price is multiplied by the chosen amount, and isPayCash is true only for
			// real-money packages.
			payItem = new PayPack {
					id = package.id,
					name = package.name,
					price = package.price * amount,
					productId = package.productId,
					adjustTrackToken = package.adjustToken,
					adjustPrice = package.adjustPrice,
					iconPath = package.iconUrl,
					isPayCash = package.costType == RewardType.RealMoney,
					currencyType = package.currencyType,
					amount = amount
				};

			PayKit.PayForIt(payItem, (response) => {
				// Each part of the payment response is applied only when it is present.
				if (response["user_record"] != null) {
					MainGameController.ReadPackagePurchaseRecords(MainGameController.RunningGame.packageNormal, response["user_record"]);
				}

				if (response["whatsex_energy"] != null) {
					WhatSexManager.Instance.whatSexUserData = new WhatSexUserData(response["whatsex_energy"]);
				}
				
				GameObject mailClaimAll = Resources.Load("Prefabs/Pages UI/MailBox/MailClaimAllPopup") as GameObject;
				GameObject mailClaimAllInst = CommonMethod.ShowPopUpPage(mailClaimAll,MainSceneController.Instance == null ? true : false);
				MailClaimAllPopup mailClaimAllScript = mailClaimAllInst.GetComponent<MailClaimAllPopup>();
				mailClaimAllScript.InitPage();
				mailClaimAllScript.SetAllMailRewards(response, "reward_list");
				// AfterPurchase runs only once the rewards popup closes, not when the payment
				// completes.
				mailClaimAllScript.onCloseDelegate = () =>
				{
					AfterPurchase();
					return;
				};
				
				return;
			}, () => {
				return;
			}, false);
			return;
		});
	}
}
