/*
 * Builds one pet's battle state as a JSON object. It writes identity, level and rarity, optional
 * star and quality data, config base, max and growth stats, accepted blocks, god, guild, bubby and
 * base ability contributions, stats without and with buffs, buff id lists and charger. Every
 * ability goes through the private Write(PetAbility) helper as a three-element array of formatted
 * hp, atk and rhp strings. The static Write creates a short-lived writer and returns its filled
 * root, and BattleTeamWriter uses it to embed each pet.
 */
using UnityEngine;
using System.Collections.Generic;

using SimpleJSON;
using GameEngine_Battle;
using GameEngine_Pet;

public class BattlePetWriter : BattleWriter
{
	public readonly Pet  pet;
	public readonly CoreGameSystem core;
	
	public Dictionary<string, GuildBuildingItem> building;
	
	GameEngine_Pet.PetSerializedData_v2 data;
	int currentRound;

	public JSONNode round = JSONNode.Parse("{}");

	public BattlePetWriter ( CoreGameSystem core, Pet pet, int currentRound )
	{
		this.pet = pet;
		this.core = core;
		this.currentRound = currentRound;
		
		this.data = pet.PetData;
	}
	
	public static JSONNode Write( CoreGameSystem core, Pet pet, int currentRound )
	{
		var tmp = new BattlePetWriter(core, pet, currentRound);
		tmp.Write();
		// base.Write returns root, so root here is the node that Write just filled.
		return tmp.root;
	}
	
	public override JSONNode Write ()
	{
		this[ "id" ] 			= new JSONData( data.pet_id );
		this[ "p" ] 			= new JSONData( (int)pet.GetProperty(true) );
		this[ "c" ] 			= new JSONData( pet.GetClan(true).ID );
		this[ "lv" ] 			= new JSONData( pet.PetData.currentLv );
		this[ "rarity" ]		= new JSONData( pet.PetData.rarity.ToString() );

		if ( pet.PetData.starData != null )
		{
			var star				= pet.PetData.starData;
			var node				= JSONNode.Parse("{}");
				node[ "id" ] 		= new JSONData( star.ID );
				node[ "add" ] 		= new JSONData( star.AbilityAddition );
			
			this[ "star" ] 			= node;
		}
		
		if ( pet.PetData.QualityData != null )
		{
			var quality				= pet.PetData.QualityData;
			var node				= JSONNode.Parse("{}");
				node[ "id" ] 		= new JSONData( quality.Id );
				node[ "lv" ] 		= new JSONData( quality.ActiveSkillLevel );
				node[ "add" ] 		= new JSONData( quality.AbilityAddition );
			
			this[ "quality" ] 		= node;
		}

		// The setting block is skipped when no config is found for the pet id.
		var setting = PetConfigDataHelper.toPetConfig(data.pet_id);
		if( setting != null )
		{
			var node            = JSONNode.Parse("{}");

			node["base"]        = this.Write(new PetAbility{ hp = setting.base_hp, atk = setting.base_atk, rhp = setting.base_rhp } );
			node["max"]         = this.Write(new PetAbility{ hp = setting.max_hp, atk = setting.max_atk, rhp = setting.max_rhp } );
			node["grow"]        = this.Write(new PetAbility{ hp = setting.HP_growth, atk = setting.ATK_growth, rhp = setting.RHP_growth } );
			
			this["setting"] = node;
		}

		this[ "accept" ] 		= BattleWriter.GetJSON( pet.AcceptedBlocks().As<BlockType, int>() );
		this[ "god" ] 			= Write( pet.GodAbility );
		this[ "build" ] 		= Write( pet.GuildAbility );
		this[ "bubby" ] 		= Write( pet.BubbyAbility );
		this[ "base" ] 			= Write( pet.BaseAbility );
		// "last" holds the stats without buffs and "curr" the stats with buffs. Both come from
		// GetAbility, which sets hp from GetHP either way.
		this[ "last" ] 			= GetAbility( false );
	
		// Each buff list is written only when non-empty, so "active" or "passive" may be missing.
		WriteBuff( true );
		WriteBuff( false );
		
		this[ "buff" ] 			= GetBuff();
		
		this[ "curr" ] 			= GetAbility( true );
		this[ "charger" ]		= new JSONData( pet.charger );

		return base.Write ();
	}
	
	JSONNode Write( PetAbility ability )
	{
		// A null ability gives ["0.0","0.0","0.0"]. With the "0.0##" format, 12.5 becomes "12.5",
		// 3 becomes "3.0" and 1.23456 becomes "1.235".
		var hp		= 0f;
		var atk		= 0f;
		var rhp		= 0f;
		
		if ( ability != null )
		{
			hp		= ability.hp;
			atk		= ability.atk;
			rhp		= ability.rhp;
		}
		
		var node 	= new JSONArray();
			node.Add( new JSONData( hp.ToString("0.0##") ) );
			node.Add( new JSONData( atk.ToString("0.0##") ) );
			node.Add( new JSONData( rhp.ToString("0.0##") ) );
			
		return node;
	}

	void WriteBuff( bool active )
	{
		var buff = GetBuff( active );
		if ( buff.Count > 0 )
		{
			if ( active )
				this[ "active" ] = buff;
			else
				this[ "passive" ] = buff;
		}
	}
	
	public JSONNode GetBasic ()
	{
		var node = JSONNode.Parse("{}");
			node[ "id" ] 		= new JSONData( data.pet_id );
			node[ "serial" ] 	= new JSONData( data.SerialId );
		return node;
	}
	
	public JSONNode GetOrigin()
	{
		var node 	= JSONNode.Parse("{}");
			node[ "hp" ]  = new JSONData( data.FullHP.Value );
			node[ "atk" ] = new JSONData( data.Attack.Value );
			node[ "rhp" ] = new JSONData( data.RecoveryHP.Value );
		return node;
	}

	public JSONNode GetAbility( bool withBuff )
	{
		return Write( new PetAbility{
			hp = pet.GetHP(),
			atk = pet.GetAttack( withBuff, BlockType.ANY_COLOR ),
			rhp = pet.GetRHP( withBuff )
		} );
	}
	
	public JSONArray GetBuff( bool active )
	{
		var list = new List<string>();
		// The first two flags are !active and active, so the two WriteBuff calls query with
		// opposite flag pairs.
		foreach( var skill in pet.GetAllBuffs<GameEngine_Pet.Skill.Status_Buff>( !active, active, true ) )
			list.Add(skill.id);
			
		return GetJSON(list);
	}

	/// <summary>
	/// Sums only what the BuffAbility skills add on top of the base stats, measured against base
	/// hp, atk and rhp taken after ability adjustments.
	/// </summary>
	public JSONNode GetBuff()
	{
		var type 			= pet.GetProperty(true);
		var ability			= pet.GetAbility( true, ( BattleAbility )null );

		var hp 				= pet.DataAbility.hp;
		var atk 			= ability.atk;
		var rhp 			= ability.rhp;
		
		if ( pet.BubbyAbility != null )
			hp += pet.BubbyAbility.hp;

		// The PVP multiplier scales only data hp plus bubby hp. God and guild hp are added after
		// it and are not scaled. For example, with 1000 + 200 and a multiplier of 2 the result is
		// 2400, and a god hpMax of 100 then gives 2500.
		if ( core.IsPVP )
		{
			hp *= Config.pvpHpMultiple;
		}
		if ( pet.GodAbility != null )
		{
			hp += pet.GodAbility.hpMax;
		}
		if ( pet.GuildAbility != null )
		{
			hp += pet.GuildAbility.hp;
		}

		// This node gathers only the buff deltas, not the base values above.
		var node 			= new PetAbility();
		foreach( var skill in pet.GetAllBuffs<GameEngine_Pet.Skill.BuffAbility>( true, true, true ) )
		{
			// HP and MaxHP both feed hp, and All adds to all three stats. Any other whichAbility
			// value adds nothing.
			switch( skill.whichAbility )
			{
				case GameEngine_Pet.Skill.BuffAbility.Which.Attack:
					node.atk += skill.GetAttack( atk, type );
					break;
					
				case GameEngine_Pet.Skill.BuffAbility.Which.HP:
				case GameEngine_Pet.Skill.BuffAbility.Which.MaxHP:
					node.hp += skill.GetHp( hp );
					break;
					
				case GameEngine_Pet.Skill.BuffAbility.Which.Recovery:
					node.rhp += skill.GetRecovery( rhp );
					break;
					
				case GameEngine_Pet.Skill.BuffAbility.Which.All:
					node.atk += skill.GetAttack( atk, type );
					node.hp += skill.GetHp( hp );
					node.rhp += skill.GetRecovery( rhp );
					break;
			}
		}
		
		return Write( node );
	}
}
