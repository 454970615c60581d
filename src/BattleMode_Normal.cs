/*
 * Sets up a normal battle on top of the link-game mode, with each override running its base
 * coroutine first so that team, core and ui are ready before use. At system start it adds a
 * mission tracker, registers each mission need named in system config, and shows the wave, control
 * and drop widgets. At battle start it works out whether all missions are already done from the
 * player's saved records, counts pet colours for the colour missions, and turns on the round-limit
 * and extra-attack gauges. The stage type decides whether going past the round limit loses the
 * battle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System;
using GameEngine_Battle;
using System.IO;
using Newtonsoft.Json.Linq;

// BattleMode_Normal: for general battle
public class BattleMode_Normal : BattleMode_LinkGame
{
    public MissionNormal missionMarker;
    
    public SecretInt coinDropped = 0;
    
    public BattleMode_Normal () { }
    public override bool HasEaster
    {
        get { return battle.Meta.AllowRespawn; }
    }
    public override string BGM
    {
        // Prefers a chapter-specific track in the persistent assets bgm folder, so chapter "12"
        // looks for battle_12.mp3; only the file name is returned, and the base track is used when
        // the file is missing or there is no battle.
        get {
            if (battle != null) {
                string bgm_filename = string.Format ("battle_{0}.mp3", battle.ChapterId);
                string bgm_path = string.Format ("{0}/bgm/{1}", Config.PersistentAssetsDirectory, bgm_filename);
                if (File.Exists (bgm_path)) {
                    return bgm_filename;
                } else {
                    // non-modified bgm, use original one if available
                    return base.BGM;
                }
            }
            return base.BGM;
        }
    }
    public override IEnumerator StartSystem ()
    {
        yield return StartCoroutine (base.StartSystem ());

        // ready for special mission check
        missionMarker = gameObject.AddComponent<MissionNormal> ();

		// Every key of the battle_mission_setting object becomes a mission need; the loop is
		// skipped when that entry is absent.
		if (Config.CurrentSetting [ConfigKey.kSysConfig] ["battle_mission_setting"] != null) {
			foreach ( var p in Config.CurrentSetting[ConfigKey.kSysConfig]["battle_mission_setting"].AsObject ){
				missionMarker.AddNeed(p.Key);
			}
		}

        // wave always visible
        ui.battleWave.ui.gameObject.SetActive (true);
        ui.battleWave.wave.text = string.Empty;
        // Guide and co-op battles leave the pause, auto, pass and drop widgets as they are.
        if (!core.isGuide && !core.IsCoopBattle) {
            ui.btnPause.gameObject.SetActive (true);
            EventDelegate.Set (ui.btnPause.onClick, core.OnPauseTapped);
            ui.btnSemiAuto.gameObject.SetActive (EnableAutoBattle);
            ui.btnAuto.gameObject.SetActive (EnableAutoBattle);
            ui.btnPass.gameObject.SetActive (EnablePassRound);
            ui.dropChest.widget.gameObject.SetActive (true);
            ui.dropCoins.widget.gameObject.SetActive (true);
        }
        // The coin change counter is shown only in energy-win stages.
        ui.dropCoins.change.transform.parent.gameObject.SetActive (IsStageGold());
        if (battle.Meta != null) {
            if (battle.Meta.coinType == CoinRewardType.energy) {
                ui.dropCoins.icon.spriteName = "SystemIcon_Energy_big";
            } else if (battle.Meta.coinType == CoinRewardType.gold) {
                ui.dropCoins.icon.spriteName = "SystemIcon_Coin_big";
            }
        }
    }
	
	public override IEnumerator StartBattle ()
	{
		var player = MainGameController.RunningGame.playerInfo;
		yield return StartCoroutine (base.StartBattle ());
		
		JArray mission_array = null;
        // Chapters 997 and 998 read their records from event_battle_mission and other chapters
        // from battle_mission, both keyed by chapter id and then battle id; if nothing matches,
        // mission_array stays null and no mission counts as achieved.
        if (battle.ChapterId == "997" || battle.ChapterId == "998") {
            // aunt delivery or seek branch separately
            foreach (var activity_json in (JObject)player.MetaNode["event_battle_mission"]) {
                if (activity_json.Key == battle.ChapterId) {
                    foreach (var chapter_json in (JObject)activity_json.Value) {
                        if (chapter_json.Key == battle.BattleId) {
                            mission_array = chapter_json.Value.ToObject<JArray> ();
                        }
                    }
                }
            }
        } else {
            foreach (var chapter_json in (JObject)player.MetaNode["battle_mission"]) {
                if (chapter_json.Key == battle.ChapterId) {
                    foreach (var battle_json in (JObject)chapter_json.Value) {
                        if (battle_json.Key == battle.BattleId) {
                            mission_array = battle_json.Value.ToObject<JArray> ();
                        }
                    }
                }
            }
        }

        int mission_count = 0;
        int mission_achieved = 0;
        // Only the first three missions count. With two missions and one serial id in the record,
        // mission_count is 2 and mission_achieved is 1, so allMissionDone is false; with no
        // missions, 0 >= 0 makes it true.
        for (int i = 0; i < 3; ++i) {
            if (i < battle.Meta.Missions.Count) {
                mission_count++;
                var mission = battle.Meta.Missions [i];
                if (mission_array != null) {
                    foreach (var ach_json in mission_array) {
                        if (ach_json.ToString () == mission.SerialId) {
                            mission_achieved++;
                            break;
                        }
                    }
                }
            }
        }
		core.allMissionDone = (mission_achieved >= mission_count);
        

        // Pets with any property other than these five colours are not counted.
        foreach (Pet pet in core._playerPets) {
            switch (pet.GetProperty()) {
            case BlockType.COLOR_RED:
                missionMarker.countPetRed ++; 
                break;
            case BlockType.COLOR_BLUE:	
                missionMarker.countPetBlue ++; 
                break;
            case BlockType.COLOR_GREEN:	
                missionMarker.countPetGreen ++; 
                break;
            case BlockType.COLOR_YELLOW:	
                missionMarker.countPetYellow ++; 
                break;
            case BlockType.COLOR_DARK:	
                missionMarker.countPetDark ++; 
                break;
            }
        }
        // Each flag is true when the team has no pet of that colour; a team with no blue pets sets
        // mission10.
        missionMarker.mission10 = missionMarker.countPetBlue <= 0;
        missionMarker.mission11 = missionMarker.countPetRed <= 0;
        missionMarker.mission12 = missionMarker.countPetGreen <= 0;
        missionMarker.mission13 = missionMarker.countPetYellow <= 0;
        missionMarker.mission14 = missionMarker.countPetDark <= 0;
        
        // Energy and item stages take their round limit from the meta data, and the gauge starts
        // at round 1; in other stages the extra-attack gauge is moved to where the round-limit
        // gauge sits.
        if (IsStageGold () || IsStageItem ()) {
            roundLimit.Value = battle.Meta.roundLimit;
            if (ui.roundLimit != null) {
                ui.roundLimit.widget.gameObject.SetActive (true);
                ui.roundLimit.limit = (int)roundLimit;
                ui.roundLimit.SetRound (1);
            }
        } else if (ui.extraEnemyAttack != null) {
            ui.extraEnemyAttack.widget.transform.localPosition = ui.roundLimit.widget.transform.localPosition;
        }
        
        // The extra-attack gauge starts at 0 percent and appears only when the meta data lists
        // extra attacks.
        if (battle.Meta.enemyExtraAttackDataList.Count > 0 && ui.extraEnemyAttack != null) {
            ui.extraEnemyAttack.widget.gameObject.SetActive (true);
            ui.extraEnemyAttack.SetPercent (0);
        }

    }

    public bool IsStageGold ()
    {
        return battle.Meta.winMode == WinMode.energy;
    }
    public bool IsStageItem ()
    {
        // Item stages are recognised by these three stage ids.
        switch (battle.StageId) {
        case "1070":
        case "1071":
        case "1072":
            return true;
        default:
            return false;
        }
    }
    public override bool IsOverRoundLimit ()
    {
        // A limit of 0 means no limit; with a limit of 10, round 11 is over it but round 10 is
        // not.
        return (int)roundLimit > 0 && (int)roundTotal > (int)roundLimit;
    }
    public override bool LostIfOverRoundLimit ()
    {
        if (this.IsStageGold () || this.IsStageItem ()) {
            // In energy and item stages, going past the limit is a loss only while some enemy is
            // still alive.
            return !core.isAllEnemyDead (false);
        }
        return base.LostIfOverRoundLimit ();
    }
    public override int GetEnemyHPMax (bool withBuff = true)
    {
        // Returns the floored max HP of the first enemy in the team, always with buffs, or 0 when
        // the team is empty.
        foreach (Pet pet in core.GetEnemyTeam (true)) {
            return Mathf.FloorToInt(pet.GetMaxHP (true));
        }
        return 0;
    }
    public override int GetEnemyHP ()
    {
        // Returns the floored current HP of the first enemy in the team, or 0 when the team is
        // empty.
        foreach (Pet pet in core.GetEnemyTeam (true)) {
            return Mathf.FloorToInt(pet.GetHP ());
        }
        return 0;
    }
}
