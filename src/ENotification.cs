/// <summary>
/// Keys of the notification and play switches kept in the local setting file
/// (Config.GetNotificationSetting).
/// </summary>
public static class ENotification
{
	public const string FULL_AP = "FULL_AP";
	public const string DAILY_LOGIN = "DAILY_LOGIN";
	public const string GUILD_BOSS = "GUILD_BOSS";
	public const string FREE_GACHA = "FREE_GACHA";
	public const string COOP_FD = "COOP_FD";
	public const string COOP_GUILD = "COOP_GUILD";
	public const string PLAY_STORY = "PLAY_STORY";
	public const string SKILL_CONFIRM = "SKILL_CONFIRM";
	public const string SKIP_PET_SKILL_ANI = "SKIP_PET_SKILL_ANI";
	public const string SKIP_GOD_SKILL_ANI = "SKIP_GOD_SKILL_ANI";
	public const string SPEED_UP_AUTO_CONNECT = "SPEED_UP_AUTO_CONNECT";
	public const string END_EXPEDITON = "END_EXPEDITON";
	public const string END_EXPLORE = "END_EXPLORE";
}
