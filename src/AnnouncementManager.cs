using SimpleJSON;

/// <summary>
/// Keeps the announcement settings the server sends (with a maintenance answer).
/// </summary>
public class AnnouncementManager
{
	private static AnnouncementManager _instance;

	public static AnnouncementManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new AnnouncementManager();
			}
			return _instance;
		}
	}

	public JSONNode announcementData;

	public void GetAnnouncementData(JSONNode node)
	{
		announcementData = node;
	}
}
