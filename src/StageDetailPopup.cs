/*
 * Shows the details of one battle stage in a popup and lets the player start, sweep or buy more
 * daily entries for it. Setup must run first: it stores the battle, fills the labels, spawns the
 * reward and restriction icons, lights a crown for each completed mission and counts them in n.
 * DailySetup or EventSetup may follow to replace the entry counters with daily-wide or event-stage
 * values; both call CheckButtonState, which reads the battle stored by Setup. The dailyStage and
 * eventStage flags decide which reset price table, dialog and server call AddButtonClick uses, and
 * each reset's success callback recomputes dailyRemain and refreshes the buttons.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Battle;
using static Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleJSON;
using System;

public class StageDetailPopup: PopupPageContainer {
	public GameObject RewardIconPrefab;
	public UILabel nameLabel;
	public UILabel completeLimitLabel;
	public UILabel needAPLabel;
	public UILabel modeLabel;
	public UIGrid rewardGrid;
	public UIGrid petRestrictionGrid;
	public UIButton addBtn;
	public UIButton battleBtn;
	public UIButton sweepBtn;
	public UIButton closeBtn;
	public StageObject StageObj;
	private DataEventStage dataEventStage;
	private BattleObject battleObj;
	private PlayerData playerData;
	public UILabel[] targetLabels = new UILabel[3];
	public UISprite[] crowns = new UISprite[3];
	public List<UISprite> element;
	public GameObject GuidePopupPrefab;

	public PetRestrictionIcon PetRestrictionIcon;
	
	/// <summary>
	/// Setting one of these flags picks the daily or event branch in AddButtonClick; with neither
	/// set, the hard-battle reset path is used.
	/// </summary>
	public bool dailyStage = false;
	public bool eventStage = false;
	
	/// <summary>
	/// Assign this before Setup: it is upper-cased into a "Difficulty_" localization key, e.g.
	/// "hard" gives "Difficulty_HARD", and the raw "HARD" is shown when no such key exists.
	/// </summary>
	public string nowmode = string.Empty;

	/// <summary>
	/// Holds the price chosen by the last AddButtonClick; the reset request methods send it as the
	/// "cost" parameter.
	/// </summary>
	public int cost = 10;
	/// <summary>
	/// j numbers the reward icons, k walks the crowns in mission order, and n counts missions whose
	/// serial id is in the player's completed list; n must reach 3 for sweeping.
	/// </summary>
	public int j = 0, k = 0, n = 0;
	public int resetCount;
	public int maxResetCount;
	public int battleDailyEntering;
	public int playerDailyComplete;
	public int dailyRemain;
	/// <summary>
	/// Used for dailyRemain and maxResetCount when a limit of 0 means no cap, so checks like
	/// dailyRemain &lt;= 0 and resetCount &lt; maxResetCount keep passing.
	/// </summary>
	public int unlimited = 99999;

	public void Setup( BattleObject battleObj ) {
		
		
		this.battleObj = battleObj;
		playerData = MainGameController.RunningGame.playerInfo;
		battleDailyEntering = battleObj.Meta.DailyEntering;
		// When the player has no record for this battle, resetCount keeps its current value, 0 on
		// a fresh popup.
		if (playerData.DataEventBattleList.ContainsKey(battleObj.BattleId)) {
			playerDailyComplete = playerData.DataEventBattleList[battleObj.BattleId].DailyCompleteCount;
			resetCount = playerData.DataEventBattleList[battleObj.BattleId].ResetCount;
		} else {
			playerDailyComplete = 0;
		}

		// A DailyEntering of 0 means no cap; otherwise, with 5 entries and 3 completed,
		// dailyRemain is 2 and the label reads "2/5".
		if (battleDailyEntering == 0) {
			dailyRemain = unlimited;
			completeLimitLabel.text = "∞";
		} else {
			dailyRemain = battleDailyEntering - playerDailyComplete;
			completeLimitLabel.text = dailyRemain + "/" + battleDailyEntering;
		}

		nameLabel.text = Localization.Get(battleObj.BattleName);
		needAPLabel.text = battleObj.Meta.ApCost.ToString();
		if (Localization.Exists("Difficulty_" + nowmode.ToUpper()))
			modeLabel.text = Localization.Get("Difficulty_" + nowmode.ToUpper());
		else
			modeLabel.text = nowmode.ToUpper();
		// One icon per rewards-pool entry, named RewardIcon_0, RewardIcon_1 and so on, with its
		// amount label hidden.
		foreach (KeyValuePair<string, RewardData> values in battleObj.Meta.RewardsPool) {
			RewardIconController rewardBtn = Instantiate(RewardIconPrefab).GetComponent<RewardIconController>();
			rewardBtn.SetupRewardData(values.Value);
			rewardBtn.transform.parent = rewardGrid.transform;
			rewardBtn.transform.localScale = new Vector3(1, 1, 1);
			rewardBtn.name = "RewardIcon_" + j;
			rewardBtn.setDepth(22);
			rewardBtn.CommonAmountLabel.gameObject.SetActive(false);
			j++;
		}

		JArray missionJArray = null;
		// Load battle mission json
		if (battleObj.ChapterId == "997" || battleObj.ChapterId == "998" || battleObj.ChapterId == "99999" || battleObj.IsSubspaceStage) {
			foreach( KeyValuePair<string, JToken> JObj in (JObject)playerData.MetaNode["event_battle_mission"]) {
				if (JObj.Key == battleObj.ChapterId) {
					foreach( KeyValuePair<string, JToken> mission in (JObject)JObj.Value) {
						if (mission.Key == battleObj.BattleId) {
							missionJArray = mission.Value.ToObject<JArray>();
							// This break leaves only the inner loop; the outer loop still visits
							// the remaining chapters.
							break;
						}
					}
				}
			}
		} else {
			if (playerData.MetaNode["battle_mission"] != null) {
				foreach( KeyValuePair<string, JToken> JObj in (JObject)playerData.MetaNode["battle_mission"]) {
					if (JObj.Key == battleObj.ChapterId) {
						foreach( KeyValuePair<string, JToken> mission in (JObject)JObj.Value) {
							if (mission.Key == battleObj.BattleId) {
								missionJArray = mission.Value.ToObject<JArray>();
								break;
							}
						}
					}
				}
			}
		}
		
		// k advances for every mission so crown k stays tied to mission k. With missions A, B, C
		// and completed ids [A, C], crowns 0 and 2 get the star sprite and n becomes 2.
		foreach (BattleMission mission in battleObj.Meta.Missions) {
			if (missionJArray != null) {
				foreach (JToken id in missionJArray) {
					if (id.ToString() == mission.SerialId) {
						n++;
						crowns[k].spriteName = "Map_stage_starsx1";
						break;
					}
				}
			}
			k++;
		}
		//pet restriction
		if (PetRestrictionIcon != null && petRestrictionGrid != null) {

			// One icon per pet restriction, plus a single extra icon when any team restriction
			// exists; Reposition lays out the grid once all children are added.
			List<PetRestriction> restrictions = battleObj.getPetRestrictions();

			foreach (PetRestriction tmpRes in restrictions) {
				var tmpObj = Instantiate(PetRestrictionIcon, petRestrictionGrid.transform);
				tmpObj.transform.localScale = Vector3.one;
				tmpObj.setRestriction(tmpRes);
			}

			List<string> restrictionStrList = battleObj.getTeamRestriction();
			if(restrictionStrList.Count>0)
			{
				var tmpObj = Instantiate(PetRestrictionIcon, petRestrictionGrid.transform);
				tmpObj.setTeamRestriction();
			}
			petRestrictionGrid.Reposition();
		}

		// Each description is found by localizing the mission id, using it as a key into the sys
		// config "battle_mission_setting", and localizing that entry's description. The loop reads
		// Missions[i] for every label, so a non-empty mission list needs at least as many entries
		// as there are labels.
		if (battleObj.Meta.Missions.Count != 0) {
			for (int i = 0; i < targetLabels.Length; i ++) {
				targetLabels[i].text = Localization.Get(Config.CurrentSetting[ConfigKey.kSysConfig]["battle_mission_setting"][Localization.Get(battleObj.Meta.Missions[i].MissionId)]["description"].Value);
			}
		}


		// A false flag for element i appends "2" to that sprite's name, e.g. flags [true, false]
		// on "fire" and "water" give "fire" and "water2". When the counts differ, every sprite
		// gets the suffix.
		if (battleObj.Meta.enemyElementList.Count == element.Count) {
			for (int i = 0; i < element.Count; i ++) {
				if (!battleObj.Meta.enemyElementList[i]) {
					element[i].spriteName = element[i].spriteName + "2";
				}
			}
		} else {
			for (int i = 0; i < element.Count; i ++) {
				element[i].spriteName = element[i].spriteName + "2";
			}
		}

		// Sweeping needs all three missions completed; CheckButtonState may still disable it when
		// the battle cannot be swept.
		if (n != 3) {
			sweepBtn.isEnabled = false;
		}

		CheckButtonState();
		CheckTutorial();
    }
	
	/// <summary>
	/// A battle with a timeslot that is not currently open only gets a "battleClosed" alert.
	/// Otherwise the AP check runs, and its callback re-reads the player's AP before preparing the
	/// battle with the completion flag and stage, then opening friend selection.
	/// </summary>
	public void enterBattle (BattleObject battleObject) {
		PlayerData playerData = MainGameController.RunningGame.playerInfo;

		if (playerData.battleTimeslots.ContainsKey(battleObject.BattleId) && !playerData.battleTimeslots[battleObject.BattleId].inTime(0, false, false)) {
			Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("battleClosed"), string.Empty, null, NGUIText.Alignment.Center, 0);
		} else {
			int needAP = battleObject.Meta.ApCost;
			CheckAPBeforeBattle checker = NGUITools.AddMissingComponent<CheckAPBeforeBattle>(gameObject);
			checker.CheckAP(needAP, delegate() {
				PlayerData playerData2 = MainGameController.RunningGame.playerInfo;
				if (playerData2.APAmount >= needAP) {
					Hashtable hash = new Hashtable();
					hash.Add("complete", playerData2.IsCompleteBattle(battleObject.BattleId));
					hash.Add("stage", StageObj);
					ToolTip.hiddenToolTip();
					BattleManager.PrepareBattle(battleObject, hash);
					FriendSelectionPage.PushPage(battleObject);
				}
			});
		}
		
	}

	/// <summary>
	/// With no entries left the click opens the purchase flow and the popup stays open; otherwise
	/// the battle starts and the popup closes.
	/// </summary>
	public void BattleButtonClick() {
		if (dailyRemain == 0) {
			AddButtonClick();
		} else {
			enterBattle(battleObj);
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// Hands the stage and battle to a newly shown expedition popup, then closes this one.
	/// </summary>
	public void SweepButtonClick() {
		GameObject popupObj = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/Expedition/ExpeditionPopupPage") as GameObject);
		if (popupObj.GetComponent<ExpeditionPopupPage>() != null) {
			ExpeditionPopupPage expeditionPopupPage = popupObj.GetComponent<ExpeditionPopupPage>();
			expeditionPopupPage.StageObj = StageObj;
			expeditionPopupPage.SetBattle(battleObj);
		}
		Destroy(gameObject);
	}
	
	public void CloseButtonClick() {
		Destroy(gameObject);
	}

	/// <summary>
	/// Each branch reads the current reset count and its limit, then either offers a gem purchase
	/// whose confirm calls the matching reset method, or explains that no chances remain.
	/// </summary>
	public void AddButtonClick() {

		ProgressionSetting progressionSetting = MainGameController.RunningGame.playerInfo.GetCurrentProgressionSetting();

		if (dailyStage) {
			resetCount = MainGameController.RunningGame.playerInfo.dailyBattleResetCount.Value;
			maxResetCount = progressionSetting.resetDailyChapterCountLimit;
			if (resetCount < maxResetCount) {
				// The index is clamped to the last price, e.g. prices [10, 20, 50] with 5 resets
				// used cost 50.
				cost = ServerSettingManager.Instance.dailyBattleResetCost[Math.Min(resetCount, ServerSettingManager.Instance.dailyBattleResetCost.Length - 1)];
				Utility.ShowConfirmPurchaseDialog(Localization.Get("popup_reset_challenge"), 
				                                  Localization.Get("popup_reset_challenge_confirm"), 
				                                  RewardType.Gem, 
				                                  cost, 
				                                  string.Empty, 
				                                  ResetDailyLimit, 
				                                  null, 
				                                  true, 
				                                  "(" + Localization.Get("purchaseChances") + " " + (maxResetCount - resetCount) + "/" + maxResetCount + ")");
			} else {

				// A player at or past the last progression setting gets a plain notice; others get
				// a dialog that opens the VIP page.
				if(MainGameController.RunningGame.playerInfo.progressionLevel >= ServerSettingManager.Instance.dict_ProgressionSetting.Count)
				{
					Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get("outOfResetChances_VIPMax"), null, null, true, true);
				}
				else
				{
					Utility.ShowConfirmVIPDialog(Localization.Get("notice"), Localization.Get("outOfResetChances"), () => {
							NavBar.Instance.navTopBar.OnVIPButtonClick();
						}, null, true);
				}
			}
		} else if (eventStage) {
			// Both values come from EventSetup; without them the click does nothing. A limit of 0
			// means no cap and shows "∞" as the remaining chances.
			if (StageObj != null && dataEventStage != null) {
				resetCount = dataEventStage.ResetCount;
				maxResetCount = StageObj.ResetCountLimit;
				if (maxResetCount == 0) {
					maxResetCount = unlimited;
				}
				if (resetCount < maxResetCount) {
					string chanceText = string.Empty;
					if (maxResetCount == unlimited) {
						chanceText = "(" + Localization.Get("purchaseChances") + " ∞)";
					} else {
						chanceText = "(" + Localization.Get("purchaseChances") + " " + (maxResetCount - resetCount) + "/" + maxResetCount + ")";
					}
					cost = ServerSettingManager.Instance.stageBattleResetCost[Math.Min(resetCount, ServerSettingManager.Instance.stageBattleResetCost.Length - 1)];
					Utility.ShowConfirmPurchaseDialog(Localization.Get("popup_reset_challenge"), 
					                                  Localization.Get("popup_reset_challenge_confirm"), 
					                                  RewardType.Gem, 
					                                  cost, 
					                                  string.Empty, 
					                                  ResetEventLimit, 
					                                  null, 
					                                  true, 
					                                  chanceText);
				} else {
					Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get("outOfResetChances_VIPMax"), null, null, true, false);
				}
			}
		} else {
			// resetCount here is the value Setup read from the player's battle record. The price
			// is indexed without clamping, so StageResetCost needs at least resetHardBattleLimit
			// entries.
			maxResetCount = progressionSetting.resetHardBattleLimit;
			if (resetCount < maxResetCount) {
				cost = ServerSettingManager.Instance.StageResetCost[resetCount];
				Utility.ShowConfirmPurchaseDialog(Localization.Get("popup_reset_challenge"), 
				                                  Localization.Get("popup_reset_challenge_confirm"), 
				                                  RewardType.Gem, 
				                                  cost, 
				                                  string.Empty, 
				                                  ResetLimit, 
				                                  null, 
				                                  true, 
				                                  "(" + Localization.Get("purchaseChances") + " " + 
				                                  (progressionSetting.resetHardBattleLimit - resetCount) + 
				                                  "/" + 
				                                  progressionSetting.resetHardBattleLimit + ")");

			}else {

				if(MainGameController.RunningGame.playerInfo.progressionLevel >= ServerSettingManager.Instance.dict_ProgressionSetting.Count)
				{
					Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get("outOfResetChances_VIPMax"), null, null, true, true);
				}
				else
				{
					Utility.ShowConfirmVIPDialog(Localization.Get("notice"), Localization.Get("outOfResetChances"), () => {
							NavBar.Instance.navTopBar.OnVIPButtonClick();
						}, null, true);
				}
			}
		}
	}

	private void ResetLimit() {
		// The battle id goes both into the URL template and, parsed as an int, into the body.
		string url = APIPath.ResetBattleCount.Replace("%battleId%", battleObj.BattleId);
		Hashtable paraDict = new Hashtable();
		paraDict.Add("battle_id", int.Parse(battleObj.BattleId));
		paraDict.Add("cost", cost);
		APIRequest.APICall(url, NetworkHandler.HTTP_METHOD_POST, paraDict, delegate(JSONNode responseJSONNode) {

			// Recomputes the remaining entries from the player's record for this battle, so that
			// record must exist; the failure callback changes nothing.
			dailyRemain = battleObj.Meta.DailyEntering - playerData.DataEventBattleList[battleObj.BattleId].DailyCompleteCount;
			completeLimitLabel.text = dailyRemain + "/" + battleDailyEntering;

			CheckButtonState();

		}, delegate() {

		});
	}

	private void ResetDailyLimit() {
		string url = APIPath.ResetDailyBattleCount;
		Hashtable paraDict = new Hashtable();
		paraDict.Add("cost", cost);
		APIRequest.APICall(url, NetworkHandler.HTTP_METHOD_POST, paraDict, delegate(JSONNode responseJSONNode) {

			// The daily reset recomputes from the player's global daily battle count rather than a
			// per-battle record.
			dailyRemain = battleDailyEntering - MainGameController.RunningGame.playerInfo.dailyBattleCount.Value;
			completeLimitLabel.text = dailyRemain + "/" + battleDailyEntering;
			CheckButtonState();
		}, delegate() {
			
		});
	}

	private void ResetEventLimit() {
		string url = APIPath.ResetEventBattleCount.Replace("%stageId%", StageObj.StageId);
		Hashtable paraDict = new Hashtable();
		paraDict.Add("cost", cost);

		APIRequest.APICall(url, NetworkHandler.HTTP_METHOD_POST, paraDict, delegate(JSONNode responseJSONNode) {
			// On success the stage record is fetched again and the counters, label and reset count
			// are refreshed as in EventSetup; if the record is missing, nothing updates.
			if (MainGameController.RunningGame.playerInfo.DataEventStageList.TryGetValue(StageObj.StageId, out dataEventStage)) {
				battleDailyEntering = StageObj.DailyEntering;
				playerDailyComplete = dataEventStage.DailyCompleteCount;
				if (battleDailyEntering == 0) {
					dailyRemain = unlimited;
					completeLimitLabel.text = "∞";
				} else {
					dailyRemain = battleDailyEntering - playerDailyComplete;
					completeLimitLabel.text = dailyRemain + "/" + battleDailyEntering;
				}
				resetCount = dataEventStage.ResetCount;
				CheckButtonState();
			}
		}, delegate() {
			
		});
	}

	/// <summary>
	/// Uses the server-wide daily limit and the player's daily count, e.g. 10 allowed and 4 done
	/// shows "6/10". There is no unlimited case, so a limit of 0 leaves dailyRemain at or below
	/// zero.
	/// </summary>
	public void DailySetup() {
		dailyStage = true;

		battleDailyEntering = ServerSettingManager.Instance.dailyBattleEnterLimit;
		playerDailyComplete = MainGameController.RunningGame.playerInfo.dailyBattleCount.Value;
		dailyRemain = battleDailyEntering - playerDailyComplete;
		completeLimitLabel.text = dailyRemain + "/" + battleDailyEntering;
		CheckButtonState();
	
	}

	/// <summary>
	/// Replaces the per-battle counters from Setup with stage-level ones. Both branches read the
	/// stage's own limits; they differ only in taking completions and resets from the player's
	/// stage record or from 0.
	/// </summary>
	public void EventSetup(StageObject StageObj) {

		eventStage = true;
		this.StageObj = StageObj;

		if (MainGameController.RunningGame.playerInfo.DataEventStageList.TryGetValue(StageObj.StageId, out dataEventStage)) {
			battleDailyEntering = StageObj.DailyEntering;
			playerDailyComplete = dataEventStage.DailyCompleteCount;
			if (battleDailyEntering == 0) {
				dailyRemain = unlimited;
				completeLimitLabel.text = "∞";
			} else {
				dailyRemain = battleDailyEntering - playerDailyComplete;
				completeLimitLabel.text = dailyRemain + "/" + battleDailyEntering;
			}

			resetCount = dataEventStage.ResetCount;
			maxResetCount = StageObj.ResetCountLimit;
			CheckButtonState();
		} else {
			battleDailyEntering = StageObj.DailyEntering;
			playerDailyComplete = 0;
			if (battleDailyEntering == 0) {
				dailyRemain = unlimited;
				completeLimitLabel.text = "∞";
			} else {
				dailyRemain = battleDailyEntering - playerDailyComplete;
				completeLimitLabel.text = dailyRemain + "/" + battleDailyEntering;
			}
			resetCount = 0;
			maxResetCount = StageObj.ResetCountLimit;
			CheckButtonState();
		}
	}
	
	/// <summary>
	/// A negative reset limit hides the add button. With no entries left, subspace stages lock
	/// every button, while other stages enable add and battle, since battle then routes to the
	/// purchase flow.
	/// </summary>
	private void CheckButtonState() {
		if (maxResetCount < 0) {
			addBtn.gameObject.SetActive(false);
		}
		if (dailyRemain <= 0) {
			if (battleObj.IsSubspaceStage) {
				addBtn.gameObject.SetActive(false);
				battleBtn.isEnabled = false;
				sweepBtn.isEnabled = false;
			} else {
				addBtn.isEnabled = true;
				battleBtn.isEnabled = true;
				sweepBtn.isEnabled = false;
			}
		} else {
			// When entries remain, sweeping also needs all three missions and a battle marked
			// sweepable; with n below 3 the sweep button is left as Setup set it.
			addBtn.isEnabled = false;
			battleBtn.isEnabled = true;
			if (n == 3) {
				if (battleObj.Meta.CanSweep) {
					sweepBtn.isEnabled = true;
				} else {
					sweepBtn.isEnabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Only three tutorial steps react here; any other step leaves the popup untouched.
	/// </summary>
	private void CheckTutorial() {
		PagesManager pagesManager = MainGameController.RunningGame.pageManager;
		TutorialStepID stepID = TutorialManager.CurrentTutorial.CurrentTutorialStep();

		switch (stepID) {
		case TutorialStepID.Stage1Battle1:
			// After the guide text is closed, a forced finger points at the battle button, so the
			// tutorial continues through the normal battle click.
			GuideDialog.ShowGuideText(
				Localization.Get("guide_msg_12.02.4"), GuideDialogPosition.Bottom, 
				() => {
					SoundManger.Instance.StopVoice();
					GuideDialog.DismissGuideText();
					pagesManager.TutorialControl.ShowFingerOnTarget( battleBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, 
				                                                () => {
					}, false);
					pagesManager.TutorialControl.FingerScale = Vector3.one;
				});
			break;
		case TutorialStepID.CompanionAnimationUnlocked:
			pagesManager.TutorialControl.ShowFingerOnTarget(battleBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, 
			                                                () => {
			}, false);
			break;


		case TutorialStepID.PreStageBattle1:
			// Four guide texts are chained through their close callbacks. The finger moves to the
			// add button while the second text shows and to the second crown during the third, and
			// the battle-button finger comes after the fourth; its callback hides the guide and
			// the tutorial overlay.
			GuideDialog.ShowGuideText(Localization.Get("tutorial_11"), GuideDialogPosition.Bottom, () => {
				GuideDialog.DismissGuideText();
				GuideDialog.ShowGuideText(Localization.Get("tutorial_12"), GuideDialogPosition.Bottom, () => {
					GuideDialog.DismissGuideText();
					GuideDialog.ShowGuideText(Localization.Get("tutorial_13"), GuideDialogPosition.Center, () => {
						GuideDialog.DismissGuideText();
						GuideDialog.ShowGuideText(Localization.Get("tutorial_14"), GuideDialogPosition.Center, () => {
							pagesManager.TutorialControl.ShowFingerOnTarget(battleBtn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, 
							                                                () => {
								GuideDialog.DismissGuideText();
								pagesManager.TutorialControl.Hide();
							}, false);
						});
					});
					GuideDialog.ShowFingerOnTarget(crowns[1].gameObject);
				});
				GuideDialog.ShowFingerOnTarget(addBtn.gameObject);
			});
			break;

		default:
			
			break;
		}
	}

	public void OnClickElementTip() {
		// The tip is created under this popup's parent, as a sibling rather than a child.
		var obj = Instantiate(GuidePopupPrefab, transform.parent);
		StartCoroutine(SetupElementTip(obj));
	}

	public IEnumerator SetupElementTip(GameObject obj) {
		// The sorting order is set only at the end of the frame, raising the tip's panel 10 above
		// this popup's so it draws on top.
		yield return new WaitForEndOfFrame();

		obj.GetComponent<UIPanel>().sortingOrder = gameObject.GetComponent<UIPanel>().sortingOrder + 10;
	}
}
