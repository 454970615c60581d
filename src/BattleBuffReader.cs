/// <summary>
/// Reads back a buff written by BattleBuffWriter.
/// </summary>
public class BattleBuffReader : BattleReader
{
}
