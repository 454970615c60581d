using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The wheel of fortune state kept for the session: the player's record of each wheel and the
/// purchase counts of each wheel's shop (wheel id to shop setting id to count).
/// </summary>
public class WheelEventManager
{
	private static WheelEventManager _instance;

	public static WheelEventManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new WheelEventManager();
			}
			return _instance;
		}
	}

	public UserWheelData normalRecord = new UserWheelData((int)WheelType.Normal);
	public UserWheelData richRecord = new UserWheelData((int)WheelType.Rich);
	public Dictionary<string, Dictionary<string, int>> UserPurchaseRecord = new Dictionary<string, Dictionary<string, int>>();

	/// <summary>
	/// The wheel event running now; an empty id when none is.
	/// </summary>
	public WheelEventSetting GetCurrentEvent()
	{
		return InfoManagerOf<WheelEventSetting>.instance.InfoMap.Values.FirstOrDefault(x => x.timeSlot != null && x.timeSlot.inTime());
	}

	public WheelEventSetting GetEventByID(string eventId)
	{
		return InfoManagerOf<WheelEventSetting>.instance.Get(eventId);
	}

	public bool IsOpen()
	{
		WheelEventSetting current = GetCurrentEvent();
		return !string.IsNullOrEmpty(current.id);
	}

	/// <summary>
	/// Records a purchase count of a wheel's shop item; an empty setting id only makes sure the
	/// wheel has a record.
	/// </summary>
	public void UpdatePurchaseRecord(string wheelId, string settingId, int purchaseCount)
	{
		Dictionary<string, int> record;
		if (!UserPurchaseRecord.TryGetValue(wheelId, out record))
		{
			record = new Dictionary<string, int>();
			UserPurchaseRecord[wheelId] = record;
		}
		if (!string.IsNullOrEmpty(settingId))
		{
			record[settingId] = purchaseCount;
		}
	}
}
