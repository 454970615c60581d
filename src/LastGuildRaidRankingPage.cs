/*
 * Shows the last guild raid ranking. Setup reads the guild list from a JSON node, sorts it by
 * total contribution and fills ranking cells, reusing those made by earlier calls. It also fills
 * labels for the player's guild score, rank and cleared floors. GuildRaidRankData holds the fields
 * of one guild entry.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// 이전 길드레이드 결과를 테이블뷰 형식으로 보여주는 페이지. 
/// </summary>
public class LastGuildRaidRankingPage : MonoBehaviour {

	public UIGrid grid;
	public UILabel guildScoreLabel;
	public UILabel guildRankingLabel;
	public UILabel floorLabel;

	private List<GuildRaidRankingCell> rankCellList = new List<GuildRaidRankingCell>();	// 동적으로 확장되는 cell popup.
	
	[Header(" - Prefabs - ")]
	public GameObject rankingCellPrefab;

	public JSONNode rankingNode;
    public List<GuildRaidRankData> rankData;
    public void Setup(JSONNode node) 
    {
        rankingNode = node;
        rankData = new List<GuildRaidRankData>();
        foreach(JSONNode guildNode in rankingNode["guild_boss_guild_rank_list"].AsArray)
        {
            rankData.Add(new GuildRaidRankData(guildNode));
        }

        // The player's guild is read from the first element of "my_guild_contribution".
        GuildRaidRankData myGuildInfo = new GuildRaidRankData(rankingNode["my_guild_contribution"][0]);
        int myGuildRank = -1;
        // The list is sorted with the highest contribution first, and each rank is the position
        // plus one.
        rankData.Sort((x, y) => y.totalContribution.CompareTo(x.totalContribution));
        for(int i=0;i<rankData.Count;i++)
        {
            GuildRaidRankingCell cell = null;
            // A cell is created only when the list runs out of existing ones, so a second Setup
            // reuses the cells made by the first.
            if (i == rankCellList.Count)
            {
                var obj = GameObject.Instantiate(rankingCellPrefab);
                cell = obj.GetComponent<GuildRaidRankingCell>();
                rankCellList.Add(cell);
            }
            else
            {
                cell = rankCellList[i];
            }
            // Matching by guild id gives the player's guild rank. It stays -1 when the guild is
            // not in the list, and the label then shows the "notInGuildRanking" text.
            if (myGuildInfo.guildId == rankData[i].guildId)
                myGuildRank = i + 1;
            // Floor 0 is passed for every row, which hides the floor group.
            cell.Setup(i + 1, rankData[i].guildName, rankData[i].guildRankStr.ToString(),rankData[i].currentMembers + "/" + rankData[i].memberLimit, rankData[i].totalContribution, 0);
            cell.transform.parent = grid.transform;
            cell.transform.localScale = grid.transform.localScale;
            cell.transform.localPosition = Vector3.zero;
         }

        // Guild Score.
        // Guild Ranking.
        guildScoreLabel.text = myGuildInfo.totalContribution.ToString("#,##0");
        
		int floor = 0;
		for(int i=0;i<MainGameController.RunningGame.playerGuildData.RaidCompletedWave.Count;i++)
		{
			// Each completed wave entry counts as its value plus one, so entries 2 and 4 give 3 +
			// 5 = 8. The sum is shown only when GuildBossStagePage.instance exists; otherwise the
			// label shows "0".
			floor += MainGameController.RunningGame.playerGuildData.RaidCompletedWave[i] + 1;
		}

		floorLabel.text = (GuildBossStagePage.instance != null) ? floor.ToString() : "0";

        guildRankingLabel.text = (myGuildRank == -1) ? Localization.Get("notInGuildRanking") : myGuildRank.ToString();
        grid.Reposition();
    }
}

public class GuildRaidRankData
{
    public string guildId;
    public string guildName;
    public string guildRankStr;
    public int totalContribution;
    public int currentMembers;
    public int memberLimit;
    public GuildRaidRankData(JSONNode guildNode)
    {
        // The id, name and rank string come from SimpleJSON's implicit string conversion of each
        // node.
        guildId = guildNode["guild_id"];
        guildName = guildNode["guild_name"];
        guildRankStr = guildNode["guild_rank"];
        totalContribution = guildNode["total_contribution"].AsInt;
        currentMembers = guildNode["current_members"].AsInt;
        memberLimit = guildNode["member_limit"].AsInt;
    }
}
