using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Damage ranking of the guild's members in the current guild raid, as a table like the previous
/// raid's guild ranking (LastGuildRaidRankingPage), filled from the member damage ranking the
/// guild boss page fetches.
/// </summary>
public class GuildBossRankingPage : MonoBehaviour
{
	public UIGrid grid;
	public UILabel myDamageLabel;
	public UILabel myRankingLabel;

	[Header(" - Prefabs - ")]
	public GameObject rankingCellPrefab;

	private List<GuildRaidRankingCell> rankCellList = new List<GuildRaidRankingCell>();

	/// <summary>
	/// Rebuilds the table, highest damage first; cells are reused by index.
	/// </summary>
	public void Setup(JSONNode node)
	{
		List<JSONNode> members = new List<JSONNode>(node["member_damage_list"].Childs);
		members.Sort((x, y) => y["damage"].AsInt.CompareTo(x["damage"].AsInt));

		string myId = MainGameController.RunningGame.playerInfo.UserID;
		int myRank = -1;
		int myDamage = 0;
		for (int i = 0; i < members.Count; i++)
		{
			GuildRaidRankingCell cell;
			if (i == rankCellList.Count)
			{
				cell = Instantiate(rankingCellPrefab).GetComponent<GuildRaidRankingCell>();
				rankCellList.Add(cell);
			}
			else
			{
				cell = rankCellList[i];
			}
			JSONNode member = members[i];
			if (member["user_id"].Value == myId)
			{
				myRank = i + 1;
				myDamage = member["damage"].AsInt;
			}
			cell.gameObject.SetActive(true);
			cell.Setup(i + 1, member["display_name"].Value, member["lv"].Value, member["join_count"].Value, member["damage"].AsInt, 0);
			cell.transform.parent = grid.transform;
			cell.transform.localScale = grid.transform.localScale;
			cell.transform.localPosition = Vector3.zero;
		}
		// Cells left from a longer earlier table are hidden.
		for (int i = members.Count; i < rankCellList.Count; i++)
		{
			rankCellList[i].gameObject.SetActive(false);
		}

		myDamageLabel.text = myDamage.ToString("#,##0");
		myRankingLabel.text = myRank == -1 ? Localization.Get("notInGuildRanking") : myRank.ToString();
		grid.Reposition();
	}
}
