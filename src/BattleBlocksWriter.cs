/*
 * Serializes destroyed-block counts into JSON. BattleBlocksWriter keeps a round object keyed by
 * move number, where each key holds an array of count objects built by the static
 * BlocksWriter.Write. It hands that object to the base writer under "destroy". BlocksWriter writes
 * either record.current or every record since periodIndex.
 */
using System;
using UnityEngine;
using SimpleJSON;

public class BattleBlocksWriter : BattleWriter
{
    // 紀錄所有的數值，key一定是string
    public JSONNode round = JSONNode.Parse("{}");

    public class BlocksWriter : BattleWriter
    {
        public BlockCounter record;
        /// <summary>
        /// When true, record.current is written into root and the base writer produces the result.
        /// When false, a standalone array is returned instead.
        /// </summary>
        public Boolean lastOnly = true;

        public override JSONNode Write()
        {
            if (record != null)
            {
                if (lastOnly)
                {
                    var current = record.current;
                    Write(this.root, current);
                }
                else
                {
                    var array = new JSONArray();
                    // Collects records from periodIndex to the end, e.g. periodIndex 2 with 5
                    // records yields three objects. This branch returns without calling
                    // base.Write.
                    for (var i = record.periodIndex; i < record.records.Count; i++)
                    {
                        JSONNode write = JSONNode.Parse("{}");
                        Write(write, record.records[i]);
                        array.Add(write);
                    }
                    return array;
                }
            }

            return base.Write();
        }

        /// <summary>
        /// Writes only positive counts, each under a short key, so zero counts are absent from the
        /// output object.
        /// </summary>
        static public void Write(JSONNode parent, BlockCounter.CountSet curr)
        {
            // 基本符石屬性
            if (curr.r > 0) parent["r"] = new JSONData(curr.r);
            if (curr.b > 0) parent["b"] = new JSONData(curr.b);
            if (curr.g > 0) parent["g"] = new JSONData(curr.g);
            if (curr.y > 0) parent["y"] = new JSONData(curr.y);

            if (curr.heal1 > 0) parent["h1"] = new JSONData(curr.heal1);
            if (curr.heal2 > 0) parent["h2"] = new JSONData(curr.heal2);
            if (curr.heal3 > 0) parent["h3"] = new JSONData(curr.heal3);

            if (curr.bomb1 > 0) parent["b1"] = new JSONData(curr.bomb1);
            if (curr.bomb2 > 0) parent["b2"] = new JSONData(curr.bomb2);
            if (curr.bomb3 > 0) parent["b3"] = new JSONData(curr.bomb3);

            if (curr.line1 > 0) parent["l1"] = new JSONData(curr.line1);
            if (curr.line2 > 0) parent["l2"] = new JSONData(curr.line2);
            if (curr.line3 > 0) parent["l3"] = new JSONData(curr.line3);

            if (curr.thunder1 > 0) parent["t1"] = new JSONData(curr.thunder1);
            if (curr.thunder2 > 0) parent["t2"] = new JSONData(curr.thunder2);
            if (curr.thunder3 > 0) parent["t3"] = new JSONData(curr.thunder3);
        }
    }

    public override JSONNode Write()
    {
        // round is attached under "destroy" before the base writer serializes, so every Add must
        // come before Write.
        this["destroy"] = this.round;
        return base.Write();
    }

    public override void Reset()
    {
        base.Reset();
        this.round = JSONNode.Parse("{}");
    }

    // 紀錄move的資訊，每個move會有一群資料
    internal void Add(int move, BlockCounter.CountSet destroy)
    {
        // A move with a zero total adds nothing, so its key never appears. Repeated calls for the
        // same move append to that move's array.
        if (destroy.total > 0)
        {
            var key = move.ToString();
            if (this.round[key] == null) this.round[key] = new JSONArray();
            JSONNode d_sets = JSONNode.Parse("{}");
            BlocksWriter.Write(d_sets, destroy);

            this.round[key].Add(d_sets);
        }
    }
}
