/*
 * Groups trap damage by trap key. Hit appends damage to that key's TrapsWriter, creating it on
 * first use, and Write emits each key's damage array.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class BattleTrapsWriter : BattleWriter
{
	public Dictionary<string, TrapsWriter> dict = new Dictionary<string, TrapsWriter>();
	
	public override JSONNode Write ()
	{
		foreach( var kv in dict )
		{
			this[ kv.Key ] = kv.Value.Write();
		}
	
		return base.Write ();
	}

	public override void Reset ()
	{
		base.Reset ();
	
		// Keys are kept but their lists are emptied. A trap not hit again gives an empty array,
		// which the indexer leaves out.
		foreach( var kv in dict.Values )
			kv.Reset();
	}

	public void Hit( string which, int damage )
	{
		if ( !dict.ContainsKey( which ) )
			dict[ which ] = new TrapsWriter();
		
		dict[ which ].list.Add( damage );
	}

	public class TrapsWriter : BattleWriter
	{
		internal List<int> list = new List<int>();
		
		public override JSONNode Write ()
		{
			return BattleWriter.GetJSON( list );
		}
	
		public override void Reset ()
		{
			base.Reset ();
			list.Clear();
		}

	}
}
