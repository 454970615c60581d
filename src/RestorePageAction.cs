using System.Collections;

/// <summary>
/// The page to restore when the main scene loads again, with what that page needs to rebuild itself
/// (keys such as "page_id", "stage", "battle", "chapter_id").
/// </summary>
public struct RestorePageAction
{
	public RestorePageId PageId;
	public Hashtable Info;

	public static class Page
	{
		// The plain map: nothing else to reopen.
		public const RestorePageId Map = RestorePageId.None;
	}
}
