/// <summary>
/// Choice of direction for a shake, used as a plain enum value.
/// </summary>
public enum ShakeDirection
{
	Anywhere,
	All,
	Horisonal,
	Vertical,
}
