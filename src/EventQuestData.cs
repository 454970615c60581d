/*
 * Holds parsed JSON data types. DailyQuestActivitySetting describes one daily activity reward
 * stage: its id, the score needed and its rewards. The progress view and the reward popup look
 * these settings up by id. EventQuestData reads a count and a status.
 */
using System.Collections.Generic;

public class DailyQuestActivitySetting
{
    public DailyQuestActivitySetting()
    {

    }
    public DailyQuestActivitySetting(SimpleJSON.JSONNode node)
    {
        if (node != null)
        {
            /*
            
            {
                "data": [
                    {
                        "id": 100,
                        "target_score": 30
                        "rewardList": [
                            {
                              "reward_line": 1,
                              "type": "item",
                              "type_id": 4000002,
                              "quantity": 1
                            },
                            {
                              "reward_line": 2,
                              "type": "item",
                              "type_id": 6001011,
                              "quantity": 2
                            }
                        ]
                    }
                ]
            }

            */
            if (node["id"] != null)
            {
                this.id = node["id"].AsInt;
            }

            if (node["target_score"] != null)
            {
                this.targetScore = node["target_score"].AsInt;
            }

            //獎勵
            if (node["rewardList"] != null)
            {
                // If rewardList is absent, rewards stays null; otherwise each array entry becomes
                // one RewardData.
                rewards = new List<RewardData>();
                foreach (SimpleJSON.JSONNode rwData in node["rewardList"].AsArray)
                {
                    rewards.Add(new RewardData(rwData));
                }
            }
        }
    }
    public int id;
    public int targetScore;
    public List<RewardData> rewards;

}

public class EventQuestData
{
    /// <summary>
    /// Unlike the other parsers here, this one checks neither the node nor its keys before reading.
    /// </summary>
    public EventQuestData(SimpleJSON.JSONNode node)
    {
        count = node["count"].AsInt;
        status = node["status"].AsInt;
    }
    public int count;
    public int status;
}
