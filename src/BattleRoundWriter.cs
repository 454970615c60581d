/*
 * Assembles the full JSON record for one battle round from its own sub-writers. It writes build
 * version, user and battle ids, the PVP flag, both teams, the wave, move and round counters, and
 * the round's blocks, combo, traps, skills, hits and heals. Reset clears every sub-writer and
 * reloads both team pet lists from the core, marking their "last" HP. Write marks "next" HP before
 * writing, so last reflects HP when Reset ran and next reflects HP when Write ran.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using GameEngine_Battle;

public class BattleRoundWriter : BattleWriter
{
	//--[battle]-------------------
	public BattleTeamWriter	player;
	public BattleTeamWriter enemy;
	
	public string id 		= string.Empty;
	public string battle	= string.Empty;

	
	
	//--[action]------------------
	public BattleSkillWriter 	skill		= new BattleSkillWriter();
	public BattleBlocksWriter 	blocks		= new BattleBlocksWriter();
	public BattleComboWriter 	combo		= new BattleComboWriter();
	public BattleHitWriter 		hits		= new BattleHitWriter();
	public BattleHealWriter 	heal		= new BattleHealWriter();
	public BattleTrapsWriter	traps		= new BattleTrapsWriter();
	
	
	CoreGameSystem core;
	public BattleRoundWriter(CoreGameSystem core)
	{
		this.core 	= core;
		this.player = new BattleTeamWriter( core );
		this.enemy 	= new BattleTeamWriter( core );
	}

	public override JSONNode Write ( )
	{
		// Next HP is taken from the pet lists that Reset loaded, not from a fresh team query.
		player.next.MarkHP( core, player.pets );
		enemy.next.MarkHP( core, enemy.pets );

		this[ "build" ] 			= new JSONData( Config.BuildVersion );
		//--[battle]-------------------
		this[ "user" ] 				= new JSONData( id );
		this[ "battle" ] 			= new JSONData( battle );
		this[ "isPVP" ] 			= new JSONData( core.IsPVP );
		this[ "player" ]			= player.Write();
		this[ "enemy" ]				= enemy.Write();
		this[ "wave" ] 				= new JSONData( core.Mode.wave.Value );
		this[ "move" ] 				= new JSONData( core.Mode.moveRound.Value );
		this[ "round" ] 			= new JSONData( core.Mode.round.Value );
		
		//--[action]------------------
		this[ "blocks" ] 			= blocks.Write();
		this[ "combo" ] 			= combo.Write();
		this[ "traps" ]				= traps.Write();
		this[ "skill" ]				= skill.Write();
		this[ "hits" ]				= hits.Write();
		this[ "heal" ]				= heal.Write();
		
		return base.Write();
	}

	public override void Reset ()
	{
		// The BattleWriter constructor calls Reset before this class's constructor body sets core,
		// player and enemy. The core null check below keeps that first call away from the
		// still-null team writers.
		base.Reset ();
		//--------------
		skill.Reset();
		blocks.Reset();
		combo.Reset();
		hits.Reset();
		heal.Reset();
		traps.Reset();
		
		//--------------
		if ( core != null )
		{
			player.pets.Clear();
			player.pets.AddRange( core.GetPlayerTeam( true ) );
			player.last.MarkHP( core, player.pets );
				
			enemy.pets.Clear();
			enemy.pets.AddRange( core.GetEnemyTeam( true ) );
			enemy.last.MarkHP( core, enemy.pets );
		}
	}
	
	/// <summary>
	/// Turns trap damage lists into an object keyed by trap. Null or empty lists are skipped, so
	/// traps with no hits have no key.
	/// </summary>
	internal static JSONNode HitTraps(Dictionary<string, List<int>> traps)
	{
		var data = JSONNode.Parse("{}");
		foreach( var trap in traps )
		{
			var list = trap.Value;
			if ( list != null && list.Count > 0 )
				data[ trap.Key ] = BattleWriter.GetJSON(list);
		}
		return data;
	}
}
