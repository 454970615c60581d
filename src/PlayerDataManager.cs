using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Keeps one TeamateData per other player, keyed by user id, so friend lists, guild lists and
/// battle helpers share the same object.
/// </summary>
public class PlayerDataManager
{
	private static PlayerDataManager _manager;

	public static PlayerDataManager Manager
	{
		get
		{
			if (_manager == null)
			{
				_manager = new PlayerDataManager();
			}
			return _manager;
		}
	}

	/// <summary>
	/// The signed-in player's own data node (message.user, purchase.user_upgrade, purchase.user_item).
	/// </summary>
	public static JSONNode PlayerDataNode = new JSONClass();

	public Dictionary<string, TeamateData> dataPlayerList = new Dictionary<string, TeamateData>();

	public TeamateData AddPlayer(JSONNode dataNode)
	{
		return AddPlayer(dataNode["user_id"].Value, dataNode);
	}

	/// <summary>
	/// A known player is updated from the node; an unknown one is created.
	/// </summary>
	public TeamateData AddPlayer(string userId, JSONNode dataNode)
	{
		TeamateData player;
		if (dataPlayerList.TryGetValue(userId, out player))
		{
			player.SetUserProfile(dataNode);
		}
		else
		{
			player = new TeamateData(dataNode);
			dataPlayerList[userId] = player;
		}
		return player;
	}
}
