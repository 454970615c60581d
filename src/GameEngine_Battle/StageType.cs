namespace GameEngine_Battle
{
	/// <summary>
	/// Kind of stage a battle belongs to, read from the battle's "type".
	/// </summary>
	public enum StageType
	{
		Story,
		Coop,
		GuildCoop,
		GuildBoss,
	}
}
