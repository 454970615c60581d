/// <summary>
/// Small battle rules shared by the battle and the pages around it.
/// </summary>
public static class CoreGameHelper
{
	/// <summary>The battle's per-frame input and logic run only while a battle is set up and not being left.</summary>
	public static bool CanUpdate(GameState state)
	{
		return state != GameState.GAME_NONE && state != GameState.SCENE_TRANSITION && state != GameState.EXIT;
	}

	/// <summary>The pause page opens only while the player has the board.</summary>
	public static bool CanPauseGame(GameState state)
	{
		return state == GameState.GAME_PLAYING || state == GameState.GAME_SELECT_BLOCK;
	}

	/// <summary>Chapters 997 and 998 are the clock tower's (daily and event stages).</summary>
	public static bool IsClockTowerChaper(string chapterId)
	{
		return chapterId == "997" || chapterId == "998";
	}

	/// <summary>Properties and block colours share their numbers (1 fire/red ... 5 dark, 6 any colour).</summary>
	public static int BlockTypeIntFromPropertyId(int propertyId)
	{
		return (int)(BlockType)propertyId;
	}
}
