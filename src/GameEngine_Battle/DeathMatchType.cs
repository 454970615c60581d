namespace GameEngine_Battle
{
	/// <summary>
	/// Status of a death match season in order; the number is the server's season status.
	/// </summary>
	public enum DeathMatchType
	{
		NONE = 0,
		QUALIFIER,
		FIXURE_PREP,
		FIXURE_START,
		FIXURE_END,
		GEN_FINAL_32,
		FINAL_32_PREP,
		FINAL_32_LOCK,
		FINAL_32_START,
		FINAL_32_RESULT,
		FINAL_16_PREP,
		FINAL_16_LOCK,
		FINAL_16_START,
		FINAL_16_RESULT,
		FINAL_8_PREP,
		FINAL_8_LOCK,
		FINAL_8_START,
		FINAL_8_RESULT,
		FINAL_4_PREP,
		FINAL_4_LOCK,
		FINAL_4_START,
		FINAL_4_RESULT,
		FINAL_PREP,
		FINAL_LOCK,
		FINAL_START,
		FINAL_RESULT,
		SEASON_END,
		REWARD,
		FINAL_ENTER = FINAL_RESULT,
	}
}
