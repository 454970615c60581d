/*
 * Parses one guild boss raid reward setting from JSON into an id and a list of RewardData, one for
 * each entry of its reward array.
 */
using System.Collections.Generic;
using SimpleJSON;

public class GuildBossRaidRewardSetting
{
    public int id;
    List<RewardData> m_RewardList;

    public GuildBossRaidRewardSetting()
    {

    }

    /// <summary>
    /// A null node leaves id at 0 and RewardList null, as the empty constructor does. A node
    /// without reward gives an empty list.
    /// </summary>
    public GuildBossRaidRewardSetting(JSONNode node)
    {
        if (node != null)
        {
            if (node["id"] != null)
            {
                id = node["id"].AsInt;
            }

            m_RewardList = new List<RewardData>();
            if (node["reward"] != null)
            {
                foreach (JSONNode l in node["reward"].AsArray)
                {
                    m_RewardList.Add(new RewardData(l));
                }
            }
        }
    }

    public List<RewardData> RewardList { get { return m_RewardList; } }
}
