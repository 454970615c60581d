/*
 * Builds the guild donation leaderboard from an array of ranking records. Each record becomes a
 * DonateData and is linked to its guild member by name when one is found. The records are sorted,
 * then written into reused or newly created cells under the grid. Tied points share a rank and the
 * next rank skips ahead. The player's own row fills the summary labels; if the player is absent,
 * the message label is shown instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuildDonateRankingPage : MonoBehaviour
{
	public UIGrid grid;
	public UILabel playerDonatePointLabel;
	public UILabel playerDonateExpLabel;
    public UILabel playerRankingLabel;
    public UILabel guildCountLabel;
    public UILabel msgLabel;
	
	[Header(" - Prefabs - ")]
	public GameObject rankingCellPrefab;
	
	public SimpleJSON.JSONNode rankingNode;

    /// <summary>
    /// Kept across Setup calls and reused by index; a new cell is only instantiated when the list
    /// is longer than the cells made so far.
    /// </summary>
    List<GuildDonateRankingCell> rankCellList = new List<GuildDonateRankingCell>();
	
	public void Setup(SimpleJSON.JSONNode rankingNode)
	{
	    this.rankingNode = rankingNode;
		PlayerData playerData = MainGameController.RunningGame.playerInfo;
        GuildData guildData = GuildPageCotorller.instance.guildData;

        List<DonateData> donateList = new List<DonateData>();
        DonateData playerDonateData = null;


        if (rankingNode != null)
		{
			foreach (SimpleJSON.JSONNode raningData in rankingNode.AsArray)
            {
                DonateData dData = new DonateData(raningData);
                string memberId = "";
                // NameOfMember maps a name to a member id. Unmatched names leave member null, and
                // the comparer then treats ties involving them as equal.
                if (guildData.NameOfMember.TryGetValue(dData.name, out memberId))
                {
                    dData.member = guildData.MemberList[memberId].DataGuildMember;
                }

                donateList.Add(dData);
            }

            donateList.Sort(new DonateData.Comparer());


            // Competition ranking trace: points 500, 500, 300 give ranks 1, 1, 3, because
            // sameLevelCount reaches 2 before the rank moves from 1 to 1+2.
            int pvpRaningNumber = 1;
            int sameLevelCount = 0;
            int LasttDonatePoint = 0;

            for (int i = 0; i < donateList.Count; i++)
            {
                DonateData data = donateList[i];

                GuildDonateRankingCell arenaRankingCell = null;

                if (data.donatePoint != LasttDonatePoint)
                {
                    LasttDonatePoint = data.donatePoint;
                    pvpRaningNumber += sameLevelCount;
                    sameLevelCount = 0;
                }
                // The player is matched by name, and the rank label is set from the rank computed
                // for that row.
                if (data.name == playerData.PlayerName)
                {
                    playerDonateData = data;
                    playerRankingLabel.text = pvpRaningNumber.ToString();
                }


                if (i >= this.rankCellList.Count)
                {
                    GameObject rankingCell = GameObject.Instantiate(rankingCellPrefab);
                    arenaRankingCell = rankingCell.GetComponent<GuildDonateRankingCell>();
                    this.rankCellList.Add(arenaRankingCell);
                }
                else
                {
                    arenaRankingCell = this.rankCellList[i];
                }

                // Ranks above 3 show the number on the Flag2 background. Ranks 1 to 3 show a medal
                // sprite on the Flag background instead.
                if (pvpRaningNumber > 3)
                {
                    //Show Raning number
                    arenaRankingCell.PVPRaningLabel.text = pvpRaningNumber.ToString("N0");
                    arenaRankingCell.PVPRankingIcon.gameObject.SetActive(false);
                    arenaRankingCell.PositionBGSprite.spriteName = "Flag2";
                }
                else
                {
                    arenaRankingCell.PositionBGSprite.spriteName = "Flag";
                    //Show Raning image
                    arenaRankingCell.PVPRankingIcon.gameObject.SetActive(true);

                    switch (pvpRaningNumber)
                    {
                        case 1:
                            arenaRankingCell.PVPRankingIcon.spriteName = "UI_LeaderBoard_1st";
                            break;
                        case 2:
                            arenaRankingCell.PVPRankingIcon.spriteName = "UI_LeaderBoard_2nd";
                            break;
                        case 3:
                            arenaRankingCell.PVPRankingIcon.spriteName = "UI_LeaderBoard_3rd";
                            break;
                    }
                }

                arenaRankingCell.importData(data.name, data.donatePoint, data.exp);
                // Each cell is reparented to the grid and placed at zero; grid.Reposition after
                // the loop lays them out.
                arenaRankingCell.transform.parent = this.grid.transform;
                arenaRankingCell.transform.localScale = this.grid.transform.localScale;
                arenaRankingCell.transform.localPosition = Vector3.zero;
                sameLevelCount++;
            }
            // Written as a denominator after the player's rank, for example "/25" for 25 records.
            guildCountLabel.text = "/"+donateList.Count.ToString();

            grid.Reposition();
        }

        // "#,##0" groups thousands, so 12345 shows as "12,345"; a player missing from the list
        // shows "0".
        playerDonatePointLabel.text = (playerDonateData != null) ? playerDonateData.donatePoint.ToString("#,##0") : "0";
		playerDonateExpLabel.text = (playerDonateData != null) ? playerDonateData.exp.ToString("#,##0") : "0";

        // Rank and count labels only make sense when the player has a row, so they swap with the
        // message label.
        playerRankingLabel.gameObject.SetActive(playerDonateData != null);
        guildCountLabel.gameObject.SetActive(playerDonateData != null);
        msgLabel.gameObject.SetActive(playerDonateData == null);
	}
}

/// <summary>
/// One ranking entry. The constructor reads only name and total_oblation, and a missing key leaves
/// the field at its default.
/// </summary>
public class DonateData
{
    public GuildMemberData member;

    public string name;
    public int donatePoint;
    public int exp;
    
    
    public DonateData(SimpleJSON.JSONNode node)
    {
        if (node["name"] != null) 
            this.name = node["name"].Value;
        if (node["total_oblation"] != null) 
            this.donatePoint = node["total_oblation"].AsInt;
    }


    public class Comparer : IComparer<DonateData>
    {
        /// <summary>
        /// Orders by higher donation points first by negating CompareTo. Ties where both members
        /// are known fall back to ascending Position, then ascending JoinDate. Any other tie
        /// returns 0.
        /// </summary>
        public int Compare(DonateData x, DonateData y)
        {
            if (x.donatePoint != y.donatePoint)
            {
                return x.donatePoint.CompareTo(y.donatePoint) * -1;
            }
            if (x.member != null && y.member != null)
            {
                if (x.member.Position != y.member.Position)
                    return x.member.Position.CompareTo(y.member.Position);
                return x.member.JoinDate.CompareTo(y.member.JoinDate);
            }
            return 0;
        }
    }
}
