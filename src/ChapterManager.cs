/// <summary>
/// Chapter values shared by the chapter pages.
/// </summary>
public static class ChapterManager
{
	// Crown reward boxes per chapter (crown_required_1 to crown_required_3 of ChapterData).
	public const int MAX_Chapter_REWARD_STAGE = 3;
}
