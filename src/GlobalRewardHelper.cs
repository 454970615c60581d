/// <summary>
/// Reads the player's global reward claims.
/// </summary>
public static class GlobalRewardHelper
{
	public static bool isClaimed(GlobalRewardConditionSetting condition)
	{
		GlobalRewardProgress progress;
		if (MainGameController.RunningGame.playerInfo.globalRewardProgress.TryGetValue(condition.eventId, out progress))
		{
			return progress.claimedSettingIds.Contains(condition.settingId);
		}
		return false;
	}
}
