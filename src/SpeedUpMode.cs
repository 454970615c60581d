/// <summary>
/// Speed-up setting with two states, Normal and Double.
/// </summary>
public enum SpeedUpMode
{
	Normal,
	Double,
}
