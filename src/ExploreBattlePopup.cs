using System.Collections;
using UnityEngine;
using GameEngine_Battle;

/// <summary>
/// A quest that ended in a big success meets its boss: the player fights it with the quest's team
/// (a win gives the big success rewards) or skips straight to the normal rewards.
/// </summary>
public class ExploreBattlePopup : PopupPageContainer
{
	public UILabel questNameLabel;
	public UIButton battleButton;

	private ExploreQuestData _questData;
	private GameObject _pageObject;
	private BattleObject _battleObj;

	public void SetData(ExploreQuestData questData, GameObject pageObject)
	{
		_questData = questData;
		_pageObject = pageObject;
		questNameLabel.text = questData.questSetting.title;

		// The boss battle is fetched as the expedition fetches its own; the button waits for it.
		battleButton.isEnabled = false;
		Hashtable args = new Hashtable();
		args.Add("battle_id", questData.questSetting.battle_id);
		APIRequest request = new APIRequest(APIPath.GetBattleObj, NetworkHandler.HTTP_METHOD_GET, args);
		APIRequester.Instance.SendAPIRequestWithResponse(request, (SimpleJSON.JSONNode response) =>
		{
			if (response["battle"] != null)
			{
				_battleObj = new BattleObject(response["battle"]);
				battleButton.isEnabled = true;
			}
		}, (WWW www, APIError apiError) => { }, null, 10.0f, false);
	}

	public void OnBattleClicked()
	{
		if (_battleObj == null)
			return;
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
		MainGameController.RunningGame.exploreTeam = new PlayerBattleTeam(_questData.petsNode, _questData.godsNode, playerInfo.PetList, playerInfo.GodPetList);
		_battleObj.IsExplore = true;
		BattleManager.PrepareBattle(_battleObj);
		OnClose();
		MainGameController.StartBattle();
	}

	/// <summary>Skips the boss and claims the normal rewards, as the quest cell would.</summary>
	public void OnSkipClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		OnClose();
		if (_pageObject != null && _pageObject.GetComponent<ExploreMainPage>() != null)
			ExploreMainPage.ClamReward(_questData, ExploreMainPage.instance.SetupQuestData);
		else
			ExploreMainPage.ClamReward(_questData, PagesManager.TapBackButton);
	}
}
