/// <summary>
/// One game of a death match: which of the three games, the team that played it and its outcome.
/// </summary>
public class DeathMatchBattle
{
	public int index;
	public PlayerBattleTeam teamData;
	public BattleResultStatus stauts;

	public DeathMatchBattle(int index, PlayerBattleTeam teamData, BattleResultStatus stauts)
	{
		this.index = index;
		this.teamData = teamData;
		this.stauts = stauts;
	}
}
