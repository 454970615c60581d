/*
 * Event stage progress type that derives from DataEventBattle but redeclares the same fields,
 * properties and index constants, so each object carries two parallel copies. The base constructor
 * fills the base copy, and this constructor parses the same array again into the subclass copy.
 * Code holding a DataEventBattle reference reads the base copy; code holding a DataEventStage
 * reads this one.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class DataEventStage : DataEventBattle
{
    /// <summary>
    /// Same slot numbers as the base constants; IDX_IS_LOCKED hides the base constant of that name.
    /// </summary>
    public const int IDX_IS_LOCKED = 0;
    public const int IDX_UNLOCK_COUNT = 1;
    public const int IDX_COMPLETE_COUNT = 2;
    public const int IDX_VERSION = 3;
    public const int IDX_DAILY_COMPLETE_COUNT = 4;

    public const int IDX_RESET_COUNT = 6;

    public DataEventStage(string stageID, SimpleJSON.JSONNode nodeData) : base(stageID, nodeData)
    {
        this.ID = stageID;
        this.IsLocked = (nodeData.AsArray.Count >= 0 && nodeData.AsArray[IDX_IS_LOCKED].AsInt == 0);
        this._unlockCount = nodeData.AsArray.Count < IDX_UNLOCK_COUNT ? 0 : nodeData.AsArray[IDX_UNLOCK_COUNT].AsInt;
        this._completeCount = nodeData.AsArray.Count < IDX_COMPLETE_COUNT ? 0 : nodeData.AsArray[IDX_COMPLETE_COUNT].AsInt;
        this._version = nodeData.AsArray.Count < IDX_VERSION ? 0 : nodeData.AsArray[IDX_VERSION].AsInt;
        this._dailyCompleteCount = nodeData.AsArray.Count < IDX_DAILY_COMPLETE_COUNT ? 0 : nodeData.AsArray[IDX_DAILY_COMPLETE_COUNT].AsInt;
        this._resetCount = nodeData.AsArray.Count < IDX_RESET_COUNT ? 0 : nodeData.AsArray[IDX_RESET_COUNT].AsInt;
    }

    /// <summary>
    /// Resets the hiding counters as well as the base ones, whichever declared type it is called
    /// through.
    /// </summary>
    public override void CheckVersion(int version)
    {
        // Clears the base copy against the base _version first, then the subclass copy against its
        // own _version. After parsing, both versions hold the same value, but setting Version
        // through one type changes only that copy.
        base.CheckVersion(version);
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
