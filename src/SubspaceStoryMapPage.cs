/*
 * Runs the event story map page, showing one difficulty at a time. Start reads the current event
 * id and raises the info and difficulty panels above the map. It then calls the handler for
 * currentDifficulty, which loads that difficulty's backgrounds, marks its button and lays out
 * stage markers through SetStageIconData. Only after that does Start log the view with the newest
 * unlocked stage and replay any pending retry through CheckRestore. The shop, info and booster
 * buttons open popups, and each of them, like SetStageIconData, first checks whether the event has
 * ended.
 */
using System.Collections;
using System.Collections.Generic;
using GameEngine_Battle;
using UnityEngine;

public class SubspaceStoryMapPage : PageControllerBase {
    
    private int subspaceId = 0;
    /// <summary>
    /// Starts at the battle count and is then overwritten by SetStageIconData with one past the
    /// highest unlocked stage index.
    /// </summary>
    private int newStage = 0;
	public SubspaceDifficulty currentDifficulty;

    public UIPanel infoBtnPanel;
	public UIButton difficultyBtn;
	public UISprite difficultyBtnLight;
	public ImageFromFile backgroundLoader1, backgroundLoader2;
	public UIScrollView mapScrollView;
	public UIScrollBar mapScrollBar;
	public SubspaceStoryMapIcon[] stageIcons;

	public UIPanel difficultyBtnPanel;
	public UIButton[] difficultyBtns;

	public override void pageSignature(){
        signature = PageSignature.SubspaceStoryMapPage;
    }

    public override void TitleBarAfterIn() {
        base.TitleBarAfterIn();
        
        infoBtnPanel.gameObject.SetActive(true);

		NavBar.Instance.navTitleBar.leftBtn.btnLabel.text = Localization.Get("shop");
		NavBar.Instance.navTitleBar.leftBtn.shouldShow = true;
		NavBar.Instance.navTitleBar.leftBtn.SetActive(true);

		// The nav bar button is shared through NavBar.Instance, so old listeners are cleared
		// first; otherwise re-entering would stack duplicate shop handlers.
		NavBar.Instance.navTitleBar.leftBtn.onClick.RemoveAllListeners();
		NavBar.Instance.navTitleBar.leftBtn.onClick.AddListener(() => OnClickShopBtn());   
    }
    
    public override void Start() {
		base.Start();
        
        subspaceId = SubspaceManager.CurrentSubspaceId();

        infoBtnPanel.sortingOrder = 101;
        // One above the map scroll panel, so the difficulty buttons draw over the scrolling map.
        difficultyBtnPanel.sortingOrder = mapScrollView.panel.sortingOrder + 1;
        
        Title = Localization.Format("SubspaceStageTitle", currentDifficulty.ToString());
		
		// Each handler sets the backgrounds and calls SetStageIconData. The Hard and Inferno
		// handlers return early when that difficulty cannot be entered, and then no markers are
		// laid out.
		if (currentDifficulty == SubspaceDifficulty.Normal) {
            OnClickNormalBtn();
        } else if (currentDifficulty == SubspaceDifficulty.Hard) {
            OnClickHardBtn();
        } else if (currentDifficulty == SubspaceDifficulty.Inferno) {
            OnClickInfernoBtn();
        }

        // Must follow the handler call above, since newStage is computed there.
        UserActivityStream.Instance.ViewSubspaceMap(subspaceId.ToString(), currentDifficulty.ToString(), newStage);

        CheckRestore();
    }
    
    public override void WillBeBack() {
		base.WillBeBack();
	}
	
	public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null){
		base.willDisappear(isPageIn, nextPage);
		infoBtnPanel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Consumes a pending page restore. A retry entry with stage and battle goes straight back to
	/// friend selection for that battle if the player has enough AP. RestorePageActionEnd runs
	/// whenever restore info exists, even when it is not a retry, so the same restore is not
	/// replayed.
	/// </summary>
	public void CheckRestore() {
		RestorePageAction restoreAction = MainGameController.RunningGame.RestorePageAction;
		if (restoreAction.Info != null) {
			if (restoreAction.Info.ContainsKey("isRetry") && restoreAction.Info.Contains("stage") && restoreAction.Info.Contains("battle")) {
				if (MainSceneController.Instance != null) {
					Hashtable info = new Hashtable();
					info.Add("stage", restoreAction.Info["stage"]);

					BattleObject battle = (BattleObject)restoreAction.Info["battle"];
					info.Add("complete", MainGameController.RunningGame.playerInfo.IsCompleteBattle(battle.BattleId));

					int needAP = battle.Meta.ApCost;
					CheckAPBeforeBattle checkAPBeforeBattle = NGUITools.AddMissingComponent<CheckAPBeforeBattle>(MainSceneController.Instance.gameObject);
					// CheckAP gets the cost and a callback. AP is read again inside the callback,
					// so the battle is prepared only if the player then holds at least needAP.
					checkAPBeforeBattle.CheckAP(needAP, () => {
						PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
						if (playerInfo.APAmount >= needAP){
							BattleManager.PrepareBattle(battle, info);
							FriendSelectionPage friendSelectionPage = FriendSelectionPage.PushPage(battle);
							friendSelectionPage.SetBotList(battle.BotList);
						}
					});
				}
			}
			MainGameController.RunningGame.RestorePageActionEnd();
		}
	}

	public void SetStageIconData() {
        // An id of -1 means the event is over: an alert is shown with the page's back action as
        // its callback, and no markers are changed.
        if (SubspaceManager.CurrentSubspaceId() == -1) {
            string title = Localization.Get("Notice");
            string content = Localization.Format("EventIsEnd");
            System.Action action = base.pageManager.OnBackButtonTapped;
            Utility.ShowAlertMessageBox(title, content, string.Empty, action, NGUIText.Alignment.Center);
            return;
        }

        Title = Localization.Format("SubspaceStageTitle", currentDifficulty.ToString());
        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
        StageObject stageObj = SubspaceManager.GetNormalStage(currentDifficulty);

        List<BattleObject> battles = SubspaceManager.GetNormalBattleList(currentDifficulty);
        Dictionary<string, DataEventBattle> userDataList = MainGameController.RunningGame.playerInfo.DataEventBattleList;

		newStage = battles.Count;
		// More than six battles fill markers from index 0 and enable scrolling. Six or fewer use
		// markers from index 6 on with scrolling off, so 4 battles use markers 6 to 9 while their
		// labels still read 1 to 4.
		if (battles.Count > 6) {
			for (int i = 0; i < stageIcons.Length; i++) {
                stageIcons[i].gameObject.SetActive(false);
				if (battles.Count > i) {
					bool isLock = true;
					if (i == 0) {
						isLock = false;
					} else {
						// A stage unlocks once the previous battle is complete; the first stage is
						// always open.
						isLock = !playerInfo.IsCompleteBattle(battles[i-1].BattleId);
					}

					stageIcons[i].SetData(currentDifficulty, stageObj, battles[i], isLock, i);
					if (!isLock) {
						newStage = i + 1;
					}
				}
			}
			mapScrollView.enabled = true;
			// Moves the scroll bar to 0 when the newest unlocked stage lies beyond the sixth, and
			// to 1 otherwise.
			if (newStage > 6) {
				mapScrollBar.value = 0f;
			} else {
				mapScrollBar.value = 1f;
			}
		} else {

			for (int i = 0; i < stageIcons.Length; i++) {
			    stageIcons[i].gameObject.SetActive(false);
			}

            for (int i = 0; i < battles.Count; i++) {
				// Battles beyond the marker array are skipped. With 4 battles of which 0 and 1 are
				// complete, stages 1 to 3 are open, stage 4 is locked and newStage is 3.
				if (stageIcons.Length > (i+6)) {
					bool isLock = true;
					if (i == 0) {
						isLock = false;
					} else {
						isLock = !playerInfo.IsCompleteBattle(battles[i-1].BattleId);
					}
                    stageIcons[i+6].SetData(currentDifficulty, stageObj, battles[i], isLock, i);
					if (!isLock) {
						newStage = i + 1;
					}
					
				}
			}
			mapScrollBar.value = 0f;
			mapScrollView.enabled = false;
		}
	}

	public void OnClickShopBtn() {
        if (SubspaceManager.CurrentSubspaceId() == -1) {
            string title = Localization.Get("Notice");
            string content = Localization.Format("EventIsEnd");
            System.Action action = base.pageManager.OnBackButtonTapped;
            Utility.ShowAlertMessageBox(title, content, string.Empty, action, NGUIText.Alignment.Center);
            return;
        }

        GameObject eventInfo = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/SubspaceEvent/SubspaceShopPopup") as GameObject);
        SubspaceShopPopup controller = eventInfo.GetComponent<SubspaceShopPopup>();
        // The popup's Start reads these fields, so they must be set before it runs; an eventId of
        // -1 would leave its package cells unbuilt.
        controller.eventId          = SubspaceManager.CurrentSubspaceId();
        controller.eventItemType    = RewardType.Item;
        controller.eventItemId      = SubspaceManager.CurrentSubspaceSetting().bossTicketId;
        controller.gemPackages  = SubspaceManager.GetGemPackage();
        controller.goldPackages = SubspaceManager.GetNutakuGoldPackage();
        controller.onCloseDelegate = delegate {
        };
    }
	   
    public void OnClickInfoBtn() {
        if (SubspaceManager.CurrentSubspaceId() == -1) {
            string title = Localization.Get("Notice");
            string content = Localization.Format("EventIsEnd");
            System.Action action = base.pageManager.OnBackButtonTapped;
            Utility.ShowAlertMessageBox(title, content, string.Empty, action, NGUIText.Alignment.Center);
            return;
        }
        
        CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/SubspaceEvent/SubspaceGuidePopup") as GameObject);
    }
    
    public void OnClickBoosterInfoBtn() {
        if (SubspaceManager.CurrentSubspaceId() == -1) {
            string title = Localization.Get("Notice");
            string content = Localization.Format("EventIsEnd");
            System.Action action = base.pageManager.OnBackButtonTapped;
            Utility.ShowAlertMessageBox(title, content, string.Empty, action, NGUIText.Alignment.Center);
            return;
        }
        
        CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/SubspaceEvent/SubspaceBoostedPetPopup") as GameObject);
    }
 
	public void OnClickNormalBtn() {
		// The scroll bar is reset to 1 here, though SetStageIconData may set it again.
		mapScrollBar.value = 1f;
		backgroundLoader1.LoadTex("/subspace/bg/subspace_map_Nor1");
		backgroundLoader2.LoadTex("/subspace/bg/subspace_map_Nor2");
        currentDifficulty = SubspaceDifficulty.Normal;

		// Indexes 0, 1 and 2 are the Normal, Hard and Inferno buttons; the current one is disabled
		// and gets its B sprite.
		difficultyBtns[0].isEnabled = false;
		difficultyBtns[0].normalSprite = "Map_stage_difficulties01B";
		difficultyBtns[1].isEnabled = true;
		difficultyBtns[1].normalSprite = "Map_stage_difficulties02";
		difficultyBtns[2].isEnabled = true;
		difficultyBtns[2].normalSprite = "Map_stage_difficulties04";
		SetStageIconData();
	}

	public void OnClickHardBtn() {
        // A locked difficulty shows a two-second red alert and leaves the current difficulty,
        // backgrounds and markers as they were.
        if (!SubspaceManager.CanNormalStageEnter(SubspaceDifficulty.Hard)) {
            PopupAlert.ShowAlertMessage(Localization.Get("SubspaceHardIsLock"), 2.0f, "ff0000", 10002, false);
            return;
        }

		mapScrollBar.value = 1f;
		backgroundLoader1.LoadTex("/subspace/bg/subspace_map_Hard1");
		backgroundLoader2.LoadTex("/subspace/bg/subspace_map_Hard2");
        currentDifficulty = SubspaceDifficulty.Hard;

		difficultyBtns[0].isEnabled = true;
		difficultyBtns[0].normalSprite = "Map_stage_difficulties01";
		difficultyBtns[1].isEnabled = false;
		difficultyBtns[1].normalSprite = "Map_stage_difficulties02B";
		difficultyBtns[2].isEnabled = true;
		difficultyBtns[2].normalSprite = "Map_stage_difficulties04";
		SetStageIconData();
	}

	public void OnClickInfernoBtn() {
        if (!SubspaceManager.CanNormalStageEnter(SubspaceDifficulty.Inferno)) {
            PopupAlert.ShowAlertMessage(Localization.Get("SubspaceInfernoIsLock"), 2.0f, "ff0000", 10002, false);
            return;
        }

		mapScrollBar.value = 1f;
		backgroundLoader1.LoadTex("/subspace/bg/subspace_map_Inferno1");
		backgroundLoader2.LoadTex("/subspace/bg/subspace_map_Inferno2");
        currentDifficulty = SubspaceDifficulty.Inferno;

		difficultyBtns[0].isEnabled = true;
		difficultyBtns[0].normalSprite = "Map_stage_difficulties01";
		difficultyBtns[1].isEnabled = true;
		difficultyBtns[1].normalSprite = "Map_stage_difficulties02";
		difficultyBtns[2].isEnabled = false;
		difficultyBtns[2].normalSprite = "Map_stage_difficulties04B";
		SetStageIconData();
	} 
}
