using SimpleJSON;

/// <summary>
/// What beating (or losing to) an opponent of one type gives: points and currency.
/// </summary>
public class DeathMatchScore
{
	public int opponentType;
	public int point;
	public int currency;
	public int lose_currency;

	public DeathMatchScore(JSONNode node)
	{
		opponentType = node["opponent_type"].AsInt;
		point = node["point"].AsInt;
		currency = node["currency"].AsInt;
		lose_currency = node["lose_currency"].AsInt;
	}
}
