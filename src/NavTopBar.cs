/*
 * Drives the top status bar: it slides in from above the top-center anchor, mirrors the player's
 * name, gold, gems, AP, level and VIP tier, and opens the profile, shop, purchase and VIP popups.
 * Refresh saves level, AP and friend limit into the old* fields only after checking for a level
 * rise, so ShowLevelUp passes the pre-level-up values to the rank-up popup. Pressing the AP bar
 * starts a one-second timer and a tooltip coroutine that share toolTipAPRemainTime; releasing
 * disposes and stops both. The AP purchase dialog runs its own one-second timer, disposed by
 * either dialog callback.
 */
using UnityEngine;
using System.Collections;
using System;
using UniRx;
using UniRx.Triggers;

public class NavTopBar : NavTween
{
	[Header("Components")]
	public UIWidget widget;
	public UILabel playerName;
	public UILabel coins;
	public UILabel gems;
	public UILabel ap;
	public UILabel rank;
	public UIProgressBar apBar;
	public UISprite expBar;
	public UILabel vip;
	public UIWidget rankWidget;
	public ImageFromFile leadLoader;

	/// <summary>
	/// Pointer position at press time. The tooltip appears only if the pointer is still within 30
	/// pixels of it when the coroutine checks.
	/// </summary>
	public Vector2 mousePosition = Vector2.zero;
	public Vector2 currentInputPos = Vector2.zero;

	public float pressTime = 0;
	/// <summary>
	/// Subtracted from toolTipAPRemainTime on every tick of both timers, on top of the one-second
	/// step.
	/// </summary>
	int deltaSecond;
	Coroutine toolTipsCoroutine;
	/// <summary>
	/// Null means no timer is running. Both creation sites check this and disposal resets it, so
	/// each field holds at most one subscription.
	/// </summary>
	IDisposable popupTimer;
	IDisposable purchaseDialogTimer;
	/// <summary>
	/// The countdown shown in the tooltip, seeded from GetRecoverAPTimeInSec when the tooltip
	/// opens.
	/// </summary>
	int toolTipAPRemainTime;
	float lastShowToolTipTime;


	/// <summary>
	/// Snapshot from the last Refresh. oldLevel 0 means no refresh has happened yet, so the first
	/// Refresh never triggers a level-up popup.
	/// </summary>
	public int oldLevel = 0;
	public int oldAP = 0;
	public int oldCurrentAP = 0;
	public int oldFD = 0;

	/// <summary>
	/// While true, this blocks the profile and gem-shop shortcuts.
	/// </summary>
	public bool disableClick;

	/// <summary>
	/// When set, the next ShowLevelUp call shows nothing and clears the flag.
	/// </summary>
	public bool expeditonLevelUp = false;

	SimpleJSON.JSONNode _progressionRecord;

	public override void Visible(bool show, bool withTween = true)
	{
		var target = MainSceneController.Instance.ScreenAnchor.TopCenter.transform;

		posB = target.position;
		// posB is the anchor itself and posA is a point 150 units above it in the anchor's local
		// space, recomputed on each call.
		posA = target.TransformPoint(target.localPosition + new Vector3(0, 150, 0));
		base.Visible(show, withTween);
	}

	public void Refresh()
	{
		var player = MainGameController.RunningGame.playerInfo;

		// This comparison happens before the old* fields are overwritten below, so ShowLevelUp
		// still sees the previous values.
		if (oldLevel != 0 && player.Level > oldLevel)
		{
			ShowLevelUp();
		}
		this.oldLevel = player.Level;
		this.oldAP = player.APMaxLimit;
		this.oldCurrentAP = player.APAmount;
		this.oldFD = player.FriendLimit;

		playerName.text = player.PlayerName;

		// The gold label follows the reactive Gold value, and AddTo ties the subscription's
		// disposal to this component.
		player.Gold.Subscribe(x =>
		{
			coins.text = x.ToString("N0");
		}).AddTo(this);

		gems.text = player.GemsAmount.ToString("N0");
		// AP above the cap is wrapped in NGUI green color markup. For example, 130 with a cap of
		// 120 shows a green 130 followed by /120.
		if (player.APAmount > player.APMaxLimit)
			ap.text = "[00ff00]" + player.APAmount + "[-]/" + player.APMaxLimit;
		else
			ap.text = player.APAmount + "[-]/" + player.APMaxLimit;

		rank.text = "Lv." + player.Level.ToString();

		// The bar has one step per AP point and fills to the clamped ratio. For example, 45 of 120
		// gives 0.375, and overflow AP stays at 1.
		apBar.numberOfSteps = player.APMaxLimit;
		apBar.value = Mathf.Clamp01((float)player.APAmount / (float)player.APMaxLimit);

		// The tier shown is one less than progressionLevel, so level 1 reads VIP0.
		vip.text = "VIP" + (player.progressionLevel - 1).ToString();
	}

	public void ShowLevelUp()
	{
		// Nothing is shown when there is no main scene or after an expedition level-up, which
		// consumes the flag.
		if (MainSceneController.Instance == null || expeditonLevelUp)
		{
			expeditonLevelUp = false;
			return;
		}
		
		// The popup becomes a sibling of this bar at local z -100 and unit scale, and receives the
		// values Refresh saved before the level change.
		GameObject s = GameObject.Instantiate(Resources.Load("Prefabs/Other/MenuRankUp")) as GameObject;
		s.transform.parent = this.gameObject.transform.parent;
		s.transform.localPosition = new Vector3(0, 0, -100);
		s.transform.localScale = Vector3.one;
		s.GetComponent<RankUp>().SetUp(oldLevel, oldAP, oldCurrentAP, oldFD);
		SoundManger.PlaySound(SoundManger.SoundEffectType.battle_acc_rank_up);
	}

	[ContextMenu("Show Profile")]
	public void OnClick_Bar()
    {
        // Clicks are ignored while a story is showing or while disableClick is set.
        if (StoryPlayer.isShow)
            return;

        if (!disableClick)
        	MainSceneController.Instance.ShowProfile();
	}

    /// <summary>
    /// Yields once, then shows the AP recovery tooltip only if the left mouse button is still held
    /// within 30 pixels of the press point. A released button maps to a far-off point, so the
    /// distance test fails. When shown, it also seeds toolTipAPRemainTime for the timer's
    /// countdown.
    /// </summary>
    IEnumerator showToolTip()
    {

        yield return new WaitForSeconds(0f);

        this.enabled = true;
        bool pressed = false;
        pressed = Input.GetMouseButton(0);
        currentInputPos = pressed ? (Vector2)Input.mousePosition : new Vector2(10000, 10000);
        pressed = pressed && Vector2.Distance(mousePosition, currentInputPos) <= 30;
        int second = GetRecoverAPTimeInSec();
        string message =  GetFormatRecoverAPTime(second);
        if (pressed)
        {
            lastShowToolTipTime = RealTime.time;
            toolTipAPRemainTime = GetRecoverAPTimeInSec();
            int width = 200;
            int height = 80;
            ToolTip tooltip = ToolTip.showToolTip(apBar.GetComponent<UIWidget>(), UICamera.currentTouch, Localization.Get("FullRecover"), -1,
                message, width, NGUIText.Alignment.Center, 0.4f);
            tooltip.toolTipWidget.width = width;
            tooltip.toolTipWidget.height = height;

        }
    }

    /// <summary>
    /// Records the press point and time, starts the per-second countdown timer if none is running,
    /// and then launches the tooltip check coroutine.
    /// </summary>
    public void OnPressRefillAP()
    {
		pressTime = RealTime.time;
        deltaSecond = ((int)RealTime.time - (int)pressTime) % 60;
        {
            mousePosition = Input.mousePosition;
            if (popupTimer == null)
                popupTimer = Observable.Timer(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1)).Subscribe(t =>
                {
                    // Each tick takes one second off, floored at 0 before deltaSecond is
                    // subtracted. The label updates only while the shared tooltip and its message
                    // label exist.
                    toolTipAPRemainTime = Mathf.Max(toolTipAPRemainTime - 1, 0) - deltaSecond;
                    if (ToolTip.sharedToolTip != null && ToolTip.sharedToolTip.lb_message != null)
                    {
                        ToolTip.sharedToolTip.lb_message.text = GetFormatRecoverAPTime(toolTipAPRemainTime);
                    
                        // At zero, AP is raised to at least the cap and the bar is refreshed. For
                        // example, this happens after two ticks starting from 2. AP that is
                        // already above the cap is kept as it is.
                        if (toolTipAPRemainTime <= 0)
                        {
                            MainGameController.RunningGame.playerInfo.APAmount = Mathf.Max(MainGameController.RunningGame.playerInfo.APAmount, MainGameController.RunningGame.playerInfo.APMaxLimit);
                            Refresh();
                        }
                    }
                });
        }

		toolTipsCoroutine = StartCoroutine(showToolTip());
    }

	public void OnReleaseRefillAP()
    {
        // Undoes what OnPressRefillAP started and hides the tooltip. Both handles are
        // null-checked, so a release without a running timer or coroutine still works.
        if (popupTimer != null)
        {
            popupTimer.Dispose();
            popupTimer = null;
        }
		if (toolTipsCoroutine != null)
        {
            StopCoroutine(toolTipsCoroutine);
        }
        ToolTip.hiddenToolTip();
    }

	/// <summary>
	/// Returns the seconds until AP is full: the time for the lost AP, minus the seconds elapsed on
	/// the server clock since APLastTime, floored at 0.
	/// </summary>
	public int GetRecoverAPTimeInSec()
	{
		var player = MainGameController.RunningGame.playerInfo;

		long curUnixTime = GameTime.Instance.ServerUnixForCountDown;

		int totalAPLost = player.APMaxLimit - player.APAmount;
		
		// AP above the cap counts as nothing lost, so the result is 0.
		if(totalAPLost < 0)
			totalAPLost = 0;

		// The division is rounded up before the multiply, so a partial regen unit counts as a full
		// one; e.g. 7 lost, unit 5, time 300 gives 2*300 = 600 seconds.
		int totalTimeInSec = Mathf.CeilToInt((float)(Mathf.CeilToInt((float)totalAPLost / ServerSettingManager.Instance.APRegenUnit) * ServerSettingManager.Instance.APRegenTime));
		
		// Continuing the example below, 250 seconds since APLastTime leaves 350, and anything over
		// 600 gives 0. Convert.ToInt32 throws if the gap exceeds the int range.
		int passedTime = Convert.ToInt32(curUnixTime - player.APLastTime);
		totalTimeInSec -= passedTime;
		totalTimeInSec = Mathf.Max(0, totalTimeInSec);
		return totalTimeInSec;
	}

	public string GetFormatRecoverAPTime(int timeInSec)
	{
		var ts = TimeSpan.FromSeconds(timeInSec);
		// Formatting is done by Utility.GetLansaviaTimerFormat, with the seconds widened to long.
		return Utility.GetLansaviaTimerFormat((long)timeInSec);
	}

	/// <summary>
	/// There are three outcomes. While daily AP purchases remain under the current progression
	/// setting's limit, a purchase dialog opens. At the highest progression level, a plain notice
	/// appears. Otherwise a VIP dialog opens whose button triggers OnVIPButtonClick. Whichever
	/// dialog opens has its Message2 label filled with the full-recovery time.
	/// </summary>
	public void OnClick_RefillAP()
	{
        if (StoryPlayer.isShow)
            return;

		var setting = MainGameController.RunningGame.playerInfo.GetCurrentProgressionSetting();
		UIAlert alert = null;
		if (MainGameController.RunningGame.playerInfo.dailyAPPurchaseTimes < setting.APPurchaseLimit)
		{
			alert = Utility.showAPPurchaseDialog(100,
					() =>
					{
						// Either dialog callback stops the running timer and clears alert, so any
						// later tick leaves the closed dialog untouched.
						if (purchaseDialogTimer != null)
						{
							purchaseDialogTimer.Dispose();
							purchaseDialogTimer = null;
						}
						alert = null;
					},
					() =>
					{
						if (purchaseDialogTimer != null)
						{
							purchaseDialogTimer.Dispose();
							purchaseDialogTimer = null;
						}
						alert = null;
					}, setting);
					
			// Refreshes the Message2 text each second and also decrements the shared
			// toolTipAPRemainTime. It searches only active labels, unlike the first fill below,
			// which includes inactive ones.
			if (purchaseDialogTimer == null)
			{
				purchaseDialogTimer = Observable.Timer(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1)).Subscribe(t =>
				{
					if (alert != null)
					{
						toolTipAPRemainTime = Mathf.Max(toolTipAPRemainTime - 1, 0) - deltaSecond;
						UILabel[] messages = alert.GetComponentsInChildren<UILabel>(false);
						foreach (UILabel lbl in messages)
						{
							if(lbl.name.Equals("Message2"))
							{
								var second = GetRecoverAPTimeInSec();
								var text = GetFormatRecoverAPTime(second);
								lbl.text = Localization.Get("FullRecover") + " : " + text;
							}
						}
					}
				});
			}
		}
		else if (MainGameController.RunningGame.playerInfo.progressionLevel >= ServerSettingManager.Instance.dict_ProgressionSetting.Count)
		{
			alert = Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get("outOfPurchaseChances_VIPMax"), null, null, true, true);
		}
		else
		{
			alert = Utility.ShowConfirmVIPDialog(Localization.Get("notice"), Localization.Get("outOfPurchaseChances"), OnVIPButtonClick);
		}

		if (alert != null)
		{
			// Inactive labels are included so a hidden Message2 can be activated. Only the first
			// match is filled, centered and shown.
			UILabel[] messages = alert.GetComponentsInChildren<UILabel>(true);
			foreach (UILabel lbl in messages)
			{
				if (lbl.name.Equals("Message2"))
				{
					var second = GetRecoverAPTimeInSec();
					var text = GetFormatRecoverAPTime(second);
					lbl.text = Localization.Get("FullRecover") + " : " + text;

					lbl.alignment = NGUIText.Alignment.Center;
					lbl.gameObject.SetActive(true);
					break;
				}
			}
		}
	}

	[ContextMenu("Buy Gems")]
	public void OnClick_BuyGems()
    {
        if (StoryPlayer.isShow)
            return;

        // Continues only when CloseSetting returns true.
        if (!MainSceneController.Instance.CloseSetting())
		{
			return;
		}

		if (!disableClick)
		{
			// Switches to the shop first. The gem section opens only if the shop controller is
			// active once that switch returns.
			if (MainSceneController.Instance.currentPage != MenuPageEnum.Shop)
				MainSceneController.Instance.OnClick_PageShop();

			if (MainSceneController.Instance.currentPage == MenuPageEnum.Shop
                && ShopController.instance != null && ShopController.instance.gameObject.activeInHierarchy)
			{
				ShopController.instance.MoveToGemShop();
			}
		}
	}

	[ContextMenu("Buy Coins")]
	public void OnClick_BuyCoins()
    {
        if (StoryPlayer.isShow)
            return;

        PlayerData player = MainGameController.RunningGame.playerInfo;
		// Purchase counts past the end of the table reuse the last tier. For example, a count of 7
		// with 5 tiers uses index 4. Cost and reward then read only their first entries.
		var index = Mathf.Min(player.purchaseGoldCount.Value, ServerSettingManager.Instance.purchaseGoldSetting.Length - 1);
		GoldPurchaseSetting purchaseSetting = ServerSettingManager.Instance.purchaseGoldSetting[index];

		RewardData cost = purchaseSetting.cost[0];
		RewardData reward = purchaseSetting.rewards[0];

		ProgressionSetting setting = MainGameController.RunningGame.playerInfo.GetCurrentProgressionSetting();

		// Once the limit is reached, the same notice or VIP dialog as for AP appears instead of a
		// purchase dialog.
		if (player.purchaseGoldCount.Value >= setting.goldPurchaseLimit)
		{
			if (MainGameController.RunningGame.playerInfo.progressionLevel >= ServerSettingManager.Instance.dict_ProgressionSetting.Count)
			{
				Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get("outOfPurchaseChances_VIPMax"), null, null, true, true);
			}
			else
			{
				Utility.ShowConfirmVIPDialog(Localization.Get("notice"), Localization.Get("outOfPurchaseChances"), OnVIPButtonClick);
			}
			return;
		}

		// The footer shows the remaining chances; for example, a limit of 10 with 3 purchases made
		// shows 7/10.
		Utility.ShowConfirmPurchaseDialog(Localization.Get("PurchaseGold"), Localization.Format("purchaseGoldConfimMsg", reward.Value), cost.RewardType, cost.Value, string.Empty,
		delegate
		{
			
            Hashtable parms = new Hashtable();
            SimpleJSON.JSONArray array = new SimpleJSON.JSONArray();
			// Every cost entry's raw JSON is sent under cost, while the dialog and the gem-usage
			// log use only the first entry.
			foreach (RewardData data in purchaseSetting.cost)
			{
				array.Add(data.rawData);
			}
			parms.Add("cost", array);
			APIRequest request = new APIRequest(APIPath.PurchaseGold, NetworkHandler.HTTP_METHOD_POST, parms);
		
			Utility.showLoadingIndicator(false, .5f);
			// On success, this only hides the loading indicator and logs the gem spending. On
			// failure, it traces a message and hides the indicator.
			APIRequester.Instance.SendAPIRequestWithResponse(request, responseJSONNode =>
				{
					Utility.hideHalfLoadingIndicator();

					UserActivityStream.Instance.UseGemOnFeature("GoldCoin", cost.Value);
				},
				(www, apiError) =>
				{
					Utility.Trace("Gold Purchase fail!!!!!");
					Utility.hideHalfLoadingIndicator();
				});
		},
		null, true, "(" + Localization.Get("purchaseChances") + " " + (setting.goldPurchaseLimit-player.purchaseGoldCount.Value) + "/" + setting.goldPurchaseLimit + ")");
	}

	/// <summary>
	/// Loads the leader pet's icon, falling back to the first pet of the first battle team. If
	/// neither exists, the id stays empty. For example, id 12 gives /pets/Pet12/Pet12_Icon.png.
	/// </summary>
	public void RefreshLeader(bool forceUpdate = false)
	{
		var player = MainGameController.RunningGame.playerInfo;

		var leaderPetID = string.Empty;
		if (player.LeaderPetData != null)
		{
			leaderPetID = player.LeaderPetData.pet_id;
		}

		if (string.IsNullOrEmpty(leaderPetID)
			&& player.battleTeams.Count > 0
			&& player.battleTeams[0].PetList.Count > 0)
		{
			leaderPetID = player.battleTeams[0].PetList[0].pet_id;
		}

		leadLoader.LoadTex(string.Format("/pets/Pet{0}/Pet{0}_Icon.png", leaderPetID));
	}

	public void OnVIPButtonClick()
	{
		// Fetches the progression record, then opens the bar popup and the detail popup, passing
		// the record to each.
		APIRequest request = new APIRequest(APIPath.GetUserProgressionRecord, NetworkHandler.HTTP_METHOD_GET, null);
		
		Utility.showLoadingIndicator(false, .5f);
		APIRequester.Instance.SendAPIRequestWithResponse(request, responseJSONNode =>
		{
			Utility.hideHalfLoadingIndicator();
			_progressionRecord = responseJSONNode;

			GameObject po = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/VIP/ProgressionBar") as GameObject, false);
			ProgressionBar scrollPop = po.GetComponent<ProgressionBar>();
			scrollPop.SetData(_progressionRecord);
			GameObject pe = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/VIP/ProgressionDetailPopup") as GameObject, false);
			ProgressionDetailPopupPage popDetailPage = pe.GetComponent<ProgressionDetailPopupPage>();
			popDetailPage.SetData(_progressionRecord);

			// The bar is reparented under the detail popup at y 435 (783 - 348), and both popups
			// get render order 200.
			po.transform.parent = pe.transform;
			po.transform.localPosition = new Vector3(0, 783 - 348, 0);

			Utility.AddRenderOrder(po.gameObject, 200, true);
			Utility.AddRenderOrder(pe.gameObject, 200, true);
		},
		(www, apiError) =>
		{
			Utility.hideHalfLoadingIndicator();
		});
	}
}
