using System;
using SimpleJSON;

/// <summary>
/// Another player as seen from this one (a friend, a helper, a guild member or a ranked player):
/// the player data plus the friendship state, stamina gifting and co-op scores.
/// </summary>
public class TeamateData : PlayerData
{
	public enum FriendRequestStatus
	{
		NONE,
		PENDING,
		RESPONSE,
		ACCEPTED,
		REJECTED
	}

	public FriendRequestStatus FdStatus = FriendRequestStatus.NONE;

	/// <summary>
	/// True while stamina can still be given to this friend today.
	/// </summary>
	public bool CanGiveAP;

	/// <summary>
	/// When the friendship was made.
	/// </summary>
	public DateTime createTime;

	/// <summary>
	/// True once the friendship is older than a day; a newer friend cannot receive stamina yet.
	/// </summary>
	public bool isCreateOver24Hr;

	/// <summary>
	/// The number of a bot teammate, matched against the bot list of the friend selection page.
	/// </summary>
	public int playerID;

	/// <summary>
	/// The team a bot teammate brings, from the bot list.
	/// </summary>
	public JSONClass teamSelectorData;

	/// <summary>
	/// Pinned to the top of the chat list.
	/// </summary>
	public bool chatSortTop;

	public int CoopContribution;

	public int CoopDamageScore;

	public TeamateData() : base(null)
	{
	}

	public TeamateData(JSONNode dataNode) : base(dataNode)
	{
	}

	/// <summary>
	/// Unlike the player's own profile, another player's node keeps the friend type worked out
	/// from the player's friend list and does not load the local settings.
	/// </summary>
	public override void SetUserProfile(JSONNode dataNode)
	{
		if (dataNode.Count > 0)
		{
			importServerData(dataNode);
		}
	}

	public void importServerData(JSONNode dataNode)
	{
		SetPlayerInfo(dataNode);

		PlayerData me = MainGameController.RunningGame.playerInfo;
		if (dataNode["is_friend"] != null)
		{
			playerType = dataNode["is_friend"].AsBool ? PlayerDataType.Friend : PlayerDataType.NotFriend;
		}
		else if (me != null && me != this && me.FriendIDList.Contains(UserID))
		{
			playerType = PlayerDataType.Friend;
		}

		if (dataNode["fd_status"] != null)
			FdStatus = (FriendRequestStatus)dataNode["fd_status"].AsInt;

		if (dataNode["can_give_ap"] != null)
			CanGiveAP = dataNode["can_give_ap"].AsBool;

		if (dataNode["fd_create_time"] != null)
		{
			DateTime created;
			if (DateTime.TryParse(dataNode["fd_create_time"].Value, out created))
			{
				createTime = created;
				isCreateOver24Hr = (GameTime.Instance.ServerTime - created).TotalHours >= 24;
			}
		}

		if (dataNode["player_id"] != null)
			playerID = dataNode["player_id"].AsInt;

		if (dataNode["chat_top"] != null)
			chatSortTop = dataNode["chat_top"].AsBool;

		if (dataNode["coop_contribution"] != null)
			CoopContribution = dataNode["coop_contribution"].AsInt;

		if (dataNode["damage"] != null)
			CoopDamageScore = dataNode["damage"].AsInt;
	}
}
