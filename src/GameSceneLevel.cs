/// <summary>
/// The scenes MainGameMono loads; each loads the scene of the same name (the v2 user guide reuses
/// Game_LinkMatch).
/// </summary>
public enum GameSceneLevel
{
	Intro,
	Game_Login,
	MainGame_UserGuideScene,
	MainGameScene,
	Game_LinkMatch,
	Game_LinkMatch_UserGuide_v2,
	Game_PVP,
	Game_GuildRaid,
}
