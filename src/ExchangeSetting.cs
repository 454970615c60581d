/*
 * Holds the header fields of an exchange event read from a JSON node: id, event id, banner URL and
 * a timeslot with its type.
 */
using System;
using SimpleJSON;

public class ExchangeSetting
{
	int m_id;
	string m_eventId;
	string m_bannerUrl;
	int m_timeSlotType;

	PlayerData.Timeslot m_timeSlot;

	public ExchangeSetting()
	{
		// An id of -1 marks a setting that was not loaded from a node.
		m_id = -1;
		m_timeSlotType = 0;
	}

	public ExchangeSetting(JSONNode node)
	{
		if (node != null) {
			m_id = node [Extensions.DATA_KEY_ID].AsInt;
			m_eventId = node [Extensions.DATA_KEY_EVENT_ID].Value;
			m_bannerUrl = node [Extensions.DATA_KEY_BANNER_URL].Value;
			string mainImg = node [Extensions.DATA_KEY_MAIN_IMAGE].Value;
			string bannerImg = node [Extensions.DATA_KEY_BANNER_IMAGE].Value;

			// The timeslot is keyed by the id's string form, so it is tied to this exchange's id.
			m_timeSlot = new PlayerData.Timeslot (m_id.ToString (), node [Extensions.DATA_KEY_TIMESLOT_DETAIL]);
			m_timeSlotType = node [Extensions.DATA_KEY_TIMESLOT_TYPE].AsInt;

		}
	}

	public PlayerData.Timeslot ExchangeSettingTimeSlot
	{
		get
		{
			return m_timeSlot;
		}
	}

	public string EventId
	{
		get
		{
			return m_eventId;
		}
	}

	public String GetBannerUrl
	{
		get
		{
			return m_bannerUrl;
		}
	}

}
