/// <summary>
/// Guild limits.
/// </summary>
public static class EGuild
{
	public const int MAX_GUILD_CO_LEADER = 2;
}
