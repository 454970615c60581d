/// <summary>
/// Where the player is while the global socket is in use; 0 means no socket battle.
/// </summary>
public enum SocketState
{
	InBattleGuild = 1,
}
