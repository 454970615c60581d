using SimpleJSON;

/// <summary>
/// One finalist of the top-32 bracket. status is the best place reached so far (32, 16, 8, 4, then
/// 1 to 4 once the final and third-place matches are played); id is the bracket position.
/// </summary>
public class DeathMatchFinalPlayerInfo
{
	public int id;
	public int groupId;
	public string userId = string.Empty;
	public string userName = string.Empty;
	public int rank;
	public int status;
	/// <summary>
	/// Marks the pairing shown to a player who is not in the bracket.
	/// </summary>
	public bool isTarget;

	public DeathMatchFinalPlayerInfo(JSONNode node)
	{
		id = node["id"].AsInt;
		groupId = node["group_id"].AsInt;
		userId = node["user_id"].Value;
		userName = node["display_name"].Value;
		rank = node["lv"].AsInt;
		status = node["status"].AsInt;
		isTarget = node["is_target"].AsBool;
	}
}
