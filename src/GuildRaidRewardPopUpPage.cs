/*
 * Fills the personal guild boss reward popup with icons. Each reward setting from the server,
 * taken in the dictionary's enumeration order, supplies the icons for one grid.
 */
using UnityEngine;
using System.Linq;

public class GuildRaidRewardPopUpPage : PopupPageContainer
{
    public UISprite[] missionCrowns;
    public UILabel[] missionLabels;
    public UIGrid[] rewardGrids;

    [Header(" - Prefabs - ")]
    public GameObject rewardIconPrefab;

    public void SetRewardData()
    {
        if (ServerSettingManager.Instance.dict_AllPersonalGuildBossRewardSetting != null)
        {
            int value = 0;
            // The n-th setting fills rewardGrids[n], so the grid array needs at least as many
            // entries as there are settings. When the settings dictionary is null, nothing is
            // built.
            foreach (var rewardSettings in ServerSettingManager.Instance.dict_AllPersonalGuildBossRewardSetting.Values.ToList())
            {
                var rewardGridByTarget = rewardGrids[value];
                for (int i = 0; i < rewardSettings.RewardList.Count; i++)
                {
                    var rewardIcon = GameObject.Instantiate(rewardIconPrefab).GetComponent<RewardIconController>();
                    rewardIcon.SetupRewardData(rewardSettings.RewardList[i]);
                    rewardIcon.transform.parent = rewardGridByTarget.transform;
                    rewardIcon.transform.localScale = Vector3.one;
                    // Each icon is drawn at render order 50, and each grid is laid out again after
                    // its icons are added.
                    Utility.AddRenderOrder(rewardIcon.gameObject, 50, true);
                }
                rewardGridByTarget.Reposition();
                value++;

            }
        }
    }
}
