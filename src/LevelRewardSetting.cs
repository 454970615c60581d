/*
 * Turns a JSON array of reward entries into a list with one RewardData per element. If the object
 * is built with the parameterless constructor or with a null node, RewardList stays null, not
 * empty.
 */
using System.Collections.Generic;
using SimpleJSON;

public class LevelRewardSetting
{
    private List<RewardData> m_RewardList;

    public LevelRewardSetting()
    {
    }

    public LevelRewardSetting(JSONNode node)
    {
        if (node != null)
        {
            m_RewardList = new List<RewardData>();

            foreach (JSONNode childNode in node.AsArray)
                m_RewardList.Add(new RewardData(childNode));
        }
    }

    public List<RewardData> RewardList
    {
        get { return m_RewardList; }
    }
}
