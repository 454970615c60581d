/// <summary>
/// The match data of a generated PvP result battle, from which both teams are built.
/// </summary>
public class MatchData
{
	/// <summary>Which side of the match a team is built from.</summary>
	public enum DataType
	{
		POSITIVE,
	}
}
