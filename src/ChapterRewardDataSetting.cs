/*
 * Builds a chapter reward setting from a JSON node keyed by its setting id. The id string is
 * parsed to an int, and each reward_list entry becomes a RewardData.
 */
using SimpleJSON;
using System.Collections.Generic;

public class ChapterRewardDataSetting
{
    public int settingId;
    public string chapterId;
    public int crownReward;
    public List<RewardData> rewards;

    public ChapterRewardDataSetting(string settingId, JSONNode dataNode)
    {
        this.settingId = int.Parse(settingId);
        chapterId = dataNode["chapter_id"].Value;
        crownReward = dataNode["crown_reward"].AsInt;

        rewards = new List<RewardData>();
        // A missing reward_list leaves rewards empty, never null.
        if (dataNode["reward_list"] != null)
        {
            foreach (JSONNode rewardNode in dataNode["reward_list"].AsArray)
            {
                rewards.Add(new RewardData(rewardNode));
            }
        }
    }
}
