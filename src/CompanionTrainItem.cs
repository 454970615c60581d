/*
 * Shows one training item slot on a companion's training page and trains the companion while the
 * slot is held down. SetupItem must run first. It caches the companion record and training
 * setting, loads the icon and subscribes the quantity and free-use labels to player data. OnPress
 * checks stock and training energy, then starts a stream that ticks at once and every half second
 * after. Each tick spends one item locally, applies its effect and reports it to the server, and
 * OnRelease disposes the stream. OnTrainSuccess fires on each tick that passes the stock and
 * energy check.
 */
using UnityEngine;
using System.Collections;
using System;
using UniRx;

public class CompanionTrainItem : MonoBehaviour
{
	public ImageFromFile itemIcon;
	public UILabel quantityLabel;
	public UILabel freeUseLabel;

	private CompanionItemSetting itemSetting;
	private CompanionTrainingSetting trainInfo;
	public Subject<CompanionTrainingSetting> OnTrainSuccess = new Subject<CompanionTrainingSetting>();
	private CompanionTrainingPage trainPage;
	private string companionId;
	private UserCompanionRecord userRecrod;

	/// <summary>
	/// This is the minimum gap between presses. A press that comes sooner after the last one stops
	/// any running stream and is then ignored.
	/// </summary>
	private float pressDuration = 0.5f;
	private IDisposable pressStream;
	private float lastPressTime = 0;
	private float lastReleaseTime = 0;
	private Coroutine showToolTips;
	private UICamera.MouseOrTouch touch;
	public Vector2 mousePosition = Vector2.zero;

	public int itemused = 0;
	public int freeCharge = 0;


	bool IsDoingTutorial()
	{
		var step = TutorialManager.CurrentTutorial.CurrentTutorialStep();
		return step == TutorialStepID.CompanionAnimationCriteriaView || step == TutorialStepID.CompanionTrainItemUsed;
	}

	public void SetupItem(CompanionTrainingSetting trainInfo, string companionId, CompanionTrainingPage trainpage)
	{

		this.companionId = companionId;
		userRecrod = CompanionManager.Instance.UserCompanions [companionId];
		itemSetting = InfoManagerOf<CompanionItemSetting>.instance.Get (trainInfo.itemId);
		this.trainInfo = trainInfo;
		trainPage = trainpage;
		PlayerData playerData = MainGameController.RunningGame.playerInfo;

		ItemData itemData;
		// If the item is in neither the inventory nor the server base list, setup stops before the
		// icon, labels and subscriptions are set.
		if (!MainGameController.RunningGame.playerInfo.itemDict.TryGetValue (trainInfo.itemId, out itemData)) 
		{
			if (!ServerSettingManager.Instance.dict_AllItemBaseInfo.TryGetValue (trainInfo.itemId, out itemData)) 
			{
				return;
			}
		}

		itemIcon.filePath = itemData.ItemIconPath;
		itemIcon.LoadTex();

		UpdateQuantity();

		if(trainInfo.slot == 1)
		{
			playerData.companionFreeTrainCount.Subscribe(freeCount =>
				{
					// Free uses left equal the progression setting's free trainings minus those
					// already used. The label hides at zero or below.
					var freeRemains = playerData.GetCurrentProgressionSetting().companionFreeTrain - freeCount;
					freeUseLabel.text = Localization.Format("freeTrainRemain", freeRemains);
					freeUseLabel.gameObject.SetActive(freeRemains > 0);
				}).AddTo(this);

		}
		else
		{
			freeUseLabel.gameObject.SetActive(false);
		}

		playerData.PlayerItemModified.Subscribe(x => UpdateQuantity()).AddTo(this);

	}

	private void UpdateQuantity()
	{
		ItemData itemData;
		if (MainGameController.RunningGame.playerInfo.itemDict.TryGetValue(trainInfo.itemId, out itemData))
		{
			if (itemData.ItemQTY <= 0) 
			{
				quantityLabel.color = Color.red;
			}
			else
			{
				quantityLabel.color = Color.black;
			}
			quantityLabel.text = itemData.ItemQTY.ToString();
		}
		else
		{
			quantityLabel.color = Color.red;
			quantityLabel.text = "0";
		}
	}

	public void OnPress()
	{
		if (pressStream != null)
		{
			pressStream.Dispose();
			pressStream = null;
		}

		// The running stream has already been disposed above, so a quick second press stops
		// training without starting it again.
		if (Time.time - lastPressTime < pressDuration)
		{
			return;
		}
		lastPressTime = Time.time;
		ItemData itemData;
		if (!MainGameController.RunningGame.playerInfo.itemDict.TryGetValue (trainInfo.itemId, out itemData)) {

			// During the two companion tutorial steps, a missing item is ignored silently instead
			// of alerting and redirecting.
			if (IsDoingTutorial ()) {
				return;
			}

			PopupAlert.ShowAlertMessage (Localization.Get ("NoTrainItem"), 2f, "ff0000", 10002, false);

			Utility.ShowAssetRedirect (RewardType.Item, trainInfo.itemId, null);

			return;
		}

		if (itemData.ItemQTY < 1)
		{
			if (IsDoingTutorial ()) {
				return;
			}
			PopupAlert.ShowAlertMessage (Localization.Get ("NoTrainItem"), 2f, "ff0000", 10002, false);

			Utility.ShowAssetRedirect (RewardType.Item, trainInfo.itemId, null);
			return;
		}

		if(MainGameController.RunningGame.playerInfo.GetTrainEnergy() < 1)
		{
			PopupAlert.ShowAlertMessage(Localization.Get("NoTrainEnergy"), 2f, "ff0000", 10002, false);
			StartCoroutine(showTheTopupTrainPoint());
			return;
		}

		itemused = 0;
		freeCharge = 0;
		if(trainInfo.slot == 1)
		{
			var progressInfo = MainGameController.RunningGame.playerInfo;
			// freeCharge counts how many of the remaining trainings are free. Only slot 1 has free
			// trainings.
			freeCharge = progressInfo.GetCurrentProgressionSetting().companionFreeTrain - progressInfo.companionFreeTrainCount.Value;
		}

		pressStream = Observable.Timer (TimeSpan.FromSeconds (0), TimeSpan.FromSeconds (0.5)).Subscribe (x => {

			if (itemData.ItemQTY < 1 || MainGameController.RunningGame.playerInfo.GetTrainEnergy() < 1) {
				OnRelease ();
				return;
			}

			// At max level no item is spent and nothing is sent, but OnTrainSuccess below still
			// fires.
			if (!CompanionSettingHelper.ReachMaxLevel (userRecrod)) {

				// Stock, companion stats and energy change locally before the server answers, so
				// the display follows each tick at once.
				itemData.ItemQTY -= 1;
				ApplyItemEffect ();

				UpdateQuantity ();

				// update local display info
				MainGameController.RunningGame.playerInfo.companionTrainEnergy.SetValueAndForceNotify(MainGameController.RunningGame.playerInfo.companionTrainEnergy.Value - 1);

				{//↓計算新的投餵量
					if(trainInfo.slot == 1)
					{
						var progressInfo = MainGameController.RunningGame.playerInfo;
						freeCharge = progressInfo.GetCurrentProgressionSetting().companionFreeTrain - progressInfo.companionFreeTrainCount.Value;
					}
				}
				itemused = 1;

				// Each tick uses one item. The paid count is one minus the free trainings left,
				// floored at zero: with 2 free left it sends 0 paid, and with none left it sends 1
				// paid. Errors are ignored.
				CompanionManager.Instance.TrainCompanion (companionId, trainInfo.slot, trainInfo.itemId, Mathf.Max( itemused - freeCharge, 0), itemused)
					.CatchIgnore((Exception ex) => {

					})
					.Subscribe(result =>
					{
						UpdateQuantity ();

					});
			}

			OnTrainSuccess.OnNext(trainInfo);
		}
		);
	}


	IEnumerator showTheTopupTrainPoint()
	{
		yield return new WaitForSeconds (1);
		trainPage.OnTopupTrainPoint ();



	}
	public void OnRelease()
	{
		// Disposing the stream stops further ticks. With no stream running, the release does
		// nothing more.
		if (pressStream != null)
		{
			pressStream.Dispose();
			pressStream = null;
		}
		else
		{
			return;
		}

		if (Time.time - lastReleaseTime < pressDuration)
		{
			return;
		}
		lastReleaseTime = Time.time;
	}

	public void OnClick()
	{
	}

	private void ApplyItemEffect()
	{
		var record = CompanionManager.Instance.UserCompanions[companionId];
		var progressInfo = MainGameController.RunningGame.playerInfo.GetCurrentProgressionSetting();
		int extraLoyalty = progressInfo.companionTrainingExtraLoyalty;
		// Example: with loyalty 90, a total gain of 15 and the next level at 100, the level rises
		// by one and loyalty becomes 105. At most one level is gained per call.
		var totalLoyalty = extraLoyalty + trainInfo.loyaltyReward;

		if(!CompanionSettingHelper.ReachMaxLevel(record))
		{
			if (record.loyalty.Value + totalLoyalty >= CompanionSettingHelper.NextLevelTotalExpRequired(record))
			{
				record.level.Value += 1;
			}
			
			record.loyalty.Value += totalLoyalty;
		}

		// Skill points are granted whether or not the level cap has been reached.
		record.skillPoint.Value += trainInfo.skillPointReward;

	}


	public void ShowToolTips()
	{
		mousePosition = Input.mousePosition;
		touch= UICamera.currentTouch;
		showToolTips =StartCoroutine (showToolTip());


	}
	IEnumerator showToolTip(){

		// Yields once before reading the touch captured in ShowToolTips.
		yield return new WaitForSeconds (0);
		ItemData itemData;
		ServerSettingManager.Instance.dict_AllItemBaseInfo.TryGetValue (trainInfo.itemId, out itemData);


		if(itemData!=null)
		{
			string attribution=string.Empty;
			// The tooltip lists only the rewards above zero, loyalty first and skill points on a
			// following line.
			if(trainInfo.loyaltyReward >0)
			{
				attribution += Localization.Get("loyaltyReward") + trainInfo.loyaltyReward;
			}
			if(trainInfo.skillPointReward >0)
			{
				attribution += "\n"+Localization.Get("skillPointReward") + trainInfo.skillPointReward;
			}
			ToolTip.showToolTip(touch.current.GetComponent<UIWidget>(),touch, itemData.ItemName,-1, attribution, 410, NGUIText.Alignment.Left, 0);
		}
		else
		{
			ToolTip.showToolTip(touch.current.GetComponent<UIWidget>(),touch, "null",999, "Item Not Found", 410, NGUIText.Alignment.Left, 0); 
		}
		
	}
	public void onReleased()
	{
		// The stored coroutine is stopped so that a pending tooltip does not appear after release,
		// and a tooltip already showing is hidden.
		if (showToolTips != null) {
	
			StopCoroutine (showToolTips);
		}
		StopCoroutine (showToolTip());
		if (ToolTip.sharedToolTip != null)
			ToolTip.hiddenToolTip ();
	}
}
