/*
 * Fills one shop row from either a regular mall package or a period package: cost icon, purchase
 * limit, sold-out overlay and reward icons. It then builds the payment item that the buy button
 * sends. Only one of package and periodPackage is non-null at a time, and that choice decides
 * which purchase records are refreshed after payment. On success the rewards appear in a mail
 * claim popup, and closing that popup runs the owner's updatePackage callback so the list can
 * redraw. isPurchase blocks repeated taps while a payment is in flight.
 */
using UnityEngine;
using SimpleJSON;
using System;

public class EventPackageBar : MonoBehaviour {
    /// <summary>
    /// Built at the end of each SetData call, so SetData must run before onPurchaseButtonClick
    /// sends it.
    /// </summary>
    [HideInInspector]
    public Payable payItem;
    MallPackageSetting package;
    MallPeriodPackageSetting periodPackage;
    public UIScrollView rewardScrollView;
    public UIGrid rewardGrid;
    public UILabel vipExpLabel;
    public UILabel buyLimitLabel;
    public UISprite costIcon;
    public UILabel priceLabel;
    public GameObject soldOutBlock;
    /// <summary>
    /// Set when a payment starts and cleared in both the success and failure callbacks.
    /// </summary>
    bool isPurchase = false;
    System.Action updatePackage;
    public GameObject purchaseButton;
    public GameObject freeButton;
    public GameObject freeNotification;

    /// <summary>
    /// parentPanel defaults to the UIPanel two transforms up. The reward scroll panel and the
    /// sold-out overlay are sorted one and two steps above it, so the overlay covers the rewards.
    /// </summary>
    public void SetData(MallPackageSetting mallPackageSetting, System.Action updatePackage, UIPanel parentPanel = null) {
        package = mallPackageSetting;
        periodPackage = null;
        this.updatePackage = updatePackage;

        vipExpLabel.text = " +" + package.vipExp;
        // Whether this label is active also decides below whether purchase records are read at
        // all.
        buyLimitLabel.gameObject.SetActive(package.purchaseLimit > 0);

        UIPanel nowPanel = rewardScrollView.GetComponent<UIPanel>();
        if (parentPanel == null)
        {
            parentPanel = gameObject.transform.parent.parent.GetComponent<UIPanel>();
        }
        nowPanel.sortingOrder = parentPanel.sortingOrder + 1;
        nowPanel.depth = parentPanel.depth + 3;
        soldOutBlock.GetComponent<UIPanel>().sortingOrder = parentPanel.sortingOrder + 2;
        soldOutBlock.GetComponent<UIPanel>().depth = parentPanel.depth + 2;

        //永遠顯示購買介面
        purchaseButton.SetActive(true);

        // Energy, gem and gold costs show assetValue. Every other cost type, including real money,
        // shows price next to the coin sprite.
        if (package.costType == RewardType.Energy) {
            costIcon.width = 35;
            costIcon.spriteName = "SystemIcon_Energy_big";
            priceLabel.text = package.assetValue.ToString();
        } else if (package.costType == RewardType.Gem) {
            costIcon.width = 35;
            costIcon.spriteName = "UI_PVP_Diamond_Big";
            priceLabel.text = package.assetValue.ToString();
        } else if (package.costType == RewardType.Gold) {
            costIcon.width = 30;
            costIcon.spriteName = "SystemIcon_Coin_big";
            priceLabel.text = package.assetValue.ToString();
        } else {
            costIcon.width = 30;
            costIcon.spriteName = "nutaku-gold-coin";
            priceLabel.text = package.price.ToString();
        }

        // Regular packages never offer a free claim, so the free button and its notification stay
        // hidden.
        freeButton.SetActive(false);

        //購買限制顯示
        if (buyLimitLabel.gameObject.activeInHierarchy)
        {
            // A missing record counts as 0 purchases. The row is sold out once the count reaches
            // the limit: limit 3 with count 3 leaves 0 and shows the overlay.
            PurchasedPackage record = package.FindPurchaseRecord();
            int count = record == null ? 0 : record.purchaseCount;
            buyLimitLabel.text = Localization.Format("purchaseLimitLeft", count, package.purchaseLimit);
            soldOutBlock.SetActive(package.purchaseLimit - count <= 0);
            freeNotification.SetActive(false);
        }
        else
        {
            soldOutBlock.SetActive(false);
        }

        // Old icons are removed first, so calling SetData again on a reused row does not stack
        // icons.
        rewardGrid.RemoveAllChild();

        for (int i = 0; i < package.rewards.Count; i++) {
            GameObject eff = Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject;
            RewardIconController bc = eff.GetComponent<RewardIconController>();
            bc.SetupRewardData(package.rewards[i]);
            bc.transform.parent = rewardGrid.transform;
            bc.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
        }

        rewardGrid.Reposition();
        rewardScrollView.ResetPosition();

        // isPayCash is true only for the RealMoney cost type; the other fields are copied from the
        // package for the payment call.
        payItem = new PayPack () {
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
    /// <summary>
    /// Period variant with the same layout, except the parent panel is always taken from two levels
    /// up. The free flag swaps the purchase button for the free button.
    /// </summary>
    public void SetData(MallPeriodPackageSetting mallPackageSetting, System.Action updatePackage) {
        package = null;
        periodPackage = mallPackageSetting;
        this.updatePackage = updatePackage;

        vipExpLabel.text = " +" + periodPackage.vipExp;
        buyLimitLabel.gameObject.SetActive(periodPackage.purchaseLimit > 0);

        UIPanel nowPanel = rewardScrollView.GetComponent<UIPanel>();
        UIPanel parentPanel = gameObject.transform.parent.parent.GetComponent<UIPanel>();
        nowPanel.sortingOrder = parentPanel.sortingOrder + 1;
        nowPanel.depth = parentPanel.depth + 3;
        soldOutBlock.GetComponent<UIPanel>().sortingOrder = parentPanel.sortingOrder + 2;
        soldOutBlock.GetComponent<UIPanel>().depth = parentPanel.depth + 2;

        //一般顯示購買介面
        purchaseButton.SetActive(!periodPackage.isFree);

        if (periodPackage.costType == RewardType.Energy) {
            costIcon.width = 35;
            costIcon.spriteName = "SystemIcon_Energy_big";
            priceLabel.text = periodPackage.assetValue.ToString();
        } else if (periodPackage.costType == RewardType.Gem) {
            costIcon.width = 35;
            costIcon.spriteName = "UI_PVP_Diamond_Big";
            priceLabel.text = periodPackage.assetValue.ToString();
        } else if (periodPackage.costType == RewardType.Gold) {
            costIcon.width = 30;
            costIcon.spriteName = "SystemIcon_Coin_big";
            priceLabel.text = periodPackage.assetValue.ToString();
        } else {
            costIcon.width = 30;
            costIcon.spriteName = "nutaku-gold-coin";
            priceLabel.text = periodPackage.price.ToString();
        }

        freeButton.SetActive(periodPackage.isFree);

        //購買限制顯示
        if (buyLimitLabel.gameObject.activeInHierarchy) {
            PurchasedPackage record = periodPackage.FindPurchaseRecord();
            int count = record == null ? 0 : record.purchaseCount;
            buyLimitLabel.text = Localization.Format("purchaseLimitLeft", count, periodPackage.purchaseLimit);
            soldOutBlock.SetActive(periodPackage.purchaseLimit - count <= 0);
            // The free notification shows only while a free package still has purchases left.
            freeNotification.SetActive(periodPackage.isFree && periodPackage.purchaseLimit - count > 0);
        } else {
            soldOutBlock.SetActive(false);
            // Without a limit, any free package keeps its notification on.
            freeNotification.SetActive(periodPackage.isFree);
        }

        rewardGrid.RemoveAllChild();

        for (int i = 0; i < periodPackage.rewards.Count; i++) {
            GameObject eff = Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject;
            RewardIconController bc = eff.GetComponent<RewardIconController>();
            bc.SetupRewardData(periodPackage.rewards[i]);
            bc.transform.parent = rewardGrid.transform;
            bc.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
        }

        rewardGrid.Reposition();
        rewardScrollView.ResetPosition();

        payItem = new PayPeriodPack() {
            id = periodPackage.id,
            name = periodPackage.name,
            price = periodPackage.price,
            productId = periodPackage.productId,
            adjustTrackToken = periodPackage.adjustToken,
            adjustPrice = periodPackage.adjustPrice,
            iconPath = periodPackage.iconUrl,
            isPayCash = periodPackage.costType == RewardType.RealMoney,
            currencyType = periodPackage.currencyType
        };
    }

    public void onPurchaseButtonClick()
    {
        if (!isPurchase) {
            DirectPurchase();
        }
    }

    /// <summary>
    /// On success the matching purchase records are refreshed before the rewards popup opens.
    /// updatePackage runs only when that popup closes, so a redraw sees the new counts. A
    /// whatsex_energy field in the response replaces that manager's user data.
    /// </summary>
    void DirectPurchase() {
        isPurchase = true;

        PayKit.PayForIt (payItem, (response) => {
            if (package != null) {
                MainGameController.GetUserPackageRecord(() => {
                    PurchasePackageAfter();
                });
            } else if (periodPackage != null) {
                MainGameController.GetUserPeriodPackageRecord(() => {
                    PurchasePackageAfter();
                });
            }

            if (response["whatsex_energy"] != null) {
                WhatSexManager.Instance.whatSexUserData = new WhatSexUserData(response["whatsex_energy"]);
            }
            // Cleared right away, before the record request returns.
            isPurchase = false;
        }, () => {
            isPurchase = false;
        }, showPopup: true);
    }

    public void PurchasePackageAfter()
    {
        GameObject old = Resources.Load("Prefabs/Pages UI/MailBox/MailClaimAllPopup") as GameObject;
        // The popup is opened with a flag that is true when no MainSceneController exists, and
        // rewards are read from the package node's reward_list.
        GameObject newPopGo = CommonMethod.ShowPopUpPage(old, MainSceneController.Instance == null);

        MailClaimAllPopup mailClaimAllPopup = newPopGo.GetComponent<MailClaimAllPopup>();
        mailClaimAllPopup.InitPage();
        if (package != null) {
            mailClaimAllPopup.SetAllMailRewards(package.node, "reward_list");
        } else if(periodPackage != null){
            mailClaimAllPopup.SetAllMailRewards(periodPackage.node, "reward_list");
        }
        mailClaimAllPopup.onCloseDelegate = CloseResultAfter;
    }

    /// <summary>
    /// Runs when the reward popup closes, so the owner can refresh its package list.
    /// </summary>
    public void CloseResultAfter()
    {
        if (updatePackage != null) {
            updatePackage();
        }
    }
}
