/*
 * Builds one expedition record from a server JSON node, copying each field only when its key is
 * present, so absent keys leave the C# defaults (null, 0, the zero status). Rewards arrive as a
 * nested array and are kept grouped by stage.
 */
using System.Collections.Generic;
using SimpleJSON;

public class ExpeditionData
{
	public string userID;
	public int battleID;
	public ExpeditionStatus status;
	private long _startTime;
	public int duration;
	private long _endTime;
	public int totalStages;
	/// <summary>
	/// The outer list has one entry per stage, in JSON order, and each inner list holds that
	/// stage's rewards. It stays null if the node has no rewards key.
	/// </summary>
	public List<List<RewardData>> rewards;

	public long startTime 
	{
		get { return this._startTime; }
	}

	public long endTime 
	{
		get { return this._endTime; }
	}

	public ExpeditionData(JSONNode dataNode)
	{
		if (dataNode["user_id"] != null)
		{
			this.userID = dataNode["user_id"].Value;
		}

		if (dataNode["battle_id"] != null)
		{
			this.battleID = dataNode["battle_id"].AsInt;
		}

		if (dataNode["status"] != null)
		{
			this.status = (ExpeditionStatus)dataNode["status"].AsInt;
		}

		if (dataNode["start_time"] != null)
		{
			this._startTime = dataNode["start_time"].AsLong;
		}

		if (dataNode["duration"] != null)
		{
			this.duration = dataNode["duration"].AsInt;	
		}

		if (dataNode["end_time"] != null)
		{
			this._endTime = dataNode["end_time"].AsLong;
		}

		if (dataNode["total_stages"] != null)
		{
			this.totalStages = dataNode["total_stages"].AsInt;
		}

		if (dataNode["rewards"] != null)
		{
			this.rewards = new List<List<RewardData>>();
			foreach (JSONNode stageNode in dataNode["rewards"].AsArray)
			{
				List<RewardData> stageRewards = new List<RewardData>();
				foreach (JSONNode rewardNode in stageNode.AsArray)
				{
					RewardData rewardData = new RewardData(rewardNode);
					stageRewards.Add(rewardData);
				}
				this.rewards.Add(stageRewards);
			}
		}
	}
}
