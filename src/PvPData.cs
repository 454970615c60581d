
/// <summary>
/// Holds a player's PvP stats and challenge counters as plain public fields, together with the rank
/// score thresholds. The thresholds rise from D at 0 to C at 1400, then by 200 for each rank up to
/// S at 2000, in the same order as ERank; NONE has no threshold.
/// </summary>
public class PvPData
{
    public static int RANK_SCORE_D = 0; // 表格計算用
    public static int RANK_SCORE_C = 1400;
    public static int RANK_SCORE_B = 1600;
    public static int RANK_SCORE_A = 1800;
    public static int RANK_SCORE_S = 2000;

    public enum ERank
    {
        D,
        C,
        B,
        A,
        S,
        NONE
    }

    public double ELOScore;
    public int exploits;                // 決鬥功勳
    public double win_percentage;      // 圖片取得用
    public int PVPRanking;
    public int pvpGroup;               // 圖片取得用
    public int PVP_battle_point;

    public int refresh_opponent;            // 更新對手次數
    public System.TimeSpan refresh_opponent_time; // 對手更新時間
    public int PVPPoints;
    public int ChallengeRemain;         // 決鬥場挑戰次數
    public int ChallengeLimit;          // 挑戰次數上限
    public int Position;
    public System.TimeSpan PVP_BP_restore_time = System.TimeSpan.Zero;
    public System.DateTime lastDefBattleTime;   // 防守者上次防守戰鬥時間
}
