/*
 * Runs PVP and death-match battles to get a result without anyone watching, and turns a stored
 * JSON payload into the match data those runs need. GenPVPResult and GenResult each build a
 * temporary GameObject with a PVP_LinkMatch component and battle-mode components. They feed it the
 * teams, meta nodes and seeds, and set flags for quick, silent result generation. Each then relays
 * the first PVPResult through a Subject and destroys the temporary objects. The two Convert
 * methods look up the value stored under key e and parse it with SimpleJSON into a PVPMatchInfo,
 * the type GenPVPResult takes. The async version spreads the parse over frames and honours
 * cancellation, while the synchronous one returns an invalid default on any failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using GameEngine_Battle;
using UniRx;
using SimpleJSON;

public class BattleUtility
{
	

	/// <summary>
	/// Side A plays its own team and side B's team becomes the enemy waves. The result comes later
	/// through PVPResult. The returned stream is a plain Subject, so a subscriber attached after
	/// the result was emitted sees only completion.
	/// </summary>
	public static IObservable<PVPMatchResult> GenPVPResult(PVPMatchInfo pvpInfo)
	{
		DateTime now = DateTime.Now;
		var pvpResultSubject = new Subject<PVPMatchResult>();
		
		// The battle components live on this holder, so destroying it in the result callback
		// removes them all at once.
		GameObject battleObject = new GameObject("pvp holder_1");
	    
		BattleObject battle = new BattleObject();
		PVP_LinkMatch pvpMerge = battleObject.AddComponent<PVP_LinkMatch>();
		battle.Meta.BattleLogId = pvpInfo.battleLogId;
		
		battle.playerData = pvpInfo.AProfile;
		battle.IsDeathMatch = false;
		battle.IsPVPBattle = true;
        // Only the PVP path marks the battle as a replay; GenResult leaves IsReplay unset.
        battle.Meta.IsReplay = true;
		battle.Meta.OpponentData = pvpInfo.BProfile;
		battle.Waves = pvpInfo.BTeam;
		battle.Meta.pvpKizunaPlayer = pvpInfo.AKizunna;
		battle.Meta.pvpKizunaEnemy = pvpInfo.BKizuna;
        battle.Meta.pvpEnemyBuilding = pvpInfo.BBuilding;
        battle.Meta.pvpMyBuilding = pvpInfo.ABuilding;

        // The same ATeam object is also given to modePVP.team below.
        pvpMerge._myTeam = pvpInfo.ATeam;
        
        pvpMerge._currentBattle = battle;

        battle.Meta.PlayerCompanionSkills = pvpInfo.PlayerCompanionSkills;
        battle.Meta.OpponentCompanionSkills = pvpInfo.OpponentCompanionSkills;

        pvpMerge.m_IsQuickPVPMode = true;
		pvpMerge.m_PlaySndPVPMode = false;
		pvpMerge.IsGenPVPResult = true;
		
		pvpMerge.modePVP = battleObject.AddComponent<BattleMode_PVP>();
		
		pvpMerge.modePVP.team = pvpInfo.ATeam;
		pvpMerge.modePVP.battle =  battle;
		// PetHolder and the marker are separate root objects, not children of the holder, so the
		// callback has to destroy them explicitly.
		pvpMerge._PetHoldPanel = new GameObject("PetHolder");
		pvpMerge.prefabTargetMarker = new GameObject();
		pvpMerge.modePVP.genResultSeed = pvpInfo.seed;
		pvpMerge.modePVP.genRoundLimit = pvpInfo.roundLimit;
		
		// AddTo(pvpMerge) ties the subscription to the component, so it is disposed when the
		// holder is destroyed.
		pvpMerge.PVPResult.Subscribe(
			result =>
			{
				pvpResultSubject.OnNext(result);
				pvpResultSubject.OnCompleted();
				UnityEngine.Object.Destroy(battleObject);
				UnityEngine.Object.Destroy(pvpMerge._PetHoldPanel);
				UnityEngine.Object.Destroy(pvpMerge.prefabTargetMarker);
			}).AddTo(pvpMerge);
		
		return pvpResultSubject.AsObservable();
	}

	/// <summary>
	/// Wraps a player team as a single enemy wave. The lists are assigned by reference, so later
	/// changes to the wave's lists also show in the team.
	/// </summary>
	public static BattleWave ToWaveInfo(PlayerBattleTeam team)
	{
		BattleWave wave = new BattleWave();
		wave.Enemies = team.PetList;
		wave.GodPets = team.GodList;
		return wave;
	}

	/// <summary>
	/// Runs game number gameN of a death match. gameN must be a valid index into PlayerTeams,
	/// EnemyTeams and seed at the same time.
	/// </summary>
	public static IObservable<PVPMatchResult> GenResult(DeathMatchGameInfo info, int gameN)
	{
		DateTime now = DateTime.Now;
		var pvpResultSubject = new Subject<PVPMatchResult>();
		
		GameObject battleObject = new GameObject("pvp holder_1");
	    
		BattleObject battle = new BattleObject();
		PVP_LinkMatch pvpMerge = battleObject.AddComponent<PVP_LinkMatch>();
		
		battle.playerData = info.playerProfile;
		battle.IsDeathMatch = true;
		battle.IsPVPBattle = true;
		// The enemy side is always a single wave, built from the opponent team for this game.
		battle.Waves = new List<BattleWave>(){ToWaveInfo(info.EnemyTeams[gameN])};
		battle.Meta.pvpKizunaPlayer = info.KizunaPlayer;
		battle.Meta.pvpKizunaEnemy = info.KizunaEnemy;
        battle.Meta.pvpEnemyBuilding = info.EnemyBuilding;
        battle.Meta.pvpMyBuilding = info.PlayerBuilding;
        battle.deathMatchInfo = info;
		
		pvpMerge._myTeam = info.PlayerTeams[gameN];
		
		pvpMerge._currentBattle = battle;
		
		pvpMerge.m_IsQuickPVPMode = true;
		pvpMerge.m_PlaySndPVPMode = false;
		pvpMerge.IsGenPVPResult = true;
		
		pvpMerge.modePVP = battleObject.AddComponent<BattleMode_PVP>();
		pvpMerge._PetHoldPanel = new GameObject("PetHolder");
		// This adds a death-match mode next to the PVP mode. The per-game seed goes to the
		// death-match mode, and modePVP gets no seed or round limit here.
		pvpMerge.modeDeathMatch = battleObject.AddComponent<BattleMode_DeathMatch>();
		pvpMerge.prefabTargetMarker = new GameObject(); 
		pvpMerge.modeDeathMatch.assigedSeed = info.seed[gameN];
		pvpMerge.PVPResult.Subscribe(
		result =>
		{
			pvpResultSubject.OnNext(result);
			pvpResultSubject.OnCompleted();
			UnityEngine.Object.Destroy(battleObject);
			UnityEngine.Object.Destroy(pvpMerge._PetHoldPanel);
			UnityEngine.Object.Destroy(pvpMerge.prefabTargetMarker);
		}).AddTo(pvpMerge);

		return pvpResultSubject.AsObservable();
	}

	/// <summary>
	/// The parse is split into stages, and each stage waits for end of frame to spread the work
	/// over several frames. On success the observer gets one PVPMatchInfo and then completes. If
	/// the lookup yields null or empty, it gets an error instead.
	/// </summary>
	static IEnumerator ConvertEncryptStringToPVPStartCoroutine(string e, string seed, int roundLimit, IObserver<PVPMatchInfo> observer, CancellationToken cancellationToken)
	{
		var json = ThreadSave.GetValue(e, null);
		if (!string.IsNullOrEmpty(json))
		{
			JSONNode node = JSON.Parse(json);
			yield return new WaitForEndOfFrame();
			
			string battleLogId = node["battle_log_id"].Value;
			
			var aProfile = new PlayerData();
			aProfile.PlayerName = node ["my_pvp_detail"] ["display_name"].Value;
			aProfile.UserID = node ["my_pvp_detail"] ["user_id"].Value;
			// Own level is fixed at 100 whatever the JSON holds.
			aProfile.Level = 100;
			aProfile.PvPInfo.ELOScore = node ["my_pvp_detail"] ["elo_score"].AsDouble;
			// Only the first entry of my_team is used; an empty array makes First() throw.
			var aTeam = new PlayerBattleTeam(node ["my_team"].AsArray.Childs.First());
			
			yield return new WaitForEndOfFrame();
			
			var bProfile = new PlayerData();
			// opponent_user_detail is preferred when present, else opponent_pvp_detail is read.
			// The opponent's UserID is never filled.
			if (node["opponent_user_detail"] != null)
			{
				bProfile.PlayerName = node ["opponent_user_detail"] ["display_name"].Value;
				bProfile.Level = node ["opponent_user_detail"] ["lv"].AsInt;
				bProfile.PvPInfo.ELOScore = node ["opponent_user_detail"] ["elo_score"].AsDouble;
			}
			else
			{
				bProfile.PlayerName = node ["opponent_pvp_detail"] ["display_name"].Value;
				bProfile.Level = node ["opponent_pvp_detail"] ["lv"].AsInt;
				bProfile.PvPInfo.ELOScore = node ["opponent_pvp_detail"] ["elo_score"].AsDouble;
			}

			Dictionary<string, Dictionary<string, int>> opponentCompanionSkills = new Dictionary<string, Dictionary<string, int>>();
			Dictionary<string, Dictionary<string, int>> playerCompanionSkills = new Dictionary<string, Dictionary<string, int>>();

			if (node["opponent_companions"] != null)
			{
				// Gives one entry per companion, keyed by id and mapping to its skill levels; two
				// records with the same id make ToDictionary throw. If the key is absent, the
				// dictionary stays empty rather than null.
				opponentCompanionSkills = node["opponent_companions"].JSONDict.Select(v => new UserCompanionRecord(v.Value)).ToDictionary(r => r.id, r => r.skillLevels.Value);
			}

			if (node["my_companions"] != null)
			{
				playerCompanionSkills = node["my_companions"].JSONDict.Select(v => new UserCompanionRecord(v.Value)).ToDictionary(r => r.id, r => r.skillLevels.Value);
			}

			var bTeam = new List<BattleWave>();
			// Waves with no enemies are dropped. For example, three waves where the second is
			// empty give a bTeam of two.
			foreach (JSONNode waveJson in node["waves"].AsArray)
			{
				var tmp = new BattleWave(waveJson, true);
				if(tmp.Enemies.Count > 0)
				{
					bTeam.Add(tmp);
				}
			}
			
			yield return new WaitForEndOfFrame();
			
			// Team-skill and guild-building data stay as raw JSON nodes; the battle meta reads
			// them later.
			JSONNode aKizunna = node["my_team_skill_complement_meta"];
			JSONNode bKizuna = node["opponent_team_skill_complement_meta"];
			JSONNode aBuilding = node["my_team_guild_building"];
			JSONNode bBuilding = node["opponent_team_guild_building"];
            string bg = node["bg"].Value;
			
			// Cancellation is checked only once, after all parsing, so a cancelled run still
			// parses but emits nothing.
			if (cancellationToken.IsCancellationRequested)
				yield break;
			
			var team = new PVPMatchInfo(aProfile, bProfile, aTeam, bTeam, aKizunna, bKizuna, aBuilding, bBuilding, opponentCompanionSkills, playerCompanionSkills, seed, roundLimit, bg, battleLogId);
			observer.OnNext(team);
			observer.OnCompleted();
			
		}
		else
		{
           observer.OnError(new Exception("parse E failed"));
        }

		yield break;
	}

	/// <summary>
	/// UniRx supplies the observer and cancellation token. The coroutine starts only when the
	/// returned observable is subscribed.
	/// </summary>
	public static IObservable<PVPMatchInfo> ConvertEncryptStringToPVPStartAsync(string e, string seed, int roundLimit)
	{
		return Observable.FromCoroutine<PVPMatchInfo>((ob, ca) => ConvertEncryptStringToPVPStartCoroutine(e, seed, roundLimit, ob, ca));

	}
	
	/// <summary>
	/// Same parse as the coroutine, without frame waits. An empty lookup and any exception both
	/// return a default PVPMatchInfo, whose isValid is false and whose reference fields are null,
	/// so callers must check isValid.
	/// </summary>
	public static PVPMatchInfo ConvertEncryptStringToPVPStart(string e, string seed, int roundLimit)
	{
		try
		{
			var json = ThreadSave.GetValue(e, null);
			if (!string.IsNullOrEmpty(json))
			{
				JSONNode node = JSON.Parse(json);
				
				string battleLogId = node["battle_log_id"].Value;
				
				var aProfile = new PlayerData();
				aProfile.PlayerName = node ["my_pvp_detail"] ["display_name"].Value;
				aProfile.UserID = node ["my_pvp_detail"] ["user_id"].Value;
				aProfile.Level = 100;
				aProfile.PvPInfo.ELOScore = node ["my_pvp_detail"] ["elo_score"].AsDouble;
				var aTeam = new PlayerBattleTeam(node ["my_team"].AsArray.Childs.First());
				
				var bProfile = new PlayerData();
				if (node["opponent_user_detail"] != null)
				{
					bProfile.PlayerName = node ["opponent_user_detail"] ["display_name"].Value;
					bProfile.Level = node ["opponent_user_detail"] ["lv"].AsInt;
					bProfile.PvPInfo.ELOScore = node ["opponent_user_detail"] ["elo_score"].AsDouble;
				}
				else
				{
					bProfile.PlayerName = node ["opponent_pvp_detail"] ["display_name"].Value;
					bProfile.Level = node ["opponent_pvp_detail"] ["lv"].AsInt;
					bProfile.PvPInfo.ELOScore = node ["opponent_pvp_detail"] ["elo_score"].AsDouble;
				}

				Dictionary<string, Dictionary<string, int>> opponentCompanionSkills = new Dictionary<string, Dictionary<string, int>>();
				Dictionary<string, Dictionary<string, int>> playerCompanionSkills = new Dictionary<string, Dictionary<string, int>>();
				
				if (node["opponent_companions"] != null)
				{
					opponentCompanionSkills = node["opponent_companions"].JSONDict.Select(v => new UserCompanionRecord(v.Value)).ToDictionary(r => r.id, r => r.skillLevels.Value);
				}
				
				if (node["my_companions"] != null)
				{
					playerCompanionSkills = node["my_companions"].JSONDict.Select(v => new UserCompanionRecord(v.Value)).ToDictionary(r => r.id, r => r.skillLevels.Value);
				}

				var bTeam = new List<BattleWave>();
				foreach (JSONNode waveJson in node["waves"].AsArray)
				{
					var tmp = new BattleWave(waveJson, true);
					if(tmp.Enemies.Count > 0)
					{
						bTeam.Add(tmp);
					}
				}
				
				JSONNode aKizunna = node["my_team_skill_complement_meta"];
				JSONNode bKizuna = node["opponent_team_skill_complement_meta"];
				JSONNode aBuilding = node["my_team_guild_building"];
				JSONNode bBuilding = node["opponent_team_guild_building"];
				
				string bg = node["bg"].Value;
				
				return new PVPMatchInfo(aProfile, bProfile, aTeam, bTeam, aKizunna, bKizuna, aBuilding, bBuilding, opponentCompanionSkills, playerCompanionSkills, seed, roundLimit, bg, battleLogId);
			}

			return new PVPMatchInfo();
		}
		catch (Exception)
		{
			return new PVPMatchInfo();
		}
	}

	/// <summary>
	/// A value type; only the full constructor sets isValid to true. The companion dictionaries map
	/// a companion id to its skill-level table.
	/// </summary>
	public struct PVPMatchInfo
	{
		public PlayerData AProfile;
		public PlayerData BProfile;
		public PlayerBattleTeam ATeam;
		public List<BattleWave> BTeam;
		public JSONNode AKizunna;
		public JSONNode BKizuna;
		public JSONNode ABuilding;
		public JSONNode BBuilding;
		public string seed;
		public int roundLimit;
		public bool isValid;
        public string bg;
		public string battleLogId;
		public Dictionary<string, Dictionary<string, int>> OpponentCompanionSkills;
		public Dictionary<string, Dictionary<string, int>> PlayerCompanionSkills;
		public PVPMatchInfo(PlayerData aProfile, PlayerData bProfile, PlayerBattleTeam aTeam, List<BattleWave> bTeam, 
			JSONNode aKizunna, JSONNode bKizuna, JSONNode aBuilding, JSONNode bBuilding,
            Dictionary<string, Dictionary<string, int>> OpponentCompanionSkills,
			Dictionary<string, Dictionary<string, int>> PlayerCompanionSkills,
			string seed, int roundLimit, string bg, string battleLogId)
        {
			AProfile = aProfile;
			BProfile = bProfile;
			ATeam = aTeam;
			BTeam = bTeam;
			AKizunna = aKizunna;
			BKizuna = bKizuna;
            ABuilding = aBuilding;
            BBuilding = bBuilding;
			this.seed = seed;
			this.roundLimit = roundLimit;
			this.bg = bg;
			this.isValid = true;
			this.battleLogId = battleLogId;
			this.OpponentCompanionSkills = OpponentCompanionSkills;
			this.PlayerCompanionSkills = PlayerCompanionSkills;
		}

	}	

	/// <summary>
	/// Pairs a server response object with the start-info string it belongs to.
	/// </summary>
	public struct PVPBattleEnd
	{
		public JSONObject responseObj;
		public string startInfo;
		public PVPBattleEnd(JSONObject responseObj, string startInfo)
		{
			this.responseObj = responseObj;
			this.startInfo = startInfo;
		}
	}

}
