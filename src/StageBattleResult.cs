/*
 * Plain record whose constructor copies its fourteen arguments, in order, into public fields of
 * the same names, with no checks and no copying: petIds and items are the caller's own list
 * objects, so later changes to those lists show here.
 */
using System.Collections.Generic;

/// <summary>
/// The outcome of a story battle as the analytics records it.
/// </summary>
public class StageBattleResult
{
	public string chapterId;
	public string stageId;
	public string stageName;
	public string difficulty;
	public string stageType;
	public List<string> petIds;
	public int reviveTimes;
	public int reviveGems;
	public int apConsume;
	public bool isWin;
	public int failAttempts;
	/// <summary>
	/// Stars and fail attempts are taken as given; nothing limits their range.
	/// </summary>
	public int stars;
	public List<RewardData> items;
	public int goldObtain;

	public StageBattleResult(string chapterId, string stageId, string stageName, string difficulty, string stageType, List<string> petIds, int reviveTimes, int reviveGems, int apConsume, bool isWin, int failAttempts, int stars, List<RewardData> items, int goldObtain)
	{
		this.chapterId = chapterId;
		this.stageId = stageId;
		this.stageName = stageName;
		this.difficulty = difficulty;
		this.stageType = stageType;
		this.petIds = petIds;
		this.reviveTimes = reviveTimes;
		this.reviveGems = reviveGems;
		this.apConsume = apConsume;
		this.isWin = isWin;
		this.failAttempts = failAttempts;
		this.stars = stars;
		this.items = items;
		this.goldObtain = goldObtain;
	}
}
