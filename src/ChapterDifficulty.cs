/// <summary>
/// Story chapter difficulty; the number is sent as the map group's difficulty.
/// </summary>
public enum ChapterDifficulty
{
	Normal = 0,
	Hard = 1,
	Expert = 2,
}
