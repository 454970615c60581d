/// <summary>
/// Which clock tower chapter is shown: the event stages or the daily stages.
/// </summary>
public enum ClockTowerChapterType
{
	EventStage,
	DailyStage,
}
