/*
 * Displays one event quest row and acts on it. SetUp writes the description and the progress,
 * capped at the total, and picks the visible control from the status: the claim button for
 * Completed, the redirect button for Active, and the finish icon for Collected. A claim goes
 * through ManagerQuest. On success the claim button is hidden, and when a box popup prefab is set,
 * the rewards popup, the finish icon and the callback follow. Redirect opens the page that matches
 * the quest's gameSystem.
 */
using System;
using UnityEngine;

public class SevenDayQuestCell : MonoBehaviour
{
	public UISprite finishIcon;
	public UILabel missionDesc;
	public RewardIconController rewardIcon;
	public UILabel progressLabel;

	public UIButton redirectBtn;
	public UILabel redirectText;
	public UIButton cliamBtn;
	public GameObject boxPopup;

	protected EventQuestSetting questSetting;

	Action claimFinsh;

	public void SetUp(EventQuestSetting questSetting, Action claimFinsh)
	{
        this.claimFinsh = claimFinsh;
		this.questSetting = questSetting;
		if (questSetting.rewardList.Count > 0) 
		{
			rewardIcon.SetupRewardData (questSetting.rewardList[0]);
		}

        // Without server data the progress counts as 0.
        var fetchedProgress = 0;
        if (questSetting.Data != null)
        {
            fetchedProgress = questSetting.Data.count;
        }

        missionDesc.text = questSetting.description;
        finishIcon.gameObject.SetActive(questSetting.Status == QuestStatus.Collected);
		// For example, a fetched count of 12 with a total of 10 reads "10/10".
		progressLabel.text = string.Format("{0}/{1}", Mathf.Min(fetchedProgress, questSetting.totalCount), questSetting.totalCount);

		cliamBtn.gameObject.SetActive (questSetting.Status == QuestStatus.Completed);
		redirectBtn.gameObject.SetActive (questSetting.Status == QuestStatus.Active);

		// Quests of the Quest system cannot redirect, so the button is disabled and labelled as in
		// progress.
		if(questSetting.gameSystem == GameSystem.Quest)
		{
			redirectBtn.isEnabled = false;
			redirectText.text = Localization.Get ("inProgress");
		} 
		else 
		{
			redirectText.text = Localization.Get ("goto");
		}
	}

	/// <summary>
	/// The finish icon and the callback run only when boxPopup is set. Without it, a claim only
	/// hides the claim button.
	/// </summary>
	public void OnClick_Claim()
	{
        ManagerQuest.Instance.ClaimEventQuest(questSetting, () =>
        {
            cliamBtn.gameObject.SetActive(false);
            if (boxPopup != null)
            {
                GameObject popup = CommonMethod.ShowPopUpPage(boxPopup, false);

                finishIcon.gameObject.SetActive(true);

                if (popup != null)
                {
                    GachaBoxPopup gbpop = popup.GetComponent<GachaBoxPopup>();
                    gbpop.InitPage();
                    gbpop.SetRewards(questSetting.rewardList, false);
                }
                if(claimFinsh != null)
                {
                    claimFinsh();
                }
            }
        });
        
	}

	/// <summary>
	/// Cases that only break do nothing. Battle, Stage and Story all open the chapter view at
	/// Normal difficulty.
	/// </summary>
	public void OnClick_Redirect()
	{
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        
        MainSceneController mainSceneController = MainSceneController.Instance;
		switch (questSetting.gameSystem) {
		case GameSystem.SYSTEM:
			break;
		case GameSystem.BATTLE:
		case GameSystem.Stage:
		case GameSystem.Story:
			MainPageController.instance.OnChapterClicked(null, ChapterDifficulty.Normal);
			break;
		case GameSystem.GM:
			break;
		case GameSystem.GUILD:
			mainSceneController.OnClick_PageGuild (false);
			break;
		case GameSystem.MAIL:
			MainPageController.instance.onMailClick (null);
			break;
		case GameSystem.PvP:
			MainPageController.instance.OnPVPClicked (null);
			break;
		case GameSystem.Friend:
			mainSceneController.OnClick_PageFriend ();
			break;
		case GameSystem.SignInReward:
            MainPageController.instance.onDailySigninClicked();
            break;
		case GameSystem.Summon:
            mainSceneController.OnClick_PageSummon ();
            break;
		case GameSystem.CMS:
			break;
		case GameSystem.Auth:
			break;
		case GameSystem.Mall:
			mainSceneController.OnClick_PageShop ();
			break;
		case GameSystem.Pet:
			// Pet opens summon only when PetLevelUp is not in the block dictionary; otherwise it
			// shows the unlock alert.
			if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey (GameSystemBlocker.BlockedSystemType.PetLevelUp))
			{
				mainSceneController.pageTeam.GetComponent<CharacterMenuControllerPage>().OnClick_Summon();
			}
			else
			{
				PopupAlert.ShowAlertMessage(Localization.Get("unlock_require_3"), 2, "ff0000", 10002, false);
			}
			break;
		case GameSystem.God:
            {
                mainSceneController.pageTeam.GetComponent<CharacterMenuControllerPage>().OnClick_God();
                break;
            }
		case GameSystem.PushNotification:
			break;
		case GameSystem.Achievement:
			MainPageController.instance.OnRewardClick (null);
			break;
		case GameSystem.Coop:
			MainPageController.instance.coopBattleClicked (null);
			break;
		case GameSystem.User:
			break;
		case GameSystem.VIP:
			mainSceneController.OnClick_PageShop ();
			break;
		case GameSystem.ClockTower:
            
            // A blocked clock tower shows its tip and returns before anything loads. Otherwise the
            // page view is recorded, the panel prefab is loaded from Resources and instantiated,
            // and it is pushed as a new nav layer under the controller container.
            if (mainSceneController)
            {
                var blockDict = MainGameController.RunningGame.dict_blockSysGuide;
                if (blockDict.ContainsKey(GameSystemBlocker.BlockedSystemType.ClockTower))
                {
                    PopupAlert.ShowAlertMessage(blockDict[GameSystemBlocker.BlockedSystemType.ClockTower].Tips, 2, "eb3b1e", 10002, false);
                    return;
                }

                var clockTower = mainSceneController._controllerContainer.transform;
                {
                    UserActivityStream.Instance.ViewPage("ClockTower_View");
                    GameObject panel = Instantiate(Resources.Load("Prefabs/Pages UI/StageSelection/ClockTowerPagePanel")) as GameObject;
                    ClockTowerChapter panelScript = panel.GetComponent<ClockTowerChapter>();
                    MainGameController.RunningGame.pageManager.PushNewNavPageLayer(panelScript, clockTower, true);
                }
            }
			break;
		case GameSystem.Explore:
			MainPageController.instance.onMaterialStageClicked (null);
			break;
		}
	}
}
