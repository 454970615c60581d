/// <summary>
/// Holds one guild member's rank and running tallies, filled from a server JSON node. A null node
/// clears the fields instead. GetNextPosition steps a rank one place up or down the Leader,
/// CoLeader, Member ladder.
/// </summary>
public class GuildMemberData
{
	public enum GuildPos
	{
		NONE = 0,
		Leader = 1,
		CoLeader = 2,
		Member = 5,
		MAX = 6
	}

	public GuildPos Position;
	public int Contribution;
	public int DonateAmount;
	public int BuildAmount;
	public int BossBattleLeft; //原總兵剩餘挑戰次數
	public int JoinDate;  // unix timestamp for join date

    public GuildMemberData()
    { }

    public GuildMemberData(SimpleJSON.JSONNode dataNode)
    {
        ImportData(dataNode);
    }

	public void ImportData(SimpleJSON.JSONNode dataNode)
    {
        if (dataNode != null)
        {
            // The raw id is cast without checking, so an id such as 3 becomes an unnamed GuildPos
            // value, which GetNextPosition then maps to MAX.
            Position = (GuildPos)dataNode["position_id"].AsInt;
            Contribution = dataNode["contribution"].AsInt;
            DonateAmount = dataNode["total_oblation"].AsInt;
            BuildAmount = dataNode["total_building_mat"].AsInt;
            BossBattleLeft = dataNode["boss_battle_left"].AsInt;
            JoinDate = dataNode["join_date"].AsInt;
        }
        else
        {
            ResetMemberData();
        }
    }

    /// <summary>
    /// BossBattleLeft is not touched here, so it keeps whatever value it held before.
    /// </summary>
    public void ResetMemberData()
    {
        Position = GuildPos.NONE;
        Contribution = 0;
        DonateAmount = 0;
        BuildAmount = 0;
        JoinDate = 0;
    }

	static public GuildPos GetNextPosition(GuildPos current, bool up)
	{
		// MAX is the result when no further rank exists. Leader going up, Member going down, and
		// NONE or any unlisted value all fall through to MAX. For example, CoLeader with up=true
		// gives Leader.
		GuildPos nextPos = GuildPos.MAX;
		switch (current) {
		case GuildPos.Leader:  nextPos = up? GuildPos.MAX: GuildPos.CoLeader;  break;
		case GuildPos.CoLeader:  nextPos = up?GuildPos.Leader: GuildPos.Member;  break;
		case GuildPos.Member:  nextPos = up?GuildPos.CoLeader: GuildPos.MAX;  break;
		}
		return nextPos;
	}
}
