/*
 * Wraps wheel server calls as UniRx observables: each method creates a Subject, sends an API
 * request, and in its callbacks emits one value and completes, or emits an error. A single
 * instance is created lazily on first access. Purchase records are kept per wheel in
 * WheelEventManager, so a query for a wheel already present there is answered from it after a 0.1
 * second timer instead of the network.
 */
using System;
using System.Collections;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using System.Linq;

public class WheelService
{
    static WheelService _instance;
    public static WheelService instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new WheelService();
            }
            return _instance;
        }
    }

    public IObservable<Dictionary<string, int>> QueryUserPurchaseRecord(string wheelId)
    {
        var promise = new Subject<Dictionary<string, int>>();
        var packet = new Hashtable();
        packet.Add("wheel_id", wheelId);
        //Purchasing will broadcast directly to the manager
        if (WheelEventManager.Instance.UserPurchaseRecord.ContainsKey(wheelId))
        {
            // A Subject does not replay values, so the timer delays the cached answer until after
            // the caller has subscribed to the returned observable.
            Observable.Timer(TimeSpan.FromSeconds(0.1f)).Subscribe(_ =>
                                                                   {
                promise.OnNext(WheelEventManager.Instance.UserPurchaseRecord[wheelId]);
                    promise.OnCompleted();
            });
            return promise.AsObservable();
        }
        else
        {
            //Querying will update the Record for extenal services.
            WheelEventManager.Instance.UpdatePurchaseRecord(wheelId, string.Empty, 0);

            APIRequest.APICall(APIPath.WheelPurchaseRecrod, NetworkHandler.HTTP_METHOD_GET, packet, (response) =>
            {
                if (response["user_shop_record"] != null)
                {
                    var responseData = response["user_shop_record"];
                    foreach (var kv in responseData.JSONDict)
                    {
                        // Each entry of user_shop_record passes its setting_id and purchase_count
                        // to the manager under this wheel id.
                        WheelEventManager.Instance.UpdatePurchaseRecord(wheelId, (string)kv.Value["setting_id"], kv.Value["purchase_count"].AsInt);
                    }

                }
                promise.OnNext(WheelEventManager.Instance.UserPurchaseRecord[wheelId]);
                promise.OnCompleted();

            }, () => {
                promise.OnError(new Exception("Query wheel record fail"));
                    promise.OnCompleted();
            });
        }
        return promise.AsObservable();


    }

	public IObservable<UserWheelData> QueryUserRecord(WheelType wheelType)
   	{
		var promise = new Subject<UserWheelData>();
		var packet = new Hashtable();
		packet.Add("type", (int)wheelType);
		APIRequest.APICall(
			APIPath.QueryUserWheelRecord,
			NetworkHandler.HTTP_METHOD_GET,
			packet,
			(response) => {
				var record = new UserWheelData(response["user_record"]);
				// WheelEventManager's record for this wheel type is updated before the new record
				// is emitted to subscribers.
				wheelType.GetUserRecord().Update(record);
				promise.OnNext(record);
				promise.OnCompleted();

			},()=>{
				promise.OnError(new System.Exception("Query wheel record fail"));
                promise.OnCompleted();
			}
		);
		return promise.AsObservable();
   	}

	public IObservable<UserWheelData> PurchaseToken(WheelType wheelType, int amount, int cost)
	{
		var promise = new Subject<UserWheelData>();
		var packet = new Hashtable();
		packet.Add("type", (int)wheelType);
		packet.Add("amount", amount);
		packet.Add("cost", cost);
		APIRequest.APICall(
			APIPath.PurchaseWheelToken,
			NetworkHandler.HTTP_METHOD_POST,
			packet,
			(response) => {
				// Unlike QueryUserRecord, the returned record is not written to the manager here;
				// only the caller receives it.
				var record = new UserWheelData(response["user_record"]);
				promise.OnNext(record);
				promise.OnCompleted();
			},()=>{
				promise.OnError(new System.Exception("Purchase Wheel Token Fail!"));
                promise.OnCompleted();

			}
		);
		return promise.AsObservable();
	}

    public IObservable<SpinResult> Spin(bool isMulti, int eventId, int cost)
    {
		var packet = new Hashtable();
		packet.Add("id", eventId);
		packet.Add("cost", cost);
		// The server receives multi as 1 or 0 rather than as a boolean.
		packet.Add("multi",isMulti?1:0);
		var promise = new Subject<SpinResult>();

		APIRequest.APICall(APIPath.SpinWheel, 
			NetworkHandler.HTTP_METHOD_POST,
			packet,
			(response) => {
				promise.OnNext(new SpinResult(response));
				promise.OnCompleted();
			},()=>{
				promise.OnError(new Exception("Spin Error"));
			    promise.OnCompleted();

			},10f, false, false, false, ()=>{
				promise.OnError(new Exception("Data Update"));
				         promise.OnCompleted();
			}
		);
		return promise.AsObservable();
    }

	/// <summary>
	/// Ignores both arguments and emits a default SpinResult after two seconds, so its rewards
	/// array is null and record holds default values.
	/// </summary>
	public IObservable<SpinResult> MockSpin(string eventId, int amount)
	{
		var promise = new Subject<SpinResult>();

		Observable.Timer(TimeSpan.FromSeconds(2f)).Subscribe(x => {
			promise.OnNext(new SpinResult());
			promise.OnCompleted();
		});
		return promise.AsObservable();
	}

}

public struct SpinResult
{
    public string[] rewards;
    public UserWheelData record;

    public SpinResult(JSONNode node)
    {
        // Keeps only the id of each reward_list entry, in the order the server sent them.
        rewards = node["reward_list"].AsArray.Childs.Select(x => x["id"].Value).ToArray();
        record = new UserWheelData(node["user_record"]);
    }

    public override string ToString()
    {
        // Prints the number of rewards, not their ids.
        return string.Format("[SpinResult: rewards={0}, record={1}]", rewards.Length, record);
    }


}
