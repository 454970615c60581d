/*
 * Reward popup for a finished explore quest. SetData clears the Explore_Boss_ marker left by
 * ExploreQuestCell and picks the result sprite. It merges the quest's rewards into one icon per
 * type and asset, fills the grid, and routes the popup's close through the given callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class ExploreRewardPopup : PopupPageContainer{

    public UILabel questNameLabel;

    public UISprite successSprite;
    public UISprite successBigSprite;
    public UISprite FailSprite;

    public UIScrollView rewardScrollView;
    public UIGrid rewardGrid;

    private ExploreQuestData _questData;
    private Action _onCloseCallBack;

    public void SetData(ExploreQuestData questData, Action onCloseCallBack)
    {
    	_onCloseCallBack = onCloseCallBack;
    	if(PlayerPrefs.HasKey("Explore_Boss_" + questData.quest_id))
		{
			PlayerPrefs.DeleteKey("Explore_Boss_" + questData.quest_id);
			PlayerPrefs.Save();
		}
        _questData = questData;
        questNameLabel.text = _questData.questSetting.title;

        // A success without a won boss battle shows the plain sprite, and bigSuccess with
        // bigSuccessBattleStatus 1 shows the big one. So success true, bigSuccess true and status
        // 1 show only successBigSprite.
        successSprite.gameObject.SetActive(_questData.success && (!_questData.bigSuccess || (_questData.bigSuccess && _questData.bigSuccessBattleStatus != 1)));
        successBigSprite.gameObject.SetActive(_questData.bigSuccess && _questData.bigSuccessBattleStatus == 1);
        FailSprite.gameObject.SetActive(!_questData.success);

        // Combine result to a single reward type
        Dictionary<string,RewardData> compactList = new Dictionary<string, RewardData>();
        foreach(var reward in _questData.rewardList)
        {
			// Rewards are merged by type and asset id (currencies share asset id "0"), and the first
			// RewardData object is mutated in place, so the quest's own rewardList entry changes too.
			string key = reward.RewardType + "_" + reward.AssetId;
			if(compactList.ContainsKey(key))
			{
				compactList[key].Value += reward.Value;
			}
			else
			{
				compactList.Add(key,reward);
			}
        }

        var rewardList = compactList.Values.ToList();

        for(int i = 0;i < rewardList.Count;i ++)
        {
			// Negative totals are skipped too.
			if(rewardList[i].Value > 0)  // 0的话不予创建
			{           
				var rewardIcon = (Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject).GetComponent<RewardIconController>();
				rewardIcon.SetupRewardData(rewardList[i]);
				rewardIcon.transform.parent = rewardGrid.transform;
            	rewardIcon.transform.localScale = Vector3.one;
            	// Names use the merged-list index, so skipped entries leave gaps in the numbering.
            	rewardIcon.name = "RewardIcon_" + i;
            }
        }

        // Reposition lays out the new icons before the scroll bar is reset to 0.
        rewardGrid.Reposition();
        rewardScrollView.verticalScrollBar.value = 0f;

		// Runs the stored callback when the popup closes; with a null callback nothing extra
		// happens.
		onCloseDelegate =()=>{
			if(_onCloseCallBack != null)
			{
				_onCloseCallBack();
			}
		};
    }
}
