/// <summary>
/// Ranking of the guild members fighting the guild boss, kept by the guild boss battle mode.
/// </summary>
public class GuildBossRanking : UnityEngine.MonoBehaviour
{
}
