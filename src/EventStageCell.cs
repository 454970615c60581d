/*
 * Shows one clock-tower stage as a list cell: banner, name, remaining daily entries, a countdown
 * to the end of the next timeslot period, challenge and unlock counters, and lock or key overlays.
 * ImportStage fills all of it from a StageObject and the player's event stage and battle records.
 * It must run before OnEnable, OnSelected or the lock handlers, which read the stored stage. A
 * UniRx per-second timer drives the countdown and is held in a CompositeDisposable that is cleared
 * on re-import and on destroy. Selecting the cell pushes either a stage page or a stage selection
 * layer; tapping the lock asks for confirmation and then sends an unlock request.
 */
using UnityEngine;
using System.Collections;
using UniRx;
using System;
using System.Collections.Generic;

/*
 * Class EventStageCell
 */
public class EventStageCell : MonoBehaviour {
	public ClockTowerChapter clockTower;
	public UISprite board;
	public UI2DSprite BannerSprite;
	public UITexture BannerImage;
	public UILabel StageTimeLeftLabel;
	public UILabel StageNameLabel;
	public UILabel UnlockRemainLabel;
	public UILabel stageMessage;
	public UILabel limitedEventTime;
	public UISprite m_LockSprite;
	public UISprite m_KeySprite;
	public UILabel m_KeyLabel;
	public UIDragScrollView dragOnBoard;
	public UIDragScrollView dragOnLock;
	public UISprite newBadge;
	/// <summary>
	/// Tint applied to the banner when the stage's timeslot is not currently open.
	/// </summary>
	private readonly Color grey = new Color32(70, 70, 70, 255);

	private StageObject _stageObj;
	/// <summary>
	/// Holds the countdown subscription. Clearing it on import means a reused cell never runs two
	/// timers.
	/// </summary>
	private CompositeDisposable disposables = new CompositeDisposable();
	/// <summary>
	/// Sum of CompleteCount across the stage's battle records, read later by OnLockScreenClicked.
	/// It is only filled when the stage has a complete limit.
	/// </summary>
	public int completeCount;
	private ClockTowerChapterType _stageType;
	private DataEventStage _dEStage;
	public UILabel challengeLabel;

	public ClockTowerChapterType StageType{
		get{
			return _stageType;
		}
		set{
			_stageType = value;
			// Daily stages hide the timing and unlock labels and event stages show them. The lock
			// sprite is hidden in both cases, and any other type leaves the cell unchanged.
			if (_stageType == ClockTowerChapterType.DailyStage) {
				StageTimeLeftLabel.gameObject.SetActive (false);
				limitedEventTime.gameObject.SetActive (false);
				UnlockRemainLabel.gameObject.SetActive (false);
				m_LockSprite.gameObject.SetActive (false);
			} else if (_stageType == ClockTowerChapterType.EventStage) {
				StageTimeLeftLabel.gameObject.SetActive (true);
				limitedEventTime.gameObject.SetActive (true);
				UnlockRemainLabel.gameObject.SetActive (true);
				m_LockSprite.gameObject.SetActive (false);
			}
		}
	}

	public void OnEnable(){
		// Refreshes the daily entry counter whenever the cell is re-enabled. This is skipped
		// before the first import, when the stage has no daily entries, or when no player record
		// exists.
		if (this._stageObj != null) {
			int dailyCount = _stageObj.DailyEntering;
			DataEventStage eventStage;
			if (dailyCount > 0 &&
			    MainGameController.RunningGame.playerInfo.DataEventStageList.TryGetValue (_stageObj.StageId, out eventStage)) {
				var completeTimes = eventStage.DailyCompleteCount;
				// For example, 3 daily entries with 1 completed shows 2/3.
				var remainingTimes = dailyCount - completeTimes;

				StageTimeLeftLabel.text = Localization.Get ("dailyChance") + " " + remainingTimes + "/" + dailyCount;
				StageTimeLeftLabel.gameObject.SetActive (true);
			}
		}

	}

	public void OnDestroy(){
		disposables.Clear ();
	}

	public void ImportStage(StageObject stageObj){
		// Drops the previous stage's countdown before a new one is subscribed.
		disposables.Clear ();

		this._stageObj = stageObj;
		_dEStage = null;

		// Banner textures come from the chapter's dictionary. A missing one clears the texture so
		// the previous stage's banner is not left showing.
		if (clockTower.bannerDict.ContainsKey (stageObj.BannerFilePath)) {
			BannerImage.mainTexture = clockTower.bannerDict [stageObj.BannerFilePath];
		} else {
			BannerImage.mainTexture = null;
		}

		StageNameLabel.text = stageObj.Name;
		bool isOutOfTime = false;
		bool isOutOfDate = false;
		UnlockRemainLabel.gameObject.SetActive (false);
		StageTimeLeftLabel.gameObject.SetActive (false);
		if (this._stageObj.timeslot != null) {
			var timeslot = this._stageObj.timeslot;
			// isOutOfTime greys the banner, and isOutOfDate also disables taps. The second check
			// passes 24 * 60 * 60 = 86400 seconds to inTime.
			isOutOfTime = !timeslot.inTime ();
			isOutOfDate = !timeslot.inTime(24 * 60 * 60);
			var nextPeriod = timeslot.GetNext();
			if(nextPeriod != null) {
				StageTimeLeftLabel.gameObject.SetActive (true);

				// Fires at once and then every second, recomputing the seconds left until the
				// period's end against server time. At 0 or below it shows the ended text.
				Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1))
					.Subscribe(s => {
						var end = System.Convert.ToInt64(nextPeriod.to.Subtract(GameTime.Instance.ServerTime).TotalSeconds);
						if(end > 0) {
							limitedEventTime.text = Localization.Get("endTime")+": " + Converter.ColorString(Utility.GetLansaviaTimerFormat(end), EColor.LIGHT_GREEN);
						} else {
							limitedEventTime.text = Localization.Get("ended");
						}
					})
					.AddTo(disposables);
			}

			var DailyEntering = _stageObj.DailyEntering;
			// Without a player record the count starts from zero, e.g. 2 daily entries shows 2/2.
			if (DailyEntering > 0) {

				DataEventStage eventStage;
				if (MainGameController.RunningGame.playerInfo.DataEventStageList.TryGetValue (stageObj.StageId, out eventStage)) {
					var completeTimes = eventStage.DailyCompleteCount;
					var remainingTimes = DailyEntering - completeTimes;
					StageTimeLeftLabel.text = Localization.Get ("dailyChance") + " " + remainingTimes + "/" + DailyEntering;
					StageTimeLeftLabel.gameObject.SetActive (true);
					limitedEventTime.gameObject.SetActive (true);
				} else {
					var completeTimes = 0;
					var remainingTimes = DailyEntering - completeTimes;
					StageTimeLeftLabel.text = Localization.Get ("dailyChance") + " " + remainingTimes + "/" + DailyEntering;
					StageTimeLeftLabel.gameObject.SetActive (true);
					limitedEventTime.gameObject.SetActive (true);
				}
					
			}
		}
		// Out-of-date stages only lose their collider, so the cell stays visible but cannot be
		// tapped.
		board.GetComponent<BoxCollider> ().enabled = !isOutOfDate;

		BannerImage.color = !isOutOfTime ? Color.white : grey;

		newBadge.gameObject.SetActive (false);

		if (MainGameController.RunningGame.playerInfo.DataEventStageList.ContainsKey (stageObj.StageId)) {
			_dEStage = MainGameController.RunningGame.playerInfo.DataEventStageList [stageObj.StageId];
		}

		challengeLabel.gameObject.SetActive (stageObj.CompleteLimit > 0);

		List<DataEventBattle> listBattle = new List<DataEventBattle> ();
		foreach (string battleId in stageObj.battleId) {
			if (MainGameController.RunningGame.playerInfo.DataEventBattleList.ContainsKey (battleId) &&
			    MainGameController.RunningGame.playerInfo.DataEventBattleList [battleId] != null) {
				listBattle.Add (
					MainGameController.RunningGame.playerInfo.DataEventBattleList [battleId]
				);
			}
		}

		completeCount = 0;

		if (stageObj.CompleteLimit > 0) {
			foreach (DataEventBattle eventBatt in listBattle) {
				completeCount += eventBatt.CompleteCount;
			}
			// For example, a limit of 5 with battles completed 2 and 1 times shows 2.
			challengeLabel.text = Localization.Get ("challengeRemain") + ":" + (stageObj.CompleteLimit - completeCount);
		}

		UnlockRemainLabel.gameObject.SetActive (stageObj.NeedUnlock);

		// A stage that needs unlocking shows its remaining unlocks, key sprite and key amount. The
		// lock overlay stays up until a record exists that reports the stage as unlocked.
		if (stageObj.NeedUnlock) {
			UnlockRemainLabel.text = Localization.Get ("unlockRemain") + ": " + Converter.ColorString (""+(stageObj.UnlockAmount - (_dEStage == null ? 0 : _dEStage.UnlockCount)), EColor.LIGHT_GREEN);
			m_LockSprite.gameObject.SetActive (_dEStage == null || _dEStage.IsLocked);
			m_LockSprite.enabled = true;
			m_KeySprite.gameObject.SetActive (true);
			m_KeyLabel.gameObject.SetActive (true);

			// KeyType is offset by one in the sprite name, so KeyType 0 selects key1.
			m_KeySprite.spriteName = "key" + (stageObj.KeyType + 1);
			m_KeyLabel.text = "x " + stageObj.KeyAmount;
		} else {
			// Otherwise, a locked stage that has used up its challenge or unlock allowance shows
			// the lock object with its own sprite disabled and the key hidden.
			if (_dEStage != null &&
				((_dEStage.IsLocked && stageObj.CompleteLimit > 0 && completeCount >= stageObj.CompleteLimit) ||
					(_dEStage.IsLocked && stageObj.UnlockAmount > 0 && _dEStage.UnlockCount >= stageObj.UnlockAmount))) {
				m_LockSprite.gameObject.SetActive (true);
				m_LockSprite.enabled = false;
				m_KeySprite.gameObject.SetActive (false);
				m_KeyLabel.gameObject.SetActive (false);
			} else {
				m_LockSprite.gameObject.SetActive(false);
			}
		}

		// adjust decoration size
		{
			// Any visible label, or any unlock or challenge allowance, gives the taller 460 board;
			// otherwise the board is 360.
			bool hasDecoration = false;
			hasDecoration |= this.stageMessage.gameObject.activeInHierarchy;
			hasDecoration |= this.UnlockRemainLabel.gameObject.activeInHierarchy;
			hasDecoration |= this.StageTimeLeftLabel.gameObject.activeInHierarchy;
			hasDecoration |= stageObj.UnlockAmount > 0;
			hasDecoration |= stageObj.CompleteLimit > 0;

			if (!hasDecoration) {
				board.height = 360;
			} else {
				board.height = 460;
			}
		}
	}
	
	public StageObject StageObj{
		get{
			return _stageObj;
		}
	}
	
	public void OnSelected(){
		if (MainSceneController.Instance != null) {
			Transform prefabToPush = MainSceneController.Instance._controllerContainer.transform;

			// A stage with event shop content opens the clock-tower stage page, and any other
			// stage opens the stage selection layer. Both are pushed onto the page stack under the
			// scene's controller container.
			if (ServerSettingManager.Instance.dict_EventShopContentSetting.ContainsKey (_stageObj.StageId)) {
				GameObject page = Instantiate(Resources.Load("Prefabs/Pages UI/StageSelection/ClockTowerStagePagePanel")) as GameObject;
				ClockTowerStagePage stagePageController = page.GetComponent<ClockTowerStagePage>();
				stagePageController.SetStage(_stageObj, false);
				MainGameController.RunningGame.pageManager.PushNewNavPageLayer(stagePageController, prefabToPush, true);
			} else {
				GameObject page = Instantiate(Resources.Load("Prefabs/Pages UI/StageSelection/StageSelectionLayer")) as GameObject;
				StageSelectionLayer stageSelectionLayerController = page.GetComponent<StageSelectionLayer>();
				stageSelectionLayerController.StageObj = _stageObj;
				stageSelectionLayerController.Visible(true);
				MainGameController.RunningGame.pageManager.PushNewNavPageLayer(stageSelectionLayerController, prefabToPush, true);
			}

		} else {
			Utility.Log("MainSceneController not found.");
		}
	}
	
	public void OnLockScreenClicked(){
		// Limits are checked before an unlock is offered. A used-up unlock allowance, then a
		// used-up challenge allowance, each shows a limit alert; only if neither applies is the
		// key-cost dialog shown.
		if ((_stageObj.NeedUnlock || _stageObj.UnlockAmount > 0) &&
			_dEStage != null &&
		    _dEStage.UnlockCount >= _stageObj.UnlockAmount) {
			PopupAlert.ShowAlertMessage (Localization.Get ("unlockRemain") + Localization.Get ("limitReached"));
		} else if (_stageObj.CompleteLimit > 0 &&
		           completeCount >= _stageObj.CompleteLimit) {
			PopupAlert.ShowAlertMessage (Localization.Get ("challengeRemain") + Localization.Get ("limitReached"));
		} else {
			// The dialog shows the key item and the amount the unlock costs.
			var rd = new RewardData();
			rd.RewardType = RewardType.Item;
			rd.AssetId = _stageObj.KeyID;
			rd.Value = _stageObj.KeyAmount;
			Utility.ShowConfirmUnlockDialog(Localization.Get("unlockMsg"), Localization.Get("unlock"), rd, OnConfirmUnlockClicked);
		}
	}
	
	private void OnConfirmUnlockClicked() {
		Hashtable pms = new Hashtable();
		pms.Add("stage_id", _stageObj.StageId);
		APIRequest.APICall(APIPath.UnlockStage, NetworkHandler.HTTP_METHOD_POST, pms, OnUnlockStageCallback);
	}
	
	private void OnUnlockStageCallback(SimpleJSON.JSONNode response) {
		// The label is updated locally instead of re-importing, counting one more than the stored
		// unlock record. For example, 3 allowed with 1 used shows 1/3.
		UnlockRemainLabel.text = Localization.Get ("unlockRemain") + ": " + Converter.ColorString ((_stageObj.UnlockAmount - (_dEStage == null ? 1 : _dEStage.UnlockCount + 1)) + "/" + _stageObj.UnlockAmount, EColor.LIGHT_GREEN);
		m_LockSprite.gameObject.SetActive (false);
		SoundManger.PlaySound (SoundManger.SoundEffectType.func_guild_buildingLevelUp);
		StartCoroutine(AnimationManager.PlayLevelUpAnimation(this.gameObject.transform, 0.1f, Vector3.zero, 2000));
	}
}
