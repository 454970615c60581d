/// <summary>
/// Keys of a player's fields in the server's user JSON.
/// </summary>
public static class PlayerConstants
{
	public const string KEY_USER_ID = "user_id";
	public const string KEY_USER_NICKNAME = "nickname";
	public const string KEY_USER_LEVEL = "level";
	public const string KEY_USER_DEFENSE = "defense";
	public const string KEY_USER_CHARACTER = "character";
}
