/// <summary>
/// Outcome of one mora round for the player; the number is the server's result.
/// </summary>
public enum MoraResult
{
	Draw = 0,
	Lose = 1,
	Win = 2,
}
