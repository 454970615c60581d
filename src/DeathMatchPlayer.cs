using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A death match player as listed for a challenge or a final: name, rank, points, the rewards a
/// win or a loss against them gives, and their three teams once the detail is loaded.
/// </summary>
public class DeathMatchPlayer
{
	public string uid = string.Empty;
	public string name = string.Empty;
	public int rank;
	public int point;
	public int currency;
	public int lose_currency;
	public List<PlayerBattleTeam> teams = new List<PlayerBattleTeam>();
	public int[] teamsAbility = new int[3];
	public BattleResultStatus battleStauts = BattleResultStatus.Pending;
	/// <summary>
	/// The finals group whose teams are loaded; -1 when none is.
	/// </summary>
	public int lastSetTeamGroupId = -1;

	public DeathMatchPlayer()
	{
	}

	public DeathMatchPlayer(JSONNode node)
	{
		SetPlayerInfo(node);
	}

	protected void SetPlayerInfo(JSONNode node)
	{
		uid = node["user_id"].Value;
		name = node["display_name"].Value;
		rank = node["lv"].AsInt;
		point = node["point"].AsInt;
		currency = node["currency"].AsInt;
		lose_currency = node["lose_currency"].AsInt;
		if (node["teams_ability"] != null)
		{
			for (int i = 0; i < teamsAbility.Length && i < node["teams_ability"].Count; i++)
			{
				teamsAbility[i] = node["teams_ability"][i].AsInt;
			}
		}
	}

	/// <summary>
	/// Reads a finalist's entry of the finals battle data; the teams come later with the group's
	/// detail.
	/// </summary>
	public void SetFinals32(JSONNode node)
	{
		SetPlayerInfo(node);
		teams = new List<PlayerBattleTeam>();
		lastSetTeamGroupId = -1;
	}
}
