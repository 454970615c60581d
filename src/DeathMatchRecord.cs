using SimpleJSON;

/// <summary>
/// A death match the player fought: the opponent, the outcome and, once the detail is loaded,
/// the three games. In the finals it is made from the bracket's replay record.
/// </summary>
public class DeathMatchRecord
{
	public const int BATTLE_COUNT = 3;

	public int recordID;
	public DeathMatchPlayer player;
	public bool isWin;
	public DeathMatchBattle[] battles = new DeathMatchBattle[BATTLE_COUNT];
	public DeathMatchFinal32Record finalRecord;
	/// <summary>
	/// The local player's id, set for finals records to tell the two sides apart.
	/// </summary>
	private string _ownId;

	public DeathMatchRecord(JSONNode node)
	{
		recordID = node["replay_id"].AsInt;
		player = new DeathMatchPlayer(node["opponent"]);
		isWin = node["is_win"].AsBool;
	}

	public DeathMatchRecord(string ownId, DeathMatchFinal32Record finalRecord)
	{
		_ownId = ownId;
		this.finalRecord = finalRecord;
		recordID = finalRecord.replayId;
		player = finalRecord.player.uid == ownId ? finalRecord.opponent : finalRecord.player;
	}

	/// <summary>
	/// Reads the record detail: the player's team and the result of each game played.
	/// </summary>
	public void SetBattleData(JSONNode node)
	{
		JSONNode battleList = node["battle_list"];
		for (int i = 0; i < BATTLE_COUNT; i++)
		{
			JSONNode battle = battleList[i];
			if (battle == null)
			{
				battles[i] = new DeathMatchBattle(i, new PlayerBattleTeam(), BattleResultStatus.Pending);
			}
			else
			{
				battles[i] = new DeathMatchBattle(i, new PlayerBattleTeam(battle["team"]), battle["is_win"].AsBool ? BattleResultStatus.Win : BattleResultStatus.Lose);
			}
		}
	}

	/// <summary>
	/// Fills the games from the finals replay data, seen from the local player's side (or from
	/// the first player's when the local player did not play).
	/// </summary>
	public void SetFinalBattleData()
	{
		GameEngine_Battle.DeathMatchGameInfo info = new GameEngine_Battle.DeathMatchGameInfo(finalRecord.battleDetail);
		bool asOpponent = finalRecord.opponent.uid == _ownId;
		PlayerBattleTeam[] ownTeams = asOpponent ? info.EnemyTeams : info.PlayerTeams;
		JSONNode results = finalRecord.battleDetail["result_list"];
		for (int i = 0; i < BATTLE_COUNT; i++)
		{
			PlayerBattleTeam team = i < ownTeams.Length ? ownTeams[i] : new PlayerBattleTeam();
			BattleResultStatus status = BattleResultStatus.Pending;
			if (results[i] != null)
			{
				status = results[i].AsBool != asOpponent ? BattleResultStatus.Win : BattleResultStatus.Lose;
			}
			battles[i] = new DeathMatchBattle(i, team, status);
		}
		isWin = finalRecord.battleDetail["winner_id"].Value == (asOpponent ? finalRecord.opponent.uid : finalRecord.player.uid);
	}
}
