/// <summary>
/// The tabs of the guild lobby page, by their tab bar index.
/// </summary>
public static class GuildTabSwitcher
{
	public enum SubPageSelect
	{
		GuildMember = 0,
		GuildApply = 1,
	}
}
