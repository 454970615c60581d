/*
 * Drives one explore quest entry in a list. Setup fills the labels, stars, duration and reward
 * icon from an ExploreQuestData and its setting. It then maps the server status onto the local
 * Status through SetStatus, which toggles the boards and keeps Update running only while
 * exploring. Update moves the progress gauge and switches to ExploreEnd once the server clock
 * passes end_time. Taps go through OnClickCell to OnClick2, which fetches results, opens a battle
 * or reward popup, warns about spent chances, or pushes the team arrangement page. Boost and
 * GetResult post to the server, store the returned quest in the player's cache and rerun Setup
 * with it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using SimpleJSON;
using System;

public class ExploreQuestCell : MonoBehaviour {

	/// <summary>
	/// Each callback receives the quest rebuilt from the server response. getResultCallBack is
	/// replaced in Awake, so a value assigned before Awake is lost.
	/// </summary>
	public Action<ExploreQuestData> boostCallBack;
	public Action<ExploreQuestData> getResultCallBack;
	public Action<ExploreQuestData> exploreTimeUpCallBack;

	/// <summary>
	/// Local display state. ExploreEnd is a server status 1 quest whose end_time has passed; its
	/// result is fetched on the next tap.
	/// </summary>
	public enum Status
	{
		NoExplore,
		Exploring,
		ExploreEnd,
		Finsih,
	}
	public Status status;

	public UISprite typeIcon;
	public UILabel questLabel;
	public UILabel advantageLabel;

	public GameObject defaultBoard;
	public GameObject finishBoard;

	public GameObject finishSprite;
	public GameObject exploringSprite;
	public GameObject progressBar;
	public UISprite progressGuage;
	public UIButton boostBtn;

	public UILabel exploreTimeLabel;
	public UILabel timeLabel;

	public UIGrid starGrid;
	/// <summary>
	/// Refilled in Awake from starGrid's descendants, so a serialized value is replaced.
	/// </summary>
	public GameObject[] stars;

	public UIScrollView rewardScrollView;
	public UIGrid rewardGrid;
	public GameObject rewardViewBoard;

	public GameObject exploreBattlePopupPrefab;
	public GameObject exploreRewardPopupPrefab;

	public RewardIconController rewardIcon;
	private List<RewardIconController> rewardIcons = new List<RewardIconController>();

	/// <summary>
	/// Consumed once, by ShowExploreRewardPopup.
	/// </summary>
	public bool isTutorial = false;

	private ExploreQuestData _questData;
	private GameObject _pageObject;

	void Awake()
	{
		// GetComponentsInChildren returns starGrid's own Transform first, so index 0 is skipped
		// and every other descendant, nested ones included, becomes a star.
		Transform[] childStars = starGrid.GetComponentsInChildren<Transform>();
		stars = new GameObject[childStars.Length - 1];
		for(int i = 1;i < childStars.Length;i ++)
		{
			stars[i - 1] = childStars[i].gameObject;
		}

		// After GetResult stores the updated quest, OnClick2 runs again on the new status, so one
		// tap both fetches the result and opens the matching popup.
		getResultCallBack = (questData) =>{
			OnClick2();
		};
	}

	// 调用该方法来初始化这个探索任务
	public void Setup(ExploreQuestData questData, GameObject pageObject, bool showReward = false)
	{
		// The same instance means there is nothing to refresh. Boost and GetResult always build a
		// new ExploreQuestData, so their Setup calls get past this check.
		if(_questData == questData) 
		{
			return;
		}

		_pageObject = pageObject;

		_questData = questData;
		var questSetting = _questData.questSetting;

		// 显示
		questLabel.text = questSetting.title;
		advantageLabel.text = questSetting.description;

		// Server status 1 is split by the clock, so a quest that ended while the page was closed
		// shows as ExploreEnd at once. Any value other than 0, 1 or 2 leaves the current Status
		// unchanged.
		switch(_questData.status)
		{
			case 0:
				SetStatus(Status.NoExplore);
				break;
			case 1:
				if(GameTime.Instance.ServerUnixForCountDown >= _questData.end_time)
					SetStatus(Status.ExploreEnd);
				else
					SetStatus(Status.Exploring);
				break;
			case 2:
				SetStatus(Status.Finsih);
				break;
		}

		// Shows the first `difficulties` stars; with 3 of 5, stars 0 to 2 are active.
		for(int i = 0;i < stars.Length; i++)
		{
			stars[i].SetActive(i < questSetting.difficulties);
		}

		// Duration is split into whole hours and leftover minutes: 90 gives
		// "1"+hour+"30"+minuteLong, 60 gives only the hour part, 45 only the minute part, and 0 an
		// empty label.
		var hour = questSetting.duration >= 60 ? (questSetting.duration/60).ToString() + Localization.Get("hour") : string.Empty;
		var minute = questSetting.duration%60 != 0 ? questSetting.duration%60 + Localization.Get("minuteLong") : string.Empty;
		exploreTimeLabel.text = hour + minute; 

		// The icon is created once and reused across Setup calls. It is placed over typeIcon,
		// scaled to 0.82 and passed 15 through Utility.AddRenderOrder.
		if(rewardIcon == null)
		{
			rewardIcon = (Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab"),transform) as GameObject).GetComponent<RewardIconController>();
			rewardIcon.transform.localPosition = typeIcon.transform.localPosition;
			rewardIcon.transform.localScale = new Vector3(0.82f,0.82f,0.82f);
			Utility.AddRenderOrder(rewardIcon.gameObject,15);
		}
		rewardIcon.SetupRewardData(questSetting.normalPool.FirstKey());
		// This runs after SetStatus, so its rule for the progress bar's parent is the one left in
		// effect.
		SwitichDisplay(showReward);
	}

	private void SetStatus(Status status)
	{
		this.status = status;

		defaultBoard.SetActive(status == Status.NoExplore || status == Status.Exploring);
		finishBoard.SetActive(status == Status.Finsih || status == Status.ExploreEnd);
		finishSprite.SetActive(status == Status.Finsih || status == Status.ExploreEnd);
		exploringSprite.SetActive(status == Status.Exploring);
		progressBar.transform.parent.gameObject.SetActive(status == Status.NoExplore || status == Status.Exploring);
		progressBar.SetActive(status == Status.Exploring);
		exploreTimeLabel.gameObject.SetActive(status == Status.NoExplore);

		// Disabling the component stops Update, so the countdown only runs while exploring.
		enabled = status == Status.Exploring;
	}

	void Update () {
		if(status == Status.Exploring)
		{
			var timeStamp = GameTime.Instance.ServerUnixForCountDown;
			// Switching to ExploreEnd disables the component, so exploreTimeUpCallBack fires once
			// per run of the countdown.
			if(timeStamp >= _questData.end_time)
			{
				SetStatus(Status.ExploreEnd);
				if(exploreTimeUpCallBack != null)
				{
					exploreTimeUpCallBack(_questData);
				}
			}
			else
			{
				// With start 1000, end 1600 and now 1150, rate is 450/600 = 0.75, so the gauge
				// fills to 0.25.
				float rate = (float)(_questData.end_time - timeStamp) / (float)(_questData.end_time - _questData.start_time);
				progressGuage.fillAmount = 1 - rate;

				timeLabel.text = Utility.TimeString(_questData.end_time,timeStamp,false);
			}
		}
	}

	public void OnClickCell()
	{
		// Taps are ignored while bigSuccessBattleStatus is nonzero, and when the arrangement page
		// is already open for this same cell.
		if(_questData.bigSuccessBattleStatus != 0) return;

		if (ExploreTeamArrangementPage.instance != null && ExploreTeamArrangementPage.instance.exploreQuestCell == this)
			return;
		
		OnClick2();
	}

	public void OnClick2()
	{
		// ExploreEnd fetches the result first; the getResultCallBack set in Awake then re-enters
		// here with the updated status.
		if(status == Status.ExploreEnd)
		{
			GetResult();
		}
		else if(status == Status.Finsih)
		{
			if(_questData.bigSuccess)
			{
				ShowExploreBattlePopup();
			}
			else
			{
				ShowExploreRewardPopup();
			}
		}
		else if(status == Status.NoExplore && MainGameController.RunningGame.playerInfo.exploreLeft == 0)
		{
			if(MainGameController.RunningGame.playerInfo.progressionLevel >= ServerSettingManager.Instance.dict_ProgressionSetting.Count)
			{
				Utility.ShowConfirmDialog(Localization.Get("notice"),Localization.Get("outOfExploreChances_VIPMax"));
			}
			else
			{
				Utility.ShowConfirmVIPDialog(Localization.Get("notice"), Localization.Get("outOfExploreChances"),()=>{
					NavBar.Instance.navTopBar.OnVIPButtonClick();
				});
			}
		}
		else
		{
			// Reached for NoExplore with chances left and for Exploring.
			ExploreTeamArrangementPage.PushPage(_questData);
		}
	}

	public void ShowExploreBattlePopup()
	{
		// The Explore_Boss_ key marks that the battle popup has been opened for this quest;
		// ExploreRewardPopup.SetData deletes it.
		if(!PlayerPrefs.HasKey("Explore_Boss_" + _questData.quest_id))
		{
			PlayerPrefs.SetInt("Explore_Boss_" + _questData.quest_id,0);
			PlayerPrefs.Save();
			SetStatus(Status.Finsih);
		}

		var popupPage = CommonMethod.ShowPopUpPage(exploreBattlePopupPrefab);
		// The popup is moved under the main controller container, drawn at z -100 at unit scale.
		popupPage.transform.parent = MainSceneController.Instance._controllerContainer.transform;
		popupPage.transform.localPosition = new Vector3(0,0,-100);
		popupPage.transform.localScale = Vector3.one;

		var exploreBattlePopup = popupPage.GetComponent<ExploreBattlePopup>();

		exploreBattlePopup.SetData(_questData,_pageObject);
	}

	public void ShowExploreRewardPopup()
	{
		var exploreMainPage = _pageObject.GetComponent<ExploreMainPage>();
		var exploreTeamArrangementPage = _pageObject.GetComponent<ExploreTeamArrangementPage>();

		if(isTutorial)
		{
			// In the tutorial the panel is lowered by 10501 sorting orders, once, and the flag is
			// cleared.
			rewardScrollView.GetComponent<UIPanel>().sortingOrder -= 10501;
			isTutorial = false;
		}

		// The close action depends on which page holds this cell. The main page reloads its quest
		// data and the arrangement page goes back; with neither component, nothing is claimed.
		if(exploreMainPage != null)
		{
			ExploreMainPage.ClamReward(_questData,ExploreMainPage.instance.SetupQuestData);
		}
		else if(exploreTeamArrangementPage != null)
		{
			ExploreMainPage.ClamReward(_questData,PagesManager.TapBackButton);
		}
	}

	public void Boost()
	{
		// The remaining time is counted in blocks of exploreBoostTimeFactor*60, rounded up. With
		// 1500 remaining and a factor of 10, 1500/600 = 2.5 becomes 3, so the price is 3 ×
		// exploreBoostCost.
		var cost = Mathf.CeilToInt((int)(_questData.end_time - GameTime.Instance.ServerUnixForCountDown) / (ServerSettingManager.Instance.exploreBoostTimeFactor * 60f))* ServerSettingManager.Instance.exploreBoostCost;
			Utility.ShowConfirmPurchaseDialog(Localization.Get("finishNow"), Localization.Get("finishExploreNowMsg"), RewardType.Gem, cost, string.Empty, () =>
				{
					Hashtable param = new Hashtable();
					param.Add("quest_id",_questData.quest_id);
					param.Add("gem_cost",cost);
					// The cost is fixed when the dialog opens, but remain_time is measured again
					// on confirmation.
					param.Add("remain_time",_questData.end_time - GameTime.Instance.ServerUnixForCountDown);
					APIRequest request = new APIRequest(APIPath.ExploreQuestBoost,NetworkHandler.HTTP_METHOD_POST,param);

					Utility.showLoadingIndicator(false,0.5f);
					APIRequester.Instance.SendAPIRequestWithResponse(request,
						(JSONNode responseJSONNode) => 
						{
							if(responseJSONNode["quest_data"] != null)
							{
								var questData = new ExploreQuestData(responseJSONNode["quest_data"]);
								// Only an entry already in the player's quest dictionary is
								// replaced; an unknown id is not added.
								if(MainGameController.RunningGame.dict_PlayerExploreQuest.ContainsKey(questData.quest_id))
								{
									MainGameController.RunningGame.dict_PlayerExploreQuest[questData.quest_id] = questData;
								}
								NM.ScheduleExplore();
								Setup(questData,_pageObject);

								if(boostCallBack != null)
								{
									boostCallBack(questData);
								}

							}
							Utility.hideHalfLoadingIndicator();
						},
						(WWW www, APIError apiError) => 
						{
							Utility.hideHalfLoadingIndicator();
						},
						(JSONNode modifiedDataNode) => 
						{
							Utility.hideHalfLoadingIndicator();
							var questData = new ExploreQuestData(modifiedDataNode["quest_data"]);
							if(MainGameController.RunningGame.dict_PlayerExploreQuest.ContainsKey(questData.quest_id))
							{
								MainGameController.RunningGame.dict_PlayerExploreQuest[questData.quest_id] = questData;
							}
							Setup(questData,_pageObject);
						});
		});
	}

	/// <summary>
	/// Follows the same request flow as Boost's confirm step, without a cost. A response without
	/// quest_data only hides the loading indicator.
	/// </summary>
	public void GetResult()
	{
			Hashtable param = new Hashtable();
			param.Add("quest_id",_questData.quest_id);
			APIRequest request = new APIRequest(APIPath.GetExploreQuestResult,NetworkHandler.HTTP_METHOD_POST,param);

			Utility.showLoadingIndicator(false,0.5f);
			APIRequester.Instance.SendAPIRequestWithResponse(request,
				(JSONNode responseJSONNode) => 
				{
				if(responseJSONNode["quest_data"] != null)
				{
						var questData = new ExploreQuestData(responseJSONNode["quest_data"]);
						if(MainGameController.RunningGame.dict_PlayerExploreQuest.ContainsKey(questData.quest_id))
						{
							MainGameController.RunningGame.dict_PlayerExploreQuest[questData.quest_id] = questData;
						}
						NM.ScheduleExplore();
						Setup(questData,_pageObject);
						if(getResultCallBack != null)
						{
							getResultCallBack(questData);
						}
					}
					Utility.hideHalfLoadingIndicator();
				},
				(WWW www, APIError apiError) => 
				{
					Utility.hideHalfLoadingIndicator();
				},
				null);
	}

	/// <summary>
	/// Swaps the description for the reward list. The progress bar's parent stays hidden while
	/// rewards show or when the status is Finsih.
	/// </summary>
	public void SwitichDisplay(bool showReward)
	{
		advantageLabel.gameObject.SetActive(!showReward);

		progressBar.transform.parent.gameObject.SetActive(status != Status.Finsih && !showReward);

		rewardScrollView.gameObject.SetActive(showReward);

		rewardViewBoard.gameObject.SetActive(showReward);
	}
}
