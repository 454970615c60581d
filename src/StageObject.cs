using SimpleJSON;
using System.Collections.Generic;

public class StageObject
{
	/// <summary>
	/// 章節ID
	/// </summary>
	public string ChapterId;
    /// <summary>
    /// 關卡ID
    /// </summary>
    public string StageId;
    /// <summary>
    /// 關卡名稱
    /// </summary>
    public string Name;
    /// <summary>
    /// 關卡描述
    /// </summary>
    public string Description = string.Empty;
    /// <summary>
    /// 地圖中的關卡位置
    /// </summary>
    public int PositionInMap;
    /// <summary>
    /// 是否可以開啟
    /// </summary>
    public bool Enabled;
    /// <summary>
    /// 是否已通關
    /// </summary>
    public bool Completed;
    /// <summary>
    /// 作戰ID
    /// </summary>
    public List<string> battleId = new List<string>();
    /// <summary>
    /// 必須通過的關卡ID，若未設定則為無限制
    /// </summary>
    public string PreStageId;
    /// <summary>
    /// 戰鬥後的故事劇情ID
    /// </summary>
    public string PostBattleId;
    /// <summary>
    /// 選單關卡橫幅圖片路徑
    /// </summary>
    public string BannerFilePath;
    /// <summary>
    /// 限定开放时间段
    /// </summary>
	public PlayerData.Timeslot timeslot;
    /// <summary>
    /// 是否需要钥匙
    /// </summary>
	public bool NeedUnlock;
    /// <summary>
    /// 每日挑戰次數
    /// </summary>
	public int DailyEntering;
    /// <summary>
    /// 關卡額外挑戰日上限
    /// </summary>
	public int ResetCountLimit;
    /// <summary>
    /// 解開幾把鑰匙開放開卡
    /// </summary>
	public int UnlockAmount;
    /// <summary>
    /// 鑰匙類型
    /// </summary>
	public ClockTowerKeyType KeyType;
    /// <summary>
    /// 鑰匙類型ID
    /// </summary>
	public string KeyID;
    /// <summary>
    /// 需求鑰匙數量
    /// </summary>
	public int KeyAmount;
    /// <summary>
    /// 通關次數達成上限
    /// </summary>
	public int CompleteLimit;
    /// <summary>
    /// 已拿到的皇冠數
    /// </summary>
    public int totalCrowns;
    /// <summary>
    /// 是否是需要轉往道具商店的鑰匙
    /// </summary>
    public bool isRedirectTarget;
    /// <summary>
    /// 通關可解鎖伴侶ID
    /// </summary>
    public string UnlockCompanionID;
    /// <summary>
    /// 需要消耗的挑戰券數量
    /// </summary>
    public int ticketCostQty;

    public StageObject(JSONNode dataNode)
    {
        ChapterId = dataNode["chapter_id"].Value;
        StageId = dataNode["stage_id"].Value;
        // The server sends a localization key, not display text; Name holds the localized string.
        Name = Localization.Get(dataNode["name"].Value);

        PreStageId = dataNode["meta"]["pre_stage_id"].Value;
        PostBattleId = dataNode["meta"]["post_battle_id"].Value;
        BannerFilePath = dataNode["meta"]["banner_file_path"].Value;

        // The server may send the literal text "null"; in that case Description stays empty
        // instead of showing that word.
        if (dataNode["description"] != null && dataNode["description"].Value != "null")
        {
            Description = dataNode["description"].Value;
        }

        // Any non-zero need_unlock value counts as true.
        NeedUnlock = dataNode["meta"]["need_unlock"].AsInt != 0;
        KeyID = dataNode["meta"]["key_type"].Value;
        // KeyType is derived from the same key_type string kept in KeyID, so the two always agree
        // after construction.
        KeyType = Converter.ClockTowerKeyIDToKeyType(KeyID);
        DailyEntering = dataNode["meta"]["daily_entering"].AsInt;

        // A missing reset_count_limit is treated as 0.
        if (dataNode["meta"]["reset_count_limit"] != null)
        {
            ResetCountLimit = dataNode["meta"]["reset_count_limit"].AsInt;
        }
        else
        {
            ResetCountLimit = 0;
        }

        UnlockAmount = dataNode["meta"]["unlock_amount"].AsInt;
        CompleteLimit = dataNode["meta"]["stage_completion_limit"].AsInt;
        KeyAmount = dataNode["meta"]["key_amount"].AsInt;

        // timeslot stays null when timeslot_detail is absent, so readers must handle null.
        if (dataNode["timeslot_detail"] != null)
        {
            timeslot = new PlayerData.Timeslot(dataNode["timeslot_detail"]);
        }
        PositionInMap = dataNode["position"].AsInt;
        Enabled = dataNode["enable"].AsBool;
        Completed = dataNode["completed"].AsBool;

        // Without battle_ids the list stays empty, never null, because it is initialized at
        // declaration.
        if(dataNode["battle_ids"] != null)
        {
            var battleIds = dataNode["battle_ids"].AsArray;
            for(int i = 0; i < battleIds.Count; i++)
            {
                battleId.Add(battleIds[i].Value);
            }
        }

        // totalCrowns keeps its default 0 when the field is absent.
        if (dataNode["total_crowns"] != null)
        {
            totalCrowns = dataNode["total_crowns"].AsInt;
        }

        //check if the stage has event shop
        isRedirectTarget = dataNode["meta"]["has_event_shop"].AsInt == 1;

        //UnlockCompanionID
        if(dataNode["meta"]["icon_pet_id"] != null)
        {
            UnlockCompanionID = (string)dataNode["meta"]["icon_pet_id"];
        }

        // cost maps to the ticket count; a missing field gives 0.
        ticketCostQty = dataNode["cost"].AsInt;
    }
}
