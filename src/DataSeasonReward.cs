/*
 * Holds one season reward tier read from a JSON node. It keeps a title, a from/to pair, a display
 * position supplied by the caller, and a list of RewardData built from the node's "reward" array.
 */
using System.Collections.Generic;
using SimpleJSON;

public class DataSeasonReward
{
	private List<RewardData> m_RewardDataList;

	private int m_Position;

	private string m_Title;

	private int m_From;

	private int m_To;

	public int Position
	{
		get
		{
			return m_Position;
		}
		set
		{
			m_Position = value;
		}
	}

	public List<RewardData> RewardDataList
	{
		get
		{
			return m_RewardDataList;
		}
	}

	public string Title
	{
		get
		{
			return m_Title;
		}
		set
		{
			m_Title = value;
		}
	}

	public int From
	{
		get
		{
			return m_From;
		}
		set
		{
			m_From = value;
		}
	}

	public int To
	{
		get
		{
			return m_To;
		}
		set
		{
			m_To = value;
		}
	}

	/// <summary>
	/// With a null node every field keeps its default, so RewardDataList stays null rather than
	/// empty.
	/// </summary>
	public DataSeasonReward(JSONNode node, int position)
	{
		if (node != null)
		{
			Position = position;
			Title = (string)node["name"];
			From = node["from"].AsInt;
			To = node["to"].AsInt;
			m_RewardDataList = new List<RewardData>();
			// Each element of the "reward" array becomes one RewardData, kept in array order.
			foreach (JSONNode item in node["reward"].AsArray)
			{
				RewardData item2 = new RewardData(item);
				m_RewardDataList.Add(item2);
			}
		}
	}
}
