/*
 * Holds the client-side state for a ranked PvP mode and wraps its server calls, exposed through
 * one lazily created shared instance. Setup reads static rules and cron-style schedule strings.
 * GetSeasonInfo refreshes the season, phase and finals bracket from the server and clears cached
 * lists when the phase changes. Opponents, battle records and finals replays are cached in fields,
 * so later calls return the cache instead of requesting again. Most API methods show a loading
 * indicator, update ownPlayer or a cache from the response, hide the indicator, and only then
 * invoke the caller's callback. Replay and live-battle methods build BattleObject metadata, unload
 * assets and sound, then switch to the PvP scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Spine.Unity;
using SimpleJSON;
using UnityEngine;
using Debug = UnityEngine.Debug;
using GameEngine_Battle;
using GameEngine_Pet;
public class DeathMatchManager
{
    /// <summary>
    /// Backing field for the instance property, created on first access and kept for the rest of
    /// the session.
    /// </summary>
    private static DeathMatchManager _instance;

    /// <summary>
    /// The local player's counters and teams; most API responses carry a "user_info" node that
    /// overwrites it through SetData.
    /// </summary>
    public DeathMatchOwnPlayer ownPlayer = new DeathMatchOwnPlayer();
    /// <summary>
    /// Defaults here only hold until Setup copies the server values over them.
    /// </summary>
    public int unlockRank = 9999;
    public int challengeMax = 1;
    public int refillChallengeMax = 1;
    public int refillCost = 10;
    public int refreshMax = 2;
    public int refreshFree = 1;
    public int refreshCost = 50;
    /// <summary>
    /// Coarse phase derived from PhaseStatus in GetSeasonInfo; CanChallenge and GetBattleRecordList
    /// branch on it, and GetBattleRecordList relies on Trial and Classic ordering below Finals.
    /// </summary>
    public DeathMatchPhase Phase = DeathMatchPhase.End;
    /// <summary>
    /// Compared with Phase after each season-info response; a difference triggers Clear so caches
    /// from another phase are not reused.
    /// </summary>
    private DeathMatchPhase LastGetSeasonInfoPhase = DeathMatchPhase.End;
    /// <summary>
    /// Keyed by the "opponent_type" value of each settings node, so a repeated type keeps only the
    /// last node.
    /// </summary>
    public Dictionary<int, DeathMatchScore> scoreSetting = new Dictionary<int, DeathMatchScore>();


    /// <summary>
    /// User ids ordered by each entry's "status" ascending; refilled by both Setup and
    /// GetSeasonInfo.
    /// </summary>
    public string[] deathMatchTitleHolder = new string[] {};

    public int season;

    /// <summary>
    /// Unix seconds compared against GameTime's ServerUnixForCountDown; an endTime of 0 means no
    /// season data yet.
    /// </summary>
    public long startTime;

    public long endTime;

    /// <summary>
    /// Cache filled by GetOpponent and read by GetOpponentDetail; a non-empty list makes
    /// GetOpponent skip the request unless refreshing.
    /// </summary>
    private List<DeathMatchPlayer> opponentList = new List<DeathMatchPlayer>();

    /// <summary>
    /// Battle records keyed by record id; before finals they come from the record-list API, during
    /// finals they are rebuilt from final32ReplayList.
    /// </summary>
    private Dictionary<int, DeathMatchRecord> recordDict = new Dictionary<int, DeathMatchRecord>();

    // 決賽期間記錄對手資訊, 輪到自己就能從這邊拿對手資訊
    public Dictionary<int,DeathMatchFinalPlayerInfo> final32PlayerInfos = new Dictionary<int, DeathMatchFinalPlayerInfo>();
    // 決賽時段
    public GameEngine_Battle.DeathMatchType PhaseStatus;
    public DateTime trialStartTime        ; //初賽開放時間
    public DateTime classicPrepareTime    ; //排位預備時間
    public DateTime classicStartTime      ; //排位挑戰開始時間
    public DateTime classicEndTime        ; //排位結束時間
    public DateTime final32GeberateTime   ; //32強生成時間
    public DateTime final32PrepareTime    ; //32強預備時間
    public DateTime final32EndTime        ; //4強結束時間
    public DateTime finalResultTime       ; //決賽結束時間
    /// <summary>
    /// Length of one finals step in seconds, derived in Setup from a minute value times 60.
    /// </summary>
    public int final32UpdateSecond;



    // 冠亞決賽回放
    public List<DeathMatchTotalWinReward> totalWinRewardList = new List<DeathMatchTotalWinReward>();
    /// <summary>
    /// Finals replays keyed by replay id; GetFinal32Replay only adds ids it has not seen, so an
    /// existing entry and its loaded battleDetail are kept.
    /// </summary>
    public Dictionary<int,DeathMatchFinal32Record> final32ReplayList = new Dictionary<int,DeathMatchFinal32Record>();
    public List<DataSeasonReward> seasonRewardList = new List<DataSeasonReward>();

    /// <summary>
    /// Lazily creates the single manager on first read; all callers share its fields.
    /// </summary>
    public static DeathMatchManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DeathMatchManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The three count properties return 0 when ownPlayer is null instead of throwing.
    /// </summary>
    public int challengeCount
    {
        get { return ownPlayer == null ? 0 : ownPlayer.challengeCount; }
    }

    public int refillChallengeCount
    {
        get { return ownPlayer == null ? 0 : ownPlayer.purchaseMatchCount; }
    }

    public int refreshCount
    {
        get { return ownPlayer == null ? 0 : ownPlayer.resetCount; }
    }

    /// <summary>
    /// Always returns true; unlockRank is not consulted here.
    /// </summary>
    public bool IsUnLock
    {
        get { return true; }
    }

    /// <summary>
    /// Strict bounds: false at exactly startTime or endTime, and false when endTime is still 0.
    /// </summary>
    public bool IsOpen
    {
        get
        {
            if (endTime == 0)
            {
                return false;
            }

            long servertime = GameTime.Instance.ServerUnixForCountDown;
            return servertime > startTime && servertime < endTime;
        }
    }


    /// <summary>
    /// Seconds left until endTime by server time; it goes negative once the season has ended, and
    /// is 0 when no end time is loaded.
    /// </summary>
    public long GetRemainTime
    {
        get
        {
            if (endTime == 0)
            {
                return 0;
            }

            long servertime = GameTime.Instance.ServerUnixForCountDown;
            return endTime - servertime;
        }
    }

    /// <summary>
    /// Trial challenges are capped by challengeMax; Classic allows a challenge at any count; every
    /// other phase, including Finals, returns false.
    /// </summary>
    public bool CanChallenge
    {
        get
        {
            switch (Phase)
            {
                case DeathMatchPhase.Trial:
                    return challengeCount < challengeMax;
                case DeathMatchPhase.Classic:
                    return true;
                default: return false;
            }
        }
    }

    /// <summary>
    /// Needs at least one used challenge, purchases below refillChallengeMax, and a count not above
    /// challengeMax. Example: challengeMax 1, challengeCount 1, purchases 0, refillChallengeMax 1
    /// gives true; after one purchase it is false.
    /// </summary>
    public bool CanRefillChallenge
    {
        get { return challengeCount != 0 && refillChallengeCount < refillChallengeMax && !(challengeCount > challengeMax); }
    }

    /// <summary>
    /// With refreshFree 1, the first refresh (refreshCount 0) is free and later ones cost
    /// refreshCost; GetOpponent uses this to send a cost of 0.
    /// </summary>
    public bool CanFreeRefreshOpponent
    {
        get { return refreshFree > refreshCount; }
    }

    /// <summary>
    /// Caps total refreshes, free or paid; GetOpponent plays a blocked sound and returns when this
    /// is false.
    /// </summary>
    public bool CanRefreshOpponent
    {
        get { return refreshCount < refreshMax; }
    }

    /// <summary>
    /// Copies static rules from a config node, converts each schedule string with ConvertDateTime,
    /// and rebuilds the reward lists. Because ConvertDateTime anchors to the current server date,
    /// the DateTimes reflect the week in which Setup ran.
    /// </summary>
    public void Setup(JSONNode json)
    {

        challengeMax = json["death_match_max_limit"].AsInt;
        unlockRank = json["pvp_death_match_level_requirement"].AsInt;
        refreshCost = json["qualifier_refresh_cost"].AsInt;
        refreshFree = json["death_match_free_refresh_opponent_limit"].AsInt;
        refreshMax = json["death_match_max_refresh_opponent_limit"].AsInt;
        refillCost = json["challenge_purchase_cost"].AsInt;
        refillChallengeMax = json["death_match_purchase_challenge_limit"].AsInt;

        // 開放時間
        trialStartTime         = ConvertDateTime(json["death_match_qualifier_schedule"].Value)            ; //初賽開放時間
        classicPrepareTime     = ConvertDateTime(json["death_match_fixture_preparation_schedule"].Value)  ; //排位預備時間
        classicStartTime       = ConvertDateTime(json["death_match_fixture_start_schedule"].Value)        ; //排位挑戰開始時間
        classicEndTime         = ConvertDateTime(json["death_match_fixture_end_schedule"].Value)          ; //排位結束時間
        final32GeberateTime    = ConvertDateTime(json["death_match_final_32_generate_schedule"].Value)    ; //32強生成時間
        final32PrepareTime     = ConvertDateTime(json["death_match_final_32_preparation_schedule"].Value) ; //32強預備時間
        // Example: a value of 5 gives 300 seconds per step; final32EndTime is then
        // final32PrepareTime plus 6000 seconds, and finalResultTime 300 seconds after that.
        final32UpdateSecond    = json["death_match_final_32_proceed_speed_by_minute"].AsInt * 60;
        final32EndTime         = final32PrepareTime.AddSeconds(final32UpdateSecond * 20);         //32強結束時間
        finalResultTime        = final32EndTime.AddSeconds(final32UpdateSecond);         //決賽結束時間

        // 決賽回獎勵次數選項
        foreach (JSONNode node in json["opponent_type_reward_settings"].AsArray)
        {
            // A node whose type already exists replaces the earlier setting rather than adding a
            // second one.
            scoreSetting[node["opponent_type"].AsInt] = new DeathMatchScore(node);
        }

        // 連勝獎勵
        totalWinRewardList   = new List<DeathMatchTotalWinReward>();
        // The list is replaced by a new one, so a caller still holding the old list keeps the
        // previous rewards.
        foreach(KeyValuePair<string, JSONNode> kvp in json["death_match_total_win_bouns_settings"].JSONDict)
        {
            totalWinRewardList.Add(new DeathMatchTotalWinReward(kvp.Value));
        }

        // 總榜獎勵
        seasonRewardList.Clear();
        foreach (KeyValuePair<string, JSONNode> kvp in json["death_match_season_reward_settings"].JSONDict)
        {
            // Each dictionary key is parsed as the reward's int argument; int.Parse throws if a
            // key is not numeric.
            seasonRewardList.Add(new DataSeasonReward(kvp.Value, int.Parse(kvp.Key)));
        }


        // 賽季榮譽者之冠	
        if (json["death_match_title_user_list"] != null)
        {
            // The block runs only when the node is present; otherwise holders from an earlier call
            // stay.
            deathMatchTitleHolder = json["death_match_title_user_list"].AsArray.Childs.OrderBy(x => x["status"].AsInt).Select(x => x["user_id"].Value).ToArray();
        }
    }


    /// <summary>
    /// Empties the opponent and record caches and also swaps in new instances, so any list or
    /// dictionary a caller kept from before is left empty and is not refilled by later responses.
    /// </summary>
    public void Clear()
    {
        //记录的时序可能和opponentList互动,将opponentList单独拉出来重新赋值
        opponentList.Clear();
        opponentList = new List<DeathMatchPlayer>();
        recordDict.Clear();
        recordDict = new Dictionary<int, DeathMatchRecord>();
    }

    /// <summary>
    /// Turns a space-separated schedule string into a DateTime on or after today's server date.
    /// Fields 0, 1 and 4 are read as minute, hour and weekday, as in a cron expression; the string
    /// must have at least five fields or indexing throws.
    /// </summary>
    public DateTime ConvertDateTime(string timeStr)
    {
        DateTime resultDateTime;
        DateTime serverTime = GameTime.Instance.ServerTime;
        resultDateTime = serverTime.Date;

        // A field that does not parse as a number (such as "*") leaves minute or hour at 0; an
        // unparsable weekday becomes -1, which keeps today's date.
        string[] splitData = timeStr.Split(' ');
        double min = 0;
        double hour = 0;
        double weekDay = 0;

        double.TryParse(splitData[0], out min);
        double.TryParse(splitData[1], out hour);
        if (!double.TryParse(splitData[4], out weekDay))
        {
            weekDay = -1;
        }

        resultDateTime = resultDateTime.AddMinutes(min);
        resultDateTime = resultDateTime.AddHours(hour);
        // Example: today is Wednesday (3) and the weekday is 1: whatDay 3 > 1, so 7 - 3 + 1 = 5
        // days are added, giving Monday. Today Monday with weekday 5 adds 4 days. When today
        // already matches, today is kept even if that hour has passed.
        if (weekDay != -1)
        {
            int whatDay = (int)resultDateTime.DayOfWeek; // 0(星期天)到6(星期六)
            if (whatDay != weekDay)
            {
                if (whatDay < weekDay)
                {
                    resultDateTime = resultDateTime.AddDays(weekDay - whatDay);
                }
                else
                {
                    resultDateTime = resultDateTime.AddDays(7 - whatDay + weekDay);
                }
            }

        }

        return resultDateTime;
    }
    /// <summary>
    /// Reports the 1-based index of the first own team that contains the pet's serial id, or -1 via
    /// teamIndex with a false result.
    /// </summary>
    public bool IsPetInTeam(GameEngine_Pet.PetSerializedData_v2 pet, ref int teamIndex)
    {
        for (int i = 0; i < ownPlayer.teams.Count; i++)
        {
            teamIndex = -1;
            if (ownPlayer.teams[i] != null && ownPlayer.teams[i].HasPet(pet.SerialPetData.SerialId))
            {
                // Stored as i + 1 so the caller gets team 1, 2, ... while -1 signals no match.
                teamIndex = i + 1;
                break;
            }
        }
        return teamIndex != -1;
    }
    /// <summary>
    /// Same search as IsPetInTeam but by the god's pet_id; teamIndex is reset to -1 once before the
    /// loop.
    /// </summary>
    public bool IsGodInTeam(GameEngine_Pet.GodSerializedData god, ref int teamIndex)
    {
        teamIndex = -1;
        for (int i = 0; i < ownPlayer.teams.Count; i++)
        {
            if (ownPlayer.teams[i] != null && ownPlayer.teams[i].HasGod(god.pet_id))
            {
                teamIndex = i + 1;
                break;
            }
        }
        return teamIndex != -1;
    }

    /// <summary>
    /// 判斷是否有晉級決賽
    /// </summary>
    /// <returns>是/否</returns>
    public bool IsJoinFinals()
    {
        // Filters the bracket by the current user's id; the result is true only when FirstValue
        // yields a non-null entry for that filtered set.
        var resultInfoDict = final32PlayerInfos.Where(infoPair => infoPair.Value.userId == MainGameController.RunningGame.playerInfo.UserID).ToDictionary(key => key.Key, key => key.Value);
        var resultPlayerInfo = resultInfoDict.FirstValue();
        return resultPlayerInfo!=null ? true : false;
    }

    /// <summary>
    /// 目前決賽的進度
    /// </summary>
    /// <value>The current final status.</value>
    public int CurrentFinalStatus
    {
        // Maps the detailed finals state to the round size 32, 16, 8 or 4; every other state,
        // including the FINAL_* states of the last match and all pre-finals states, gives 0.
        get
        {
            int resultStatus = 0;
            switch (PhaseStatus)
            {
                case DeathMatchType.FINAL_32_PREP:
                case DeathMatchType.FINAL_32_LOCK:
                case DeathMatchType.FINAL_32_START:
                case DeathMatchType.FINAL_32_RESULT:
                    {
                        resultStatus = 32;
                    }
                    break;
                case DeathMatchType.FINAL_16_PREP:
                case DeathMatchType.FINAL_16_LOCK:
                case DeathMatchType.FINAL_16_START:
                case DeathMatchType.FINAL_16_RESULT:
                    {
                        resultStatus = 16;
                    }
                    break;
                case DeathMatchType.FINAL_8_PREP:
                case DeathMatchType.FINAL_8_LOCK:
                case DeathMatchType.FINAL_8_START:
                case DeathMatchType.FINAL_8_RESULT:
                    {
                        resultStatus = 8;
                    }
                    break;
                case DeathMatchType.FINAL_4_PREP:
                case DeathMatchType.FINAL_4_LOCK:
                case DeathMatchType.FINAL_4_START:
                case DeathMatchType.FINAL_4_RESULT:
                    {
                        resultStatus = 4;
                    }
                    break;
            }
            return resultStatus;
        }
    }


    /// <summary>
    /// 回傳兩個對戰玩家資訊, 第一個是自己, 第二個對手(勝利對手或下個對手)
    /// </summary>
    /// <returns></returns>
    public List<DeathMatchFinalPlayerInfo> TargetFinalsPlayerInfos()
    {
        // 先找到自己的編號是幾號
        List<DeathMatchFinalPlayerInfo> resultPlayerList = new List<DeathMatchFinalPlayerInfo>();
        // Picks the bracket entry of the current user; if none is found, the isTarget entry below
        // is used instead.
        DeathMatchFinalPlayerInfo resultPlayerInfo = final32PlayerInfos.Where(infoPair => infoPair.Value.userId == MainGameController.RunningGame.playerInfo.UserID).ToDictionary(key => key.Key, key => key.Value).FirstValue();

        // 如果有預先決定晉級名次時
        if (resultPlayerInfo != null && resultPlayerInfo.status > 4 && CurrentFinalStatus < 32 && resultPlayerInfo.status > CurrentFinalStatus)
        {
            // Drops the user's own entry when it sits in an earlier round than the one in
            // progress. Example: own status 16 while CurrentFinalStatus is 8, so the isTarget
            // entry is shown instead. For the last-match states CurrentFinalStatus is 0, so any
            // own status above 4 is dropped.
            resultPlayerInfo = null;
        }

        // 預先勝/負部分名次
        if (resultPlayerInfo == null)
        {
            resultPlayerInfo = final32PlayerInfos.Where(infoPair => infoPair.Value.isTarget).ToDictionary(key => key.Key, key => key.Value).FirstValue();
        }

        // 從現在所處決賽進度於找到對手
        if (resultPlayerInfo != null)
        {
            // PREP states are not in the switch, so both slots keep the entry's own status and the
            // pool holds only players with that same status.
            int[] resultStatus = new int[2] { resultPlayerInfo.status, resultPlayerInfo.status }; //先以相同排名初始化
            // Each round's pool holds players still at that round plus those already advanced from
            // it. Example: during FINAL_16_* the pool is statuses 16 and 8, so a decided pair
            // stays together.
            switch (PhaseStatus)
            {
                case DeathMatchType.FINAL_32_LOCK:
                case DeathMatchType.FINAL_32_START:
                case DeathMatchType.FINAL_32_RESULT:
                    {
                        resultStatus[0] = 32;
                        resultStatus[1] = 16;
                    }
                    break;
                case DeathMatchType.FINAL_16_LOCK:
                case DeathMatchType.FINAL_16_START:
                case DeathMatchType.FINAL_16_RESULT:
                    {
                        resultStatus[0] = 16;
                        resultStatus[1] = 8;
                    }
                    break;
                case DeathMatchType.FINAL_8_LOCK:
                case DeathMatchType.FINAL_8_START:
                case DeathMatchType.FINAL_8_RESULT:
                    {
                        resultStatus[0] = 8;
                        resultStatus[1] = 4;
                    }
                    break;
                case DeathMatchType.FINAL_4_LOCK:
                case DeathMatchType.FINAL_4_START:
                case DeathMatchType.FINAL_4_RESULT:
                    {
                        resultStatus[0] = 4;
                        resultStatus[1] = 2;
                    }
                    break;
                case DeathMatchType.FINAL_LOCK:
                case DeathMatchType.FINAL_START:
                case DeathMatchType.FINAL_RESULT:
                case DeathMatchType.SEASON_END:
                case DeathMatchType.REWARD:
                    {
                        // In the last-match states, statuses 4 and 3 form the third-place pool;
                        // any other status falls into the 2 and 1 pool.
                        if (resultPlayerInfo.status == 4 || resultPlayerInfo.status == 3)
                        {
                            resultStatus[0] = 4;
                            resultStatus[1] = 3;
                        }else
                        {
                            resultStatus[0] = 2;
                            resultStatus[1] = 1;
                        }
                    }break;
            }

            // Pairing depends on the filtered keys keeping the order in which entries were added
            // from the server list, so positions 2k and 2k+1 are opponents.
            var resultInfoNextDict = final32PlayerInfos.Where(infoPair => infoPair.Value.status == resultStatus[0] || infoPair.Value.status == resultStatus[1]).ToDictionary(key => key.Key, key => key.Value);
            List<int> listKey = resultInfoNextDict.Keys.ToList();
            int nowIdx = listKey.IndexOf(resultPlayerInfo.id);
            resultPlayerList.Add(resultPlayerInfo);
            // Example: pool keys [3, 4, 9, 10] and own id 9 gives index 2, even, so the partner is
            // key 10; own id 10 gives index 3, odd, partner 9.
            if (nowIdx % 2 == 0)
            {
                resultPlayerList.Add(resultInfoNextDict[listKey[nowIdx + 1]]);
            }else
            {
                resultPlayerList.Add(resultInfoNextDict[listKey[nowIdx - 1]]);
            }
        }
        // The pair is finally ordered by bracket id, so the selected player is not necessarily
        // first in the returned list.
        resultPlayerList.Sort((x, y) => x.id.CompareTo(y.id));
        return resultPlayerList;
    }


    /// <summary>
    /// Builds the heading for the match between two bracket entries, chosen by the current finals
    /// state.
    /// </summary>
    public string GetCureentFinalsTitle(DeathMatchFinalPlayerInfo info, DeathMatchFinalPlayerInfo info2)
    {
        switch (PhaseStatus)
        {
            case DeathMatchType.FINAL_4_PREP:
            case DeathMatchType.FINAL_4_LOCK:
            case DeathMatchType.FINAL_4_START:
            case DeathMatchType.FINAL_4_RESULT:
                {
                    return Localization.Get("Top4");
                }
            case DeathMatchType.FINAL_PREP:
            case DeathMatchType.FINAL_LOCK:
            case DeathMatchType.FINAL_START:
            case DeathMatchType.FINAL_RESULT:
            case DeathMatchType.SEASON_END:
            case DeathMatchType.REWARD:
                {
                    // Status 1 or 2 means the championship match; higher statuses in these states
                    // are the third-place match.
                    if (info.status <= 2)
                    {
                        return Localization.Get("FinalMatch");
                    }else
                    {
                        return Localization.Get("MatchForTheThird");
                    }
                }
            default:
            {
                // The larger of the two statuses names the round. Example: statuses 8 and 16 give
                // "16".
                string statusStr = info.status.ToString();
                if (info2.status > info.status)
                {
                    statusStr = info2.status.ToString();
                }
                // Group letter from the bracket id: 1–8 A, 9–16 B, 17–24 C, 25 and above D.
                // Example: id 20 gives C.
                string areaStr = "A";
                if (info.id > 24)
                {
                    areaStr = "D";
                }else if (info.id > 16)
                {
                    areaStr = "C";
                }else if (info.id > 8)
                {
                    areaStr = "B";
                }
                return Localization.Format("finalsTitle", statusStr, areaStr);
            }
        }
    }

    /// <summary>
    /// Same titles as GetCureentFinalsTitle but chosen from a single status and id instead of the
    /// current state.
    /// </summary>
    public string GetFinalsTitle(int status, int id)
    {
        if (status == 1 || status == 2) // 決賽
        {
            return Localization.Get("FinalMatch");
        }else if (status == 3)
        {
            return Localization.Get("MatchForTheThird");
        }else if (status == 4)
        {
            return Localization.Get("Top4");
        }else
        {
            //計算組別顯示
            string statusStr = status.ToString();
            string areaStr = "A";
            if (id > 24)
            {
                areaStr = "D";
            }else if (id > 16)
            {
                areaStr = "C";
            }else if (id > 8)
            {
                areaStr = "B";
            }
            return Localization.Format("finalsTitle", statusStr, areaStr);
        }
    }

    #region api

    /// <summary>
    /// Refreshes season info before opening the main page so the page reads current phase and
    /// player data; nothing opens when the controller container is null or the request fails.
    /// </summary>
    public void SwtichMainPage()
    {
        GetSeasonInfo((JSONNode node) =>
        {
            var uiParent = MainSceneController.Instance._controllerContainer;
            if (uiParent != null)
            {
                var parentTrans = uiParent.transform;
                GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Pages UI/DeathMatch/DeathMatchMainPage") as GameObject);
                DeathMatchMainPage myPage = obj.GetComponent<DeathMatchMainPage>();
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(myPage, parentTrans, true);
            }
        });
    }

    /// <summary>
    /// Opponent may be null, and is passed through to the team arrangement page as given.
    /// </summary>
    public void SwtichToSetTeam(DeathMatchPlayer opponent=null)
    {
        DeathMatchTeamArrangementPage.PushPage(opponent);
    }

    /// <summary>
    /// The popup is configured only when the loaded prefab has a DeathMatchRecordDetailPopup
    /// component.
    /// </summary>
    public void ShowPlayerTeamDetail(DeathMatchPlayer player, bool justDeatail = false)
    {
        GameObject obj = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/DeathMatch/DeathMatchRecordDetailPopup") as GameObject);
        DeathMatchRecordDetailPopup popUpPage = obj.GetComponent<DeathMatchRecordDetailPopup>();
        if (popUpPage != null)
        {
            popUpPage.SetupRecordDetail(player, justDeatail);
        }
    }

    /// <summary>
    /// 決賽結束後回來時顯示名次
    /// </summary>
    public void ShowDeathMatchResult()
    {
        // Shows the season podium once per season: skipped while PVP is blocked by the system
        // guide, with no bracket data, or before the state passes FINAL_RESULT in DeathMatchType's
        // numeric order.
        if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.PVP))
        {
            if (final32PlayerInfos.Count > 0)
            {
                if (PhaseStatus > DeathMatchType.FINAL_RESULT)
                {
                    // The stored season number records that this season's alert was shown; a new
                    // season value shows it again.
                    if (!PlayerPrefs.HasKey("DeathMatchSeasonEnd") || PlayerPrefs.GetInt("DeathMatchSeasonEnd") != season)
                    {
                        List<DeathMatchFinalPlayerInfo> finalPlayers = final32PlayerInfos.Values.ToList();
                        // Sorting by status ascending puts statuses 1, 2 and 3 first, so the names
                        // shown are champion, runner-up and third; at least three entries are
                        // needed.
                        finalPlayers.Sort((x, y) => x.status.CompareTo(y.status));
                        string name1 = finalPlayers[0].userName;
                        string name2 = finalPlayers[1].userName;
                        string name3 = finalPlayers[2].userName;
                        Utility.ShowAlertMessageBox(Localization.Get("DeathMatch"), Localization.Format("DeathMatchSeasonEnd", name1, name2, name3));
                        PlayerPrefs.SetInt("DeathMatchSeasonEnd", season);
                        PlayerPrefs.Save();
                    }

                }
            }
        }
    }



    /// <summary>
    /// Fetches season state, own player data, the finals bracket and title holders, then calls the
    /// callback with the raw response and finally NM.ScheduleDeathMatch.
    /// </summary>
    public void GetSeasonInfo(Action<JSONNode> callback = null)
    {
        Utility.showLoadingIndicator();
        string url = APIPath.GetDeathMatchSeasonInfo;
        string method = NetworkHandler.HTTP_METHOD_GET;

        APIRequest.APICall(url, method, null, responseJSONNode =>
        {
            JSONNode seasonInfoNode = responseJSONNode["death_match_info"];
            JSONNode ownDetailNode = responseJSONNode["user_info"];
            JSONNode finalUserListNode = responseJSONNode["final_user_list"];
            JSONNode deathMatchtitleUserListNode = responseJSONNode["death_match_title_user_list"];

            if (seasonInfoNode != null)
            {
                // The season fields and phases are set only when "death_match_info" is present;
                // otherwise the previous values stay.
                season = seasonInfoNode["season"].AsInt;
                startTime = seasonInfoNode["start_time"].AsLong;
                endTime = seasonInfoNode["end_time"].AsLong;
                // The raw status is cast directly to DeathMatchType; values outside the listed
                // cases map Phase to End.
                PhaseStatus = (DeathMatchType) seasonInfoNode["status"].AsInt;
                switch (PhaseStatus)
                {
                    case DeathMatchType.NONE:
                        {
                            Phase = DeathMatchPhase.None;
                            break;
                        }
                    case DeathMatchType.QUALIFIER:
                        {
                            Phase = DeathMatchPhase.Trial;
                            break;
                        }
                    case DeathMatchType.FIXURE_PREP:
                    case DeathMatchType.FIXURE_START:
                    case DeathMatchType.FIXURE_END:
                        {
                            Phase = DeathMatchPhase.Classic;
                            break;
                        }
                    case DeathMatchType.GEN_FINAL_32:
                    case DeathMatchType.FINAL_32_PREP:
                    case DeathMatchType.FINAL_32_LOCK:
                    case DeathMatchType.FINAL_32_START:
                    case DeathMatchType.FINAL_32_RESULT:
                    case DeathMatchType.FINAL_16_PREP:
                    case DeathMatchType.FINAL_16_LOCK:
                    case DeathMatchType.FINAL_16_START:
                    case DeathMatchType.FINAL_16_RESULT:
                    case DeathMatchType.FINAL_8_PREP:
                    case DeathMatchType.FINAL_8_LOCK:
                    case DeathMatchType.FINAL_8_START:
                    case DeathMatchType.FINAL_8_RESULT:
                    case DeathMatchType.FINAL_4_PREP:
                    case DeathMatchType.FINAL_4_LOCK:
                    case DeathMatchType.FINAL_4_START:
                    case DeathMatchType.FINAL_4_RESULT:
                    case DeathMatchType.FINAL_PREP:
                    case DeathMatchType.FINAL_LOCK:
                    case DeathMatchType.FINAL_START:
                    case DeathMatchType.FINAL_RESULT:
                    case DeathMatchType.SEASON_END:
                    case DeathMatchType.REWARD:
                        {
                            Phase = DeathMatchPhase.Finals;
                            break;
                        }
                    default:
                        {
                            Phase = DeathMatchPhase.End;
                        }
                        break;
                }
            }

            // Caches are cleared before the new bracket and player data are applied, so the
            // callback never sees opponents or records from a different phase.
            if (LastGetSeasonInfoPhase != Phase)
            {
                Clear();
            }
            if (ownDetailNode != null)
            {
                ownPlayer.SetData(ownDetailNode);
            }

            // The bracket is replaced only when the node is present, keyed by each entry's id; a
            // repeated id keeps the last entry.
            if (finalUserListNode != null)
            {
                final32PlayerInfos.Clear();
                final32PlayerInfos = new Dictionary<int, DeathMatchFinalPlayerInfo>();
                foreach (JSONNode finalPlayerNode in finalUserListNode.AsArray)
                {
                    DeathMatchFinalPlayerInfo newInfo = new DeathMatchFinalPlayerInfo(finalPlayerNode);
                    final32PlayerInfos[newInfo.id] = newInfo;
                }
            }

            // 賽季榮譽者之冠	
            if (deathMatchtitleUserListNode != null)
            {
                deathMatchTitleHolder = deathMatchtitleUserListNode.AsArray.Childs.OrderBy(x => x["status"].AsInt).Select(x => x["user_id"].Value).ToArray();
            }

            Utility.ForceHideHalfLoadingIndicator();

            // The callback runs after all fields are updated, so page code opened inside it reads
            // the new state.
            if (callback != null)
            {
                callback(responseJSONNode);
            }
            NM.ScheduleDeathMatch();
        }, Utility.hideHalfLoadingIndicator, 10f, true);
    }

    /// <summary>
    /// Returns cached opponents unless a refresh is requested; a refresh posts a cost and replaces
    /// the list with the server's.
    /// </summary>
    public void GetOpponent(bool isRefresh, Action<List<DeathMatchPlayer>> callback = null)
    {
        Hashtable data = null;

        if (isRefresh)
        {
            if (!CanRefreshOpponent)
            {
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                return;
            }

            data = new Hashtable();
            // Cost is 0 while free refreshes remain, otherwise refreshCost.
            data.Add("cost", CanFreeRefreshOpponent ? 0 : refreshCost);
        }
        else
        {
            // Any non-empty cache satisfies a plain request with no network call; an empty list is
            // always fetched.
            if (opponentList.Count > 0)
            {
                if (callback != null)
                {
                    callback(opponentList);
                }

                return;
            }
        }

        Utility.showLoadingIndicator();
        string url = isRefresh ? APIPath.RefreshDeathMatchOpponentList : APIPath.GetDeathMatchOpponentList;
        string method = isRefresh ? NetworkHandler.HTTP_METHOD_POST : NetworkHandler.HTTP_METHOD_GET;

        APIRequest.APICall(url, method, data, responseJSONNode =>
        {
            JSONNode opponentListNode = responseJSONNode["opponent_list"];
            JSONNode ownDetailNode = responseJSONNode["user_info"];

            // The cache is replaced even when the response lacks "opponent_list", leaving it empty
            // in that case.
            opponentList = new List<DeathMatchPlayer>();
            if (ownDetailNode != null)
            {
               ownPlayer.SetData(ownDetailNode);
            }

            if (opponentListNode != null)
            {
                foreach (JSONNode opponentNode in opponentListNode.AsArray)
                {
                    opponentList.Add(new DeathMatchPlayer(opponentNode));
                }
            }

            Utility.ForceHideHalfLoadingIndicator();

            if (callback != null)
            {
                callback(opponentList);
            }
        }, Utility.hideHalfLoadingIndicator);
    }

    /// <summary>
    /// Posts refillCost as the gem cost and takes the new counts from "user_info"; the local
    /// counters change only through that node.
    /// </summary>
    public void RefillChallengeCount(Action callback = null)
    {
        Utility.showLoadingIndicator();
        Hashtable data = new Hashtable();
        data.Add("gem_cost", refillCost);

        string url = APIPath.RefillChallengeCount;
        string method = NetworkHandler.HTTP_METHOD_POST;


        APIRequest.APICall(url, method, data, responseJSONNode =>
        {
            JSONNode ownDetailNode = responseJSONNode["user_info"];
            if (ownDetailNode != null)
            {
                ownPlayer.SetData(ownDetailNode);
            }

            Utility.ForceHideHalfLoadingIndicator();

            if (callback != null)
            {
                callback();
            }
        }, Utility.hideHalfLoadingIndicator);
    }

    public void GetOpponentDetail(string uid, Action<DeathMatchPlayer> callback = null)
    {
        // Answers from the cache when the opponent is already listed with at least one team; a
        // listed opponent with no teams still triggers a request.
        if (opponentList != null && opponentList.Count > 0)
        {
            for (int i = 0; i < opponentList.Count; i++)
            {
                DeathMatchPlayer player = opponentList[i];
                if (player.uid == uid && player.teams.Count > 0)
                {
                    if (callback != null)
                    {
                        callback(player);
                    }

                    return;
                }
            }
        }

        Utility.showLoadingIndicator();
        string url = APIPath.GetDeathMatchOpponentDetail.Replace("%USER_ID%", uid);
        string method = NetworkHandler.HTTP_METHOD_GET;

        APIRequest.APICall(url, method, null, responseJSONNode =>
        {
            JSONNode teamNode = responseJSONNode["opponent_detail"];
            // The fetched teams are stored only on a matching entry in opponentList; when the uid
            // is not listed, no callback runs.
            for (int i = 0; i < opponentList.Count; i++)
            {
                if (opponentList[i].uid == uid)
                {
                    DeathMatchPlayer player = opponentList[i];

                    player.teams = new List<PlayerBattleTeam>();
                    foreach (JSONNode node in teamNode.AsArray)
                    {
                        player.teams.Add(new PlayerBattleTeam(node));
                    }

                    Utility.ForceHideHalfLoadingIndicator();

                    if (callback != null)
                    {
                        callback(player);
                    }

                    return;
                }
            }
        }, Utility.hideHalfLoadingIndicator);
    }

    // 獎勵回收
    public void ClaimTrialWinReward(int id, Action callback = null)
    {
        Utility.showLoadingIndicator();

        Hashtable data = new Hashtable();
        // Sends the reward setting id; the updated claim state arrives through the "user_info"
        // node.
        data.Add("setting_id", id);
        string url = APIPath.ClaimDeathMatchTrialWinReward;
        string method = NetworkHandler.HTTP_METHOD_POST;
        APIRequest.APICall(url, method, data, responseJSONNode =>
        {
            JSONNode ownDetailNode = responseJSONNode["user_info"];
            if (ownDetailNode != null)
            {
                ownPlayer.SetData(ownDetailNode);
            }

            Utility.ForceHideHalfLoadingIndicator();

            if (callback != null)
            {
                callback();
            }
        }, Utility.hideHalfLoadingIndicator);
    }

    /// <summary>
    /// Serializes every own team as pet serial ids and god pet_ids, posts them, and reports the raw
    /// response or runs failCallBack on error.
    /// </summary>
    public void TeamEdit(Action<JSONNode> callback = null, Action failCallBack = null)
    {
        if (ownPlayer == null)
        {
            return;
        }

        Utility.showLoadingIndicator();

        JSONArray teamList = new JSONArray();
        Hashtable parameters = new Hashtable();


        // Output order matches ownPlayer.teams, so team i in the request is team i on the server.
        for (int i = 0; i < ownPlayer.teams.Count; i++)
        {
            PlayerBattleTeam team = ownPlayer.teams[i];
            JSONNode jsonHashtable = JSON.Parse("{}");

            JSONArray petTeam = new JSONArray();
            JSONArray godTeam = new JSONArray();
            foreach (GameEngine_Pet.PetSerializedData_v2 pet in team.PetList)
            {
                petTeam.Add(pet.SerialId);
            }
            foreach (GameEngine_Pet.GodSerializedData god in team.GodList)
            {
                godTeam.Add(god.pet_id);
            }
            jsonHashtable.Add("pet_team", petTeam);
            jsonHashtable.Add("pet_god_team", godTeam);
            teamList.Add(jsonHashtable);
            // Per-team total of the speed value from each pet's equipped glyph abilities, floored
            // per pet. Example: glyph speeds 2.5 and 3 give 5 for that pet.
            int teamPowerAbilityTotal = 0;

            for (int j = 0; j < team.PetList.Count; j++)
            {
                teamPowerAbilityTotal += Mathf.FloorToInt(GlyphHelper.GetEquipedGlyph(team.PetList[j], true,false).Sum(x => GlyphHelper.BattleAbility(x).speed));
            }
            // Written before the request is sent, so the local totals change even if the edit
            // fails; teamsAbility needs at least as many slots as there are teams.
            DeathMatchManager.instance.ownPlayer.teamsAbility[i] = teamPowerAbilityTotal;

        }

        parameters.Add("team_list", teamList);

        string url = APIPath.DeathMatchTeamEdit;
        string method = NetworkHandler.HTTP_METHOD_POST;


        APIRequest.APICall(url, method, parameters, responseJSONNode =>
        {
            Utility.ForceHideHalfLoadingIndicator();

            if (callback != null)
            {
                callback(responseJSONNode);
            }
        }, () =>
        {
            Utility.hideHalfLoadingIndicator();
            if (failCallBack != null)
            {
                failCallBack();
            }
        });
    }



    // 經典賽部分
    public void GetBattleRecordList(Action<Dictionary<int, DeathMatchRecord>> callback = null)
    {
        // Before Finals, records come from the record-list API and are cached; during Finals they
        // are built from the finals replays instead.
        if (Phase < DeathMatchPhase.Finals)
        {
            // A non-empty cache is returned without a request; Clear is the only path shown that
            // empties it between phases.
            if (recordDict.Count > 0)
            {
                if (callback != null)
                {
                    callback(recordDict);
                }

                return;
            }

            Utility.showLoadingIndicator();

            string url = APIPath.GetDeathMatchRecordList;
            string method = NetworkHandler.HTTP_METHOD_GET;

            APIRequest.APICall(url, method, null, responseJSONNode =>
            {
                List<DeathMatchRecord> recordList = new List<DeathMatchRecord>();
                // Records are written into recordDict by recordID, so a repeated id keeps the last
                // record and earlier entries stay.
                foreach (JSONNode playerRecordNode in responseJSONNode["replay_list"].AsArray)
                {
                    DeathMatchRecord model = new DeathMatchRecord(playerRecordNode);
                    recordDict[model.recordID] = model;
                }

                Utility.ForceHideHalfLoadingIndicator();

                if (callback != null)
                {
                    callback(recordDict);
                }
            }, Utility.hideHalfLoadingIndicator);
        }else
        {
            // The dictionary is emptied first so a user absent from the bracket gets an empty
            // result.
            recordDict.Clear();
            var findKeyList = final32PlayerInfos.FindValue(infoPair => infoPair.Value.userId == MainGameController.RunningGame.playerInfo.UserID);
            if (findKeyList == null)
            {
                if (callback != null)
                {
                    callback(recordDict);
                }
            }
            else
            {
                // Only playerA is given, so GetFinal32Replay looks up any replay of this user,
                // fetching the list unless at least 32 replays are cached.
                GetFinal32Replay(findKeyList, null, finalRecord => {
                    var myID = MainGameController.RunningGame.playerInfo.UserID;
                    recordDict.Clear();
                    // Rebuilt from all cached finals replays involving the user, keyed by replay
                    // id, each wrapped from the user's point of view.
                    recordDict = final32ReplayList.Where(infoPair => infoPair.Value.player.uid == myID || infoPair.Value.opponent.uid == myID).ToDictionary(key => key.Key, key => new DeathMatchRecord(myID, key.Value));
                    if (callback != null)
                    {
                        callback(recordDict);
                    }
                });
            }
        }
    }

    public void GetRecordDeatil(DeathMatchRecord recordData, Action<DeathMatchRecord> callback)
    {
        // The cache hit needs the stored record to already have its first battle loaded; otherwise
        // the detail is requested.
        if (recordDict.ContainsKey(recordData.recordID) && recordDict[recordData.recordID].battles[0] != null)
        {
            recordData = recordDict[recordData.recordID];
            if (callback != null)
            {
                callback(recordData);
            }

            return;
        }

        // Pre-finals detail comes from the record-detail API by replay id; during finals the
        // finals replay detail is loaded and applied instead.
        if (Phase < DeathMatchPhase.Finals)
        {
            Hashtable parameters = new Hashtable();
            parameters.Add("replay_id", recordData.recordID);

            Utility.showLoadingIndicator();
            APIRequest.APICall(APIPath.GetDeathMatchRecordDetail, NetworkHandler.HTTP_METHOD_GET, parameters,
                response =>
                {
                    recordData.SetBattleData(response);
                    if (callback != null)
                    {
                        callback(recordData);
                    }

                    Utility.hideHalfLoadingIndicator();
                },
                () => { Utility.hideHalfLoadingIndicator(); });
        }
        else
        {
            // SetFinalBattleData runs only after battleDetail has been filled on the finals
            // record.
            GetFinal32ReplayDetail(recordData.finalRecord, () => {
                recordData.SetFinalBattleData();
                if (callback != null)
                {
                    callback(recordData);
                }
            });
        }

    }

    /// <summary>
    /// Starts replay playback and switches to the PvP scene; finals records use their stored
    /// battleDetail, other records are fetched first.
    /// </summary>
    public void PlayBattleRecord(DeathMatchRecord recordData)
    {
        // battleDetail must already be loaded, for example through GetRecordDeatil, because it
        // feeds DeathMatchGameInfo directly.
        if (recordData.finalRecord != null)
        {
            BattleObject meta = new BattleObject();
            DeathMatchGameInfo PVPGameInfo = new DeathMatchGameInfo(recordData.finalRecord.battleDetail);
            PVPGameInfo.PrepareNextBattle(ref meta);
            BattleManager.PrepareBattle(meta, null);

            // Both sides' profiles come from the replay record, since the viewer may be neither
            // player.
            PlayerData ownPlayer = new PlayerData(null);
            ownPlayer.PlayerName = recordData.finalRecord.player.name;
            ownPlayer.Level = recordData.finalRecord.player.rank;
            ownPlayer.UserID = recordData.finalRecord.player.uid;
            PVPGameInfo.playerProfile = ownPlayer;
            meta.playerData = ownPlayer;

            PlayerData theirPlayer = new PlayerData(null);
            theirPlayer.PlayerName = recordData.finalRecord.opponent.name;
            theirPlayer.Level = recordData.finalRecord.opponent.rank;
            theirPlayer.UserID = recordData.finalRecord.opponent.uid;

            meta.Meta.OpponentData = theirPlayer;
            PVPGameInfo.enemyProfile = theirPlayer;

            // Loaded assets and audio are released before the scene switch; the same sequence
            // appears in the other battle-start paths.
            SceneLoading.Show();
            AssetsManager.UnloadPets();
            AssetsManager.UnloadGods();
            AssetsManager.UnloadTeamIcon();
            AssetsManager.UnloadBigIcon();
            AssetsManager.UnloadSmallIcon();
            AssetsManager.UnloadMap();
            SoundManger.Instance.StopCurrentBackgroundMusic();
            SoundManger.Instance.StopSource();
            SoundManger.Instance.StopVoice();
            SoundManger.Instance.UnloadSFX();
            MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.Game_PVP);
        }else
        {
            // Regular records need a replay-start request; the current user is the player side and
            // recordData.player becomes the opponent.
            Utility.showLoadingIndicator();
            Hashtable parameters = new Hashtable();
            parameters.Add("replay_id", recordData.recordID);

            string url = APIPath.DeathMatchReplayStart;
            string method = NetworkHandler.HTTP_METHOD_GET;

            APIRequest.APICall(url, method, parameters, responseJSONNode =>
            {
                BattleObject meta = new BattleObject();
                DeathMatchGameInfo PVPGameInfo = new DeathMatchGameInfo(responseJSONNode);
                PVPGameInfo.PrepareNextBattle(ref meta);
                BattleManager.PrepareBattle(meta, null);

                PVPGameInfo.playerProfile = MainGameController.RunningGame.playerInfo;
                meta.playerData = MainGameController.RunningGame.playerInfo;

                PlayerData theirPlayer = new PlayerData(null);
                theirPlayer.PlayerName = recordData.player.name;
                theirPlayer.Level = recordData.player.rank;
                theirPlayer.UserID = recordData.player.uid;

                meta.Meta.OpponentData = theirPlayer;

                SceneLoading.Show();
                AssetsManager.UnloadPets();
                AssetsManager.UnloadGods();
                AssetsManager.UnloadTeamIcon();
                AssetsManager.UnloadBigIcon();
                AssetsManager.UnloadSmallIcon();
                AssetsManager.UnloadMap();
                SoundManger.Instance.StopCurrentBackgroundMusic();
                SoundManger.Instance.StopSource();
                SoundManger.Instance.StopVoice();
                SoundManger.Instance.UnloadSFX();
                MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.Game_PVP);
            }, Utility.hideHalfLoadingIndicator);
        }
    }

    /// <summary>
    /// Requests both bracket players' battle data for a group; infos must hold at least two
    /// entries, the first two filling the URL.
    /// </summary>
    public void GetFinalBattleData(int groupId,List<DeathMatchFinalPlayerInfo> infos, Action<List<DeathMatchPlayer>> callback = null, Action failCallBack = null)
    {
        Utility.showLoadingIndicator();
        string url = APIPath.DeathMatchGetFinal32UserBattleData.Replace("%GROUP_ID%", groupId.ToString()).Replace("%USER_1_ID%", infos[0].userId).Replace("%USER_2_ID%", infos[1].userId);
        string method = NetworkHandler.HTTP_METHOD_GET;

        APIRequest.APICall(url, method, null, responseJSONNode =>
        {
            List<DeathMatchPlayer> playerList = new List<DeathMatchPlayer>();
            // Each top-level field of the response becomes one player, in the order the response
            // dictionary yields them.
            foreach (KeyValuePair<string, JSONNode>kvp in responseJSONNode.JSONDict)
            {
                DeathMatchPlayer newPlayer = new DeathMatchPlayer();
                newPlayer.SetFinals32(kvp.Value);
                playerList.Add(newPlayer);
            }
            Utility.ForceHideHalfLoadingIndicator();

            if (callback != null)
            {
                callback(playerList);
            }
        }, () =>
        {
            Utility.hideHalfLoadingIndicator();
            if (failCallBack != null)
            {
                failCallBack();
            }
        });
    }
    // 取得32強玩家的阿法數
    public void GetFinal32playerDetail(int groupId,DeathMatchPlayer player, Action<DeathMatchPlayer> callback = null)
    {
        // lastSetTeamGroupId acts as the cache key: teams already loaded for this group are
        // returned without a request.
        if (player.lastSetTeamGroupId == groupId)
        {
            if (callback != null)
            {
                callback(player);
            }

            return;
        }

        Utility.showLoadingIndicator();
        string url = APIPath.DeathMatchGetFinal32UserDetail.Replace("%GROUP_ID%", groupId.ToString()).Replace("%USER_ID%", player.uid);
        string method = NetworkHandler.HTTP_METHOD_GET;

        APIRequest.APICall(url, method, null, responseJSONNode =>
        {
            JSONNode teamNode = responseJSONNode["team_detail"];
            // The group id is stored with the new teams, so a later call for the same group is
            // served from the player object.
            player.lastSetTeamGroupId = groupId;
            player.teams = new List<PlayerBattleTeam>();
            foreach (JSONNode node in teamNode.AsArray)
            {
                player.teams.Add(new PlayerBattleTeam(node));
            }

            Utility.ForceHideHalfLoadingIndicator();

            if (callback != null)
            {
                callback(player);
            }
        }, Utility.hideHalfLoadingIndicator);
    }
    // 當前決賽的對戰
    public void CurrentFinalBattleStart(DeathMatchFinalPlayerInfo playerA,DeathMatchFinalPlayerInfo playerB, Action failCallback)
    {
        Utility.showLoadingIndicator();
        // playerA is shown as the own side and playerB as the opponent, whichever of them is the
        // current user.
        string url = APIPath.DeathMatchFinal32BattleStart.Replace("%USER_1_ID%", playerA.userId).Replace("%USER_2_ID%", playerB.userId);
        string method = NetworkHandler.HTTP_METHOD_GET;

        APIRequest.APICall(url, method, null, response =>
        {
            BattleObject meta = new BattleObject();
            DeathMatchGameInfo PVPGameInfo = new DeathMatchGameInfo(response);
            PVPGameInfo.PrepareNextBattle(ref meta);
            BattleManager.PrepareBattle(meta, null);
            PlayerData ownPlayer = new PlayerData(null);
            ownPlayer.PlayerName = playerA.userName;
            ownPlayer.Level = playerA.rank;
            ownPlayer.UserID = playerA.userId;
            PVPGameInfo.playerProfile = ownPlayer;
            meta.playerData = ownPlayer;

            PlayerData theirPlayer = new PlayerData(null);
            theirPlayer.PlayerName = playerB.userName;
            theirPlayer.Level = playerB.rank;
            theirPlayer.UserID = playerB.userId;

            meta.Meta.OpponentData = theirPlayer;
            PVPGameInfo.enemyProfile = theirPlayer;

            SceneLoading.Show();
            AssetsManager.UnloadPets();
            AssetsManager.UnloadGods();
            AssetsManager.UnloadTeamIcon();
            AssetsManager.UnloadBigIcon();
            AssetsManager.UnloadSmallIcon();
            AssetsManager.UnloadMap();
            SoundManger.Instance.StopCurrentBackgroundMusic();
            SoundManger.Instance.StopSource();
            SoundManger.Instance.StopVoice();
            SoundManger.Instance.UnloadSFX();
            MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.Game_PVP);

        }, () =>
        {
          Utility.hideHalfLoadingIndicator();
        });
    }
    /// <summary>
    /// 獲得決賽回放
    /// </summary>
    /// <param name="playerA">Player a.</param>
    /// <param name="playerB">Player b.</param>
    /// <param name="callback">Callback.</param>
    public void GetFinal32Replay(DeathMatchFinalPlayerInfo playerA,DeathMatchFinalPlayerInfo playerB, Action<DeathMatchFinal32Record> callback)
    {
        // Looks in the replay cache first and fetches the full replay list only on a miss; with
        // both players null nothing is looked up and the callback never runs.
        DeathMatchFinal32Record replayRecord = null;
        // 兩個姓名都有時, 取得兩個玩家比賽的回放
        if(playerA != null && playerB !=null)
        {
            // Matches the pair in either seat order, so A-vs-B and B-vs-A replays are both found.
            replayRecord = final32ReplayList.Where(infoPair => infoPair.Value.player.uid == playerA.userId && infoPair.Value.opponent.uid == playerB.userId || infoPair.Value.player.uid == playerB.userId && infoPair.Value.opponent.uid == playerA.userId).ToDictionary(key => key.Key, key => key.Value).FirstValue();
        }else if(playerA != null && final32ReplayList.Count >= 32)
        {
            // 只有一個選手有值時, 且搜集姓名的數量等於或超過32個, 則取得該玩家自己的回放
            // 不足32個時會需要打await server 才知道玩家的回放
            replayRecord = final32ReplayList.Where(infoPair => infoPair.Value.player.uid == playerA.userId || infoPair.Value.opponent.uid == playerA.userId).ToDictionary(key => key.Key, key => key.Value).FirstValue();
        }

        if(replayRecord != null)
        {
            if (callback != null)
            {
                callback(replayRecord);
            }
            return;
        }

        // 沒有記錄時await server
        Utility.showLoadingIndicator();
        // The fetched list is merged into the cache, and the lookup is repeated on the merged set.
        APIRequest.APICall(APIPath.DeathMatchFinal32ReplayList, NetworkHandler.HTTP_METHOD_GET, null, response => {
            // 記錄最新回放
            foreach(JSONNode node in response["replay_list"].AsArray)
            {
                int replayId = node["replay_id"].AsInt;
                // Existing entries are kept so a loaded battleDetail is not replaced by a fresh
                // record without it.
                if(!final32ReplayList.ContainsKey(replayId))
                {
                    final32ReplayList[replayId] = new DeathMatchFinal32Record(node);
                }
            }

            // 查找回傳
            if (playerA != null && playerB != null)
            {
                replayRecord = final32ReplayList.Where(infoPair => infoPair.Value.player.uid == playerA.userId && infoPair.Value.opponent.uid == playerB.userId || infoPair.Value.player.uid == playerB.userId && infoPair.Value.opponent.uid == playerA.userId).ToDictionary(key => key.Key, key => key.Value).FirstValue();
            }else if (playerA != null)
            {
                replayRecord = final32ReplayList.Where(infoPair => infoPair.Value.player.uid == playerA.userId || infoPair.Value.opponent.uid == playerA.userId).ToDictionary(key => key.Key, key => key.Value).FirstValue();
            }
            Utility.ForceHideHalfLoadingIndicator();
            // When the fetch still has no matching replay, the callback is skipped and the caller
            // gets no answer.
            if (callback != null && replayRecord != null)
            {
                callback(replayRecord);
            }
        }, () => 
        {
            Utility.hideHalfLoadingIndicator();
        });
    }
    /// <summary>
    /// 决赛回放细节的网络回传
    /// </summary>
    /// <param name="replayRecord"></param>
    /// <param name="callback"></param>
    public void GetFinal32ReplayDetail(DeathMatchFinal32Record replayRecord, Action callback)
    {
        // battleDetail works as the cache flag: once set, the callback runs at once with no
        // request.
        if (replayRecord.battleDetail != null)
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }
        Utility.showLoadingIndicator();
        // The replay id is placed into the URL, and the response is stored on the same record
        // object, so callers holding it see the detail.
        APIRequest.APICall(APIPath.DeathMatchFinal32ReplayStart.Replace("%REPLAY_ID%",replayRecord.replayId.ToString()), NetworkHandler.HTTP_METHOD_GET, null, response => 
        {
            replayRecord.SetBattleDetail(response);
            Utility.ForceHideHalfLoadingIndicator();
            if (callback != null)
            {
                callback();
            }
        }, () => {
            Utility.hideHalfLoadingIndicator();
        });
    }






    #endregion
}
