/*
 * Lazily created singleton that keeps one guarantee record per machine id. Banners subscribe to
 * each record's reactive point value. ClaimGuaranteeReward turns the callback-based API call into
 * an observable. UpdateGuaranteeRecord applies a server list of records by their id keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using SimpleJSON;
using UnityEngine;
using UniRx;

public class GachaManager 
{
    private static GachaManager _instance;
    private Dictionary<int, GachaGuaranteeRecord> guaranteeRecord = new Dictionary<int, GachaGuaranteeRecord>();

    public static GachaManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GachaManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Later GetRecordOf calls create new records. Subscribers still holding the old records stop
    /// receiving updates.
    /// </summary>
    public void resetRecord()
    {
    	guaranteeRecord.Clear();
    }
    /// <summary>
    /// Creates a missing record with zero points and returns the same object on later calls. This
    /// keeps banner subscriptions tied to the values that updates change.
    /// </summary>
    public GachaGuaranteeRecord GetRecordOf(int machineId)
    {
        if (!guaranteeRecord.ContainsKey(machineId))
        {
            guaranteeRecord.Add(machineId, new GachaGuaranteeRecord(machineId));
        }
        return guaranteeRecord[machineId];
    }

    /// <summary>
    /// On success, the record is updated before the reward array is emitted and the sequence
    /// completes. On failure, the observable errors with "Fail Claim".
    /// </summary>
    public IObservable<RewardData[]> ClaimGuaranteeReward(int machineId)
    {
        Subject<RewardData[]> promise = new Subject<RewardData[]>();

        Hashtable ht = new Hashtable();
        ht.Add("id", machineId);

		APIRequest.APICall(APIPath.ClaimGuaranteeReward, NetworkHandler.HTTP_METHOD_POST, ht, 
            (response) => 
            {
                if(response["guarantee_record"] != null)
                {
                    GetRecordOf(machineId).Update(response["guarantee_record"]);
                }

                promise.OnNext(
                    response["reward_list"].AsArray.Childs.Select((x) => new RewardData(x)).ToArray()
                );

                promise.OnCompleted();
            }, 
            () => 
            {
                promise.OnError(new System.Exception("Fail Claim"));
                promise.OnCompleted();
				},
                10,
                false,
                false,
                false
			);

        return promise.AsObservable();
    }

    public void UpdateGuaranteeRecord(JSONNode data)
    {
        // Entries whose key is not an integer, or whose update throws, are skipped, and the loop
        // carries on.
        foreach (var kv in data["guarantee_record_list"].JSONDict)
        {
            try
            {
                int key = int.Parse(kv.Key);
                GetRecordOf(key).Update(kv.Value);
            }
            catch(Exception)
            {
                continue;
            }
        }
    }
}

public class GachaGuaranteeRecord
{
    public int poolId;
    public ReactiveProperty<int> point;
    public ReactiveProperty<int> drawCount;

    public GachaGuaranteeRecord(int poolId)
    {
        this.poolId = poolId;
        this.point = new ReactiveProperty<int>();
        this.drawCount = new ReactiveProperty<int>();
    }

    /// <summary>
    /// Unlike the id constructor, this takes the starting point from the data. drawCount still
    /// starts at 0.
    /// </summary>
    public GachaGuaranteeRecord(JSONNode data)
    {
        this.poolId = data["pool_id"].AsInt;
        this.point = new ReactiveProperty<int>(data["point"].AsInt);
        this.drawCount = new ReactiveProperty<int>();
    }

    /// <summary>
    /// Writes only the point. drawCount is never touched here.
    /// </summary>
    public void Update(JSONNode data)
    {
        this.point.Value = data["point"].AsInt;
    }
}
