/*
 * Records the skills cast in a round as Skill entries, each carrying Attack and Affect lists, and
 * writes them as a JSON array. Attack writes damage, damage type and rune as ints, plus its target
 * serials under "who".
 */
using UnityEngine;
using System.Collections.Generic;
using GameEngine_Battle;
using GameEngine_Pet;
using SimpleJSON;

public class BattleSkillWriter : BattleWriter
{
	public List<Skill> list = new List<Skill>();
	
	public override JSONNode Write ()
	{
		return BattleWriter.GetJSON<Skill>( list );
	}

	public override void Reset ()
	{
		base.Reset ();
		list.Clear();
	}
	
	public class Skill : BattleWriter
	{
		public string 				serial;
		public int 					id;
		
		public List<Attack> 		attack = new List<Attack>();
		public List<Affect> 		affect = new List<Affect>();

		public override JSONNode Write()
		{
			// A skill with id 0 or less, or with no serial, writes no fields and ends up as an
			// empty object in the array. Its attacks and affects are dropped.
			if ( this.id > 0 && !string.IsNullOrEmpty(this.serial) )
			{
				this[ "serial" ] 	= new JSONData( serial );
				this[ "id" ] 	= new JSONData( id );
				this[ "attack" ] 	= BattleWriter.GetJSON( this.attack );
				this[ "affect" ] 	= BattleWriter.GetJSON( this.affect );
			}
			
			return base.Write();
		}
	}
	
	public class Attack : BattleWriter
	{
		public int						damage;
		public PetDamageType			type;
		public BlockType				rune;
		public int						buff;
		
		public List<string>				targets = new List<string>();

		public override JSONNode Write()
		{
			this[ "dmg" ] 		= new JSONData( damage );
			this[ "type" ] 		= new JSONData( (int)type );
			this[ "rune" ] 		= new JSONData( (int)rune );
			this[ "who" ] 		= BattleWriter.GetJSON( targets );
		
			return base.Write();
		}
	}
	
	public class Affect : BattleWriter
	{
		public string id = string.Empty;

		public override JSONNode Write()
		{
			this[ "id" ] = new JSONData( id );
			return base.Write();
		}
	}
}
