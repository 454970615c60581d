/// <summary>
/// Hand sign of the mora (rock-paper-scissors) event; the number is the sign's index in the page's
/// list and sprite name, each sign beaten by the next one (mod 3). Null is sent for ten rounds.
/// </summary>
public enum MoraSign
{
	Rock = 0,
	Paper = 1,
	Scissors = 2,
	Null = 3,
}
