using UnityEngine;

/// <summary>
/// The signed-in account as the analytics reports it: its id and the days since this device first
/// saw it.
/// </summary>
public class AccountInfo
{
	private static AccountInfo _instance;
	public static AccountInfo Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new AccountInfo();
			}
			return _instance;
		}
	}

	public string AccountId
	{
		get { return MainGameController.RunningGame.playerInfo.UserID; }
	}

	/// <summary>
	/// Whole days since the account first played on this device (0 on that day).
	/// </summary>
	public int GetRetentionDay()
	{
		string key = "first_play_" + AccountId;
		long now = GameTime.Instance.ServerUnixForCountDown;
		if (!PlayerPrefs.HasKey(key))
		{
			PlayerPrefs.SetString(key, now.ToString());
		}
		return (int)((now - long.Parse(PlayerPrefs.GetString(key))) / 86400);
	}
}
