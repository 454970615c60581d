/*
 * Records each attack of a round as Attack entries, each holding its own Hit entries, and writes
 * the whole tree as a JSON array by calling Write on every nested writer. Reset empties the attack
 * list and rebuilds the node.
 */
using UnityEngine;
using System.Collections.Generic;
using GameEngine_Battle;
using SimpleJSON;

public class BattleHitWriter : BattleWriter
{
	public List<Attack> list = new List<Attack>();
	
	public override JSONNode Write ()
	{
		return BattleWriter.GetJSON<Attack>( list );
	}

	public override void Reset ()
	{
		base.Reset ();
		list.Clear();
	}

	public class Attack : BattleWriter
	{
		public string	serial	= string.Empty;
		public float charger;
		public List<float> baseExtra = new List<float>();
		public List<float> buffExtra = new List<float>();
		public List<Hit> hits	= new List<Hit>();
		
		public int vampire, reflect;

		public int isSkill;
		
		public override JSONNode Write()
		{
			this[ "serial" ] = new JSONData( serial );
			this[ "charger" ] = new JSONData( charger );
			// Empty base, buff or hits lists have no children, so the indexer leaves their keys
			// out.
			this[ "base" ] = BattleWriter.GetJSON(this.baseExtra);
			this[ "buff" ] = BattleWriter.GetJSON(this.buffExtra);
			this[ "hits" ] = BattleWriter.GetJSON<Hit>(this.hits);

			// vampire and reflect are written only when positive; zero or negative values leave
			// the key out.
			if ( vampire > 0 )
				this[ "vampire" ] = new JSONData( vampire );

			if ( reflect > 0 )
				this[ "reflect" ] = new JSONData( reflect );
			
			this[ "isSkill" ] = new JSONData(isSkill);

			return base.Write();
		}
	}
	
	public class Hit : BattleWriter
	{
		public string who = string.Empty;
		
		public int    damage;
		public float critMultiplier;
		public float blockPercent;
		
		public int	  isCrit;
		public int	  isBlock;

		public override JSONNode Write()
		{

			// A hit with no target name writes no fields. GetJSON adds its result straight to the
			// array, so it still appears there as an empty object.
			if( !string.IsNullOrEmpty(who))
			{
				this[ "who" ] = new JSONData( who );
				this[ "damage" ] = new JSONData( damage );
				this[ "critMultiplier" ] = new JSONData( critMultiplier );
				this[ "blockPercent" ] = new JSONData( blockPercent );
				this[ "isCrit" ] = new JSONData( isCrit );
				this[ "isBlock" ] = new JSONData( isBlock );
			}
			return base.Write();
		}
	}
}
