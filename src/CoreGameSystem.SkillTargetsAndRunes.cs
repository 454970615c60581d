/*
 * Applies boss damage and heals that other players broadcast, plays timed Spine effects, turns an
 * exception during loading into an alert, and provides the skill helpers that pick target pets,
 * map rune codes to block types and collect matching board blocks. SC_FindTargets, directly or
 * through SAC2 and SAC6, chooses pets. SC_RunesInBoard gathers candidate blocks, which the swap
 * and purify methods then use. SC_RuneSwap and SC_RuneRemoveNegative only arm a choice for the
 * player or a simulation coroutine, through shared fields such as swapCount, swapToBlockType, the
 * purify targets, swapTips and _skillOnBoard. Their Auto variants pick the blocks themselves and
 * start the board coroutine at once. The protected virtual hooks do nothing or plain per-pet HP
 * bookkeeping here, and subclasses can override them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using GameEngine_Pet;
using GameEngine_Pet.Skill;

public partial class CoreGameSystem : MonoBehaviour {
    /// <summary>
    /// Applies one boss damage broadcast. Entries are applied only when wave_id equals the current
    /// wave index (Mode.wave - 1), enemies exist, and the sender is not this user. A broadcast for
    /// a later wave, or for the current wave while _enemyPets is empty, goes into bossDamageCache
    /// when cache is true. One from this user for the current wave is neither applied nor cached.
    /// Example with Mode.wave 3: wave_id 2 is applied, wave_id 4 is cached and wave_id 1 is
    /// dropped. show controls only the floating text, not the HP change.
    /// </summary>
    void OnBossDamageBroadcast(JSONObject jo, bool show = true, bool cache = true) {
        if (jo["success"].b) {
            var resp = jo["response"];
            var boss = resp["damage_info"];
            var waveId = int.Parse(boss["wave_id"].str);

            if (waveId == (int)Mode.wave - 1 && _enemyPets.Count > 0) {
                if (!resp["user_id"].str.Equals(me.UserID)) {

                    var petIdx = 0;
                    var isHeal = false;
                    var v = 0;
                    // Each entry names an enemy by listIndex. isheal "1" heals by the damage
                    // value. Otherwise only a positive damage is dealt, and zero or negative
                    // values are skipped.
                    foreach (var o in resp["damage_info"]["boss_damage"].list) {
                        petIdx = int.Parse(o["index"].str);
                        isHeal = o["isheal"].str.Equals("1");
                        v = int.Parse(o["damage"].str);

                        // Every enemy pet whose listIndex equals the entry's index receives it.
                        foreach (var pet in GetEnemyTeam()) {
                            if (pet.listIndex == petIdx) {
                                if (isHeal) {
                                    healOnPet(v, pet, true, false);
                                    if (show) {
                                        healOnPetFromOthers(v, pet);
                                    }
                                } else if (v > 0) {
                                    damageOnPet(null, pet, v, false, true);

                                    if (show) {
                                        // The broadcast's nickname labels the damage text, so it
                                        // shows who dealt the hit.
                                        damageOnPetFromOthers(v, pet, resp["nickname"].str);
                                    }
                                }
                            }
                        }
                    }
                }
            } else if (cache && waveId >= (int)Mode.wave - 1) {
                bossDamageCache.Add(jo);
            }

            // This runs for every successful broadcast, whichever branch above ran. If the
            // server's current wave is past this client's wave index, every pet from
            // GetEnemyTeam(false) is killed. Example: Mode.wave 2 (index 1) with a current wave_id
            // of 2 kills them all.
            if ((int)resp["current_wave_info"]["wave_id"].f > (int)Mode.wave - 1) {
                foreach (var pet in GetEnemyTeam(false)) {
                    pet.ImDead();
                }
            }

            // Only while GAME_PLAYING does an all-dead enemy team move the state to GAME_WORK,
            // including when the deaths came from the loop just above.
            if (_gameState == GameState.GAME_PLAYING && isAllEnemyDead()) {
                changeGameState(GameState.GAME_WORK);
            }
        }
    }

    /// <summary>
    /// Loads the blew asset inside the delayed callback, so the load happens only after delay
    /// seconds. A missing asset spawns nothing. The object is reset under parent, scaled 70x70 and
    /// removed 2 seconds after it appears.
    /// </summary>
    public void Effect_Blew(Transform parent, float delay = 0.0f) {
        StartCoroutine(Utility.Delay(delay, () => {
            var blew = AssetsManager.LoadLSkillEffectAssetWithName("blew");

            if (blew != null) {
                var blewObject = Instantiate(blew);

                blewObject.transform.parent = parent;
                blewObject.transform.Reset();
                blewObject.transform.localScale = new Vector3(70, 70, 1);

                var spineAnimation = blewObject.GetComponentInChildren<SkeletonAnimation>();

                // Spine events raised by the effect are routed to this class's Event handler.
                spineAnimation.state.Event += Event;

                // Destroy with a delay only schedules removal, so the shader reset on the next
                // line still applies to the live object.
                Destroy(blewObject, 2.0f);

                Utility.ResetSpineShader(blewObject, "Spine/Skeleton");
            }
        }));
    }

    /// <summary>
    /// Plays the darkattack effect on the pet panel, mirrored on x for the enemy side, and runs fn
    /// after 1.2 seconds. The effect object is destroyed at that same moment.
    /// </summary>
    public void Effect_DarkAttack(bool isPlayer, Action fn) {
        var effectObject = AssetsManager.LoadLSkillEffectAssetWithName("darkattack");
        var effect = Instantiate(effectObject);

        effect.transform.parent = _PetHoldPanel.transform;
        effect.transform.Reset();

        if (!isPlayer) {
            effect.transform.localScale = new Vector3(-1, 1, 1);
        }

        var spineAnimation = effect.GetComponentInChildren<SkeletonAnimation>();

        spineAnimation.state.Event += Event;

        Utility.ResetSpineShader(effect, "Spine/Skeleton");
        Destroy(effect, 1.2f);

        StartCoroutine(Utility.Delay(1.2f, fn));
    }

    /// <summary>
    /// Its parameters match Unity's log callback shape. Only LogType.Exception raised while the
    /// loading screen shows produces the cannot-enter-battle alert, and its button runs
    /// initMainSceneAndUnloadCaches.
    /// </summary>
    public void HandleException(string condition, string stackTrace, LogType type) {
        if (type == LogType.Exception) {
            if (SceneLoading.isShowLoading) {
                Utility.ShowAlertMessageBox(
                    Localization.Get("notice"),
                    Localization.Get("popup_cannotEnterBattle"),
                    string.Empty,
                    initMainSceneAndUnloadCaches);
            }
        }
    }

    /// <summary>
    /// Empty here. pet is passed by ref, so an override can replace the caller's pet.
    /// </summary>
    protected virtual void GameModeExtraAbility(ref Pet pet) { }

    /// <summary>
    /// Default per-pet step of a team HP total. It writes petHP into the pet, sets the three bar
    /// sprites to the pet's hpPercent, and adds petHP and petMaxHP onto the caller's running
    /// totals. Calling it once per pet sums the team. Example: pets at 300/500 and 200/400 leave
    /// teamHP 500 and teamMaxHP 900.
    /// </summary>
    protected virtual void TeamHPCalculate(Pet pet, ref float petHP, ref float petMaxHP, ref float teamHP, ref float teamMaxHP) {
        pet.setHP(petHP);

        // Pets without a bar object still have their HP set and still count toward the totals.
        if (pet._hpBarGuage != null) {
            var guage = pet._hpBarGuage.MidSprite;
            var per = pet.Ability.hpPercent;
            pet._hpBarGuage.GuageSprite.fillAmount = per;
            guage.fillAmount = per;
            pet._hpBarGuage.MidSprite2.fillAmount = per;
        }

        teamHP += petHP;
        teamMaxHP += petMaxHP;
    }

    /// <summary>
    /// Appends one signed entry to buffedDamage per applicable buff instead of returning a total.
    /// Increases are added as positive values and decreases are negated. Example: an Up buff worth
    /// 30 and a Down buff worth 10 append 30 and -10. couldSelfBuff and couldSelfDeBuff gate the
    /// sender's attack buffs. couldTargetBuff and couldTargetDeBuff gate the target's
    /// incoming-damage buffs.
    /// </summary>
    protected void PetBuffDamageCalculate(ref List<float> buffedDamage, Pet sender, Pet target, float oriDamage, CurrentRoundAttack currentRoundAttack) {
        var blockType = (BlockType)currentRoundAttack.z.Value; // BlockType of my attack
        var targetType = target.GetProperty(true); // BlockType of target pet

        // Condition buffs are checked against this target before any attack buff is read.
        var conditionBuffs = sender.GetAllBuffs<ConditionActivateBuff>(true);
        foreach (var buff in conditionBuffs) {
            buff.CheckCondition(target);
        }

        var buffs = sender.GetAllBuffs<BuffAttackDamage>(true);
        foreach (var buff in buffs) {
            // A buff that is neither Up nor Down adds no entry.
            if (buff is BuffAttackDamage.Up) {
                if (currentRoundAttack.couldSelfBuff) {
                    buffedDamage.Add(buff.GetAttack(target, oriDamage, currentRoundAttack.isSkillAttack));
                }
            } else if (buff is BuffAttackDamage.Down) {
                if (currentRoundAttack.couldSelfDeBuff) {
                    buffedDamage.Add(-1 * buff.GetAttack(target, oriDamage, currentRoundAttack.isSkillAttack));
                }
            }
        }

        var selfBuffs = new List<float>();
        // Target-side buffs are evaluated with the attack's block type. The clan-based ones below
        // use the sender's first clan instead.
        var selfBuffs2 = target.GetAllBuffs<BuffSelfDamage>(true);
        var selfBuffs3 = target.GetAllBuffs<BuffSelfDamageFromClan>(true);

        foreach (var buff in selfBuffs2) {
            if (buff is BuffSelfDamage.Up) {
                if (currentRoundAttack.couldTargetBuff) {
                    buffedDamage.Add(buff.GetAttack(oriDamage, blockType, currentRoundAttack.isSkillAttack));
                }
            } else if (buff is BuffSelfDamage.Down) {
                if (currentRoundAttack.couldTargetDeBuff) {
                    buffedDamage.Add(-1 * buff.GetAttack(oriDamage, blockType, currentRoundAttack.isSkillAttack));
                }
            }
        }

        foreach (var buff in selfBuffs3) {
            // Clan-based target buffs need the sender's PetData. Without it they add nothing,
            // whatever their kind.
            if (sender.PetData != null) {
                if (buff is BuffSelfDamageFromClan.Up) {
                    if (currentRoundAttack.couldTargetBuff) {
                        buffedDamage.Add(buff.GetAttack(oriDamage, sender.PetData.ClanList[0], currentRoundAttack.isSkillAttack));
                    }
                } else if (buff is BuffSelfDamageFromClan.Down) {
                    if (currentRoundAttack.couldTargetDeBuff) {
                        buffedDamage.Add(-1 * buff.GetAttack(oriDamage, sender.PetData.ClanList[0], currentRoundAttack.isSkillAttack));
                    }
                }
            }
        }
    }

    /// <summary>
    /// These virtual hooks are empty here. Only an override gives them an effect.
    /// </summary>
    protected virtual void GuildRaidSendDamage(Pet sender) { }

    protected virtual void GuildRaidEnemyHeal(Pet pet, float heal, bool log, bool isHeal = false) { }

    protected virtual void SendBattleSocket() { }

    protected virtual void GuildBuffTurnCalculate(ref float buffedDamage, Pet pet) { }

    protected virtual void GuildBuffDamageCalculate(ref List<float> buffedDamage, Pet sender, Pet target, float oriDamage, BlockType blockType) { }

    /// <summary>
    /// The restore page comes from the first mode flag that matches, in this order. So a battle
    /// flagged both PVP tower and PVP gets PVP_Tower, and no match falls back to Story.
    /// </summary>
    protected virtual void SetupRestorePageID() {
        if (IsDeathMatch) {
            MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.DeathMatch;
        }
        else if (IsPVPTower) {
            MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.PVP_Tower;
        }
        else if (IsPVP) {
            MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.PVP;
        }
        else if (IsCoopBattle) {
            MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.CoopEvent;
        }
        else if (IsSubspaceBoss) {
            MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.SubspaceBoss;
        }
        else if (IsSubspaceStage) {
            MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.SubspaceStage;
        }
        else {
            MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.Story;
        }
    }

    /// <summary>
    /// Maps a rune code to one block type. 1-4 and 51-54 give the same four colors in pairs. 9-11
    /// give the heal levels, 12-14 the line levels and 15-17 the thunder levels. 21, 32 and 22 give
    /// bomb levels 1, 2 and 3 in that order, and 34 gives the death block. Every other code gives
    /// NONE, including 5.
    /// </summary>
    internal BlockType SC_RuneSR(int r) {
        // 55 and 29 are first replaced by SC_RandomBaseRune, and that code is then mapped by the
        // same switch.
        if (r == 55 || r == 29) {
            r = SC_RandomBaseRune();
        }

        switch (r) {
            case 1:
            case 51:
                return BlockType.COLOR_RED;

            case 2:
            case 52:
                return BlockType.COLOR_BLUE;

            case 3:
            case 53:
                return BlockType.COLOR_GREEN;

            case 4:
            case 54:
                return BlockType.COLOR_YELLOW;

            case 9:
                return BlockType.MATCHED_HEAL1;

            case 10:
                return BlockType.MATCHED_HEAL2;

            case 11:
                return BlockType.MATCHED_HEAL3;

            case 12:
                return BlockType.MATCHED_1LINE;

            case 13:
                return BlockType.MATCHED_2LINES;

            case 14:
                return BlockType.MATCHED_3LINES;

            case 15:
                return BlockType.MATCHED_THUNDER1;

            case 16:
                return BlockType.MATCHED_THUNDER2;

            case 17:
                return BlockType.MATCHED_THUNDER3;

            case 21:
                return BlockType.MATCHED_BOMB1;

            case 32:
                return BlockType.MATCHED_BOMB2;

            case 22:
                return BlockType.MATCHED_BOMB3;

            case 34:
                return BlockType.DEATH_BLOCK;

            default:
                return BlockType.NONE;
        }
    }

    /// <summary>
    /// Maps a pet property code (the Pet.GetRuneName codes) to its color: 1-5 are red, blue,
    /// green, yellow and dark, 0, 6, 8 and 9 any color, and other codes NONE.
    /// </summary>
    internal BlockType SC_RuneSP(int p) {
        switch (p) {
            case 1: return BlockType.COLOR_RED;
            case 2: return BlockType.COLOR_BLUE;
            case 3: return BlockType.COLOR_GREEN;
            case 4: return BlockType.COLOR_YELLOW;
            // Code 5 has a color only here; SC_RuneSR gives NONE for it.
            case 5: return BlockType.COLOR_DARK;
            case 0:
            case 6:
            case 8:
            case 9: return BlockType.ANY_COLOR;
            default: return BlockType.NONE;
        }
    }

    /// <summary>
    /// Whether pet's property matches property code p; 0 matches any.
    /// </summary>
    public bool SC_FindTypePet(Pet pet, int p) {
        return Pet.IsTargetProperty(pet.GetProperty(), p);
    }

    /// <summary>
    /// Whether pet's clan matches clan code c; 0 matches any.
    /// </summary>
    public bool SC_FindClanPet(Pet pet, int c) {
        return Pet.IsTargetClan(pet.GetClan().ID, c);
    }

    /// <summary>
    /// Targets from the first faction, characteristic, property and clan entries of pp (faction
    /// 2 and characteristic 1 when absent, as the damage skills read them).
    /// </summary>
    public List<Pet> SC_FindTargets(Pet pet, EffectProperty_v2 pp, bool couldSelf = true, bool couldOpposite = false, bool couldTargetNonEnemy = false) {
        // Property and clan fall back to 0, which matches every pet. The pick is never random and
        // excludes no pets.
        return SC_FindTargets(pet, PP_WhereF(pp, 0, 2), PP_WhereM(pp, 0, 1), PP_WhereP(pp, 0, 0), PP_WhereC(pp, 0, 0), couldSelf, couldOpposite, couldTargetNonEnemy, false, null);
    }

    /// <summary>
    /// The targets pet reaches. faction: 1 pet's own side, 2 the opposing side, 3 both, 4 pet
    /// alone. characteristic: 2 every pet found, 3 two of them, 4 three, 5 pet alone, any other
    /// (0, 1) a single one. Only pets in battle count; property and clan filter them (0 matches
    /// any). Each side is taken in pet's target order (mySide / enSide, then list order). When a
    /// count is picked, taunting pets of the opposing side and the player's marked targets come
    /// first unless couldOpposite; byRandom draws the count at random instead. couldSelf lets pet
    /// itself be among them, couldTargetNonEnemy lets stealthed pets be taken, and pets in except
    /// are left out.
    /// </summary>
    public List<Pet> SC_FindTargets(Pet pet, int faction, int characteristic, int property = 0, int clan = 0, bool couldSelf = true, bool couldOpposite = false, bool couldTargetNonEnemy = false, bool byRandom = false, List<Pet> except = null) {
        var found = new List<Pet>();
        // A null pet yields an empty list, never null.
        if (pet == null) {
            return found;
        }
        // These codes return pet alone without any filter, even when it is out of battle, fails
        // property or clan, is listed in except, or couldSelf is false.
        if (faction == 4 || characteristic == 5) {
            found.Add(pet);
            return found;
        }
        // own and other follow pet's side. So faction 1 always means pet's allies, whether pet is
        // a player or an enemy pet.
        List<Pet> own = pet.IsPlayer ? _playerPets : _enemyPets;
        List<Pet> other = pet.IsPlayer ? _enemyPets : _playerPets;
        var candidates = new List<Pet>();
        // Faction 3 lists the own side before the other. That order decides which pets survive
        // trimming when no reordering happens.
        if (faction == 1 || faction == 3) {
            candidates.AddRange(SC_SideInOrder(own, pet.mySide));
        }
        if (faction == 2 || faction == 3) {
            candidates.AddRange(SC_SideInOrder(other, pet.enSide));
        }
        foreach (Pet p in candidates) {
            if (!p.InBattle() || (!couldSelf && p == pet) || (except != null && except.Contains(p))) {
                continue;
            }
            if (!SC_FindTypePet(p, property) || !SC_FindClanPet(p, clan)) {
                continue;
            }
            // Stealth is checked only for pets of the opposing side, so allies are never hidden by
            // it.
            if (!couldTargetNonEnemy && other.Contains(p) && SC_IsStealthed(p, other)) {
                continue;
            }
            found.Add(p);
        }

        // Characteristic 2 keeps every pet found, 3 keeps two and 4 keeps three. 0, 1 or any
        // unlisted value such as 7 keeps one. Example: characteristic 3 with five pets found gives
        // count 2.
        int count = characteristic == 2 ? found.Count : characteristic == 3 ? 2 : characteristic == 4 ? 3 : 1;
        // When no more pets are found than wanted, all are returned in side order, so taunt and
        // marked-target priority only matters when trimming.
        if (found.Count <= count) {
            return found;
        }
        if (byRandom) {
            // A random draw uses the RT_KEY_TARGET table and skips the priority order below.
            return RandomFromList(found, RandomTable.RT_KEY_TARGET, count);
        }
        // With couldOpposite set, no reordering happens and the first count pets in side order are
        // kept.
        if (!couldOpposite) {
            // Stable: taunting pets first, then the marked targets, then the rest in order.
            var first = new List<Pet>();
            // Taunt lifts only opposing pets; a taunting ally gets no priority.
            first.AddRange(found.Where(p => other.Contains(p) && p.negative.Taunt));
            if (pet.IsPlayer) {
                // Marked targets count only for player pets and only when they were already found.
                // They follow targetedPets' order.
                first.AddUnqiue(targetedPets.Where(p => found.Contains(p)));
            }
            first.AddUnqiue(found);
            found = first;
        }
        // Trims to count. Example: five found with count 2 and one taunting enemy keeps that enemy
        // and then the next pet in priority order.
        found.RemoveRange(count, found.Count - count);
        return found;
    }

    /// <summary>
    /// The pets of one side (null slots left out), those named by order first.
    /// </summary>
    private List<Pet> SC_SideInOrder(List<Pet> side, List<int> order) {
        // Indexes in order that fall outside 0..side.Count-1, or point at null slots, are ignored.
        var list = new List<Pet>();
        foreach (int i in order) {
            if (i >= 0 && i < side.Count && side[i] != null) {
                list.AddUnqiue(side[i]);
            }
        }
        foreach (Pet p in side) {
            if (p != null) {
                list.AddUnqiue(p);
            }
        }
        return list;
    }

    /// <summary>
    /// Whether a stealth buff hides p from the other side. A stealth without lastStand stops
    /// hiding its pet once that pet is the last of its side in battle.
    /// </summary>
    private bool SC_IsStealthed(Pet p, List<Pet> side) {
        // last is true when one or no pets of side remain in battle. Example: with two living
        // enemies any stealth hides, but with one left only a lastStand stealth still hides.
        bool last = side.Count(x => x != null && x.InBattle()) <= 1;
        return p.AnyBuff<BuffStealth>(true, true, true, s => s.lastStand || !last);
    }

    /// <summary>
    /// The pets of the side opposing pet among SC_FindTargets(pet, faction, characteristic).
    /// </summary>
    public List<Pet> SC_FindEnemies(Pet pet, int faction, int characteristic) {
        // Sides are filtered after the count is picked, so fewer pets than the characteristic asks
        // for can come back. Example: faction 3, characteristic 3 that picks one ally and one
        // enemy returns only the enemy.
        return SC_FindTargets(pet, faction, characteristic).Where(p => p.IsPlayer != pet.IsPlayer).ToList();
    }

    /// <summary>
    /// Collects the board blocks matching a rune code by scanning every non-null tile of _tiles row
    /// by row, listing each block once. With withLevel false, the levelled codes 10-17, 21, 32 and
    /// 22 match any level of their kind, while 9 matches any heal either way. Code 55 is first
    /// replaced by SC_RandomBaseRune.
    /// </summary>
    internal List<Block> SC_RunesInBoard(int r, bool withLevel = true) {
        if (r == 55) {
            r = SC_RandomBaseRune();
        }

        var tmp = new List<Block>();

        // Code 60 starts with the blocks under board holes. The scan then adds enemy or locked
        // blocks that are not already listed.
        if (r == 60) {
            tmp.AddUnqiue(blocks.appendage.hole.Select(x => blocks.blocks[x.x, x.y]));
        }

        var board = _tiles;
        var rows = board.GetLength(0);
        var cols = board.GetLength(1);
        for (var i = 0; i < rows; i++) {
            for (var j = 0; j < cols; j++) {
                var ex = board[i, j];
                if (ex != null) {
                    var selected = false;
                    switch (r) {
                        case 1:
                        case 51:
                            selected = ex.isRed();
                            break;

                        case 2:
                        case 52:
                            selected = ex.isBlue();
                            break;

                        case 3:
                        case 53:
                            selected = ex.isGreen();
                            break;

                        case 4:
                        case 54:
                            selected = ex.isYellow();
                            break;

                        case 5:
                            selected = ex.isRed() || ex.isBlue() || ex.isGreen() || ex.isYellow();
                            break;

                        // Codes 7 and 8 select every non-null tile, the same as 99 below.
                        case 7:
                            selected = true;
                            break;

                        case 8:
                            selected = true;
                            break;

                        case 9:
                            selected = ex.isHeal();
                            break;

                        case 10:
                            selected = !withLevel ? ex.isHeal() : ex.isHeal2();
                            break;

                        case 11:
                            selected = !withLevel ? ex.isHeal() : ex.isHeal3();
                            break;

                        case 12:
                            selected = !withLevel ? ex.isLine() : ex.isLine1();
                            break;

                        case 13:
                            selected = !withLevel ? ex.isLine() : ex.isLine2();
                            break;

                        case 14:
                            selected = !withLevel ? ex.isLine() : ex.isLine3();
                            break;

                        case 15:
                            selected = !withLevel ? ex.isThunder() : ex.isThunder1();
                            break;

                        case 16:
                            selected = !withLevel ? ex.isThunder() : ex.isThunder2();
                            break;

                        case 17:
                            selected = !withLevel ? ex.isThunder() : ex.isThunder3();
                            break;

                        case 21:
                            selected = !withLevel ? ex.isBomb() : ex.isBomb1();
                            break;

                        case 32:
                            selected = !withLevel ? ex.isBomb() : ex.isBomb2();
                            break;

                        case 22:
                            selected = !withLevel ? ex.isBomb() : ex.isBomb3();
                            break;

                        case 37:
                            // Codes 37, 38, 39 and 40 exclude blue, red, green and yellow in that
                            // order. Each takes non-special blocks not of its excluded color, plus
                            // locked blocks of that color. Example: for 37 an unlocked blue block
                            // is left out, but a locked one is taken.
                            selected = !ex.isSpecialBlock() && (!ex.isBlue() || (ex.isBlue() && ex.blockLock != null));
                            break;

                        case 38:
                            selected = !ex.isSpecialBlock() && (!ex.isRed() || (ex.isRed() && ex.blockLock != null));
                            break;

                        case 39:
                            selected = !ex.isSpecialBlock() && (!ex.isGreen() || (ex.isGreen() && ex.blockLock != null));
                            break;

                        case 40:
                            selected = !ex.isSpecialBlock() && (!ex.isYellow() || (ex.isYellow() && ex.blockLock != null));
                            break;

                        case 41:
                            // 41, 42 and 43 take level 1, 2 or 3 of any line, bomb, thunder or
                            // heal block. 44 takes any special block.
                            selected = ex.isLine1() || ex.isBomb1() || ex.isThunder1() || ex.isHeal1();
                            break;

                        case 42:
                            selected = ex.isLine2() || ex.isBomb2() || ex.isThunder2() || ex.isHeal2();
                            break;

                        case 43:
                            selected = ex.isLine3() || ex.isBomb3() || ex.isThunder3() || ex.isHeal3();
                            break;

                        case 44:
                            selected = ex.isSpecialBlock();
                            break;

                        case 34:
                            selected = ex.isDeath();
                            break;

                        case 35:
                            selected = ex.isIce();
                            break;

                        case 36:
                            selected = ex.isEnemyBlock();
                            break;

                        case 60:
                            selected = ex.isEnemyBlock() || ex.blockLock != null;
                            break;

                        case 61:
                            // Returns at the first non-null tile with only the blocks under flame
                            // holes, so the rest of the board is ignored.
                            return blocks.appendage.hole.Where(x => x != null && x is HoleFlame).Select(x => blocks.blocks[x.x, x.y]).ToList();

                        case 62:
                            // Codes 62 to 66 each select one kind of block lock.
                            selected = ex.blockLock != null && ex.blockLock is LockThorns;
                            break;

                        case 63:
                            selected = ex.blockLock != null && ex.blockLock is LockRock;
                            break;

                        case 64:
                            selected = ex.blockLock != null && ex.blockLock is LockHide;
                            break;

                        case 65:
                            selected = ex.blockLock != null && ex.blockLock is LockBomb;
                            break;

                        case 66:
                            selected = ex.blockLock != null && ex.blockLock is LockTrap;
                            break;

                        case 70:
                            // Code 70 gives an empty list once a non-null tile is reached. An
                            // all-null board also ends empty for it, since nothing is selected.
                            return new List<Block>();
                    }

                    // Code 99 takes every tile. A code with no case, such as 6, selects nothing.
                    if ((selected || r == 99) && !tmp.Contains(ex)) {
                        tmp.Add(ex);
                    }
                }
            }
        }

        return tmp;
    }

    /// <summary>
    /// Lists the block types a rune code accepts and returns the rune's display name through desc.
    /// 37-40 accept the three colors other than the one they exclude in SC_RunesInBoard. 41 accepts
    /// level 1 line, bomb and thunder but no heal, and 44 accepts every level of those three. 5, 7,
    /// 29 and 55 accept all four colors, and here 29 and 55 are not randomized. Every other code
    /// goes through SC_RuneSR, so 42, 43 and unknown codes give a one-element list holding NONE,
    /// never an empty list.
    /// </summary>
    internal List<BlockType> SC_AcceptRunes(int r, out string desc) {
        var tmp = new List<BlockType>();
        desc = Block.GetRuneName(r);

        switch (r) {
            case 1:
            case 51:
                tmp.Add(BlockType.COLOR_RED);
                break;

            case 2:
            case 52:
                tmp.Add(BlockType.COLOR_BLUE);
                break;

            case 3:
            case 53:
                tmp.Add(BlockType.COLOR_GREEN);
                break;

            case 4:
            case 54:
                tmp.Add(BlockType.COLOR_YELLOW);
                break;

            case 37:
                tmp.Add(BlockType.COLOR_RED);
                tmp.Add(BlockType.COLOR_GREEN);
                tmp.Add(BlockType.COLOR_YELLOW);
                break;

            case 38:
                tmp.Add(BlockType.COLOR_BLUE);
                tmp.Add(BlockType.COLOR_GREEN);
                tmp.Add(BlockType.COLOR_YELLOW);
                break;

            case 39:
                tmp.Add(BlockType.COLOR_RED);
                tmp.Add(BlockType.COLOR_BLUE);
                tmp.Add(BlockType.COLOR_YELLOW);
                break;

            case 40:
                tmp.Add(BlockType.COLOR_RED);
                tmp.Add(BlockType.COLOR_BLUE);
                tmp.Add(BlockType.COLOR_GREEN);
                break;

            case 41:
                tmp.Add(BlockType.MATCHED_1LINE);
                tmp.Add(BlockType.MATCHED_BOMB1);
                tmp.Add(BlockType.MATCHED_THUNDER1);
                break;

            case 44:
                tmp.Add(BlockType.MATCHED_1LINE);
                tmp.Add(BlockType.MATCHED_2LINES);
                tmp.Add(BlockType.MATCHED_3LINES);
                tmp.Add(BlockType.MATCHED_BOMB1);
                tmp.Add(BlockType.MATCHED_BOMB2);
                tmp.Add(BlockType.MATCHED_BOMB3);
                tmp.Add(BlockType.MATCHED_THUNDER1);
                tmp.Add(BlockType.MATCHED_THUNDER2);
                tmp.Add(BlockType.MATCHED_THUNDER3);
                break;

            case 5:
            case 7:
            case 29:
            case 55:
                tmp.Add(BlockType.COLOR_RED);
                tmp.Add(BlockType.COLOR_BLUE);
                tmp.Add(BlockType.COLOR_GREEN);
                tmp.Add(BlockType.COLOR_YELLOW);
                break;

            default:
                tmp.Add(SC_RuneSR(r));
                break;
        }

        return tmp;
    }

    /// <summary>
    /// Returns the stat chosen by b: 2 is HP, 3 is recovery, 4 is the sum of attack, HP and
    /// recovery, and 1 or anything else is attack. Example: attack 100, HP 500, recovery 40 and a
    /// raid attack addon of 10 give 650 for b 4. HP never receives a raid addon.
    /// </summary>
    float SC_PetAbility(Pet pet, int b, bool getCurrent = true) {
        var v = 0.0f;
        var a = 0.0f;
        var h = 0.0f;
        var r = 0.0f;

        if (getCurrent) {
            // Current attack is read for ANY_COLOR and current recovery through GetRHP(true).
            a = pet.GetAttack(true, BlockType.ANY_COLOR);
            h = pet.GetHP();
            r = pet.GetRHP(true);
        }
        else {
            // Stored values come from GodData first, else PetData, and are truncated to whole
            // numbers. With neither, all three stay 0.
            if (pet.GodData != null) {
                a = (int)pet.GodData.Attack;
                h = (int)pet.GodData.CurrentHP;
                r = (int)pet.GodData.RecoveryHP;
            }
            else if (pet.PetData != null) {
                a = (int)pet.PetData.Attack;
                h = (int)pet.PetData.CurrentHP;
                r = (int)pet.PetData.RecoveryHP;
            }
        }

        var boostA = 0.0f;
        var boostRHP = 0.0f;

        // In a guild boss battle only player pets gain raid addons. They are computed from the
        // base attack and recovery and summed over every RaidAbility buff.
        if (IsGuildBoss && pet.IsPlayer) {
            var m = modeGuildBoss;
            foreach (var buff in m.GetRaidBuffs<RaidAbility>()) {
                if (buff is RaidAbility.Attack) {
                    boostA += buff.GetAddon(a, pet.GetClan(true).ID, (int)pet.GetProperty(true));
                }

                if (buff is RaidAbility.RHP) {
                    boostRHP += buff.GetAddon(r, pet.GetClan(true).ID, (int)pet.GetProperty(true));
                }
            }
        }

        switch (b) {
            case 2:
                v = h;
                break;

            case 3:
                v = r + boostRHP;
                break;

            case 4: // Total
                v = a + h + r + boostA + boostRHP;
                break;

            case 1:
            default:
                v = a + boostA;
                break;
        }

        return v;
    }

    /// <summary>
    /// Picks up to count blocks from able without player input and starts the purify coroutine on
    /// them. It returns whether any were picked. Picked blocks are removed from the caller's list.
    /// </summary>
    public bool SC_RuneRemoveNegativeAuto(Pet pet, List<Block> able, int count, int blockType1, int blockType2, bool shouldWait = true) {
        if (able.Count > 0) {
            // The pick is deterministic and comes from moveTotal, count and able's size. Example:
            // r starts at 20 with 8 blocks. Step 0 adds 0 and takes index 20 % 8 = 4, leaving 7.
            // Step 1 adds 3 + 17 to reach 24 and takes index 24 % 7 = 3.
            var r = (int)Mode.moveTotal * 2 + (count * PET_HOLDER_LAYER) + (able.Count / 5);
            var selected = new List<Block>();

            for (var i = 0; i < count && able.Count > 0; i++) {
                r += selected.Count * 3 + i * 17;
                r %= able.Count;

                selected.Add(able[r]);
                able.RemoveAt(r);
            }

            if (selected.Count > 0) {
                // In a co-op battle the state changes to GAME_SWAP_BLOCK only when switchToSingle
                // is set.
                if (!IsCoopBattle || switchToSingle) {
                    changeGameState(GameState.GAME_SWAP_BLOCK);
                }

                StartCoroutine(SC_RuneRemoveNegativeAuto(pet, selected, shouldWait, blockType1, blockType2));
            }

            return selected.Count > 0;
        }

        return false;
    }

    /// <summary>
    /// Arms a purify the player picks. It marks every block in able as selectable, shows the swap
    /// tip with count and the RemoveTrap text, and stores count and both purify targets in
    /// swapCount, isPurify and purifyTarget1/2. Nothing is purified here. It returns false without
    /// changing state when able is empty or every enemy is dead.
    /// </summary>
    public bool SC_RuneRemoveNegative(Pet pet, List<Block> able, int count, int blockType1, int blockType2) {
        if (IsCoopBattle) {
            // In co-op, coopIsMySwap records whether this client owns the acting pet, before any
            // other check.
            coopIsMySwap = coopOwnedPet.Contains(pet.PetData.SerialId);
        }

        if (able.Count > 0 && !isAllEnemyDead()) {
            changeGameState(GameState.GAME_SWAP_BLOCK);

            foreach (var b in able) {
                b.CanSelect = true;
                if (b.EditingIndicator != null) {
                    b.EditingIndicator.gameObject.SetActive(true);
                }
            }

            selectedBlockMode = BlockAvailableMode.SwapOnly;
            displayAvailableBlocks();

            swapCount = count;
            isPurify = true;
            purifyTarget1 = blockType1;
            purifyTarget2 = blockType2;

            // A fresh tip is loaded from Resources on each call and placed 165 units above the
            // center of _drawAfter.
            swapTips = Instantiate(Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/SwapTip") as GameObject);
            swapTips.transform.parent = _drawAfter.transform;
            swapTips.transform.localScale = Vector3.one;
            swapTips.transform.localPosition = new Vector3(0, 165, 0);

            var tip = swapTips.GetComponent<SwapTip>();
            tip.LimitCount = swapCount;
            if (tip.extraLabel != null) {
                tip.extraLabel.text = Localization.Get("RemoveTrap");
            }

            _skillOnBoard = true;

            // In co-op a simulated pick starts only for a bot pet on the host, or for an owned pet
            // in auto battle. Outside co-op it starts only in auto battle. Otherwise the player
            // picks. The coroutine is kept in coSwapSim.
            if (IsCoopBattle) {
                if (((isHost && coopIsBot[pet.listIndex]) || (isAutoBattleMode && coopOwnedPet.Contains(pet.PetData.SerialId)))) {
                    coSwapSim = StartCoroutine(SC_RuneRemoveNegativeSim(pet, able, count, blockType1, blockType2));
                }
            }
            else if (isAutoBattleMode) {
                coSwapSim = StartCoroutine(SC_RuneRemoveNegativeSim(pet, able, count, blockType1, blockType2));
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Arms a player-picked turn of blocks into type with the same setup as SC_RuneSwap's purify
    /// counterpart. The tip also carries a preview block of the target type.
    /// </summary>
    public bool SC_RuneSwap(Pet pet, List<Block> able, int count, BlockType type) {
        if (IsCoopBattle) {
            coopIsMySwap = coopOwnedPet.Contains(pet.PetData.SerialId);
        }

        if (pet.kizunaOpen) {
            // The SwapBlockCount boost is added before anything else, so the tip's limit and any
            // simulation both use the raised count.
            count += (int)KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.SwapBlockCount>(pet, count);
        }

        if (able.Count > 0 && !isAllEnemyDead()) {
            changeGameState(GameState.GAME_SWAP_BLOCK);

            foreach (var b in able) {
                b.CanSelect = true;
                b.EditingIndicator.gameObject.SetActive(true);
            }

            selectedBlockMode = BlockAvailableMode.SwapOnly;
            displayAvailableBlocks();

            swapCount = count;
            swapToBlockType = type;

            swapTips = Instantiate(Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/SwapTip") as GameObject);
            swapTips.transform.parent = _drawAfter.transform;
            swapTips.transform.localScale = Vector3.one;
            swapTips.transform.localPosition = new Vector3(0, 165, 0);
            swapTips.GetComponent<SwapTip>().LimitCount = swapCount;

            GameObject block = null;
            // Types below 200 are built as color blocks and the rest as special blocks with an
            // unknown group.
            if ((int)swapToBlockType < 200) {
                block = pushNewColorBlock((int)swapToBlockType);
            }
            else {
                block = pushNewSpecialBlockObjectForType(swapToBlockType, BlockItemGroup.SBG_UNKNOWN);
            }

            block.transform.parent = swapTips.transform;
            block.transform.localScale = Vector3.one;
            block.transform.localPosition = new Vector3(-40, 35, 0);
            block.GetComponent<UISprite>().depth = 100;
            block.GetComponent<UISprite>().color = Color.white;

            var blockCom = block.GetComponent<Block>();
            // The preview only shows the type. Its Block component, when present, is disabled.
            if (blockCom != null) {
                blockCom.enabled = false;
            }

            _skillOnBoard = true;

            if (IsCoopBattle) {
                if (((isHost && coopIsBot[pet.listIndex]) || (isAutoBattleMode && coopOwnedPet.Contains(pet.PetData.SerialId)))) {
                    coSwapSim = StartCoroutine(SC_RuneSwapSim(pet, able, count, type));
                }
            }
            else if (isAutoBattleMode) {
                coSwapSim = StartCoroutine(SC_RuneSwapSim(pet, able, count, type));
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Plays the player's part of an armed swap for auto battle and co-op bots: picks the blocks
    /// and turns them into type one by one.
    /// </summary>
    System.Collections.IEnumerator SC_RuneSwapSim(Pet pet, List<Block> able, int count, BlockType type) {
        // Sets swapToBlockType before the replace starts, since SwapSimReplace gets no type
        // argument.
        swapToBlockType = type;
        return SwapSimReplace(able, count);
    }

    /// <summary>
    /// As SC_RuneSwapSim for an armed purify: the picked blocks are purified.
    /// </summary>
    System.Collections.IEnumerator SC_RuneRemoveNegativeSim(Pet pet, List<Block> able, int count, int blockType1, int blockType2) {
        return SwapSimPurify(able, count, blockType1, blockType2);
    }

    /// <summary>
    /// The board part of SC_RuneRemoveNegativeAuto: purifies the chosen blocks.
    /// </summary>
    System.Collections.IEnumerator SC_RuneRemoveNegativeAuto(Pet pet, List<Block> selected, bool shouldWait, int blockType1, int blockType2) {
        return PurifyBlocks(selected, blockType1, blockType2, shouldWait);
    }

    /// <summary>
    /// The board part of SC_RuneSwapAuto: turns the chosen blocks into type.
    /// </summary>
    System.Collections.IEnumerator SC_RuneSwapAuto(Pet pet, List<Block> selected, BlockType type, bool shouldWait) {
        return ReplaceBlocksWithType(selected, type, shouldWait);
    }

    /// <summary>
    /// Auto counterpart of SC_RuneSwap. It picks blocks with the same formula as
    /// SC_RuneRemoveNegativeAuto and starts ReplaceBlocksWithType on them. It returns false for
    /// NONE, for an empty able, or for a death block during an Easter round.
    /// </summary>
    public bool SC_RuneSwapAuto(Pet pet, List<Block> able, int count, BlockType type, bool shouldWait = true) {
        if (able.Count > 0 && type != BlockType.NONE) {
            if (type == BlockType.DEATH_BLOCK && Mode.isEasterRound) {
                return false;
            }

            // The boost is added before picking, so it also shifts the starting index r.
            if (pet.kizunaOpen) {
                count += (int)KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.SwapBlockCount>(pet, count);
            }

            var r = (int)Mode.moveTotal * 2 + (count * PET_HOLDER_LAYER) + (able.Count / 5);
            var selected = new List<Block>();

            for (var i = 0; i < count && able.Count > 0; i++) {
                r += selected.Count * 3 + i * 17;
                r %= able.Count;

                selected.Add(able[r]);
                able.RemoveAt(r);
            }

            // Set even when count is zero or less and nothing is picked.
            swapToBlockType = type;

            if (selected.Count > 0) {
                if (!IsCoopBattle || switchToSingle) {
                    changeGameState(GameState.GAME_SWAP_BLOCK);
                }

                StartCoroutine(SC_RuneSwapAuto(pet, selected, swapToBlockType, shouldWait));
            }

            return selected.Count > 0;
        }

        return false;
    }

    /// <summary>
    /// Targets from the first faction and characteristic entries, with no property or clan filter
    /// and no random draw.
    /// </summary>
    protected List<Pet> SAC2(Pet pet, EffectProperty_v2 pp) {
        var factionType = pp.AffectFactions[0].ID;
        var charType = pp.AffectCharacteristics[0].ID;

        return SC_FindTargets(pet, factionType, charType, 0, 0, true, false, false, false);
    }

    /// <summary>
    /// Builds a Buff2. The ability comes from the first ability value, the amount and unit from the
    /// second value and unit, and the every-value and its condition unit from the first. isEffect
    /// is set on it.
    /// </summary>
    protected Buff2 SAC2(Pet pet, EffectProperty_v2 pp, Pet target) {
        var v2 = new Buff2();
        v2.whichAbility = (BuffAbility.Which)pp.AffectAbilityValues[0].ID;
        v2.v = pp.AffectValues[1].Value;
        v2.u = (SecretInt)pp.AffectUnits[1].ID;
        // The every-value is floored, so 2.7 becomes 2 and -0.5 becomes -1.
        v2.everyV = (SecretInt)Mathf.FloorToInt(pp.AffectValues[0].Value);
        v2.everyU = (SkillConditionUnit)pp.AffectUnits[0].ID;
        v2.isEffect = true;

        return v2;
    }

    protected List<Pet> SAC6(Pet pet, EffectProperty_v2 pp) {
        var factionType = pp.AffectFactions[0].ID;
        var charType = pp.AffectCharacteristics[0].ID;

        return SC_FindTargets(pet, factionType, charType, 0, 0, true, false, false, false);
    }

    /// <summary>
    /// Changes the target's skill cooldown by the floored first value and shows it signed. Example:
    /// 2 shows +2, -1 shows -1 and 0 shows 0.
    /// </summary>
    protected void SAC6(CoreGameSystem core, Pet pet, EffectProperty_v2 pp, Pet target) {
        var value = Mathf.FloorToInt(pp.AffectValues[0].Value);
        target.IncSkillCD(value, true);
        core.displayBuffText(Localization.Format("buff_cd_add", value > 0 ? "+" + value.ToString() : value.ToString()), target, 0.0f);
    }

    /// <summary>
    /// Builds a timed buff through BuffFromID. The duration is value 2 with unit 2, with 4 passed
    /// as the unit fallback argument. The ability id is the first S entry, and the amount and
    /// effect type come from value and unit 1. A null from BuffFromID is returned unchanged.
    /// </summary>
    protected StatusLimit SAC10(Pet pet, EffectProperty_v2 pp, Pet target) {
        // The cast truncates the duration, so 3.9 becomes 3.
        var time = (int)PP_WhereV(pp, 2);
        var utime = PP_WhereU(pp, 2, 4);
        var ability = PP_WhereS(pp, 0, 0);
        var value = PP_WhereV(pp, 1, 0);
        var effectType = PP_WhereU(pp, 1, 1);

        var ss = BuffFromID(pet, target, ability, value, effectType);

        if (ss != null) {
            ss.SetTiming(time, utime);
            ss.affectId = ability;
            ss.isEffect = true;
        }

        return ss;
    }

}
