/*
 * Builds the enemy side of a battle wave as a coroutine: it clears the old enemies, picks the
 * wave, creates the optional enemy god pet, then spawns each living enemy through a panel-creation
 * callback that places it on a stand slot and stacks its stat bonuses. Creation results arrive
 * through callbacks, so the coroutine polls shared fields (_enemyGodPet, _enemyPets) frame by
 * frame before reading them. Once the team is ready it runs passive skills, totals enemy HP for
 * the mode and HP bar, and writes per-wave stat reports into gameLog. Finally it applies the
 * move-in offset and the pause state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using SimpleJSON;
using GameEngine_Battle;
using GameEngine_Pet;
using LitJson;
using JalleVel.NGUI_Editor.Interaction;

public partial class CoreGameSystem : MonoBehaviour
{
    protected virtual IEnumerator createEnemyPets()
    {
        // The boss-wave flag is cleared here and set again near the end only if a visible boss pet
        // is spawned.
        _isBossWave = false;
        clearEnemyPets();
        // This one instance is reused by the god-pet wait loop below, so that loop does not
        // allocate a new object each frame.
        WaitForEndOfFrame frame = new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();
        initEnemyPetHolder();
        int index = 0;
        // PVP battles always use the first wave; otherwise Mode.wave is 1-based, so wave 1 reads
        // _waves[0].
        if (!IsPVPBattle) index = (int)Mode.wave - 1;
        BattleWave currentWave = _waves[index];

        // Both arguments are passed by ref, so the check may move to another wave; a false result
        // ends the coroutine before anything is spawned.
        if (!checkWaveEnemyAlive(ref index, ref currentWave))
            yield break;

        int waveCount = currentWave.Enemies.Count;
        //定義上報客戶端的資訊
        SimpleJSON.JSONNode waveEneInfo = SimpleJSON.JSON.Parse("{}");
        // Each pet's report is added under its SerialId further down, and the whole object is
        // nested as "enemy_pet" in the wave report.
        SimpleJSON.JSONNode waveEnePetInfos = SimpleJSON.JSON.Parse("{}");
        SimpleJSON.JSONNode waveEneGodInfo = SimpleJSON.JSON.Parse("{}");

        //先做神獸
        float addGodHp = 0;
        // The god's stats are totalled here first and then scaled by the god's level percentage
        // before every enemy receives them.
        float addGodAtk = 0;
        float addGodRhp = 0;
        if (currentWave.GodPets.Count > 0)
        {
            // Only the first god pet of the wave is used; the callback hides its panel and marks
            // the pet as an enemy.
            createGodPanelObject(currentWave.GodPets[0], true, (PetPanel value) =>
            {
                PetPanel petPanel = value;
                petPanel.gameObject.SetActive(false);
                petPanel.setStandByPostion(new Vector3(0, 0, 0));

                _enemyGodPet = petPanel._petObject.GetComponent<Pet>();
                _enemyGodPet.setIsEnemy(true);
                if (_enemyGodPet.runtimeSkill.HasSkill)
                {
                    _enemyGodPet.RestoreSkillCD();
                }
                //神獸取代方式
                Utility.ResetRenderOrder(_enemyGodPet.gameObject, 10, true);
            });

            //Wait till _enemyGodPet Create;
            while (_enemyGodPet == null)
                yield return frame;
        }

        // The god's raw totals go into the report before scaling, so "hp", "atk" and "rhp" in the
        // log are unscaled while "pc" holds the factor.
        if (_enemyGodPet != null && Mode.HasGodAbiliy)
        {
            var abi = _enemyGodPet.Ability;
            if (Config.godHPInTeam)
                addGodHp += abi.hpMax;
            if (Config.godATKInTeam)
                addGodAtk += abi.atk;
            if (Config.godRecoverInTeam)
                addGodRhp += abi.rhp;
            var pct = Config.godInTeamPercent((int)_enemyGodPet.GodData.currentLv);

            waveEneGodInfo["id"] = _enemyGodPet.GodData.pet_id;
            waveEneGodInfo["lv"] = new SimpleJSON.JSONData((int)_enemyGodPet.GodData.currentLv);
            waveEneGodInfo["pc"] = new SimpleJSON.JSONData(pct);
            waveEneGodInfo["hp"] = new SimpleJSON.JSONData(addGodHp);
            waveEneGodInfo["rhp"] = new SimpleJSON.JSONData(addGodRhp);
            waveEneGodInfo["atk"] = new SimpleJSON.JSONData(addGodAtk);
            if (_enemyGodPet.runtimeSkill.HasSkill)
                waveEneGodInfo["skill"] = new SimpleJSON.JSONData(_enemyGodPet.runtimeSkill.skill.SkillID);
            else
                waveEneGodInfo["skill"] = new SimpleJSON.JSONData(0);

            // For example, if the god adds 1000 HP to the team and pct is 0.2, every enemy pet
            // later gains 200 god HP.
            addGodHp = addGodHp * pct;
            addGodAtk = addGodAtk * pct;
            addGodRhp = addGodRhp * pct;
        }
        var sortedEnemies = new List<PetSerializedData_v2>(currentWave.Enemies.ExceptNull());
        sortedEnemies.Sort((x, y) => x.standPositionIndex.CompareTo(y.standPositionIndex));
        SimpleJSON.JSONNode jsonKizuna = null;
        // Because && binds tighter than ||, a death match enables bond data on its own; otherwise
        // it needs a PVP battle whose opponent meets the rank threshold.
        if (IsPVPBattle && _currentBattle.Meta.OpponentData != null && _currentBattle.Meta.OpponentData.Level >= Config.kizunaOpenRank || IsDeathMatch)
        {
            jsonKizuna = _currentBattle.Meta.pvpKizunaEnemy;
        }
        // This is rebuilt on every call, so guild bonuses from an earlier wave or battle do not
        // carry over.
        enemyGuild = new Dictionary<string, GuildBuildingItem>();
        if (IsPVP && _currentBattle.Meta.pvpEnemyBuilding != null)
        {
            JSONNode builds = _currentBattle.Meta.pvpEnemyBuilding;
            foreach (var kvp in ServerSettingManager.Instance.dict_GuildBuildingsInfo)
            {
                // Only building types listed in the server settings and also present in the
                // opponent's data get an entry.
                if (builds[kvp.Key] != null)
                {
                    var value = new GuildBuildingItem(kvp.Value);
                    value.Level = builds[kvp.Key]["lv"].AsInt;
                    // The bonus starts at zero at level 1; for example, level 3 with 2 per level
                    // gives an Addition of 4, read as a percentage below.
                    value.Addition = (value.Level - 1) * value._additionPerLv;
                    enemyGuild[kvp.Key] = value;
                }
            }
        }

        float teamHpMax = Mode.GetPlayerHPMax(false);

        // 初始化怪物信息stand位置
        for (int i = 0; i < petStand.Length; i++)
        {
            // All stand slots are freed before placement so that the slot search in the callback
            // sees only this wave's pets.
            petStand[i] = false;
        }

        for (int i = 0; i < waveCount; i++)
        {
            var petData = currentWave.Enemies[i];
            if (!checkPetAlive(petData))
            {
                continue;
            }
            // The loop counter is copied into a local so each callback keeps its own value instead
            // of sharing the loop variable.
            int index2 = i;

            var pet = null as Pet;

            createPetPanelObject(petData, false, (PetPanel value) =>
            {
                var petPanel = value;
                petPanel.gameObject.transform.parent = _PetHoldEnemys.transform;


                pet = petPanel._petObject.GetComponent<Pet>();
                pet.core = this;
                // listIndex and _tag keep the pet's position in the wave's enemy list, which can
                // differ from its stand slot.
                pet.listIndex = index2;
                pet._tag = index2;
                pet.petEntryRound = (int)Mode.roundTotal;
                pet.petEntryMove = (int)Mode.moveTotal;
                pet.setIsEnemy(true);
                if (pet.HPBarObject != null)
                {
                    pet.HPBarObject.SetActive(false);  //PVP怪物不秀攻擊cd bar
                }
                // The attack countdown starts from the value in the pet's data.
                pet.AttackCD.Value = pet.PetData.AttackCD.Value;

                _enemyPets.Add(pet);
                // The first enemy placed while there is no living main enemy becomes the new one.
                if (_currentBattle != null && (_currentBattle.mainEnemy == null || !_currentBattle.mainEnemy.IsAlive()))
                {
                    _currentBattle.mainEnemy = pet;
                }

                if (IsPVP)
                {//Quick change PVP max HP, to damage testing
                    // In PVP the max HP is replaced by the serialized current HP before any bonus
                    // is applied, so later percentage bonuses scale from that value.
                    pet.Ability.hpMax = (int)petData.CurrentHP;
                    pet.PetData.FullHP = petData.CurrentHP;
                }

                //save origin pet ability
                pet.DataAbility = new PetAbility
                {
                    hp = pet.Ability.hpMax,
                    atk = pet.Ability.atk,
                    rhp = pet.Ability.rhp,
                };


                #region add team

                // standPositionIndex is 1-based, so 3 maps to slot 2; a value of 1 or less sends
                // bosses to slot 5 and other pets to their list index.
                int s_index = petData.standPositionIndex - 1;
                if (s_index <= 0)
                {
                    if (pet.PetData.IsBoss)
                    {
                        s_index = 5;
                    }
                    else
                    {
                        s_index = index2;
                    }
                }
                // When the chosen slot is taken, the first free slot is used; if none is free, the
                // pet shares the occupied slot.
                if (petStand[s_index])
                {
                    for (int local_j = 0; local_j < petStand.Length; local_j++)
                    {
                        if (!petStand[local_j])
                        {
                            s_index = local_j;
                            break;
                        }
                    }
                }

                // 佔位
                petStand[s_index] = true;
                Vector3 positionVector = Mode.GetEnemyPosition(s_index);

                petPanel.setStandByPostion(positionVector);

                //20150311 Scale_Rules
                pet.transform.localScale = Vector3.Scale(this.petScale, new Vector3(-1, 1, 1));

                // 寵物入場動畫
                if (petData.IsBoss || petData.withEntry)
                {
                    //BOSS或特別寵物，會在入場動畫後執行待機動畫
                }
                else
                {
                    //一般寵物直接執行待機動畫
                    pet.IdlePlay();
                }
                #endregion


                #region Pet Damage Testing

                // GuildAbility records only the guild additions, apart from the main Ability
                // values they are added to.
                pet.GuildAbility = new PetAbility();
                if (IsPVP && enemyGuild != null)
                {
                    foreach (var kvp in enemyGuild)
                    {
                        switch (kvp.Key)
                        {
                            case "3":
                                {
                                    // With hpMax 1000 and Addition 4, plus is 40, so hpMax becomes
                                    // 1040 and GuildAbility.hp becomes 40.
                                    float plus = pet.Ability.hpMax * kvp.Value.Addition / 100;
                                    pet.Ability.hpMax += plus;
                                    pet.GuildAbility.hp += plus;
                                }
                                break;
                            case "4":
                                {
                                    float plus = pet.Ability.rhp * kvp.Value.Addition / 100;
                                    pet.Ability.rhp += plus;
                                    pet.GuildAbility.rhp += plus;
                                }
                                break;
                            case "5":
                                {
                                    float plus = pet.Ability.atk * kvp.Value.Addition / 100;
                                    pet.Ability.atk += plus;
                                    pet.GuildAbility.atk += plus;
                                }
                                break;
                        }
                    }
                }
                pet.BubbyAbility = new PetAbility();
                if (IsPVP && jsonKizuna != null)
                {
                    // The bond list is cleared before refilling, so reusing a pet object does not
                    // stack bonds from an earlier build.
                    pet.kizunaOpen = true;
                    pet.kizuna.Clear();
                    pet.kizuna.AddRange(KizunaManager.GetActive(petData.pet_id, jsonKizuna));
                    foreach (Kizuna.Battle instance in pet.kizuna)
                    {
                        if (instance != null && instance.affect != null)
                            instance.affect.AffectTo(pet, instance.value);
                    }
                }
                // Companion bonuses depend on the pet's data and on the opponent's companion
                // skills, and they are added to Ability.
                if (_currentBattle.Meta.OpponentCompanionSkills != null)
                {
                    var skills = CompanionManager.Instance.GetAllSkillEffect(_currentBattle.Meta.OpponentCompanionSkills);
                    var extraBonus = CompanionManager.Instance.GetCompanionBonus(pet.PetData, skills);
                    pet.Ability += extraBonus;
                }
                // The chained assignment sets both the god HP maximum and the current god HP to
                // the new total.
                pet.GodAbility.hp = pet.GodAbility.hpMax += addGodHp;
                pet.GodAbility.atk += addGodAtk;
                pet.GodAbility.rhp += addGodRhp;
                //看是否有挑戰模式特殊能力
                GameModeExtraAbility(ref pet);
                if (IsPVPBattle)
                {
                    // PVP multipliers apply after every earlier bonus and scale both the pet's own
                    // stats and its god stats, keeping current HP equal to the new maximum.
                    pet.Ability.hp = pet.Ability.hpMax *= Config.pvpHpMultiple;
                    pet.Ability.atk *= Config.pvpAtkMultiple;
                    pet.Ability.rhp *= Config.pvpRhpMultiple;
                    pet.GodAbility.hp = pet.GodAbility.hpMax *= Config.pvpHpMultiple;
                    pet.GodAbility.atk *= Config.pvpAtkMultiple;
                    pet.GodAbility.rhp *= Config.pvpRhpMultiple;
                }
                // This stores the rounded-up max HP from GetMaxHP(false), keyed by list index
                // rather than by stand slot.
                enemyMaxHP[index2] = Mathf.CeilToInt(pet.GetMaxHP(false));

                //Scale_Rules
                if (pet.PetData.IsBoss && pet.PetData.pet_id.Length == 4 && pet.PetData.pet_id.StartsWith("1") || pet.PetData.IsGiant)
                {
                    pet.transform.localScale *= 1.3f;
                }
                #endregion Pet Damage Testing


                #region Pet Target
                // The marker is parented to the panel, placed on the pet and hidden; the pet and
                // the marker are linked both ways.
                GameObject targetMarker = GameObject.Instantiate(prefabTargetMarker);

                targetMarker.transform.SetParent(petPanel.transform);
                targetMarker.transform.Reset();
                targetMarker.transform.position = petPanel._petObject.transform.position;
                targetMarker.gameObject.SetActive(false);

                var TM = NGUITools.AddMissingComponent<TargetMarker>(targetMarker);
                TM.core = this;
                TM.pet = pet;
                pet.targetMarker = TM;
                #endregion Pet Target

                #region Long Press Event

                BoxCollider boxCollider = petPanel._petObject.AddComponent<BoxCollider>();
                UISprite sprite = pet.GetComponent<UISprite>();
                if (sprite != null)
                {
                    // The collider takes the sprite's width and height with zero depth; without a
                    // UISprite it keeps its default size.
                    boxCollider.size = new Vector3(pet.GetComponent<UISprite>().width, pet.GetComponent<UISprite>().height, 0);
                }

                SymeniaEventTrigger eventHandler = petPanel._petObject.AddComponent<SymeniaEventTrigger>();
                // The handler is found by method name on this object, and the pet is passed as its
                // first parameter.
                EventDelegate longPressDelegate = new EventDelegate(this, "onPetLongpressed");
                longPressDelegate.parameters[0] = new EventDelegate.Parameter(pet);
                eventHandler.onLongPress.Add(longPressDelegate);
                #endregion Long Press Event
            });

        }

        // Skill cooldowns are restored here for every pet GetEnemyTeam returns at this point, not
        // inside the creation callback.
        foreach (Pet pet in GetEnemyTeam(true))
        {//Don't move to pet init, it's used to restore skill cd during battle
            pet.RestoreSkillCD();
        }


        if (this.Mode != this.modeGuildBoss)
        {
            // The wait is capped at 30 frames; if the cap runs out, an error summary is logged and
            // the method continues with whatever pets exist. Guild boss mode skips the wait.
            int maxCreateCount = 30;
            while ((_enemyPets.Count < waveCount || !_enemyPets.All(p => p.IsAlive())) && maxCreateCount > 0)
            {
                maxCreateCount--;
                yield return new WaitForEndOfFrame();
            }
            if (maxCreateCount <= 0)
            {
                string desc = "petList: " + waveCount + " panelcount: " + _enemyPets.Count + " petGod: " + (_enemyGodPet != null ? _enemyGodPet.GodData.pet_id : "None") + "\n";
                foreach (var item in _enemyPets)
                {
                    desc += "pet: " + item.PetData.SerialId + "->alive: " + item.IsAlive() + "\n";
                }
                Debug.LogErrorFormat("CreateEnemy pet Error : \n{0}", desc);
            }
        }
        // Passive skills run only after the wait above, so they see the pets that have been
        // created by then.
        CheckPassiveSkills(false);

        float enemyHPMax = 0.0f;
        float enemyHP = 0.0f;
        foreach (Pet pet in GetEnemyTeam(true))
        {
            BattleAbility petAbility = pet.Ability;

            waveEnePetInfos[pet.PetData.SerialId] = SimpleJSON.JSON.Parse("{}");
            // The reported values come from GetMaxHP, GetRHP and GetAttack called with true, and
            // they are read after the passive-skill pass.
            waveEnePetInfos[pet.PetData.SerialId]["hp"] = new SimpleJSON.JSONData(pet.GetMaxHP(true));
            waveEnePetInfos[pet.PetData.SerialId]["rhp"] = new SimpleJSON.JSONData(pet.GetRHP(true));
            waveEnePetInfos[pet.PetData.SerialId]["atk"] = new SimpleJSON.JSONData(pet.GetAttack(true, BlockType.ANY_COLOR));
            if (pet.runtimeSkill.HasSkill)
            {
                waveEnePetInfos[pet.PetData.SerialId]["skill"] = new SimpleJSON.JSONData(pet.runtimeSkill.skill.SkillID);
            }
            else
            {
                waveEnePetInfos[pet.PetData.SerialId]["skill"] = new SimpleJSON.JSONData(0);
            }

            // BaseAbility is set here rather than at creation, so it includes every bonus and
            // multiplier applied above.
            pet.BaseAbility = new PetAbility() { hp = pet.GetHP(), atk = pet.GetAttack(false, BlockType.ANY_COLOR), rhp = pet.GetRHP(false) };
            // The max HP is kept at 1 or more before it goes into the team HP totals.
            var maxHp = Mathf.Max(1, pet.GetMaxHP(true));
            float additionMaxHP = maxHp;

            TeamHPCalculate(pet, ref additionMaxHP, ref maxHp, ref enemyHP, ref enemyHPMax);

            // Hidden boss pets do not turn the wave into a boss wave.
            if (pet.PetData.IsBoss && !pet.IsHidden)
            {
                _isBossWave = true;
            }

            if (IsSubspaceBoss)
            {
                // A subspace boss starts at its saved remaining HP instead of full HP.
                pet.setHP((int)pet.PetData.RemainHP);
            }
        }

        // The summed HP is rounded down; for example, 1234.7 is stored as 1234.
        Mode.SetEnemyHP(Mathf.FloorToInt(enemyHP));
        waveEneInfo["enemy_hp"] = new SimpleJSON.JSONData(Mode.GetEnemyHPMax());
        waveEneInfo["enemy_pet"] = waveEnePetInfos;
        waveEneInfo["enemy_god"] = waveEneGodInfo;
        // Entries are keyed by the wave string, so running the same wave again replaces its
        // earlier entry.
        waveEnyLog[Mode.WaveString.ToString()] = waveEneInfo;
        if (IsPVP)
        {
            // PVP logs only this wave's report, while other modes log the reports of every wave so
            // far.
            gameLog["enemy"] = waveEneInfo;
        }
        else
        {
            gameLog["enemy"] = waveEnyLog;
        }

        if (currentMode.ui != null && currentMode.ui.enemyHpBar != null)
        {
            currentMode.ui.enemyHpBar.Set(Mathf.FloorToInt(enemyHP), Mathf.FloorToInt(enemyHPMax));
        }

        updateTurnUI();


        //出場動畫
        if (Config.battlePetMoveIn)
        {
            // The enemy holder starts 400 units to the side when the move-in animation option is
            // on.
            _PetHoldEnemys.transform.localPosition = new Vector3(400, 0, 0);
        }

        if (this._gameState == GameState.GAME_PAUSED)
        {
            // Enemies created while the game is paused are paused at once, so they stay in step
            // with the rest of the scene.
            pauseAllChildrenOnGameObject(_PetHoldEnemys, true);
        }
        yield return null;
    }
}
