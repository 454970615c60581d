using System;
using SimpleJSON;
//store all subscription users
public class SubscribeRecord{

	/// <summary>
	/// Fields left out of the JSON stay 0; an expireTime of 0 reads as expired.
	/// </summary>
	public int id;
	public long expireTime;
	public long lastCollectedTime;

	public SubscribeRecord (JSONNode node)
	{

		if (node ["subscription_id"] != null) {
			id = node ["subscription_id"].AsInt;
		}

		if (node ["subscription_expire_time"] != null) {
			expireTime = node ["subscription_expire_time"].AsLong;
		}
			
		if (node ["last_collected_time"] != null) {
			lastCollectedTime = node ["last_collected_time"].AsLong;
		}

	}
	//return true if the subscription is still active
	public bool isActive {

		get {
			long now = GameTime.Instance.ServerUnixForCountDown;
			// Inclusive: a record expiring exactly at the current server second is still active.
			return  expireTime >= now;
		}

	}
	//return true if it i get today
	public bool canGet {
		
		get {
			long now = GameTime.Instance.ServerUnixForCountDown;
			DateTime lastCollectTime = Utility.UnixtimeToDateTime (lastCollectedTime, true);
			DateTime currentServerTime = Utility.UnixtimeToDateTime (now, true);
			//server time and get item time can set the same at 0am
			bool enable = (lastCollectTime.Month != currentServerTime.Month || (lastCollectTime.Month == currentServerTime.Month
			                                                                    && lastCollectTime.Day < currentServerTime.Day));
			return enable;
		}
		
	}

}
