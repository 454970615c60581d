/*
 * Parses one exchange configuration node into its shared ExchangeSetting and a list of
 * ExchangeItemData, one entry per child of the "setting" node in GetNodes order. The parameterless
 * constructor and a null node leave both the settings and the list null.
 */
using System.Collections.Generic;
using SimpleJSON;

public class ExchangeItemSetting
{
	ExchangeSetting m_settings;

	List<ExchangeItemData> m_exchangeItemDataList;

	public ExchangeItemSetting()
	{
		
	}

	public ExchangeItemSetting(JSONNode node){
		
		if (node != null) {
			m_settings = new ExchangeSetting (node);
			m_exchangeItemDataList = new List<ExchangeItemData>();
			JSONNode tmpItemListSettings = node ["setting"];
			// A node without "setting" still yields settings and an empty list.
			if (tmpItemListSettings != null) {
				List<JSONNode> tmpItemSettingList = tmpItemListSettings.GetNodes ();
				foreach (JSONNode tmpItemSetting in tmpItemSettingList) {
					m_exchangeItemDataList.Add (new ExchangeItemData (tmpItemSetting));
				}
			}
		}
	}

	public List<ExchangeItemData> ExchangeItemDataList
	{
		get
		{
			return m_exchangeItemDataList;
		}
	}

	public ExchangeSetting ExchangeSettings
	{
		get
		{
			return m_settings;
		}
	}
}
