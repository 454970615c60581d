/// <summary>
/// What the co-op lobby page is doing: creating a room or joining one.
/// </summary>
public enum CoopLobbyPageMode
{
	CreateRoom,
	JoinRoom,
}
