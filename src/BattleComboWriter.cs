/*
 * Holds a list of integers; Write serializes it through GetJSON, and Reset empties it after
 * resetting the base.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

public class BattleComboWriter : BattleWriter
{
    public List<Int32> list = new List<Int32>();

    public override JSONNode Write()
    {
        return GetJSON(this.list);
    }

    public override void Reset()
    {
        base.Reset();

        this.list.Clear();
    }
}
