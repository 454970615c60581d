/// <summary>
/// Stage of a death match season, in order; a player's qualified stage is compared with it by number.
/// </summary>
public enum DeathMatchPhase
{
	None = 0,
	Trial = 1,
	Classic = 2,
	Finals = 3,
	End = 4,
}
