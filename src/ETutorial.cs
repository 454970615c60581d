/// <summary>
/// Battle ids and thresholds of the tutorial: the prologue story battles are 990 to 993 (see
/// ChapterMap_UserGuide), the first map battle is 1.
/// </summary>
public static class ETutorial
{
	public const string TUTORIAL_BEGINNING_STORY_1 = "990";
	public const string TUTORIAL_BEGINNING_STORY_2 = "991";
	public const string TUTORIAL_BEGINNING_STORY_3 = "992";
	public const string TUTORIAL_MAP_1_POINT_1_STAGE_1_ID = "1";
	// Level the pet level-up tutorial asks the player to reach before confirming.
	public const int TUTORIAL_LEVEL_UP_THREASHOLD = 5;
}
