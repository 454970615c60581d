using SimpleJSON;

/// <summary>
/// A played match of the top-32 bracket: the two players and, once fetched, the battle data the
/// replay is played from.
/// </summary>
public class DeathMatchFinal32Record
{
	public int replayId;
	public DeathMatchPlayer player;
	public DeathMatchPlayer opponent;
	public JSONNode battleDetail;

	public DeathMatchFinal32Record(JSONNode node)
	{
		replayId = node["replay_id"].AsInt;
		player = new DeathMatchPlayer(node["player"]);
		opponent = new DeathMatchPlayer(node["opponent"]);
	}

	public void SetBattleDetail(JSONNode node)
	{
		battleDetail = node;
	}
}
