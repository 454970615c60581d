/// <summary>
/// What unlocks a companion; the number is the server's criteria_type, which is also the number of
/// its description text (unlockCriteriaNDescription).
/// </summary>
public enum UnlockCriteriaType
{
	Money = 1,
	Summon = 2,
	VIPLevel = 3,
	Stage = 4,
	Rank = 5,
	CharacterFulfill = 6,
	Item = 7,
	Companion = 8,
}
