/// <summary>
/// Holds the player's daily activity score and a bitmask of claimed reward stages, read from the
/// JSON keys current_score and claimed_stage. A null node or a missing key leaves that value at
/// zero.
/// </summary>
public class DailyQuestActivityData
{
    public int currentScore;
    public int claimedStage;

    public DailyQuestActivityData()
    {
    }

    /*
    "daily_quest_activity_data":{ // 每日任務活動
        "current_score":1 // 目前捐贈分數
        "claimed_stage" : 2 // 已經領取階段以int 格式儲存 用2進位表示 1:第一 未有數字代表未領取
      }
    */
    public DailyQuestActivityData(SimpleJSON.JSONNode node)
    {
        if (node != null)
        {
            if (node["current_score"] != null)
            {
                currentScore = node["current_score"].AsInt;
            }
            if (node["claimed_stage"] != null)
            {
                claimedStage = node["claimed_stage"].AsInt;
            }
        }
    }
}
