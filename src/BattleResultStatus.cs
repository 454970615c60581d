/// <summary>
/// Outcome of one game of a death match, as shown on its result cells.
/// </summary>
public enum BattleResultStatus
{
	Pending = 0,
	Win = 1,
	Victory = Win,
	Lose = 2,
	Defeat = Lose,
}
