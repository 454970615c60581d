/// <summary>
/// The outcome of one PvP or death match game: who won, both sides' HP, rounds played, damage
/// dealt and, for a generated PvP result, the result payload to post.
/// </summary>
public class PVPMatchResult
{
	public bool isWin;
	public int playerHP;
	public int playerHPMax;
	public int enemyHP;
	public int enemyHPMax;
	public int round;
	public int playerDamage;
	public int enemyDamage;
	public string resultJson;

	public PVPMatchResult(bool isWin, int playerHP, int playerHPMax, int enemyHP, int enemyHPMax, int round, int playerDamage, int enemyDamage, string resultJson)
	{
		this.isWin = isWin;
		this.playerHP = playerHP;
		this.playerHPMax = playerHPMax;
		this.enemyHP = enemyHP;
		this.enemyHPMax = enemyHPMax;
		this.round = round;
		this.playerDamage = playerDamage;
		this.enemyDamage = enemyDamage;
		this.resultJson = resultJson;
	}
}
