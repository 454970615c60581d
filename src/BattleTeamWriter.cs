/*
 * Writes one side of the battle: three HP snapshots (base, last and next), a god node, and a team
 * object with optional before and after pet maps keyed by serial. Write rebuilds "after" from the
 * current pets through BattlePetWriter and advances currentRound. BattleRoundWriter fills pets and
 * marks last and next around each round.
 */
using UnityEngine;
using System.Collections.Generic;
using GameEngine_Battle;
using GameEngine_Pet;
using SimpleJSON;

public class BattleTeamWriter : BattleWriter
{
	public TeamHPWriter @base = new TeamHPWriter();
	public TeamHPWriter last = new TeamHPWriter();
	public TeamHPWriter next = new TeamHPWriter();


	public int currentRound = 0;
	public List<Pet> pets;
	
	CoreGameSystem core;
	public Dictionary<string, GuildBuildingItem> building;
	
	//--[god]------------------
	public JSONNode 			god;
	public JSONNode				before;
	public JSONNode				after;

	public BattleTeamWriter( CoreGameSystem core )
	{
		this.core = core;
		this.pets = new List<Pet>();
	}

	public override void Reset ()
	{
		base.Reset ();
	
		last.Reset();
		next.Reset();
		
		before		= null;
		after		= null;
		god			= null;
	}

	public override JSONNode Write ()
	{
		this[ "base" ] 	= this.@base.Write();
		this[ "last" ] 	= last.Write();
		this[ "next" ] 	= next.Write();
		// A null god is ignored by the indexer, so the key is then absent.
		this[ "god" ]	= god;
		
		after 			= WritePets();

		var team		= JSONNode.Parse("{}");
		
		if ( before != null )
			team[ "before" ] 	= before;
		if ( after != null )
			team[ "after" ] 	= after; 

		this[ "team" ]	= team;

		return base.Write();
	}

	public JSONNode WritePets()
	{
		var team = JSONNode.Parse("{}");
		foreach( var pet in pets )
		{
			if ( pet != null )
				team[ pet.PetData.SerialId ] = BattlePetWriter.Write( core, pet, currentRound );
		}

		// currentRound goes up by one on every WritePets call, whether or not any pet was written.
		currentRound ++;
		return team;
	}
	
	public JSONNode WriteGod( Pet god )
	{
		var node = JSONNode.Parse("{}");
		if ( god != null && god.IsGod )
		{
			var ability	= god.Ability;
			// pc comes from the god's level through Config.godInTeamPercent.
			var pc		= Config.godInTeamPercent( ( int )god.GodData.currentLv );

			node[ "id" ]	= new JSONData( god.GodData.pet_id );
			node[ "lv" ]	= new JSONData( ( int )god.GodData.currentLv );
			node[ "pc" ]	= new JSONData( pc );
			
			node[ "hp" ]	= new JSONData( ability.hpMax );
			node[ "atk" ]	= new JSONData( ability.atk );
			node[ "rhp" ]	= new JSONData( ability.rhp );
			
			// Skill is 0 when the god has no runtime skill.
			if ( god.runtimeSkill != null && god.runtimeSkill.HasSkill )
				node[ "skill" ]= new JSONData( god.runtimeSkill.skill.SkillID );

			else
				node[ "skill" ]  = new JSONData( 0 );
		}
		return node;
	}
	
	public class TeamHPWriter : BattleWriter
	{
		public int hp;
		public int max;

		public override void Reset()
		{
			base.Reset ();
			hp = 0;
			max = 0;
		}

		public override JSONNode Write ()
		{
			this[ "hp" ]	= new JSONData( hp );
			this[ "max" ]	= new JSONData( max );
			return base.Write();
		}

		public void MarkHP(CoreGameSystem core, List<Pet> pets )
		{
			this.hp		= 0;
			this.max	= 0;

			if ( pets.Count > 0 )
			{
				// For the player side or in PVP, team HP is read from the first pet alone.
				// Otherwise every pet's HP is summed; for example, 300/500 and 200/400 give hp 500
				// and max 900. An empty list leaves 0/0.
				if ( pets[ 0 ].IsPlayer || core.IsPVP )
					core.GetHP( pets[ 0 ], out this.hp, out this.max );
					
				else
				{
					var hp		= 0;
					var max		= 0;
					foreach( var pet in pets )
					{
						core.GetHP( pet, out hp, out max );
						this.hp += hp;
						this.max += max;
					}
				}
			}
		}
	}
}
