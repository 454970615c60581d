/*
 * Holds one exchange entry read from a JSON node: the cost items the player must hand in, the
 * rewards it grants, a purchase limit and a claim status, plus event fields. The JSON constructor
 * fills the fields and builds both lists. IsEnoughExchangeItems then walks the cost list and
 * compares each required amount with the player's current asset count, while CanBuy and IsClaimed
 * read the counters and the status. BoughtCount is never read from JSON, so it stays 0 until a
 * caller sets it.
 */
using System.Collections.Generic;
using SimpleJSON;

public class ExchangeItemData
{
	private List<RewardData> m_exchangeDataList;
	private List<RewardData> m_rewardDataList;
	private int m_settingId;
	private int m_buyLimit;
	private ExchangeItemElement.StatusType m_status;
	private int m_boughtCnt;

	// A player's record of a collect-and-exchange event (PlayerData.exchangeItemRecord).
	public string event_id;
	public string community_id;
	public int completed_step_count;
	public bool second_step_has_reward;
	/// <summary>
	/// Leaves every field at its default, so both lists stay null.
	/// </summary>
	public ExchangeItemData()
	{
		
	}
	public ExchangeItemData(JSONNode node)
	{
		// A null node leaves the object in the same state as the parameterless constructor.
		if(node != null)
		{
			m_settingId = node["setting_id"].AsInt;
			m_buyLimit = node["buy_limit"].AsInt;
			m_status = (ExchangeItemElement.StatusType)node["status"].AsInt;
			event_id = node["event_id"].Value;
			community_id = node["community_id"].Value;
			completed_step_count = node["completed_step_count"].AsInt;
			second_step_has_reward = node["second_step_has_reward"].AsBool;
		    // Each list is created only when its key yields an array. When the key yields nothing,
		    // or something that is not an array, the list stays null rather than empty.
		    JSONNode n1 = node["cost_list"];
		    if (n1 != null)
		    {
		        JSONArray costList = n1.AsArray;
		        if(costList != null)
		        {
		            m_exchangeDataList = new List<RewardData>();
		            foreach (JSONNode n2 in costList)
		            {
		                m_exchangeDataList.Add(new RewardData(n2));
		            }
		        }
                
		    }

		    JSONNode n3 = node["reward_list"];

		    if (n3 != null)
		    {
		        JSONArray rewardList = n3.AsArray;
		        if(rewardList != null)
		        {
		            m_rewardDataList = new List<RewardData>();
		            foreach (JSONNode n4 in rewardList)
		            {
		                m_rewardDataList.Add(new RewardData(n4));
		            }
		        }
                
		    }
		}

		
		
	}

	/// <summary>
	/// Looks up the player's holding of the asset in cost entry number item and compares it with
	/// that entry's Value. For example, holding 3 against a Value of 5 returns false.
	/// </summary>
	private bool CheckExchangeitemAvailable(int item)
	{
		PlayerData data = MainGameController.RunningGame.playerInfo;
		int count = data.GetAssetCount(ExchangeDataList[item].RewardType , ExchangeDataList[item].AssetId);
		return count >= ExchangeDataList[item].Value;

	}

	public bool IsClaimed()
	{
		return this.m_status == ExchangeItemElement.StatusType.Claimed;
	}

	public bool CanBuy()
	{
		// Strict less-than, so with BuyLimit 2 and BoughtCount 2 this returns false. A BuyLimit of
		// 0 also gives false while BoughtCount is 0 or more.
		return this.BoughtCount < this.BuyLimit;
	}

	/// <summary>
	/// Returns false at the first cost entry the player cannot cover. An empty cost list returns
	/// true.
	/// </summary>
	public bool IsEnoughExchangeItems()
	{
		for(int i=0; i< this.ExchangeDataList.Count; i++)
		{
			if(this.CheckExchangeitemAvailable(i) == false)
			{
				return false;
			}
		}
		return true;
	}

	#region  Getter & Setter
	public int SettingId
	{
		get{ return m_settingId;}
	}
	
	public int BuyLimit
	{
		get{ return m_buyLimit;}
	}
	
	public int BoughtCount
	{
		get{ return m_boughtCnt;}
		set{ m_boughtCnt = value;}
	}

	public ExchangeItemElement.StatusType Status
	{
		get{ return m_status;}
		set{ m_status = value;}
	}
	/// <summary>The status number, as ExchangeItemStatus compares it.</summary>
	public int status
	{
		get{ return (int)m_status;}
	}
	public List<RewardData> ExchangeDataList
	{
		get{ return m_exchangeDataList;}
	}
	public List<RewardData> RewardDataList
	{
		get{ return m_rewardDataList;}
	}
	#endregion
}
