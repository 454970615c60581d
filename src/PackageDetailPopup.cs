/*
 * Shows one mall package in a popup and sells it. SetData fills the labels, reward icons and the
 * `payItem` payment record from a `MallPackageSetting`, and stores the package and a success
 * callback. Update then refreshes the countdown each frame until the package runs out.
 * PurchasePackage either sends first-purchase packages to the shop or starts a payment through
 * DirectPurchase. On success, the close delegate is swapped for PurchasePackageAfter, and closing
 * that popup's reward result popup calls the stored callback. SetData must run before Update,
 * because the countdown reads the stored package.
 */
using UnityEngine;

public class PackageDetailPopup : PopupPageContainer
{
	public UIScrollView rewardScrollView;

	public UIGrid rewardGrid;

	public UILabel oriCostLabel;

	public UILabel extraValueLabel;

	public UILabel realMoneyPriceLabel;

	public UILabel priceLabel;

	public UILabel timeLeftLabel;

	public UILabel buyLimitLabel;

	public ImageLoader imageloader;

	/// <summary>
	/// Called only from CloseResultAfter, once the reward result popup closes.
	/// </summary>
	private System.Action _onPurchaseSuccess;

	private MallPackageSetting _package;

	public Payable payItem;

	public UnityEngine.GameObject claimRewardResultPrefab;

	public UIButton purchaseBtn;

	public UIButton cancelBtn;

	public UILabel vipExpLabel;

	/// <summary>
	/// True while a payment is running, so PurchasePackage ignores repeat clicks; only the failure
	/// callback sets it back to false.
	/// </summary>
	public bool isPurchase;

	public void SetData(MallPackageSetting package, System.Action onPurchaseSuccess)
	{
		_package = package;
		_onPurchaseSuccess = onPurchaseSuccess;
		// Treats empty, null and the literal text "null" alike as having no background.
		if (_package.bgPath != null && _package.bgPath != string.Empty && _package.bgPath != "null")
		{
			imageloader.LoadImage(_package.bgPath, 0, 0);
		}
		// Each badge is shown or hidden through the label's parent object, so its backdrop goes
		// with it; for example, an extraValue of 3 shows "x3".
		if (_package.extraValue > 0)
		{
			((Component)((Component)extraValueLabel).transform.parent).gameObject.SetActive(true);
			extraValueLabel.text = "x" + _package.extraValue;
		}
		else
		{
			((Component)((Component)extraValueLabel).transform.parent).gameObject.SetActive(false);
		}
		if (_package.oriCost > 0)
		{
			((Component)((Component)oriCostLabel).transform.parent).gameObject.SetActive(true);
			oriCostLabel.text = Localization.Get("oriCost").Replace("@num", _package.oriCost.ToString());
		}
		else
		{
			((Component)((Component)oriCostLabel).transform.parent).gameObject.SetActive(false);
		}
		// Adds one icon per reward under the grid, named RewardIcon_0, RewardIcon_1 and so on in
		// reward order; they are laid out later by Reposition.
		for (int i = 0; i < package.rewards.Count; i++)
		{
			RewardIconController component = ((UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as UnityEngine.GameObject).GetComponent<RewardIconController>() as RewardIconController);
			component.SetupRewardData(package.rewards[i]);
			((Component)component).transform.parent = ((Component)rewardGrid).transform;
			((Component)component).transform.localScale = new UnityEngine.Vector3(1.1f, 1.1f, 1.1f);
			((UnityEngine.Object)component).name = "RewardIcon_" + i;
			Utility.AddRenderOrder(((Component)component).gameObject, 400, true);
		}
		// Gem prices show a bare number, while any other cost type shows the currency symbol and
		// the price with no decimal places.
		if (_package.costType == RewardType.Gem)
		{
			((Component)priceLabel).gameObject.SetActive(true);
			((Component)realMoneyPriceLabel).gameObject.SetActive(false);
			priceLabel.text = _package.price.ToString();
		}
		else
		{
			((Component)priceLabel).gameObject.SetActive(false);
			((Component)realMoneyPriceLabel).gameObject.SetActive(true);
			realMoneyPriceLabel.text = Converter.GetCurrency() + package.price.ToString("#0");
		}
		if ((UnityEngine.Object)vipExpLabel != (UnityEngine.Object)null)
		{
			vipExpLabel.text = "VIP EXP +" + _package.vipExp;
		}
		PayPack pack = new PayPack();
		pack.id = package.id;
		pack.name = package.name;
		pack.price = package.price;
		pack.productId = package.productId;
		pack.adjustTrackToken = package.adjustToken;
		pack.adjustPrice = package.adjustPrice;
		pack.iconPath = package.iconUrl;
		// Only RealMoney counts as cash; every other cost type goes through the gem confirm dialog
		// in PurchasePackage.
		pack.isPayCash = _package.costType == RewardType.RealMoney;
		pack.currencyType = package.currencyType;
		payItem = pack;
		((Component)buyLimitLabel).gameObject.SetActive(package.purchaseLimit > 0);
		// Uses activeInHierarchy, so if a parent object is inactive the text stays unfilled even
		// when a limit exists.
		if (((Component)buyLimitLabel).gameObject.activeInHierarchy)
		{
			PurchasedPackage val = package.FindPurchaseRecord();
			string text = string.Empty;
			if (package.HasEnd())
			{
				PlayerData.Timeslot.Period next = package.GetNext(false);
				if (next != null && next.type == PlayerData.Timeslot.PeriodType.EVERYDAY)
				{
					text += Localization.Get("Today");
				}
			}
			// With no purchase record the count is 0, so a limit of 3 reads as 0 of 3; daily
			// periods get the "Today" text in front.
			text += Localization.Format("purchaseLimitLeft", (object)((val == null) ? 0 : val.purchaseCount), (object)package.purchaseLimit);
			buyLimitLabel.text = text;
		}
		rewardGrid.Reposition();
		((Component)rewardGrid).transform.localPosition = new UnityEngine.Vector3(((Component)rewardGrid).transform.localPosition.x, ((Component)rewardGrid).transform.localPosition.y, -300f);
		rewardScrollView.horizontalScrollBar.value = 0f;
		// First-purchase packages show "go to purchase" text instead of a price. On the shop or
		// package list page, the purchase button is hidden and the cancel button is centred.
		if (_package.packageType == MallPackageSetting.PackageType.FristPurchase)
		{
			realMoneyPriceLabel.text = Localization.Get("goToPurchase");
			PageControllerBase currentDisplayConetentLayer = MainGameController.RunningGame.pageManager._currentDisplayConetentLayer;
			if (currentDisplayConetentLayer is ShopController || currentDisplayConetentLayer is PackageListPage)
			{
				((Component)purchaseBtn).gameObject.SetActive(false);
				((Component)cancelBtn).transform.localPosition = new UnityEngine.Vector3(0f, ((Component)cancelBtn).transform.localPosition.y, 0f);
			}
			// Adds to any existing close handlers instead of replacing them.
			onCloseDelegate = (OnCloseDelegate)System.Delegate.Combine((System.Delegate)onCloseDelegate, (System.Delegate)(OnCloseDelegate)delegate
			{
				UserActivityStream.Instance.CloseFirstPurchasePopup("Close");
			});
		}
	}

	protected override void Update()
	{
		base.Update();
		UpdateTimeLeftLabel();
	}

	public void UpdateTimeLeftLabel()
	{
		// With no end time, or once the time runs out, the component is disabled, which stops
		// Update and this refresh.
		if (_package.HasEnd())
		{
			System.TimeSpan remainTime = _package.GetRemainTime(false);
			if (remainTime.CompareTo(System.TimeSpan.Zero) > 0)
			{
				// The remaining whole seconds are wrapped in NGUI colour tags [FAE671]…[-].
				timeLeftLabel.text = Localization.Format("purchasTimeLeft", "[FAE671]" + Utility.TimeLeftString((long)remainTime.TotalSeconds) + "[-]");
			}
			else
			{
				timeLeftLabel.text = Localization.Get("Timeup");
				base.enabled = false;
			}
		}
		else
		{
			timeLeftLabel.text = string.Empty;
			base.enabled = false;
		}
	}

	private void DirectPurchase()
	{
		isPurchase = true;
		// Both buttons stay disabled for the whole payment; only the failure callback enables them
		// again.
		purchaseBtn.isEnabled = false;
		cancelBtn.isEnabled = false;
		PayKit.PayForIt((Payable)payItem, (System.Action<SimpleJSON.JSONNode>)delegate
		{
			// Refetches the user's package records first, then closes. The close delegate is then
			// replaced, not combined, which drops earlier handlers such as the first-purchase
			// close log.
			MainGameController.GetUserPackageRecord((System.Action)delegate
			{
				OnClose();
				onCloseDelegate = new OnCloseDelegate(PurchasePackageAfter);
			}, null);
		}, (System.Action)delegate
		{
			isPurchase = false;
			purchaseBtn.isEnabled = true;
			cancelBtn.isEnabled = true;
		}, false);
	}

	public void PurchasePackage()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		if (_package.packageType == MallPackageSetting.PackageType.FristPurchase)
		{
			// Sends a firstCharge click log without waiting for a reply, records the close as "Go
			// to Shop" and opens the shop page.
			System.Collections.Hashtable hashtable = new System.Collections.Hashtable();
			((System.Collections.IDictionary)hashtable).Add((object)"action", (object)"userorbit");
			SimpleJSON.JSONNode val = SimpleJSON.JSONNode.Parse("{}");
			val.Add("module", (SimpleJSON.JSONNode)"firstCharge");
			val.Add("action", (SimpleJSON.JSONNode)"click");
			SimpleJSON.JSONNode val2 = SimpleJSON.JSONNode.Parse("{}");
			val2.Add("item", (SimpleJSON.JSONNode)"firstCharge&click");
			val.Add("param", val2);
			((System.Collections.IDictionary)hashtable).Add((object)"data", (object)val);
			APIRequest.APICall(APIPath.GuideLog, NetworkHandler.HTTP_METHOD_POST, hashtable, (System.Action<SimpleJSON.JSONNode>)null, (System.Action)null, 10f, true, false, false, (System.Action)null);
			UserActivityStream.Instance.CloseFirstPurchasePopup("Go to Shop");
			MainSceneController.Instance.OnClick_PageShop();
		}
		else if (payItem != null && !isPurchase)
		{
			if (!payItem.isPayCash)
			{
				// Gem purchases ask for confirmation first, with the price cast to int; cash
				// purchases pay at once.
				Utility.ShowConfirmPurchaseDialog(Localization.Get("popup_purchase_confirm"), payItem.desc, RewardType.Gem, (int)payItem.price, payItem.name, (System.Action)delegate
				{
					DirectPurchase();
				}, (System.Action)null, true, string.Empty);
			}
			else
			{
				DirectPurchase();
			}
		}
	}

	public void PurchasePackageAfter()
	{
		// The second argument is true when no MainSceneController instance exists.
		UnityEngine.GameObject popUpPage = CommonMethod.ShowPopUpPage(claimRewardResultPrefab, MainSceneController.Instance == null);
		MailClaimAllPopup component = popUpPage.GetComponent<MailClaimAllPopup>();
		component.InitPage();
		// The rewards shown come from the "reward_list" field of the package's node.
		component.SetAllMailRewards(_package.node, "reward_list");
		component.onCloseDelegate = new OnCloseDelegate(CloseResultAfter);
	}

	public void CloseResultAfter()
	{
		if (_onPurchaseSuccess != null)
		{
			_onPurchaseSuccess();
		}
	}
}
