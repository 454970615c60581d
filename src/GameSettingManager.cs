/// <summary>
/// Tells whether the game's settings from the server are in place.
/// </summary>
public class GameSettingManager
{
	private static GameSettingManager _instance;

	public static GameSettingManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameSettingManager();
			}
			return _instance;
		}
	}

	/// <summary>True once the system settings have been read into ServerSettingManager.</summary>
	public bool isReady()
	{
		return ServerSettingManager.Instance.Inited;
	}
}
