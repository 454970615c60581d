/*
 * Drives one monthly subscription card: Setup copies the server setting into a purchase item, and
 * Refresh picks between the buy button and the daily claim button from the player's stored record.
 * Refresh reruns on enable, after a purchase or claim, and from its own countdown when the next
 * reward time arrives. Each run clears the shared disposables first, so at most one one-second
 * countdown is alive, and OnDisable clears them too. Purchase and CollectItem each set a flag that
 * ignores repeat taps until their request succeeds or fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using SimpleJSON;
using System.Linq;
using System.Timers;
using LitJson;

public class SubscribeBanner : MonoBehaviour
{

	public UIButton mothlyBuyButton;
	public UIButton mothlyGetButton;
	public UILabel getButtonLabel;
	public UILabel priceLabel;

	public MallSubscribeSetting setting;
	//store the purchase data
	public PaySubscribe payItem;

	//flag for block multi click
	public bool isPurchase;
	public bool isCollect;
	//popup prefab
	public GameObject boxPopup;

	public GameObject monthlyGetNotice;

	public UILabel remainLabel;

	public GameObject welfarePriceObject;

	//vipExp
	public UILabel vipExpLabel;

	public UILabel nextRewardTimeLabel;

	public void Setup (int monthlyCardID)
	{
		// A null setting hides both buttons and skips building the purchase item, so Purchase does
		// nothing while payItem is null.
		setting = ServerSettingManager.Instance.dict_MallSubscribeSetting [monthlyCardID];
		if (setting == null) {
			
			mothlyBuyButton.gameObject.SetActive (false);
			mothlyGetButton.gameObject.SetActive (false);
			
			return;
		}
		
		payItem = new PaySubscribe ();
		payItem.id = setting.id;
		payItem.name = setting.name; 
		payItem.price = (float)setting.price; 
		payItem.iconPath = setting.iconPath; 
		payItem.productId = setting.productId;
		payItem.adjustTrackToken = setting.adjustToken;
		payItem.adjustPrice = setting.adjustPrice;
		payItem.isPayCash = true;
		payItem.currencyType = setting.currencyType;
		
		priceLabel.text = Converter.GetCurrency () + setting.price;

		Refresh ();
	}
	
	void OnDisable ()
	{
		//disable all timer here
		disposables.Clear ();	

	}

	void OnEnable ()
	{
		 Refresh();
	}
	
	/// <summary>
	/// Holds the countdown subscription; Clear disposes it, which is how OnDisable and each Refresh
	/// stop the old one-second timer.
	/// </summary>
	CompositeDisposable disposables = new CompositeDisposable ();

	public void Refresh ()
	{
		//dispose all old count downs first
		disposables.Clear ();

		SubscribeRecord record = null;

		if(setting!=null)
		{
			// No record for this setting's id leaves record null and falls to the final buy-state
			// branch; the VIP EXP label shows only when there is no record.
			MainGameController.RunningGame.subscribeRecord.TryGetValue (setting.id.ToString(), out record);
			if (vipExpLabel != null)
			{
				vipExpLabel.text = "VIP EXP +" + setting.vipExp;
				vipExpLabel.gameObject.SetActive(record == null);
			}
		}

		if (record != null) {

			var now = GameTime.Instance.ServerUnixForCountDown;
			
		// Buyable when the record is for a different id or expired before the current server unix
		// time; otherwise the claim button replaces the buy button.
		bool buyable = record.id != setting.id || record.expireTime < now;
			
		mothlyBuyButton.gameObject.SetActive (buyable);
		mothlyGetButton.gameObject.SetActive (!buyable);
		
		if (!buyable) {
			
			DateTime lastCollectTime = Utility.UnixtimeToDateTime (record.lastCollectedTime, true);
			DateTime currentServerTime = Utility.UnixtimeToDateTime (now, true);
			DateTime expireTime = Utility.UnixtimeToDateTime (record.expireTime, true);

			//server time and get item time can set the same at 0am
			bool enable = (lastCollectTime.Month != currentServerTime.Month || (lastCollectTime.Month == currentServerTime.Month
			                                                                    && lastCollectTime.Day < currentServerTime.Day));
			
			// enable is true when the last collection was in another month or an earlier day of
			// this month; e.g. last collected on the 3rd and now the 4th gives claim, earlier
			// today gives claimedAlready.
			getButtonLabel.text = (enable == false) ? Localization.Get ("claimedAlready") : Localization.Get ("claim");
			
			//enable the notice
			if (monthlyGetNotice != null) {
								
				monthlyGetNotice.SetActive (enable);
			}


			
			//disable the collect button if nothing to get
			mothlyGetButton.isEnabled = enable;
			// SetState mirrors isEnabled so the button's look matches whether it can be tapped.
			mothlyGetButton.SetState ((enable ? (UIButtonColor.State.Normal) : (UIButtonColor.State.Disabled)), false);
				
			
			if (welfarePriceObject != null)
			{
				welfarePriceObject.SetActive(false);
			}
			
		    // Whole days from now to the start of the expiry's date, truncated; e.g. a date
		    // starting 2.5 days from now gives 2.
		    var remain = (expireTime.Date - currentServerTime).Days;
			
			remainLabel.text = Localization.Format ("NKMonthlyCard_daysLeftFormat", remain);
			remainLabel.gameObject.SetActive(true);

			//next reward countdown
			if (nextRewardTimeLabel != null && remain > 0)
			{
				// The countdown runs only after today's reward is claimed and at least one whole
				// day remains.
				if (!enable)
				{
					nextRewardTimeLabel.gameObject.SetActive(true);
					// Fires at once and then every second, showing seconds until the next server
					// midnight; at zero it calls Refresh, which clears this subscription and
					// re-evaluates the claim state.
					Observable.Timer (TimeSpan.FromSeconds (0), TimeSpan.FromSeconds (1))
					.Subscribe (s =>
						{
							var timeRemain = GameTime.Instance.ServerMidnight.AddDays(1) - GameTime.Instance.ServerTime;
							var ts = ((long)timeRemain.TotalSeconds);

							if (ts > 0)
							{
								nextRewardTimeLabel.text = Localization.Format ("NextRewardCountDown", Utility.GetLansaviaTimerFormat (ts));
							}
							else
							{
								Refresh();
							}
						}
						).AddTo (disposables);
				}

			}
				
		} else {
			if (nextRewardTimeLabel != null)
			{
				nextRewardTimeLabel.gameObject.SetActive(false);
			}

			if (welfarePriceObject != null)
			{
				//hide remain label here to avoid the conflict when price already show at bggreencover, for newest version
				remainLabel.gameObject.SetActive(false);

				welfarePriceObject.SetActive(true);
			}
			remainLabel.text = Localization.Get ("NKMonthlyCard_noDayLeft");
				
		}

		}
		else
		{
			if (nextRewardTimeLabel != null)
			{
				nextRewardTimeLabel.gameObject.SetActive(false);
			}

			if (welfarePriceObject != null)
			{
				//hide remain label here to avoid the conflict when price already show at bggreencover, for newest version
				remainLabel.gameObject.SetActive(false);

				welfarePriceObject.SetActive(true);
			}
			remainLabel.text = Localization.Get ("NKMonthlyCard_noDayLeft");
		}

	}//end refresh
	
	//buy
	public void Purchase ()
	{
		//____SoundSE
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		
		// isPurchase is cleared in both the success and the failure callbacks, so a failed payment
		// allows another tap.
		if (payItem != null && isPurchase == false) {
			
			isPurchase = true;

			PayKit.PayForIt (payItem, (JSONNode response) => {
				Utility.hideHalfLoadingIndicator();
	
				//try to updat user data
				MainGameController.GetUserSubscriptionRecord (() => {
					Utility.hideHalfLoadingIndicator();
					Refresh ();
				});
								
				MainSceneController.GetMails();
                isPurchase = false;
                var popup = CommonMethod.ShowPopUpPage(boxPopup, false);
                if (popup != null)
                {
					// Merges daily and bonus rewards by AssetId, adding each later Value into the
					// first entry stored for that id; e.g. 100 of one asset daily plus 50 bonus
					// shows one entry of 150.
					Dictionary<string,RewardData> rewards=new Dictionary<string, RewardData>();
					foreach(RewardData r in setting.dailyReward){
						if (rewards.ContainsKey(r.AssetId)){
							rewards[r.AssetId].Value += r.Value;
						}else{
							rewards[r.AssetId] = r;
						}
					}
					foreach(RewardData r in setting.bonusReward){
						if (rewards.ContainsKey(r.AssetId)){
							rewards[r.AssetId].Value += r.Value;
						}else{
							rewards[r.AssetId] = r;
						}
					}

                    var boxPopupCtrl = popup.GetComponent<GachaBoxPopup>();
                    boxPopupCtrl.InitPage();
					boxPopupCtrl.SetRewards(rewards.Values.ToList(), false);

                    PopupAlert.ShowAlertMessage(Localization.Get("popup_collect_success"), 1.5f, "FFFFFFFF", 10002);
                }

				// When the first-purchase package check returns false, the package record is
				// fetched in the background; both handlers only hide the loading indicator.
				if (!MainGameController.CheckFirstPurchasePackageRecord()) {
					APIRequest req = new APIRequest(APIPath.GetUserPackageRecord, NetworkHandler.HTTP_METHOD_GET);
					req.isBackground = true;
					APIRequester.Instance.SendAPIRequestWithResponse(req, (packageResponse) => {
						Utility.hideHalfLoadingIndicator();
					}, (www, error) =>
					{
						Utility.hideHalfLoadingIndicator();
					});
				}
                // The shop progress bar updates only when the shop page is current and its
                // controller exists.
                if (MainSceneController.Instance.currentPage == MenuPageEnum.Shop && ShopController.instance != null)
                {
                    ShopController.instance.UpdateProgressBar();
                }

			}, () => {								
				Utility.hideHalfLoadingIndicator();
				isPurchase = false;
			});
		}
		
	}//end buy

	public void CollectItem ()
	{
		if(isCollect){		
			return;
		}
		
		isCollect = true;
		
		Hashtable param = new Hashtable ();
		// The request carries only the setting id, so Setup must have set setting before a claim.
		param.Add ("id", setting.id);
		
		APIRequest req = new APIRequest (APIPath.CollectSubscriptionReward, NetworkHandler.HTTP_METHOD_POST, param);
		
		//ready to parse data
		Utility.showLoadingIndicator(false, 0.5f);
		//connect for data
		APIRequester.Instance.SendAPIRequestWithResponse (req, (responseJSONNode) => {
			MainSceneController.Instance.ForeceSetRefreshMailCounter();

			MainGameController.GetUserSubscriptionRecord (() => {
				Refresh ();
			});
			
			isCollect = false;
			
			NavBar.Instance.ShowStoreRefreshed ();
			Utility.hideHalfLoadingIndicator();
			
			ShowPopUp (responseJSONNode);
			
		}, (WWW www, APIError apiError) => {
			isCollect = false;
			Utility.hideHalfLoadingIndicator();
		});
	}//end collect
	
	public void ShowPopUp (JSONNode response)
	{
		//Popup reward window
		SoundManger.PlaySound (SoundManger.SoundEffectType.reward_getAll);
		// Refresh runs as soon as the popup opens; the record re-fetch started in CollectItem
		// triggers another Refresh when it returns.
		var popup = CommonMethod.ShowPopUpPage(boxPopup, false);
		if (popup != null)
		{
			var boxPopupCtrl = popup.GetComponent<GachaBoxPopup>();
			boxPopupCtrl.InitPage();
			boxPopupCtrl.SetRewards(response, "rewards", false);
			
			Refresh ();
		}
	}

}//end class
