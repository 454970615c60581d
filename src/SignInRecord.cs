/*
 * Holds a daily sign-in record parsed from a JSON node. Each field is set only when its key exists
 * and its value is not the literal string "null". canSign allows one sign-in per calendar day
 * after the last update.
 */
using System;
using SimpleJSON;

public class SignInRecord
{
	public string user_id;
	public string signID;
	public string groupID;
	public DateTime createTime;
	public DateTime updateTime;
	public bool finished;
	public string count = string.Empty;

	public SignInRecord(JSONNode dataNode = null)
	{
		if(dataNode != null)
		{
			JSONNode node = dataNode["user_id"];
			if(node != null && !node.Value.Equals("null"))
			{
				user_id = node.Value;
			}
			node = dataNode["setting_id"];
			if(node != null && !node.Value.Equals("null"))
			{
				signID = node.Value;
			}
			node = dataNode["count"];
			if(node != null && !node.Value.Equals("null"))
			{
				count = node.Value;
			}
			node = dataNode["group_id"];
			if(node != null && !node.Value.Equals("null"))
			{
				groupID = node.Value;
			}
			node = dataNode["create_time"];
			// An unparsable timestamp becomes MinValue. A missing or "null" one keeps
			// default(DateTime), which is also MinValue.
			if(node != null && !node.Value.Equals("null") && !DateTime.TryParse(node.Value, out createTime))
			{
				createTime = DateTime.MinValue;
			}
			node = dataNode["update_time"];
			if(node != null && !node.Value.Equals("null") && !DateTime.TryParse(node.Value, out updateTime))
			{
				updateTime = DateTime.MinValue;
			}
			node = dataNode["finished"];
			if(node != null && !node.Value.Equals("null"))
			{
				finished = node.AsBool;
			}
		}
	}

	public bool canSign(DateTime currentTime)
	{
		// Requires a strictly later time on a later calendar date. With an update at 23:00 on day
		// 1, 00:10 on day 2 returns true and 23:30 on day 1 returns false.
		if(currentTime.CompareTo(updateTime) > 0)
		{
			if(currentTime.Date.CompareTo(updateTime.Date) > 0)
			{
				return true;
			}
		}
		return false;
	}
}
