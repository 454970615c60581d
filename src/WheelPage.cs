/*
 * Drives a prize-wheel event page: it shows costs, chip and coin balances and the event's
 * remaining time, and animates a highlight around the reward icons. SetupPage must be subscribed
 * before the draw buttons are used, because it fills rewardList, playerRecord and the costs they
 * read. A draw sends a spin request, updates the shared record, then runs a per-frame animation
 * that walks the highlight to the won slot and finally shows the reward popup. updateSchedule
 * holds whichever highlight animation is running (the idle one-step-per-second march or a spin),
 * so starting one disposes the other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class WheelPage : PageControllerBase
{
	private WheelEventSetting showingEvent;

	public WheelReawrdIcon[] rewardIconList;

	private WheelRewardSetting[] rewardList;

	private IDisposable updateSchedule;

	/// <summary>
	/// Seconds over which spinCurve is sampled; the curve's output is the fraction of the way from
	/// the start index to the target index.
	/// </summary>
	public float duration = 5f;

	public UIPanel rewardPanel;

	public AnimationCurve spinCurve;

	public WheelShopPage shopPagePrefab;

	/// <summary>
	/// Index of the highlighted icon; a spin starts from it and stores its stop index back here.
	/// </summary>
	private int currentSelected;

	public ImageFromFile centerBGLoader;

	public UILabel chipLabel;

	public UILabel coinLabel;

	public UILabel DrawCost;

	public UILabel TenDrawCost;

	public UILabel FreeDrawDesc;

	public int spinCost;

	public int multiSpinCost;

	public GameObject freeDrawBtn;

	public GameObject drawBtn;

	public GameObject timeSlotObj;

	public UILabel eventTimePeriod;

	public UILabel eventTimeRemain;

	private UserWheelData playerRecord;

	private float timecountdown;

	/// <summary>
	/// Starts at -1 so the first SetSelectedIcon call always plays the tick.
	/// </summary>
	private int lastSoundIndex = -1;

	public override void Update()
	{
		// Accumulates frame time so the remaining-time label refreshes about once a second, not
		// every frame.
		timecountdown += Time.deltaTime;
		if (timecountdown > 1f)
		{
			TimeRemainUpdata();
			timecountdown = 0f;
		}
	}

	private void TimeRemainUpdata()
	{
		// Both branches rewrite the period label; only the remaining-time label differs: a
		// countdown with spaces removed while time is left, otherwise the "ended" text.
		TimeSpan timeSpan = showingEvent.timeSlot.to - GameTime.Instance.ServerTime;
		if (timeSpan.TotalSeconds > 0.0)
		{
			string format = Localization.Get("MddHHFormat");
			eventTimePeriod.text = showingEvent.timeSlot.from.ToString(format) + " - " + showingEvent.timeSlot.to.ToString(format);
			eventTimeRemain.text = Localization.Format("remainTime", Utility.TimeLeftString((long)timeSpan.TotalSeconds).Replace(" ", string.Empty));
		}
		if (timeSpan.TotalSeconds <= 0.0)
		{
			string format = Localization.Get("MddHHFormat");
			eventTimePeriod.text = showingEvent.timeSlot.from.ToString(format) + " - " + showingEvent.timeSlot.to.ToString(format);
			eventTimeRemain.text = Localization.Get("ended");
		}
	}

	public IObservable<UserWheelData> SetupPage(WheelEventSetting eventInfo)
	{
		rewardList = WheelEventHelper.GetRewardList(eventInfo);
		showingEvent = eventInfo;
		// The setup inside Do runs only when the caller subscribes; CatchIgnore turns a failed
		// query into an empty completion, so the labels and icons then stay unset. The record is
		// read back from WheelEventHelper instead of the emitted value.
		return WheelService.instance.QueryUserRecord(eventInfo.wheelType).CatchIgnore().Do(delegate(UserWheelData record)
		{
			playerRecord = WheelEventHelper.GetUserRecord(eventInfo.wheelType);
			WheelSetting wheelSetting = WheelEventHelper.GetWheelSetting(eventInfo.wheelType);
			MainGameController.RunningGame.playerInfo.WheelRecord = playerRecord;
			spinCost = wheelSetting.spin_cost;
			DrawCost.text = spinCost.ToString();
			// Float product truncated by the cast: spin_cost 100 and multi_discount 8 give 100 ×
			// 0.1 × 8 = 80.
			multiSpinCost = (int)((float)wheelSetting.spin_cost * 0.1f * wheelSetting.multi_discount);
			TenDrawCost.text = multiSpinCost.ToString();
			TimeRemainUpdata();
			if (chipLabel != null)
			{
				// These subscriptions are tied to this component's lifetime by AddTo, so labels
				// follow later record updates from top-ups and spins.
				playerRecord.chip.Subscribe(delegate(int x)
				{
					chipLabel.text = x.ToString();
				}).AddTo(this);
			}
			if (coinLabel != null)
			{
				playerRecord.coin.Subscribe(delegate(int x)
				{
					coinLabel.text = x.ToString();
				}).AddTo(this);
			}
			if (freeDrawBtn != null)
			{
				// While free draws remain, spinCost becomes 0 and the free button replaces the
				// paid one; DrawOnceClicked relies on that zero to detect a free draw.
				playerRecord.freeDrawCount.Subscribe(delegate(int count)
				{
					if (count >= wheelSetting.free_draw)
					{
						spinCost = wheelSetting.spin_cost;
						freeDrawBtn.gameObject.SetActive(false);
						drawBtn.gameObject.SetActive(true);
					}
					else
					{
						spinCost = 0;
						FreeDrawDesc.text = Localization.Format("remainCount", wheelSetting.free_draw - count);
						freeDrawBtn.gameObject.SetActive(true);
						drawBtn.gameObject.SetActive(false);
					}
				}).AddTo(this);
			}
			if (centerBGLoader != null)
			{
				centerBGLoader.LoadTex(eventInfo.bannerUrl);
			}
			for (int i = 0; i < rewardList.Length && i < rewardIconList.Length; i++)
			{
				if (i < rewardIconList.Length)
				{
					rewardIconList[i].SetSelected(false);
					WheelRewardSetting wheelRewardSetting = rewardList[i];
					rewardIconList[i].GetRewardIcon.SetupRewardData(wheelRewardSetting.reward);
					if (wheelRewardSetting.rewardType == WheelReawrdType.Big)
					{
						rewardIconList[i].transform.localScale = Vector3.one * 1f;
					}
					else
					{
						rewardIconList[i].transform.localScale = Vector3.one * 0.8f;
					}
				}
			}
		});
	}

	public void QueueNormalDisplay()
	{
		// Idle marquee: each second the highlight moves one icon forward and wraps from the last
		// icon back to the first.
		currentSelected = 0;
		if (updateSchedule != null)
		{
			updateSchedule.Dispose();
			updateSchedule = null;
		}
		updateSchedule = Observable.Timer(TimeSpan.FromSeconds(1.0), TimeSpan.FromSeconds(1.0)).Subscribe(delegate(long update)
		{
			rewardIconList[currentSelected].SetSelected(false);
			currentSelected++;
			if (currentSelected == rewardIconList.Length)
			{
				currentSelected = 0;
			}
			rewardIconList[currentSelected].SetSelected(true);
		}).AddTo(this);
	}

	public void OnTopupTokenClicked()
	{
		// Prices each chip at the wheel's tokenCost in gems, with up to 9999 per purchase; the
		// request is charged amount × tokenCost, and the returned record is merged into the shared
		// one so the bound labels refresh.
		Utility.ShowMultiPurchaseDialog(RewardType.Gem, WheelEventHelper.GetWheelSetting(showingEvent.wheelType).tokenCost, new RewardData(RewardType.Wheel_Chip, ((int)showingEvent.wheelType).ToString(), 0), 9999, delegate(int amount)
		{
			Utility.showHalfLoadingIndicatorNow(true);
			WheelService.instance.PurchaseToken(showingEvent.wheelType, amount, amount * WheelEventHelper.GetWheelSetting(showingEvent.wheelType).tokenCost).DoOnCompleted(Utility.hideHalfLoadingIndicator).CatchIgnore().Subscribe(delegate(UserWheelData record)
			{
				playerRecord.Update(record);
			});
		});
	}

	public void OnShopPageClicked()
	{
		StartCoroutine(OpenShopPage());
	}

	private IEnumerator OpenShopPage()
	{
		WheelShopPage pageView = UnityEngine.Object.Instantiate(shopPagePrefab);
		// Waits for the shop's own setup observable to finish before sorting its list and pushing
		// it onto the navigation stack.
		yield return pageView.SetupPage(showingEvent.wheelType, showingEvent).StartAsCoroutine();
		pageView.SetupProductListWithSortFilter();
		pageView.Title = Localization.Get("wheelShop");
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(pageView);
	}

	public void OnRuleclicked()
	{
		Utility.ShowScrollAlertMessageBox(Localization.Get("wheelTitle"), Localization.Get("wheelRule"));
	}

	public void DrawTenClicked()
	{
		// Not enough chips: show a short alert, then after one second open the top-up dialog.
		if (playerRecord.chip.Value < multiSpinCost)
		{
			Utility.showHalfLoadingIndicatorNow(false);
			PopupAlert.ShowAlertMessage(Localization.Get("InsufficientToken"), 2f, "ff0000", 10002, false);
			Observable.Timer(TimeSpan.FromSeconds(1.0)).Subscribe(delegate
			{
				OnTopupTokenClicked();
				Utility.hideHalfLoadingIndicator();
			}).AddTo(this);
			return;
		}
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		Utility.showHalfLoadingIndicatorNow(false);
		// Stays set until the result popup shows, or until the request fails.
		MainGameController.RunningGame.playerInfo.delayUpdate = true;
		WheelService.instance.Spin(true, int.Parse(showingEvent.id), multiSpinCost).DoOnError(delegate(Exception ex)
		{
			MainGameController.RunningGame.playerInfo.delayUpdate = false;
			Utility.hideHalfLoadingIndicator();
			Utility.ShowAlertMessageBox(Localization.Get("notice"), ex.ToString());
		}).CatchIgnore().Subscribe(delegate(SpinResult r)
		{
			// Select runs lazily inside ToArray and overwrites target for each reward, so the
			// wheel stops on the slot of the last reward returned.
			int target = 0;
			RewardData[] resultList = r.rewards.Select(delegate(string x)
			{
				WheelRewardSetting wheelRewardSetting = rewardList.FirstOrDefault((WheelRewardSetting i) => i.rewardId == x);
				target = wheelRewardSetting.slot;
				return wheelRewardSetting.reward;
			}).ToArray();
			if (updateSchedule != null)
			{
				updateSchedule.Dispose();
			}
			playerRecord.Update(r.record);
			// Adding two full laps makes the highlight circle the wheel at least twice before
			// landing; the spin treats slot as an index into rewardIconList.
			target += rewardIconList.Length * 2;
			float timePass = 0f;
			int begin = currentSelected;
			bool finish = false;
			// TakeWhile ends the per-frame stream once finish is set; completion then waits one
			// second before the popup, so the stop effect is visible first.
			updateSchedule = Observable.EveryUpdate().TakeWhile((long x) => !finish).DoOnCompleted(delegate
			{
				Observable.Timer(TimeSpan.FromSeconds(1.0)).Subscribe(delegate
				{
					Utility.hideHalfLoadingIndicator();
					// The coin refund is ten times the single-draw refund, one per reward.
					Utility.ShowRewardListPopup(resultList, true, RewardType.Wheel_Coin, WheelEventHelper.GetWheelSetting(showingEvent.wheelType).coin_refund * 10);
					MainGameController.RunningGame.playerInfo.delayUpdate = false;
				});
				updateSchedule.Dispose();
			}).Subscribe(delegate
			{
				timePass += Time.deltaTime;
				// Mathf.Lerp clamps its fraction, so past duration the index holds at target.
				// Example: 8 icons, begin 3, slot 5 gives target 21; indices run 3..21 and wrap to
				// 21 % 8 = 5.
				int index = Mathf.RoundToInt(Mathf.Lerp(begin, target, spinCurve.Evaluate(timePass / duration)));
				index %= rewardIconList.Length;
				SetSelectedIcon(index);
				// The three-second guard keeps the spin from stopping on an early pass over the
				// target slot.
				if (index == target % rewardIconList.Length && timePass > 3f)
				{
					finish = true;
					rewardIconList[index].ShowRewardEffect();
					currentSelected = index;
				}
			}).AddTo(this);
		}).AddTo(this);
	}

	public void DrawOnceClicked()
	{
		if (playerRecord.chip.Value < spinCost)
		{
			Utility.showHalfLoadingIndicatorNow(false);
			PopupAlert.ShowAlertMessage(Localization.Get("InsufficientToken"), 2f, "ff0000", 10002, false);
			Observable.Timer(TimeSpan.FromSeconds(1.0)).Subscribe(delegate
			{
				OnTopupTokenClicked();
				Utility.hideHalfLoadingIndicator();
			}).AddTo(this);
			return;
		}
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		Utility.showHalfLoadingIndicatorNow(false);
		MainGameController.RunningGame.playerInfo.delayUpdate = true;
		// Captured before the request because the record update below can change spinCost through
		// the free-draw subscription.
		bool isFreeDraw = spinCost == 0;
		WheelService.instance.Spin(false, int.Parse(showingEvent.id), spinCost).DoOnError(delegate(Exception ex)
		{
			MainGameController.RunningGame.playerInfo.delayUpdate = false;
			Utility.hideHalfLoadingIndicator();
			Utility.ShowAlertMessageBox(Localization.Get("notice"), ex.ToString());
		}).CatchIgnore().Subscribe(delegate(SpinResult r)
		{
			WheelRewardSetting rewardSetting = rewardList.FirstOrDefault((WheelRewardSetting x) => x.rewardId == r.rewards[0]);
			if (updateSchedule != null)
			{
				updateSchedule.Dispose();
			}
			WheelEventHelper.GetUserRecord(showingEvent.wheelType).Update(r.record);
			int target = rewardSetting.slot;
			target += rewardIconList.Length * 2;
			float timePass = 0f;
			int begin = currentSelected;
			bool finish = false;
			updateSchedule = Observable.EveryUpdate().TakeWhile((long x) => !finish).DoOnCompleted(delegate
			{
				Observable.Timer(TimeSpan.FromSeconds(1.0)).Subscribe(delegate
				{
					Utility.hideHalfLoadingIndicator();
					// A free draw shows its reward with no coin refund; a paid draw adds the
					// wheel's single coin refund.
					if (isFreeDraw)
					{
						Utility.ShowRewardListPopup(new RewardData[1]
						{
							rewardSetting.reward
						}, false, RewardType.NONE, 0);
					}
					else
					{
						Utility.ShowRewardListPopup(new RewardData[1]
						{
							rewardSetting.reward
						}, false, RewardType.Wheel_Coin, WheelEventHelper.GetWheelSetting(showingEvent.wheelType).coin_refund);
					}
					MainGameController.RunningGame.playerInfo.delayUpdate = false;
				});
				updateSchedule.Dispose();
			}).Subscribe(delegate
			{
				timePass += Time.deltaTime;
				int index = Mathf.RoundToInt(Mathf.Lerp(begin, target, spinCurve.Evaluate(timePass / duration)));
				index %= rewardIconList.Length;
				SetSelectedIcon(index);
				if (index == target % rewardIconList.Length && timePass > 3f)
				{
					finish = true;
					rewardIconList[index].ShowRewardEffect();
					currentSelected = index;
				}
			}).AddTo(this);
		}).AddTo(this);
	}

	private void SetSelectedIcon(int index)
	{
		// Plays the tick only when the index changes, giving one sound per step instead of one per
		// frame.
		if (lastSoundIndex != index)
		{
			lastSoundIndex = index;
			SoundManger.PlaySound("bee.mp3");
		}
		// Clears every other icon so exactly one highlight is visible.
		for (int i = 0; i < rewardIconList.Length; i++)
		{
			if (i == index)
			{
				rewardIconList[i].SetSelected(selected: true);
			}
			else
			{
				rewardIconList[i].SetSelected(selected: false);
			}
		}
	}

	public override void Start()
	{
		StartupUIMode = NavBar.NavBarMode._11ShowTopBarOtherHide;
		base.Start();
	}

	public override void didDisappear()
	{
		base.didDisappear();
	}

	public override IEnumerator willAppear()
	{
		NavBar.Instance.navChatButton.Visible(false);
        NavBar.Instance.SetUIMode(NavBar.NavBarMode._11ShowTopBarOtherHide);
        // Waits for the bottom bar to finish sliding out before the base appearance sequence runs.
        yield return StartCoroutine(NavBar.Instance.navBottomBar.MoveOut());
        yield return StartCoroutine(base.willAppear());
	}

    public override void TitleBarBeforeIn() {
        base.TitleBarBeforeIn();
        NavBar.Instance.SetUIMode(NavBar.NavBarMode._11ShowTopBarOtherHide, true);
        StartCoroutine(NavBar.Instance.navBottomBar.MoveOut());
        StartCoroutine(NavBar.Instance.navBackButton.MoveVertical());
    }

    public override void didAppear()
	{
		base.didAppear();
		// Keeps the reward panel drawn one layer above this page's own panel.
		rewardPanel.sortingOrder = base.GetComponent<UIPanel>().sortingOrder + 1;
		// Ends a pending page restore only when it was aimed at this wheel page.
		if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.SpinBoard)
		{
			MainGameController.RunningGame.RestorePageActionEnd();
		}
	}

	public override void pageSignature()
	{
		signature = PageSignature.WheelPage;
	}
}
