/// <summary>
/// The main scene's menu page shown at the moment (one per bottom-bar button).
/// </summary>
public enum MenuPageEnum
{
	Unknown,
	Main,
	Team,
	Summon,
	Shop,
	Guild,
	Friend,
	Bag,
	ChapterMap,
}
