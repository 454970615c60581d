using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// One online reward event from the reward settings ("online_bonus_settings"): the program it
/// belongs to, how many steps it gives and each step's reward.
/// </summary>
public class OnlineRewardEventSetting : IStructWithKey
{
	public class Step
	{
		public int itemCategory;
		public string rewardDetails;

		public Step(JSONNode node)
		{
			itemCategory = node["item_category"].AsInt;
			rewardDetails = node["reward_details"].Value;
		}
	}

	public class Steps
	{
		public Step[] step = new Step[0];
	}

	/// <summary>Exchange records kept for a collected step.</summary>
	public class CollectItem
	{
		public List<ExchangeItemData> record = new List<ExchangeItemData>();
	}

	public string event_id;
	public int program_id;
	public int customStep;
	public Steps steps = new Steps();
	public List<CollectItem> censoredCollectItem = new List<CollectItem>();

	public OnlineRewardEventSetting(JSONNode node)
	{
		event_id = node["event_id"].Value;
		program_id = node["program_id"].AsInt;
		customStep = node["custom_step"].AsInt;

		List<Step> stepList = new List<Step>();
		foreach (JSONNode stepNode in node["steps"]["step"].AsArray)
		{
			stepList.Add(new Step(stepNode));
		}
		steps.step = stepList.ToArray();

		foreach (JSONNode collectNode in node["censored_collect_item"].AsArray)
		{
			CollectItem item = new CollectItem();
			foreach (JSONNode recordNode in collectNode["record"].AsArray)
			{
				item.record.Add(new ExchangeItemData(recordNode));
			}
			censoredCollectItem.Add(item);
		}
	}

	public string GenKey()
	{
		return event_id;
	}
}
