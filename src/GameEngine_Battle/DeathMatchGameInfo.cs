using System.Collections.Generic;
using SimpleJSON;

namespace GameEngine_Battle
{
	/// <summary>
	/// A death match of up to three games between two players' teams, as the server sends it to
	/// start or replay one. Games are played in order; each result is recorded with
	/// submitGameResult, and the match ends once a side has won two.
	/// </summary>
	public class DeathMatchGameInfo
	{
		public const int GAME_COUNT = 3;

		public BattleManager.DeathMatchType deathMatchType;
		public PlayerBattleTeam[] PlayerTeams;
		public PlayerBattleTeam[] EnemyTeams;
		public string[] seed;
		public JSONNode KizunaPlayer;
		public JSONNode KizunaEnemy;
		public JSONNode PlayerBuilding;
		public JSONNode EnemyBuilding;
		public int roundLimit;
		public int playerRank;
		public int enemyRank;
		public int winScore;
		public int winCurrency;
		public int loseCurrency;
		public PlayerData playerProfile;
		public PlayerData enemyProfile;
		public List<PVPMatchResult> challengeResult = new List<PVPMatchResult>();

		public DeathMatchGameInfo(JSONNode node)
		{
			deathMatchType = (BattleManager.DeathMatchType)node["death_match_type"].AsInt;
			PlayerTeams = ReadTeams(node["my_team"]);
			EnemyTeams = ReadTeams(node["opponent_team"]);
			seed = new string[node["seed"].Count];
			for (int i = 0; i < seed.Length; i++)
			{
				seed[i] = node["seed"][i].Value;
			}
			KizunaPlayer = node["my_team_skill_complement_meta"];
			KizunaEnemy = node["opponent_team_skill_complement_meta"];
			PlayerBuilding = node["my_team_guild_building"];
			EnemyBuilding = node["opponent_team_guild_building"];
			roundLimit = node["round_limit"].AsInt;
			playerRank = node["my_rank"].AsInt;
			enemyRank = node["opponent_rank"].AsInt;
			winScore = node["win_score"].AsInt;
			winCurrency = node["win_currency"].AsInt;
			loseCurrency = node["lose_currency"].AsInt;
			playerProfile = ReadProfile(node["my_user_detail"]);
			enemyProfile = ReadProfile(node["opponent_user_detail"]);
		}

		private static PlayerBattleTeam[] ReadTeams(JSONNode teams)
		{
			PlayerBattleTeam[] result = new PlayerBattleTeam[teams.Count];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = new PlayerBattleTeam(teams[i]);
			}
			return result;
		}

		private static PlayerData ReadProfile(JSONNode detail)
		{
			PlayerData profile = new PlayerData(null);
			profile.UserID = detail["user_id"].Value;
			profile.PlayerName = detail["display_name"].Value;
			profile.Level = detail["lv"].AsInt;
			return profile;
		}

		/// <summary>
		/// Index of the game to be played next.
		/// </summary>
		public int CurrentGame
		{
			get { return challengeResult.Count; }
		}

		public string GetCurrentMatchSeed()
		{
			return CurrentGame < seed.Length ? seed[CurrentGame] : string.Empty;
		}

		public PlayerBattleTeam GetCurrentMatchPlayerTeam()
		{
			return PlayerTeams[CurrentGame];
		}

		public void submitGameResult(PVPMatchResult result)
		{
			challengeResult.Add(result);
		}

		/// <summary>
		/// True while fewer than three games were played and neither side has won two.
		/// </summary>
		public bool hasNextMatch()
		{
			int wins = 0;
			foreach (PVPMatchResult result in challengeResult)
			{
				if (result.isWin)
				{
					wins++;
				}
			}
			int losses = challengeResult.Count - wins;
			return challengeResult.Count < GAME_COUNT && wins < 2 && losses < 2;
		}

		/// <summary>
		/// Sets the battle up for the next game: the opponent's team of that game as the only wave,
		/// both sides' bonuses, and this match as its death match.
		/// </summary>
		public void PrepareNextBattle(ref BattleObject battle)
		{
			if (battle == null)
			{
				battle = new BattleObject();
			}
			battle.IsDeathMatch = true;
			battle.IsPVPBattle = true;
			battle.Waves = new List<BattleWave>() { BattleUtility.ToWaveInfo(EnemyTeams[CurrentGame]) };
			battle.Meta.pvpKizunaPlayer = KizunaPlayer;
			battle.Meta.pvpKizunaEnemy = KizunaEnemy;
			battle.Meta.pvpMyBuilding = PlayerBuilding;
			battle.Meta.pvpEnemyBuilding = EnemyBuilding;
			battle.deathMatchInfo = this;
		}
	}
}
