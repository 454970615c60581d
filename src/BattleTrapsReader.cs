/*
 * Reads a JSON object of trap entries keyed by string, each holding an integer list.
 * BattleRoundReader subtracts every listed number from expected player HP.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

public class BattleTrapsReader : BattleReader
{
    public Dictionary<String, TrapsReader> dict = new Dictionary<String, TrapsReader>();

    public override void Read(JSONNode node)
    {
        base.Read(node);

        foreach (String key in node.Keys)
        {
            // A repeated key replaces its entry, while keys from earlier reads stay in dict.
            dict[key] = new TrapsReader();
            dict[key].Read(node[key]);
        }
    }

    public class TrapsReader : BattleReader
    {
        public List<Int32> list = new List<Int32>();

        public override void Read(JSONNode node)
        {
            base.Read(node);

            list.AddRange(ReadInt(node.AsArray));
        }
    }
}
