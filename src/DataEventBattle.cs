/*
 * Holds one event stage's progress, parsed by position from a JSON array. Slot 0 is the lock flag,
 * slots 1 to 4 hold the unlock, complete, version and daily complete values, and slot 6 holds the
 * reset count; slot 5 is not read. CheckVersion lets the caller discard the counters when the
 * stored version differs from the current one.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class DataEventBattle
{
    public const int IDX_IS_LOCKED = 0;
    public const int IDX_IS_UNLOCK_COUNT = 1;
    public const int IDX_IS_COMPLETE_COUNT = 2;
    public const int IDX_IS_VERSION = 3;
    public const int IDX_IS_DAILY_COMPLETE_COUNT = 4;

    public const int IDX_IS_RESET_COUNT = 6;

    public DataEventBattle(string stageID, SimpleJSON.JSONNode nodeData)
    {
        this.ID = stageID;
        // IsLocked depends only on slot 0: it is true when that value is 0.
        this.IsLocked = (nodeData.AsArray.Count >= 0 && nodeData.AsArray[IDX_IS_LOCKED].AsInt == 0);
        // Each counter falls back to 0 when Count is below its index constant.
        this._unlockCount = nodeData.AsArray.Count < IDX_IS_UNLOCK_COUNT ? 0 : nodeData.AsArray[IDX_IS_UNLOCK_COUNT].AsInt;
        this._completeCount = nodeData.AsArray.Count < IDX_IS_COMPLETE_COUNT ? 0 : nodeData.AsArray[IDX_IS_COMPLETE_COUNT].AsInt;
        this._version = nodeData.AsArray.Count < IDX_IS_VERSION ? 0 : nodeData.AsArray[IDX_IS_VERSION].AsInt;
        this._dailyCompleteCount = nodeData.AsArray.Count < IDX_IS_DAILY_COMPLETE_COUNT ? 0 : nodeData.AsArray[IDX_IS_DAILY_COMPLETE_COUNT].AsInt;
        this._resetCount = nodeData.AsArray.Count < IDX_IS_RESET_COUNT ? 0 : nodeData.AsArray[IDX_IS_RESET_COUNT].AsInt;
    }

    public virtual void CheckVersion(int version)
    {
        // A mismatch zeroes all four counters but leaves Version and IsLocked unchanged, so with a
        // stored version of 2, every later call with 3 zeroes them again.
        if(this._version != version)
        {
            this._unlockCount = this._completeCount = this._dailyCompleteCount = this._resetCount = 0;
        }
    }

    private string _id = string.Empty;
    public string ID { get { return this._id; } set { this._id = value; } }

    private bool _locked = false;
    public bool IsLocked { get { return this._locked; } set { this._locked = value; } }

    private int _unlockCount = 0;
    public int UnlockCount { get { return this._unlockCount; } set { this._unlockCount = value; } }

    private int _completeCount = 0;
    public int CompleteCount { get { return this._completeCount; } set { this._completeCount = value; } }

    private int _dailyCompleteCount = 0;
    public int DailyCompleteCount { get { return this._dailyCompleteCount; } set { this._dailyCompleteCount = value; } }

    private int _version = 0;
    public int Version { get { return this._version; } set { this._version = value; } }

    private int _resetCount = 0;
    public int ResetCount { get { return this._resetCount; } set { this._resetCount = value; } }
}
