/*
 * Collects heal amounts for one round and writes them as JSON. Player heals go under "p". Under
 * "e" it writes the enemy list, or, when that list is empty, per-serial pet heal lists, which Heal
 * fills one value at a time.
 */
using UnityEngine;
using System.Collections.Generic;

using SimpleJSON;
using GameEngine_Battle;

public class BattleHealWriter : BattleWriter
{
	public List<int> player = new List<int>();
	public List<int> enemy = new List<int>();
	public Dictionary<string, List<int>> pets = new Dictionary<string, List<int>>();

	public override JSONNode Write ()
	{
		if (player.Count > 0)
			this[ "p" ] = BattleWriter.GetJSON(player);

		if (enemy.Count > 0)
			this[ "e" ] = BattleWriter.GetJSON(enemy);
		else if (pets.Count > 0)
		{
			JSONNode tmp = JSONNode.Parse("{}");
			foreach(var kv in pets)
				tmp[ kv.Key ] = BattleWriter.GetJSON(kv.Value);
			
			this[ "e" ] = tmp;
		}
		
		return base.Write();
	}
	
	public void Heal ( string serial, int heal )
	{
		if ( !pets.ContainsKey(serial) )
			pets[ serial ] = new List<int>();
		
		pets[ serial ].Add( heal );
	}

	public override void Reset ()
	{
		base.Reset ();
	
		player.Clear();
		enemy.Clear();
		pets.Clear();
	}
}
