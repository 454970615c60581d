/*
 * Builds the player's battle team as a coroutine. It gathers the team pets plus an optional friend
 * leader, and precomputes the god pet's bonus. It sets up guild-building bonuses, then creates one
 * panel per pet whose callback registers the pet, stacks every stat modifier and builds its battle
 * icon. It then waits a bounded number of frames for all pets to exist and be alive, runs passive
 * skills, fills each pet's HP, sums the team HP, and writes the stats into gameLog["player"].
 * Shared state such as _playerPets, _petIconControllers, playerGuild and Mode's player HP is
 * filled here, so later battle code relies on this coroutine having finished.
 */
using LitJson;
using JalleVel.NGUI_Editor.Interaction;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class CoreGameSystem : MonoBehaviour
{
    protected virtual IEnumerator createPlayerPets()
    {
        // The holder must exist before the panel callbacks below parent each pet object under
        // _PetHoldPlayers.
        initPetHolder();
        if (_playerPetsGrid != null)
        {
            _playerPetsGrid.transform.localPosition = ECoreGameComp.PLAYER_PET_GRID_ORI_LOCATION;
        }

        List<GameEngine_Pet.PetSerializedData_v2> petList = new List<GameEngine_Pet.PetSerializedData_v2>();
        // Empty slots in the team list are skipped, so petList holds only real pets, and its Count
        // is what the wait loop later compares against.
        foreach (GameEngine_Pet.PetSerializedData_v2 petData in Mode.team.PetList)
        {
            if (petData != null)
            {
                petList.Add(petData);
            }
        }

        // 加入副本隊長
        if (me.selectedTeamateData != null)
        {
            // The leader's data object is flagged as a friend pet before it joins the list; that
            // flag later excludes it from subspace bonuses and kizuna effects.
            GameEngine_Pet.PetSerializedData_v2 p = me.selectedTeamateData.LeaderPetData;
            p.isFriendPet = true;
            petList.Add(p);
        }

        if (_currentBattle != null)
        {
            // The recorded ids include the friend leader, in the same order the panels are
            // created.
            _currentBattle.currentBattlePets = petList.Select(x => x.pet_id).ToList();
        }

        JSONNode logBlock = JSON.Parse("{}");
        JSONNode playerPetBlock = JSON.Parse("{}");
        JSONNode godBlock = JSON.Parse("{}");

        // These totals stay 0 unless a god pet exists and the mode allows god abilities; zero
        // totals make the god step in each pet's callback a no-op.
        float addGodHp = 0;
        float addGodAtk = 0;
        float addGodRhp = 0;

        if (_godPet != null && Mode.HasGodAbiliy)
        {
            BattleAbility godAbility = _godPet.Ability;
            if (Config.godHPInTeam)
            {
                addGodHp += godAbility.hpMax;
            }

            if (Config.godATKInTeam)
            {
                addGodAtk += godAbility.atk;
            }

            if (Config.godRecoverInTeam)
            {
                addGodRhp += godAbility.rhp;
            }

            // The log records the raw god stats, and each total is then scaled by this factor. For
            // example, a god with hpMax 2000 and a factor of 0.1 adds 200 max HP to every pet.
            float percentage = Config.godInTeamPercent((int)_godPet.GodData.currentLv);
            godBlock["id"] = new JSONData(_godPet.GodData.pet_id);
            godBlock["lv"] = new JSONData((int)_godPet.GodData.currentLv);
            godBlock["pc"] = new JSONData(percentage);
            godBlock["hp"] = new JSONData(addGodHp);
            godBlock["rhp"] = new JSONData(addGodRhp);
            godBlock["atk"] = new JSONData(addGodAtk);
            if (_godPet.runtimeSkill.HasSkill)
            {
                godBlock["skill"] = new JSONData(_godPet.runtimeSkill.skill.SkillID);
            }
            else
            {
                godBlock["skill"] = new JSONData(0);
            }

            // Scaling happens after the log entries are written, so the log holds unscaled values
            // while the pets receive scaled ones.
            addGodHp *= percentage;
            addGodAtk *= percentage;
            addGodRhp *= percentage;
        }

        playerGuild = new Dictionary<string, GuildBuildingItem>(ServerSettingManager.Instance.dict_GuildBuildingsInfo);

        #region "公會 PVP"
        // In a death match the dictionary starts empty, so only buildings listed in the PvP
        // building node give bonuses. Outside death matches, server entries not overridden keep
        // their own levels.
        if (IsDeathMatch)
        {
            playerGuild = new Dictionary<string, GuildBuildingItem>();

            // PVP 
            if (IsPVP && _currentBattle.Meta.pvpMyBuilding != null)
            {
                JSONNode guildBuildingNode = _currentBattle.Meta.pvpMyBuilding;

                foreach (var item in ServerSettingManager.Instance.dict_GuildBuildingsInfo)
                {
                    // Only buildings present in the opponent-side node are rebuilt. The JSON level
                    // replaces the server level in a fresh GuildBuildingItem.
                    if (guildBuildingNode[item.Key] != null)
                    {
                        GuildBuildingItem item1 = new GuildBuildingItem(item.Value);

                        item1.Level = guildBuildingNode[item.Key]["lv"].AsInt;
                        // Addition grows linearly from level 1. For example, level 3 with
                        // _additionPerLv 5 gives (3 - 1) * 5 = 10, a 10% bonus, and level 1 gives
                        // 0.
                        item1.Addition = (SecretFloat)((item1.Level - 1) * item1._additionPerLv);

                        playerGuild[item.Key] = item1;
                    }
                }
            }
        }
        else
        {
            // Outside death matches the dictionary is copied, and PvP levels written below go to
            // copies of the GuildBuildingItem objects so ServerSettingManager's items stay as they are.
            playerGuild = new Dictionary<string, GuildBuildingItem>(ServerSettingManager.Instance.dict_GuildBuildingsInfo);

            // PVP
            if (IsPVP && _currentBattle.Meta.pvpMyBuilding != null)
            {
                JSONNode guildBuildingNode = _currentBattle.Meta.pvpMyBuilding;

                foreach (var item in ServerSettingManager.Instance.dict_GuildBuildingsInfo)
                {
                    if (guildBuildingNode[item.Key] != null)
                    {
                        GuildBuildingItem item1 = new GuildBuildingItem(item.Value);

                        item1.Level = guildBuildingNode[item.Key]["lv"].AsInt;
                        item1.Addition = (SecretFloat)((item1.Level - 1) * item1._additionPerLv);
                        playerGuild[item.Key] = item1;
                    }
                }
            }
        }

        #endregion


        // shader for clockeffect
        Shader shader = Shader.Find("Unlit/Transparent Colored Additive");
        // The panel callback reads index for standby position, list index, tag and icon tag. It is
        // incremented only after each createPetPanelObject call.
        int index = 0;

        // Restrictions
        List<GameEngine_Battle.PetRestriction> restrictions = new List<GameEngine_Battle.PetRestriction>();
        // Without a current battle, the list stays empty, so the restriction step applies nothing.
        if (_currentBattle != null)
        {
            restrictions = _currentBattle.getPetRestrictions();
        }

        if (!IsGenPVPResult)
        {
            // The next-wave block is skipped when only a PvP result is being generated.
            nextWaveBlock = Instantiate(Resources.Load("Prefabs/Other/NextWaveBlock") as GameObject, _top_UI.gameObject.transform);
        }

        // 生成隊伍
        foreach (GameEngine_Pet.PetSerializedData_v2 petData in petList)
        {
            Pet pet = null;
            createPetPanelObject(petData, true, (value) =>
            {
                // Everything in this callback mutates the new pet, and the order of the stat steps
                // matters because the percentage bonuses compound on values already raised.
                value.gameObject.transform.parent = _PetHoldPlayers.transform;
                Vector3 postion = Mode.GetPlayerPosition(index);
                value.setStandByPostion(postion);

                pet = value._petObject.GetComponent<Pet>();
                pet.core = this;

                pet.petEntryRound = (int)Mode.roundTotal;
                pet.petEntryMove = (int)Mode.moveTotal;

                pet.transform.localScale = petScale;
                pet.listIndex = index;
                pet._tag = index;
                pet.setIsEnemy(false);

                // add to _playerPets
                _playerPets.Add(pet);

                // set ability

                #region "Data Ability"
                pet.DataAbility = new PetAbility
                {
                    hp = pet.Ability.hpMax,
                    atk = pet.Ability.atk,
                    rhp = pet.Ability.rhp
                };
                #endregion

                #region "GA Build Battle Bonus >> PetGuildAbility"
                pet.GuildAbility = new PetAbility();

                // Keys "3", "4" and "5" add a percentage of the current max HP, recovery and
                // attack respectively. Other building keys give no stat here, and GuildAbility
                // keeps only the guild share.
                foreach (var item in this.playerGuild)
                {                   
                    switch (item.Key)
                    {
                        case "3":
                            // For example, hpMax 1000 with Addition 10 adds 100, giving hpMax
                            // 1100.
                            float monsterHP = pet.Ability.hpMax * (float)item.Value.Addition / 100;

                            pet.Ability.hpMax += monsterHP;
                            pet.GuildAbility.hp = pet.GuildAbility.hp + monsterHP;

                            break;

                        case "4":
                            float monsterRev = pet.Ability.rhp * (float)item.Value.Addition / 100;

                            pet.Ability.rhp += monsterRev;
                            pet.GuildAbility.rhp += monsterRev;

                            break;

                        case "5":
                            float monsterAtk = pet.Ability.atk * (float)item.Value.Addition / 100;

                            pet.Ability.atk += monsterAtk;
                            pet.GuildAbility.atk += monsterAtk;

                            break;
                    }
                }
                #endregion

                #region "Subspace Bonus"
                // Friend pets get no subspace bonus. The percentage applies on top of the
                // guild-raised stats: hpMax 1100 with 20 becomes 1320.
                if (IsSubspaceBoss || IsSubspaceStage)
                {
                    if (!petData.isFriendPet)
                    {
                        int percentage = SubspaceManager.GetPetBonusValue(petData.pet_id, 0, petData.starId + 1);
                        pet.Ability.hpMax += pet.Ability.hpMax * percentage / 100f;
                        pet.Ability.atk += pet.Ability.atk * percentage / 100f;
                        pet.Ability.rhp += pet.Ability.rhp * percentage / 100f;
                    }
                }
                #endregion

                #region "Bubby體質"
                pet.BubbyAbility = new PetAbility();
                #endregion



                // start kizuna initialize
                if (me.Level >= Config.kizunaOpenRank || me.Level == 0 || IsDeathMatch)
                {
                    if (!isGuide)
                    {
                        if (!petData.isFriendPet)
                        {
                            pet.kizunaOpen = true;
                            // Clearing first means a reused pet object does not keep kizuna
                            // entries from an earlier setup.
                            pet.kizuna.Clear();
                            if (IsPVP)
                            {
                                // In PvP, the kizuna set comes from the battle meta rather than
                                // the local KizunaManager data, and no Has check is made first.
                                pet.kizuna.AddRange(KizunaManager.GetActive(petData.pet_id, _currentBattle.Meta.pvpKizunaPlayer));
                            }
                            else if (KizunaManager.Has(petData.pet_id))
                            {
                                pet.kizuna.AddRange(KizunaManager.GetActive(petData.pet_id));
                            }

                            foreach (var k in pet.kizuna)
                            {
                                // Entries without an affect are kept in the list but change no
                                // stat.
                                if (k != null && k.affect != null)
                                {
                                    k.affect.AffectTo(pet, k.value);
                                }
                            }
                        }
                    }
                }
                // end of kizuna initialize

                // apply companion skill ability
                if (_currentBattle != null && _currentBattle.Meta.PlayerCompanionSkills != null)
                {
                    // The companion effects are recomputed for every pet from the same skill list
                    // and then added to the whole ability.
                    var triggeredCompanions = CompanionManager.Instance.GetAllSkillEffect(_currentBattle.Meta.PlayerCompanionSkills);
                    BattleAbility companionBonus = CompanionManager.Instance.GetCompanionBonus(pet.PetData, triggeredCompanions);
                    pet.Ability += companionBonus;
                }

                // check restriction
                if (pet.PetData != null)
                {
                    foreach (GameEngine_Battle.PetRestriction r in restrictions)
                    {
                        if (GameEngine_Battle.PetRestrictionHelper.isAffectPet(r, pet.PetData))
                        {
                            switch (GameEngine_Battle.PetRestrictionHelper.getRestrictionType(r))
                            {
                                case GameEngine_Battle.PetRestrictionType.ColorStatModify:
                                case GameEngine_Battle.PetRestrictionType.ClanStatModify:
                                    // A stat restriction scales the whole ability down by param
                                    // percent. For example, param 20 gives multiply(0.8), and a
                                    // negative param would raise stats.
                                    pet.Ability.multiply(1.0f - r.param / 100f);
                                    break;
                                case GameEngine_Battle.PetRestrictionType.ColorCDMOdify:
                                case GameEngine_Battle.PetRestrictionType.ClanCDModify:
                                    // Cooldown restrictions add param to the skill's extra
                                    // cooldown instead of changing stats.
                                    pet.runtimeSkill.AddExtraCD(r.param);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                // apply god ability
                BattleAbility god = pet.GodAbility;
                // The god HP bonus raises max HP and sets current HP to the new max in one chained
                // assignment.
                god.hp = god.hpMax += addGodHp;
                pet.GodAbility.atk += addGodAtk;
                pet.GodAbility.rhp += addGodRhp;
                
                #region "PVP HP: 乘上PVPConst設定檔案的參數"
                if (IsPVPBattle)
                {
                    // In PvP battles both the pet's own ability and its god ability are scaled,
                    // and current HP is reset to each scaled max.
                    pet.Ability.hp = pet.Ability.hpMax *= Config.pvpHpMultiple;
                    pet.Ability.atk *= Config.pvpAtkMultiple;
                    pet.Ability.rhp *= Config.pvpRhpMultiple;

                    pet.GodAbility.hp = pet.GodAbility.hpMax *= Config.pvpHpMultiple;
                    pet.GodAbility.atk *= Config.pvpAtkMultiple;
                    pet.GodAbility.rhp *= Config.pvpRhpMultiple;
                }
                #endregion

                // update health
                pet.Ability.hp = pet.GetMaxHP(true);

                // The collider gives the pet object a hit area for the long-press trigger. It is
                // sized to the sprite only when the pet has a UISprite.
                BoxCollider box = value._petObject.AddComponent<BoxCollider>();
                if (pet.GetComponent<UISprite>() != null)
                {
                    box.size = new Vector3(pet.GetComponent<UISprite>().width, pet.GetComponent<UISprite>().height, 0);
                }

                SymeniaEventTrigger triggerInput = value._petObject.AddComponent<SymeniaEventTrigger>();
                EventDelegate ed2 = new EventDelegate(this, "onPetLongpressed");
                // The pet is bound as the delegate's first parameter, so onPetLongpressed receives
                // the pressed pet.
                ed2.parameters[0] = new EventDelegate.Parameter(pet);
                triggerInput.onLongPress.Add(ed2);

                // Quick PvP mode creates no icons, so such pets have no battleIcon and no
                // _petIconControllers entry.
                if (!m_IsQuickPVPMode)
                {
                    GameObject go = Instantiate(_petIconPrefab);
                    go.name = petData.pet_id;
                    if (_playerPetsGrid != null)
                    {
                        go.transform.parent = _playerPetsGrid.gameObject.transform;
                    }
                    else
                    {
                        go.transform.parent = _boardSprite.transform;
                    }
                    go.transform.position = new Vector3(-10, 0);
                    go.transform.localScale = Vector3.one;

                    go.GetComponent<UIWidget>().width = 85;
                    go.GetComponent<BoxCollider>().size = new Vector3(85, 85, 0);
                    PetIconController_v2 pic = go.GetComponent<PetIconController_v2>();
                    // In PvP the icons get no click or long-press handlers, so players cannot
                    // trigger skills from them.
                    if (!IsPVP)
                    {
                        pic._iconClicked = this.onPetIconClicked;
                        pic.longPressed = this.onPetIconLongpressed;
                    }

                    SetPetIconMode(pic, petData);

                    #region "update _petIconControllers"
                    // The icon's cooldown display is set from the skill state after any cooldown
                    // restriction has been added.
                    pic.SetSkillCDValue(pet.runtimeSkill.GetSkillCD(), pet.runtimeSkill.GetSkillMaxCD(true));
                    pic.rarity.gameObject.SetActive(false);
                    pic.lb_level.gameObject.SetActive(false);
                    if (petData != null && petData.starData != null)
                        pic.createStar(petData.starData.ID + 1);
                    pic.Tag = index;
                    pic.SetAttackChargeValue(0, false);
                    // Controllers are keyed by the pet's SerialId, the same key used for the pet's
                    // entry in the player log.
                    _petIconControllers.Add(petData.SerialId, pic);

                    pet.battleIcon = pic;

                    if (shader != null)
                    {
                        pic._petSkillReadyMask.shader = shader;
                    }

                    // The ready-mask tween starts disabled; the icon is created without the
                    // skill-ready animation running.
                    pic._petSkillReadyMask.GetComponent<UITweener>().enabled = false;
                    #endregion
                }
            });

            // The index advances once per pet in petList order, matching Mode.GetPlayerPosition
            // slots and icon tags.
            index++;
        }

        // init pet cd base on setting
        foreach (Pet p in GetPlayerTeam(true))
        {
            // Cooldowns are restored only after every panel has been requested, over the team
            // returned by GetPlayerTeam(true).
            p.RestoreSkillCD();
        }

        // 紀錄log
        int time = 30;
        // The loop waits up to 30 end-of-frame yields until every listed pet is registered and
        // alive, then continues anyway. The error log is written only when the countdown has run
        // out.
        while (_playerPets.Count < petList.Count || !_playerPets.All(p => p.IsAlive()))
        {
            if (time-- <= 0)
            {
                break;
            }

            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForEndOfFrame();

        if (time <= 0)
        {
            // The diagnostic lists expected versus created counts, the god pet id or "None", and
            // each created pet's alive state.
            string errorLog = $"petList: {petList.Count} panelcount: {_playerPets.Count} petGod: {((_godPet == null) ? "None" : _godPet.GodData.pet_id)}\n";
            foreach (var pet in _playerPets)
            {
                errorLog += $"pet: {pet.PetData.SerialId}->alive: {pet.IsAlive()}\n";
            }

            Debug.LogErrorFormat("CreatePlayer pet Error : \n{0}", errorLog);
        }
        // 被動技能檢查
        CheckPassiveSkills(true);

        // Passive skills run before HP is filled, so any stat changes they make are included in
        // the max HP read below.
        yield return new WaitForEndOfFrame();

        // 初始化血量
        float totalHP = 0;
        foreach (Pet p in GetPlayerTeam(true))
        {
            // 計算total hp與相關數值
            JSONNode get = JSON.Parse("{}");
            // Each pet's log entry stores the values from the getters after passive skills, keyed
            // by SerialId.
            get["hp"] = new JSONData(p.GetMaxHP(true));
            get["rhp"] = new JSONData(p.GetRHP(true));
            get["atk"] = new JSONData(p.GetAttack(true));

            if (p.runtimeSkill.HasSkill)
            {
                get["skill"] = new JSONData(p.runtimeSkill.skill.SkillID);
            }
            else
            {
                get["skill"] = new JSONData(0);
            }

            playerPetBlock[p.PetData.SerialId] = get;

            // update 初始化戰鬥血條
            float maxHP = p.GetMaxHP(true);
            // Each pet starts at full HP, and the team total is the sum of those maxima.
            p.setHP(maxHP);
            totalHP += maxHP;

            // BaseAbility is taken after every modifier and passive skill, unlike DataAbility,
            // which was captured before the bonuses.
            p.BaseAbility = new PetAbility()
            {
                hp = p.GetHP(),

                atk = p.GetAttack(false),
                rhp = p.GetRHP(false)
            };
        }

        // The total is floored, so 1320.7 + 980.5 = 2301.2 becomes 2301. The log then reads the
        // max back from Mode rather than using totalHP.
        Mode.SetPlayerHP(Mathf.FloorToInt(totalHP), true);
        logBlock["player_hp"] = new JSONData(Mode.GetPlayerHPMax(true));
        logBlock["player_pet"] = playerPetBlock;
        logBlock["player_god"] = godBlock;
        gameLog["player"] = logBlock;
        if (currentMode.ui != null && currentMode.ui.playerHpBar != null)
        {
            // The HP bar starts full, with both its current and maximum values set to the floored
            // team total.
            currentMode.ui.playerHpBar.Set(Mathf.FloorToInt(totalHP), Mathf.FloorToInt(totalHP));
        }

        if (Config.IsKenTest)
        {
            _playerPetsGrid.GetComponent<UIWidget>().alpha = ECoreGameComp.PLAYER_PET_GRID_ALPHA;
        }

        if (!m_IsQuickPVPMode)
        {
            // Big icons are preloaded only when icons exist, which is outside quick PvP mode.
            _playerPets.ForEach(p =>
            {
                AssetsManager.PreloadBigIconSprite(p.PetData.pet_id, p.PetData.starId);
            });
        }

        if (Config.battlePetMoveIn)
        {
            // With move-in enabled, the holder is placed left of its origin by
            // PET_HOLDER_ORI_LOCATION.
            _PetHoldPlayers.transform.localPosition = new Vector3(-ECoreGameComp.PET_HOLDER_ORI_LOCATION, 0, 0);
        }

        yield return null;
    }
}
