using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The local player in the death match: challenge counts, qualification, total wins and the three
/// teams kept on the server, rebuilt from the player's own pets and gods.
/// </summary>
public class DeathMatchOwnPlayer : DeathMatchPlayer
{
	public int challengeCount;
	public int purchaseMatchCount;
	public int resetCount;
	public DeathMatchPhase qualifiedStage = DeathMatchPhase.None;
	public int lastQualifieRank;
	public int totalWin;
	public List<int> claimedTotalWinRewards = new List<int>();

	private JSONNode _teamsNode;

	public DeathMatchOwnPlayer()
	{
		for (int i = 0; i < teamsAbility.Length; i++)
		{
			teams.Add(new PlayerBattleTeam());
		}
	}

	/// <summary>
	/// Reads the server's "user_info"; the teams it holds become the saved teams RollBackTeams
	/// returns to.
	/// </summary>
	public void SetData(JSONNode node)
	{
		SetPlayerInfo(node);
		challengeCount = node["challenge_count"].AsInt;
		purchaseMatchCount = node["purchase_match_count"].AsInt;
		resetCount = node["reset_count"].AsInt;
		qualifiedStage = (DeathMatchPhase)node["qualified_stage"].AsInt;
		lastQualifieRank = node["last_qualifie_rank"].AsInt;
		totalWin = node["total_win"].AsInt;
		claimedTotalWinRewards = new List<int>();
		foreach (JSONNode id in node["claimed_total_win_rewards"].AsArray)
		{
			claimedTotalWinRewards.Add(id.AsInt);
		}
		if (node["team_list"] != null)
		{
			_teamsNode = node["team_list"];
			RollBackTeams();
		}
	}

	/// <summary>
	/// Drops unsaved team edits: the teams are rebuilt from the ones the server last sent.
	/// </summary>
	public void RollBackTeams()
	{
		PlayerData me = MainGameController.RunningGame.playerInfo;
		teams = new List<PlayerBattleTeam>();
		for (int i = 0; i < teamsAbility.Length; i++)
		{
			JSONNode team = _teamsNode == null ? null : _teamsNode[i];
			if (team == null)
			{
				teams.Add(new PlayerBattleTeam());
			}
			else
			{
				teams.Add(new PlayerBattleTeam(team["pet_team"], team["pet_god_team"], me.PetList, me.GodPetList));
			}
		}
	}
}
