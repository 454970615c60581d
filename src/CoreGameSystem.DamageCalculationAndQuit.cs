using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameEngine_Pet.Skill;
using Transform = UnityEngine.Transform;
using Math = System.Math;
using Mathf = UnityEngine.Mathf;

using GlobalEvent = GameEngine_GlobalEvent.GlobalEvent;
using GlobalEventType = GameEngine_GlobalEvent.GlobalEventType;
using TiggeredEvent = GameEngine_GlobalEvent.TiggeredEventNotice;
using SkillInfo = GameEngine_Pet.Skill.SkillInfo_v2;
using EffectProperty_v2 = GameEngine_Pet.Skill.EffectProperty_v2;
using Buff = GameEngine_Pet.Skill.Status_Buff;
using ConditionBuff = GameEngine_Pet.Skill.ConditionActivateBuff;

using Color = UnityEngine.Color;

/// <description>
/// CoreGameSystem is the master game interface
/// connecting lots of subsystem under it. This
/// class acts as the main brain for the game
/// </description>
public partial class CoreGameSystem : MonoBehaviour
{
    /// <summary>
    /// Calculates the final damage the target pet should bear from sender pet.
    /// </summary>
    /// <returns>The final damage.</returns>
    /// <param name="currentRoundAttack">Current round attack.</param>
    /// <param name="targetPet">The target pet.</param>
    /// <param name="sender">Sender is the source pet dealing the damage. If sender is NULL, 
    /// it means the damage is a natural loss. (defense calculation will be ignored)</param>
    protected DamageContainer calculateFinalDamage(CurrentRoundAttack currentRoundAttack, Pet targetPet, Pet sender)
    {
        #region Preset config

        // Accumulated damage before defence, crit and block. It stays 0 when sender or target is
        // null, so the floor below turns it into 1.
        float damageFactor = 0f;

        // We need to record Extra Type 169 damage in this round... OTL
        float extraType169Damage = 0f;

        bool DEFENCE = true;

        // Crit and block results are decided once here and applied only after the floor of 1, so a
        // crit or block always acts on at least 1 damage.
        bool IsFinalCrit = false;
        bool IsFinalBlock = false;

        float critMultiplier = 0;
        float blockMultiplier = 0;

        #endregion

        // A null sender is a natural loss. All attacker-side steps are skipped, and the result is
        // 1 damage with no crit or block.
        if (sender != null && targetPet != null)
        {
            // Passive skills of the pet and its god are gathered so their target conditions can
            // add affects to the sender before this hit is computed.
            List<SkillInfo> conditionalSkills = new List<SkillInfo>();

            if (sender.PetData != null && sender.PetData.PassiveSkills != null)
            {
                conditionalSkills.AddRange(sender.PetData.PassiveSkills);
            }

            // god skill
            if (sender.GodData != null && sender.GodData.PassiveSkill != null)
            {
                conditionalSkills.Add(sender.GodData.PassiveSkill);
            }

            foreach (var skill in conditionalSkills)
            {
                foreach (var prop in skill.Properties)
                {
                    foreach (var condition in prop.Conditions)
                    {
                        // Each condition type runs its own check against the target. A property
                        // that passes both checks applies its affects twice.
                        if (condition.Type.ID == EPetSkill.SKILL_TYPE_TARGET_PROPERTY_PET)
                        {
                            if (SCC107(condition, targetPet))
                            {
                                checkAffectProperties(sender, prop.Affects);
                            }
                        }

                        if (condition.Type.ID == EPetSkill.SKILL_TYPE_ATTACK_EXCLUDE_PET)
                        {
                            if (SCC103(condition, targetPet))
                            {
                                checkAffectProperties(sender, prop.Affects);
                            }
                        }
                    }
                }
            }


            float damage = (float)currentRoundAttack.x;
            // The per-hit extra lists are reset so values from an earlier target do not carry into
            // this one.
            sender.baseExtra.Clear();
            sender.buffExtra.Clear();

            // z holds the attack rune colour. Effect 124 may replace it while buffs are computed,
            // and it is restored from z before the rune factor is applied.
            BlockType attackContainerType = (BlockType)currentRoundAttack.z.Value;
            BlockType finalContainerType = targetPet.GetProperty();


            // Set by effect 441. The percent hit then uses the target's current HP, and the limit
            // caps it when the limit is above 0.
            bool hasForceAttackType = false;
            float forceAttackTypeAttackLimit = 0f;
            if (currentRoundAttack.isSkillAttack && currentRoundAttack.skill != null)
            {
                #region Extra Damage

                List<float> extraList = new List<float>();

                SkillInfo skill = currentRoundAttack.skill;

                var effects = ListSkillAffects(skill);
                foreach (EffectProperty_v2 effect in effects)
                {
                    string id = effect.Type.ID;
                    switch (id)
                    {
                        case "124":
                            // Effect 124 changes the rune used for buff calculation in this hit
                            // only. Its extra damage is added on top of the base damage.
                            attackContainerType = SDC_Rune(sender, effect, 2);
                            var extra124 = SDC124_Damage(sender, effect, targetPet);
                            extraList.Add(extra124);
                            break;
                        case "169":
                            // Type 169 extra is added to the base damage like other extras and is
                            // also kept on its own so its buff share can be added separately.
                            var extra169 = SDC169_ExtraDamage(sender, effect, targetPet);
                            extraType169Damage += extra169;

                            extraList.Add(extra169);

                            break;
                        case "439":
                            {
                                // Chain attack: the index starts at 1 minus the primary target
                                // count and rises once per target. Max(0, ...) makes every primary
                                // hit use factor index 0. With 3 primary targets the index runs
                                // -2, -1, 0, so all use 0, and the next target uses 1.
                                float factor = PP_WhereV(effect, System.Math.Max(0, chainAttackTargetIndex), 1);
                                int stat = PP_WhereU(effect, 1, 2);
                                // For 439 the base damage is replaced, not added to, by the
                                // stat-scaled value for this chain position.
                                damage = SDC_Damage(sender, factor, stat);

                                if (sender.kizunaOpen)
                                    damage += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.DamageUp>(sender, damage);

                                // Must advance once per target for the chain positions to stay in
                                // order.
                                chainAttackTargetIndex++;
                            }
                            break;
                        case "441":
                            {
                                hasForceAttackType = true;
                                // The limit is read from the second condition slot. A value of 0
                                // means no cap.
                                forceAttackTypeAttackLimit = PP_WhereV(effect, 1, 0f);
                            }
                            break;
                        default:
                            break;
                    }
                }

                sender.baseExtra.AddRange(extraList);
                // Extras are counted in the base damage but stored in baseExtra so they can be
                // shown apart.
                damage += extraList.Sum();

                #endregion
            }

            // NoDamageReduce Check (decrease damage from blocks)
            currentRoundAttack.couldTargetDeBuff &= !sender.AnyBuff<GameEngine_Pet.Skill.BuffPositive.NoDamageReduce>(true, true, true);

            // A y of 3 is treated as a percent-of-HP attack. The damage value is a percentage, not
            // a flat amount.
            if ((int)currentRoundAttack.y == 3)
            {
                int current, max;
                GetHP(targetPet, out current, out max);

                // percent attack
                if (hasForceAttackType)
                {
                    // Example: target current HP 3000, damage 20 → 600. With a limit of 500 the
                    // result is 500.
                    damageFactor = current * damage / 100f;

                    if (forceAttackTypeAttackLimit > 0)
                    {
                        damageFactor = Math.Min(damageFactor, forceAttackTypeAttackLimit);
                    }
                }
                else
                {
                    // Example: target max HP 5000, damage 20 → 1000.
                    damageFactor = max * damage / 100f;
                }
            }
            else
            {
                damageFactor = damage;
            }

            #region Buff Damage Calculate
            // Record rune info to Pet at first
            sender.attackRune = (int)attackContainerType;

            // Calculate Critical and Block Damage
            IsFinalCrit = IsCritDamage(sender) && (int)currentRoundAttack.y != 3;
            // critDamage and blockPercent are percentages added to the base multipliers from
            // Config. Example: base 1.5 with critDamage 20 → 1.7.
            critMultiplier = Config.pvpCritMultiplier + sender.Ability.critDamage / 100f;
            IsFinalBlock = IsDamageBlocked(targetPet) && (int)currentRoundAttack.y != 3;
            blockMultiplier = Config.pvpBlockDamageReduction + targetPet.Ability.blockPercent / 100f;

            if (DEFENCE)
            {
                var petBuffDamageList = new List<float>();
                var extraBuffDamageList = new List<float>();

                // Condition buffs must see this target before the buff damage lists are built,
                // because they depend on it.
                sender.GetAllBuffs<ConditionBuff>().ForEach(c => c.UpdateCondition(targetPet));
                if (IsFinalCrit)
                {
                    // Runs only on a crit, and before the buff calculation, so crit-triggered
                    // buffs can take part in this hit.
                    sender.GetAllBuffs<Buff>().ForEach(buff => buff.BeforeCriticalDamage(sender, targetPet));
                }

                // Buffs are computed on the raw damage value, not on the percent-converted one,
                // and are added to damageFactor afterwards.
                PetBuffDamageCalculate(ref petBuffDamageList, sender, targetPet, damage, currentRoundAttack);
                GuildBuffDamageCalculate(ref petBuffDamageList, sender, targetPet, damage, attackContainerType);

                // Calculate Extra Damage Buff
                if (extraType169Damage > 0)
                {
                    // The 169 extra gets its own buff share, which goes into extraType169Damage
                    // only, not into damageFactor.
                    PetBuffDamageCalculate(ref extraBuffDamageList, sender, targetPet, extraType169Damage, currentRoundAttack);
                    GuildBuffDamageCalculate(ref extraBuffDamageList, sender, targetPet, extraType169Damage, attackContainerType);
                    extraType169Damage += extraBuffDamageList.Sum();
                }

                sender.buffExtra.AddRange(petBuffDamageList);
                damageFactor += petBuffDamageList.Sum();
            }
            #endregion

            if (DEFENCE)
            {
                attackContainerType = (BlockType)currentRoundAttack.z.Value;      // Restore the rune color

                // Buffs can push the sum below 0. It is clamped here so rune scaling never acts on
                // a negative value.
                if (damageFactor < 0)
                {
                    damageFactor = 0;
                }

                // The rune colour factor applies only to y of 0 attacks. Other damage types skip
                // it.
                if (damageFactor > 0 && (int)currentRoundAttack.y == 0)
                {
                    float damageBlockRate = BlockFactor.DamageFactor(attackContainerType, finalContainerType);
                    // PvP uses its own colour table in place of the normal one.
                    if (IsPVP)
                    {
                        damageBlockRate = BlockFactor.PVPDamageFactor(attackContainerType, finalContainerType);
                    }

                    damageFactor *= damageBlockRate;
                    // The 169 extra is scaled by the same rate so it stays in proportion to the
                    // main hit.
                    extraType169Damage *= damageBlockRate;
                }

                if (Config.attackShareDamage)
                {
                    // Damage is split evenly across every target the sender is attacking.
                    damageFactor /= (float)sender.AttackOnTarget.Count;
                }
            }
        }

        // Final calculation result in Critical Damage and Blocked Damage
        if (DEFENCE)
        {
            // Every hit deals at least 1 before crit and block.
            if (damageFactor < 1)
            {
                damageFactor = 1;
            }
            if (IsFinalCrit)
            {
                damageFactor *= critMultiplier;
            }
            if (IsFinalBlock)
            {
                // Example: 100 damage, crit multiplier 1.5 → 150. Block 0.3 → 150 × 0.7 = 105.
                damageFactor *= (1 - blockMultiplier);
            }

            // Flat additional damage is added after crit and block and only to normal attacks, so
            // multipliers never scale it.
            if (!currentRoundAttack.isSkillAttack && sender != null)
            {
                damageFactor += sender.Ability.additionalDamage;
            }

            // Stage-gold normal battles multiply the final value by 1000 before flooring.
            return new DamageContainer(Mathf.FloorToInt(IsNormalBattle && modeNormal.IsStageGold() ? damageFactor * 1000 : damageFactor), IsFinalCrit, critMultiplier, IsFinalBlock, blockMultiplier, extraType169Damage);
        }
        else
        {
            return DamageContainer.Empty();
        }
    }

    public void ShowPassiveEffect(Pet pet)
    {
        // Quick PvP skips the visual entirely.
        if (m_IsQuickPVPMode)
            return;

        if (prefabPassivefEffect != null && pet != null)
        {
            GameObject go = Instantiate(prefabPassivefEffect, pet.transform);
            go.transform.localPosition = Vector3.up;
            // The effect removes itself after one second.
            Destroy(go, 1f);
        }
    }

    private bool IsCritDamage(Pet pet)
    {
        // The highest crit rate from any buff competes with the pet's own rate, and the larger one
        // is used. With no buffs this is 0.
        int comboBoost = Mathf.Max(pet.GetAllBuffs<Buff>().Select(x => x.GetCriticalRate()).ToArray());
        // The roll is 0–99 against a percent rate. A rate of 30 crits 30 times in 100, and 100 or
        // more always crits. The keyed table keeps crit rolls apart from other rolls.
        return _arcR.Next(100, RandomTable.RT_KEY_CRIT) < Mathf.Max(pet.Ability.critRate, comboBoost);
    }

    private bool IsDamageBlocked(Pet pet)
    {
        // Same percent roll as crit, on its own random key.
        return _arcR.Next(100, RandomTable.RT_KEY_BLOCK) < pet.Ability.blockRate;
    }

    public float GetComboMultiple(int combo)
    {
        float globalValue = Config.comboDamageMultiple;
        // Every BlockComboMultiple buff adds its own share to the global combo multiplier.
        var buffs = GetAllBuffs<BlockComboMultiple>(true, false, true, true, true, true);

        float extraMultiplier = 0;
        foreach (var b in buffs)
        {
            extraMultiplier += b.GetComboMultiple(combo, globalValue);
        }

        return globalValue + extraMultiplier;
    }

    /// <summary>
    /// Calculate attack damge without any skill factors
    /// </summary>
    /// <returns>The current turn normal damage.</returns>
    /// <param name="pet">Pet.</param>
    protected CurrentRoundAttack calculateCurrentTurnNormalDamage(Pet pet)
    {
        BlockType petBlockType = pet.GetProperty();

        // A darkened pet misses half its normal attacks. The miss returns 0 damage with y set to
        // 1.
        if (pet.negative.Darkening && _arcR.Next(100, RandomTable.RT_KEY_MISS) < 50)
        {
            CurrentRoundAttack zeroAttack = new CurrentRoundAttack();
            zeroAttack.x.Value = 0;
            zeroAttack.y.Value = 1;
            zeroAttack.z.Value = (int)petBlockType;

            return zeroAttack;
        }
        else
        {
            float value = pet.GetAttack(true, petBlockType);
            // Damage kept from earlier is added before guild and dark-type factors, so it is
            // scaled by them.
            value += pet.KeepingDamage;

            GuildBuffTurnCalculate(ref value, pet);

            // additional damage on dark type
            if (!IsPVPBattle && !pet.IsEnemy && petBlockType == BlockType.COLOR_DARK)
                value *= ECoreGame.DARK_PET_DAMAGE_FACTOR;

            // Only player pets scale with destroyed runes and combo.
            if (pet.IsPlayer)
            {
                int combo = (int)Mode.combo;
                float comboMultiple = GetComboMultiple(combo);

                value = BattleFormula.CalculatePetDamage(pet.DestroyedRune, value, combo, comboMultiple);
            }

            float nextAttack = 0;
            if (pet.CurrentNormalAttack != null)
            {
                nextAttack = pet.CurrentNormalAttack.x;
            }

            var normalAttackRound = new CurrentRoundAttack();
            // An attack already queued on the pet is added, and the result is never below 1.
            normalAttackRound.x.Value = Mathf.Max(value + nextAttack, 1);
            normalAttackRound.y.Value = 0;
            normalAttackRound.z.Value = (int)petBlockType;
            normalAttackRound.isSkillAttack = false;

            return normalAttackRound;
        }
    }

    protected List<EffectProperty_v2> ListSkillAffects(SkillInfo skill)
    {
        List<EffectProperty_v2> options = new List<EffectProperty_v2>();
        // Null properties and effects without a Type are skipped, so callers can switch on Type.ID
        // directly.
        foreach (var prop in skill.Properties.ExceptNull())
        {
            foreach (var effect in prop.Affects)
            {
                if (effect != null && effect.Type != null)
                    options.Add(effect);
            }
        }

        return options;
    }

    /// <summary>
    /// Calculates the skill damage on current round.
    /// </summary>
    /// <returns>The current skill damage.</returns>
    protected CurrentRoundAttack calculateCurrentSkillDamage(Pet sender, SkillInfo skill, out List<Pet> targets)
    {
        // The list is created before the null check, so callers always receive a non-null list,
        // even when null is returned.
        targets = new List<Pet>();
        if (sender == null || skill == null)
            return null;

        float damage = 0;
        // By default the rune is the pet's own colour. Each damage effect may override it, and the
        // last one wins.
        BlockType attackContainerType = sender.GetProperty();

        // Not set as default
        BlockType hostContainerType = BlockType.NONE;

        PetDamageType damageType = PetDamageType.Normal;

        bool couldSelfBuff = true;
        bool couldSelfDeBuff = true;
        bool couldTargetBuff = true;
        bool couldTargetDeBuff = true;

        bool couldKizunaBoost = true;

        // NOTE: new IEnumerable defined in Extensions.cs
        foreach (var prop in skill.Properties.ExceptNull())
        {
            foreach (EffectProperty_v2 effect in prop.Affects)
            {
                if (effect == null || effect.Type == null)
                    continue;

                switch (effect.Type.ID)
                {
                    case "1":
                        {
                            attackContainerType = SDC_Rune(sender, effect, 0);

                            targets.AddUnqiue(SDC1_Target(sender, effect));
                            damage += SDC1(sender, effect);
                        }
                        break;
                    case "3":
                        {
                            attackContainerType = SDC_Rune(sender, effect, 0);

                            targets.AddUnqiue(SDC3_Target(sender, effect));

                            int devote = SDC3_Devote(sender, effect);
                            damage += SDC3_Damage(sender, effect, devote);
                        }
                        break;
                    case "4":
                        {
                            attackContainerType = SDC_Rune(sender, effect, 0);

                            var list = SDC4_Target(sender, effect);
                            targets.AddUnqiue(list);
                            foreach (var t in list)
                            {
                                damage += SDC4_Damage(sender, effect, t);
                            }
                            // Effect 4 sums damage over all its targets, then caps the total at
                            // the first value when that value is positive.
                            int pw = (int)PP_WhereV(effect, 1, 0);
                            if (pw > 0 && pw < damage)
                            {
                                damage = pw;
                            }
                            // Pure damage is returned as y of 1 or higher, so the rune colour
                            // factor is skipped later.
                            damageType = PetDamageType.Pure;
                        }
                        break;
                    case "5":
                        {
                            attackContainerType = SDC_Rune(sender, effect, 0);

                            targets.AddUnqiue(SDC5_Target(sender, effect));
                            damage += SDC5_Damage(sender, effect);

                            // Effects 5, 152, 200 and 217 stop the target's debuffs from reducing
                            // this damage.
                            couldTargetDeBuff = false;
                        }
                        break;
                    case "15":
                        {
                            attackContainerType = SDC_Rune(sender, effect, 0);

                            var targetsList = SDC15_Target(sender, effect);
                            targets.AddUnqiue(targetsList);
                            foreach (var t in targetsList)
                            {
                                damage += SDC15_Damage(sender, effect, t);
                            }
                            damageType = PetDamageType.Pure;
                        }
                        break;
                    case "150":
                        {
                            sender.skill150Targets = SDC150_Target(sender, effect);

                            damageType = PetDamageType.Percent;

                            // 150 targets only pets on the other side. Damage is assigned, not
                            // added, so the last such target sets the value.
                            foreach (var t in sender.skill150Targets)
                                if (sender.IsPlayer != t.IsPlayer)
                                {
                                    targets.Add(t);
                                    damage = SDC150_Damage(sender, effect, t);
                                }
                        }
                        break;
                    case "200":
                        {
                            attackContainerType = SDC_Rune(sender, effect, 0);

                            targets.AddUnqiue(SDC200_Target(sender, effect));

                            int devote = SDC200_Devote(sender, effect);
                            damage += SDC200_Damage(sender, effect, devote);

                            couldTargetDeBuff = false;
                        }
                        break;
                    case "201":
                        {
                            attackContainerType = SDC_Rune(sender, effect, 0);

                            targets.AddUnqiue(SDC201_Target(sender, effect));
                            damage += SDC201(sender, effect);
                        }
                        break;
                    case "203":
                        {
                            attackContainerType = SDC_Rune(sender, effect, 0);

                            targets.AddUnqiue(SDC203_Target(sender, effect));

                            int devote = SDC203_Devote(sender, effect);
                            damage += SDC203_Damage(sender, effect, devote);
                        }
                        break;
                    case "204":
                        {
                            attackContainerType = SDC_Rune(sender, effect, 0);

                            targets.AddUnqiue(SDC204_Target(sender, effect));

                            int devote = SDC204_Devote(sender, effect);
                            damage += SDC204_Damage(sender, effect, devote);
                        }
                        break;
                    case "217":
                        {
                            attackContainerType = SDC_Rune(sender, effect, 0);

                            targets.AddUnqiue(SDC217_Target(sender, effect));
                            damage += SDC217_Damage(sender, effect);

                            couldTargetDeBuff = false;
                        }
                        break;
                    case "71":
                        {
                            attackContainerType = SDC_Rune(sender, effect, 1);

                            targets.AddUnqiue(SDC71_Target(sender, effect));
                            damage += SDC71_Damage(sender, effect);
                        }
                        break;
                    case "123":
                        {
                            attackContainerType = SDC_Rune(sender, effect, 1);

                            targets.AddUnqiue(SDC123_Target(sender, effect));
                            damage += SDC123_Damage(sender, effect);
                        }
                        break;
                    case "124":
                        {
                            attackContainerType = SDC_Rune(sender, effect, 0);

                            targets.AddUnqiue(SDC124_Target(sender, effect));
                            damage += SDC124_Damage(sender, effect);
                        }
                        break;
                    case "128":
                        {
                            attackContainerType = SDC_Rune(sender, effect, 1);

                            targets.AddUnqiue(SC_FindTargets(sender, effect, couldSelf: true, couldOpposite: false, couldTargetNonEnemy: false));
                            damage += SDC128_Damage(sender, effect);
                        }
                        break;
                    case "152":
                        {
                            attackContainerType = SDC_Rune(sender, effect, 1);

                            List<Pet> con152tar;
                            float val152tar;
                            SDC152_Damage(sender, effect, out con152tar, out val152tar);

                            targets.AddUnqiue(con152tar);
                            damage += val152tar;

                            couldTargetDeBuff = false;
                        }
                        break;
                    case "164":
                        {
                            attackContainerType = SDC_Rune(sender, effect, 1);

                            List<Pet> con164tar;
                            float val164tar;
                            SDC164_Damage(sender, effect, out con164tar, out val164tar);

                            targets.AddUnqiue(con164tar);
                            damage += val164tar;
                        }
                        break;
                    case "166":
                        {
                            List<Pet> con166tar;
                            float val166tar;
                            SDC166_Damage(sender, effect, out con166tar, out val166tar);

                            hostContainerType = SDC_Rune(sender, effect, 2);

                            targets.AddUnqiue(con166tar);
                            damage += val166tar;
                        }
                        break;
                    case "169":
                        {
                            targets.AddUnqiue(SC_FindTargets(sender, PP_WhereF(effect, 0, 2), PP_WhereM(effect, 0, 1), 0, 0, true, false, false, false, null));

                            damage += SDC_Damage(sender, PP_WhereV(effect, 0, 0), PP_WhereU(effect, 0, 0));

                            attackContainerType = SDC_Rune(sender, effect, 0);
                        }
                        break;
                    case "433":
                        {
                            attackContainerType = SDC_Rune(sender, effect, 0);

                            targets.AddUnqiue(SDC433_Target(sender, effect));
                            damage += SDC433_Damage(sender, effect);

                            AddBuff(sender, sender, SDC433_Effect(sender, effect));
                        }
                        break;
                    case "439":
                        {
                            var tars = SC_FindTargets(sender, PP_WhereF(effect, 0, 2), PP_WhereM(effect, 0, 1), PP_WhereP(effect, 0, 0), PP_WhereC(effect, 0, 0));
                            targets.AddUnqiue(tars);

                            targets.AddUnqiue(SC_FindTargets(sender, PP_WhereF(effect, 1, 2), PP_WhereM(effect, 1, 1), PP_WhereP(effect, 2, 0), PP_WhereC(effect, 1, 0), true, true, false, false, tars));

                            // Starts the chain index so every primary target maps to index 0 in
                            // calculateFinalDamage. See the 439 case there.
                            chainAttackTargetIndex = 1 - tars.Count();

                            // The base value comes from the sender's ability. calculateFinalDamage
                            // replaces it per target.
                            damage = SC_PetAbility(sender, 1, true);
                            attackContainerType = SDC_Rune(sender, effect, 1);
                        }
                        break;
                    case "441":
                        {
                            var tars = SC_FindTargets(sender, PP_WhereF(effect, 0, 2), PP_WhereM(effect, 0, 1), PP_WhereP(effect, 0, 0), PP_WhereC(effect, 0, 0));
                            targets.AddUnqiue(tars);

                            // 441 deals a percentage of HP with no rune and turns off every buff,
                            // debuff and Kizuna change for this attack.
                            damage = PP_WhereV(effect, 0, 0);
                            damageType = PetDamageType.Percent;

                            attackContainerType = BlockType.NONE;

                            couldSelfBuff = false;
                            couldSelfDeBuff = false;
                            couldTargetBuff = false;
                            couldTargetDeBuff = false;
                            couldKizunaBoost = false;
                        }
                        break;
                }
            }
        }

        if (sender.kizunaOpen)		// KizunaModel setting
        {
            if (couldKizunaBoost)
            {
                damage += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.DamageUp>(sender, damage);
            }
        }

        damage = Mathf.FloorToInt(damage);
        // Every skill deals at least 1 after flooring.
        if (damage < 1)
            damage = 1;

        // After the clamp above, this always holds, so a valid sender and skill always produce an
        // attack.
        if ((int)damage > 0)
        {
            CurrentRoundAttack current = new CurrentRoundAttack();
            current.x.Value = (int)damage;
            current.y.Value = (int)damageType;
            current.z.Value = (int)attackContainerType;
            current.z2.Value = (int)hostContainerType;
            current.isSkillAttack = true;
            current.skill = skill;

            // The attack keeps its own copy of the targets and the buff flags, so
            // calculateFinalDamage can read them for each hit.
            current.targets.AddUnqiue(targets);
            current.couldSelfBuff = couldSelfBuff;
            current.couldSelfDeBuff = couldSelfDeBuff;
            current.couldTargetBuff = couldTargetBuff;
            current.couldTargetDeBuff = couldTargetDeBuff;

            return current;
        }

        return null;
    }

    #region Event and handler

    void destructEnemyBlock(EnemyBlock b)
    {
        // Type 411 is the ice block. Its Spine "Destroy" animation runs on track 3, and the parent
        // object is removed when that track ends.
        if (b._type == 411)
        {
            Utility.Log("destructEnemyBlock ICE_BLOCK destructEnemyBlock ICE_BLOCK destructEnemyBlock ICE_BLOCK destructEnemyBlock ICE_BLOCK");

            SkeletonAnimation skeleltonAnim = b.gameObject.GetComponentInChildren<SkeletonAnimation>();

            if (skeleltonAnim)
            {
                skeleltonAnim.state.SetAnimation(3, "Destroy", false);
                skeleltonAnim.state.End += delegate (Spine.AnimationState state, int trackIndex) {
                    if (trackIndex == 3)
                    {
                        Destroy(skeleltonAnim.gameObject.transform.parent.gameObject);
                    }
                };
            }

            // At level 1 a fresh ice lock is placed over the block, and its Spine events go to
            // Event.
            if (b.DestructiontLevel == 1)
            {
                var magicIceLock = GameObject.Instantiate(UnityEngine.Resources.Load("Prefabs/PuzzleGame/Blocks/IceLockLV1") as GameObject);
                magicIceLock.transform.parent = b.gameObject.transform;
                magicIceLock.transform.localScale = Vector3.one;
                magicIceLock.transform.localPosition = Vector3.zero;

                SkeletonAnimation skeleton = magicIceLock.GetComponentInChildren<SkeletonAnimation>();
                if (skeleton)
                {
                    skeleton.state.SetAnimation(0, "Idle", true);
                    skeleton.state.Event += Event;
                }
            }
        }
    }

    void destroyEnemyBlock(EnemyBlock b)
    {
        if (b._type == 411)
        {
            // The ice block is replaced by whatever it covered, taken from root_type.
            b._sprite.spriteName = null;

            BlockType rootType = (BlockType)b.CustomInfo["root_type"];

            // Root types above 400 are special enemy blocks, above 200 other special blocks, and
            // anything else is a normal colour block.
            if ((int)rootType > 400)
            {
                replaceWithSpecialBlockType(rootType, b);

                // A death block under ice is also destroyed at its tile as soon as the ice is
                // replaced.
                if (rootType == BlockType.DEATH_BLOCK)
                {
                    Block originBlock = _tiles[b.x, b.y];
                    (originBlock as EnemyBlock).DestroyThisBlock();
                }
            }
            else if ((int)rootType > 200)
            {
                replaceWithSpecialBlockType(rootType, b);
            }
            else
            {
                replaceWithBlock(pushNewColorBlock((int)rootType), b);
            }

            return;
        }

        destroyBlock(b);
    }

    void triggerEnemyBlockEffect(EnemyBlock b)
    {
        if (!b.isEnemyBlock())
        {
            return;
        }

        // Only type 401, the death block, has a trigger effect here.
        if (b._type == 401)
        {
            StartCoroutine(deathBlockEffect(b));
        }
    }

    IEnumerator deathBlockEffect(EnemyBlock b)
    {
        var dk = GameObject.Instantiate(UnityEngine.Resources.Load("Prefabs/Rival/DarknessMagicCirCle") as GameObject)
            .GetComponent<SkeletonAnimation>();
        dk.transform.parent = b.transform;
        dk.transform.localPosition = Vector3.zero;
        dk.transform.localScale = Vector3.one;

        var pl = GameObject.Instantiate(UnityEngine.Resources.Load("Prefabs/Rival/DarknessMagicCirCle_P") as GameObject)
            .GetComponent<SkeletonAnimation>();
        pl.transform.parent = SummonPositionPlayer;
        pl.transform.localPosition = Vector3.zero;
        pl.transform.localScale = Vector3.one;

        var en = GameObject.Instantiate(UnityEngine.Resources.Load("Prefabs/Rival/DarknessMagicCirCle_P") as GameObject)
            .GetComponent<SkeletonAnimation>();
        en.transform.parent = _currentBattle.mainEnemy.MonsterMainPosition;
        en.transform.localPosition = Vector3.zero;
        en.transform.localScale = Vector3.one;

        // The circles idle for 1.333 s before the strike animation. Its CriticalHit event then
        // deals the damage through Event.
        yield return new WaitForSeconds(1.333f);

        dk.state.SetAnimation(0, "b_texiao_2", false);
        pl.state.SetAnimation(0, "b_texiao_2", false);
        en.state.SetAnimation(0, "b_texiao_2", false);
        // Only the block's circle is hooked to Event, so the damage is applied once, not three
        // times.
        dk.state.Event += Event;
    }

    void Event(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        if (e.Data.Name == "CriticalHit")
        {
            if (trackIndex == EnemyBlock_Death_PlayAnimationTrackIndex)
            {
                // Deals 35% of the player's max HP. Example: max 10000 → 3500.
                float deathPoint = (float)(currentMode.GetPlayerHPMax() * 0.35);

                foreach (var pet in _playerPets)
                {
                    pet.AttackedPlay(null, BlockType.COLOR_DARK, false);
                }

                damageOnPlayer(deathPoint);
            }
        }
        else if (e.Data.Name == "Shake")
        {
            // Each shake level doubles the range, from 12 at level 0 to 192 at level 4.
            // Out-of-range levels keep the previous range.
            _pShakingScreen = 1.5f;

            if (e.Int == 0)
                _pShakeRange = 12;
            else if (e.Int == 1)
                _pShakeRange = 24;
            else if (e.Int == 2)
                _pShakeRange = 48;
            else if (e.Int == 3)
                _pShakeRange = 96;
            else if (e.Int == 4)
                _pShakeRange = 192;
        }
        else if (e.Data.Name == "PlaySound")
        {
            SoundManger.PlaySound(e.String);
        }
        else if (e.Data.Name == "ItemEffectShowEnd")
        {
        }
    }
    #endregion

    public virtual void ForceQuitGame(bool hostQuit = false, bool forceQuit = false)
    {
        // The flag makes sure only one disconnect dialog opens, however many quit signals arrive.
        if (!showAlertDisconnect)
        {
            var msg = GetQuitGameMessage(hostQuit);
            showAlertDisconnect = true;
            _canPlay = false;
            showMsgBox = Utility.ShowAlertMessageBox(string.Empty, msg, string.Empty, () =>
            {
                // If a scene is already loading, the game goes straight back to the main scene and
                // skips the game-over flow.
                if (SceneLoading.isShowLoading)
                    initMainSceneAndUnloadCaches();
                else
                    StartCoroutine(GameOver(SocketReason.LoseDisconnect, couldReborn: !forceQuit, force: forceQuit));
            });

            showMsgBox.TouchBlocker();

            changeGameState(GameState.GAME_WORKING);
        }
    }

    protected virtual string GetQuitGameMessage(bool hostQuit = false)
    {

        string msg = string.Empty;
        // The host-quit text is shown only to non-host players. The host sees the normal
        // disconnect text.
        if (hostQuit && !isHost)
        {
            msg = Localization.Get("coop_battle_hostquit");
        }
        else
        {
            msg = Localization.Get("coop_battle_discon");
        }

        return msg;
    }

    /// <summary>
    /// Shows a battle notice; its event name is also the key of its text. With asyncHide the
    /// caller goes on at once and the notice closes by itself when tapped; without it the caller
    /// waits until the notice is closed.
    /// </summary>
    protected IEnumerator popNotice(GlobalEvent gameEvent, bool asyncHide = true)
    {
        bool closed = false;
        Utility.ShowAlertMessageBox(string.Empty, Localization.Get(gameEvent.eventName), string.Empty, () => closed = true);
        while (!asyncHide && !closed)
        {
            yield return null;
        }
    }

    protected IEnumerator popNotice(string eventName, bool asyncHide = true)
    {
        return popNotice(new GlobalEvent(eventName), asyncHide);
    }

    public void TimeoutQuitGame()
    {
        StartCoroutine(TimeoutGameOver());
    }

    /// <description>
    /// Sequence of actions after a timeout occurs
    /// </description>
    public IEnumerator TimeoutGameOver()
    {
        yield return StartCoroutine(popNotice(GlobalEvent.REASON_BOSS_NOT_KILL));
        StartCoroutine(GameOver(SocketReason.BossNotKilled));
    }

    // Older version kept out of the build: the kept GameOver is in CoreGameSystem.GameOver.cs. This one
    // talks to a result protocol and scenes the game no longer has (Server, CATracking,
    // DungeonData2, GameEngine and UILockScreen are named nowhere else).
#if REPEAT_KEPT_OUT
    /// <description>
    /// Sequence of actions after a player dies
    /// </description>
    public virtual IEnumerator GameOver(SocketReason reason, bool couldReborn = true, bool force = false)
    {
        // A forced game over skips the surrender and timeout notices.
        if (!force)
        {
            if (reason == SocketReason.Surrender)
            {
                var surrenderNotice = new TiggeredEvent(GameEngine_GlobalEvent.GlobalEvent.REASON_SURRENDER, GlobalEventType.Hint, null, false, 0f);
                yield return StartCoroutine(popNotice(surrenderNotice));
                yield return StartCoroutine(waitForNoticeDone());
            }
            else if (reason == SocketReason.BossNotKilled)
            {
                yield return StartCoroutine(popNotice(GlobalEvent.REASON_BOSS_NOT_KILL));
                yield return StartCoroutine(waitForNoticeDone());
            }
        }

        GlobalEvent gameEvent = new GlobalEvent();
        bool isCoopBattle = this is CoreGameSystemCoop;

        // Count the dark god stat
        darkGodScore = (int)_darkGodTotal.Value;
        stageScore = _currentBattle.gameInfo.myScore;

        // Show Game Over Event

        if (!force || reason == SocketReason.FinalChallengeOvertime)
        {
            gameEvent = new GlobalEvent(GlobalEvent.R_BREAK);

            if (reason == SocketReason.ShortageOfRound)
                gameEvent = new GlobalEvent(GlobalEvent.R_ROUND);

            yield return StartCoroutine(popNotice(gameEvent, asyncHide: false));
        }

        if (!enableRetryBattleCoop)
        {
            UILockScreen.instance.LockOFF();
        }

        // Coop sends its own result message with no revive flag.
        if (!isCoopBattle)
            SocketRegister(new Server.GameResult(reason, couldReborn));
        else
            SocketRegister(new Server.GameResultCoop(reason));

        // Retry Battle
        bool retry_action = false;
        bool retry_battle = false;
        bool do_next_battle = false;
        ModalChoices result = default(ModalChoices);

        // failed is true only when PVPResult is LOSE. Outside PvP, isSuccess depends on that value
        // as well.
        bool failed = (int)PVPResult == (int)GameEngine_Battle.BattleResult.LOSE;

        // This assignment sets isSuccess. A non-coop PvP battle enters this branch even on loss,
        // but do_next_battle is then false.
        if ((isSuccess = !failed) || (IsPVP && !isCoopBattle))
        {
            if (isCoopBattle)
            {
                retry_action |= _coop_battle_over;
                retry_battle |= enableRetryBattleCoop;
            }

            do_next_battle |= isSuccess;
        }
        else
        {
            if (IsPVP)
            {
                result = ModalChoices.Continue;
            }
            else if (isCoopBattle)
            {
                retry_action |= _coop_battle_over;
                retry_battle |= enableRetryBattleCoop;
                result = ModalChoices.Continue;
            }
            else
            {
                // A retry is forced when the round limit is passed or revival is disallowed.
                // Otherwise the player chooses, and anything but Continue counts as a retry
                // action.
                retry_action |= Mode.IsOverRoundLimit() || couldReborn == false;

                if (retry_action == false)
                {
                    yield return StartCoroutine(WaitChoices(NoticeDialogModal.ChoiceStyle.TWO, ModalChoices.Continue));
                    result = modalResult;
                    retry_action |= result != ModalChoices.Continue;
                }

                retry_battle |= result == ModalChoices.Continue;
            }
        }

        BattleInfoForScene battleInfo = new BattleInfoForScene();
        battleInfo.cleared = isSuccess;
        battleInfo.manuallyQuit = reason == SocketReason.Surrender;
        battleInfo.continuous = retry_action;

        gameEvent = null;
        // May change battleInfo.continuous depending on the reason.
        gameEventForContinue = gameEventForLose(reason, ref battleInfo.continuous);

        GameEngine.Instance.goToNextScene = false;

        battleInfo.isDisconnectWhileHostQuit = reason == SocketReason.LoseHostQuit;

        // A success reached this way shows the win notice before moving on.
        if (retry_action && do_next_battle)
        {
            gameEvent = new GlobalEvent(GlobalEvent.J_WIN);
            yield return StartCoroutine(popNotice(gameEvent, asyncHide: false));
        }

        // Not Easter ... if not retried, do something here
        if (retry_action == false && Mode.IsEaster == false)
        {
            // The revive offer appears only outside PvP, rank and trial modes, and only while the
            // socket is connected and ready.
            bool rankOpen = _serverParameter != null && _serverParameter.IsRank();
            bool trialOpen = _serverParameter != null && _serverParameter.IsTrialOfTheGod();
            if (!IsPVP
                && rankOpen == false
                && trialOpen == false
                && _socketIO != null && _socketIO.IsConnecting && _socketIO.IsSocketIOReady)
            {
                bool sceneMassacre = isSceneMassacre;
                // Coop never costs anything to revive, so no revive prompt is shown.
                int reviveCost = isCoopBattle ? 0 : GetReviveCost();
                if (reviveCost > 0)
                    yield return StartCoroutine(AskEaster(_socketIO.TimeUntilAvailable));
                else
                    yield return 0;

                if (Mode.IsEaster && retry_action == false)
                {
                    if (reviveCost > 0)
                        yield return StartCoroutine(IamAlive(GameState.GAME_WORKING));
                    else
                        yield return 0;

                    battleInfo.playEaster = Mode.IsEaster && Mode.CouldEaster;
                    // The next steps follow the result of the revive run.
                    retry_action = do_next_battle = _easterRun;
                    MoveToNextThing();
                }

                if (sceneMassacre == false)
                    SocketRefreshInventory(_socketIO.TimeUntilAvailable);
                else
                    changeGameState(GameState.ITEM_WORKING);
            }
        }

        // Retry or fail battle
        if ( retry_battle || ( ( retry_action == false ) && Mode.IsEaster == false ) )
        {
            _lastLoseTime = Time.time;
            _lastLoseTimeHour = System.DateTime.Now.Hour;

            // The lose counter resets when the day changes.
            if ( System.DateTime.Now.Day != _lastLoseTimeDay )
                _selectedLoseTime = 0;

            if ( Mode.IsEaster == false && retry_battle == false && retry_action == false && do_next_battle == false )
            {
                gameEvent = new GlobalEvent(GlobalEvent.L_LOOSE);
                yield return StartCoroutine(popNotice(gameEvent, asyncHide: false));
            }

            bool enterNextBattle = retry_action && do_next_battle;

            if (retry_battle && retry_action == false)
            {
                // PvP always answers Yes to a retry without asking, and answers No to an exit.
                if (IsPVPBattle) result = ModalChoices.Yes;
                else
                {
                    yield return StartCoroutine(WaitChoices(NoticeDialogModal.ChoiceStyle.DOUBLE, gameEventForContinue));
                    result = modalResult;
                }
            }
            else if (retry_battle == false && retry_action)
            {
                if (IsPVPBattle) result = ModalChoices.No;
                else if (isCoopBattle) result = ModalChoices.No;
                else if (enterNextBattle && do_next_battle) result = ModalChoices.Yes;
                else
                {
                    yield return StartCoroutine(WaitChoices(NoticeDialogModal.ChoiceStyle.DOUBLE, gameEventForContinue));
                    result = modalResult;
                }
            }

            switch (result)
            {
                case ModalChoices.Yes:
                    if (isCoopBattle)
                    {
                        coopBattleStage = ECoreGame.CS_CONTINUE;
                        changeGameState(GameState.PRE_BATTLE);
                    }
                    else
                    {
                        CATracking.ChangeScene(CATracking.fightretry, CATracking.endcountdown);
                        CATracking.EnterWithValue(CATracking.Action.FightRetry, AppendRetryTimeValue(ref currentBattle.system));
                        currentBattle.advancedBattle = 0;
                        MoveToNextThing();
                    }
                    break;
                case ModalChoices.No:
                    // After a revive, or when entering the next battle, No moves on instead of
                    // leaving.
                    if ((currentMode.IsEaster && retry_battle == false) || enterNextBattle && do_next_battle)
                    {
                        MoveToNextThing();
                    }
                    else
                    {
                        // retireWhenLose decides whether a lose ends in a scene change or a full
                        // exit.
                        GameState mode = battleInfo.retireWhenLose ? GameState.SCENE_TRANSITION : GameState.EXIT;
                        string msg = reason == SocketReason.FinalChallengeOvertime ? Localization.Get("RetireWhenTimeOut") : Localization.Get("Retire");

                        UILockScreen.instance.LockON();

                        var alert = popAlertMessageBox(mode, msg, null);

                        if (downGrade && _achieveData != null)
                        {
                            Utility.ChangeLabelText(alert.message, Localization.Get("NoPvPLose"), true);
                            CATracking.EnterWithValue(CATracking.Action.LossCount);
                        }
                        else
                        {
                            CATracking.EnterWithValue(CATracking.Action.LossCount);
                        }

                        SceneLoading.isShowLoading = true;
                        changeModeWhenLose = battleInfo.retireWhenLose;
                    }
                    break;
                default:
                    MoveToNextThing();
                    break;
            }
        }
        else if ( retry_action == false && Mode.IsEaster )
        {
            battleInfo.playEaster = Mode.IsEaster && Mode.CouldEaster;
        }
    }
#endif

    private int GetReviveCost()
    {
        // The revive count beyond the table reuses the last price. Example: table of 3, third
        // revive onward → index 2.
        var reviveIndex = Math.Min((int)Mode.reborn, ServerSettingManager.Instance.battleReviveCost.Length - 1);
        return ServerSettingManager.Instance.battleReviveCost[reviveIndex];
    }

    // Repeat kept out of the build: the kept copy of AskEaster is in CoreGameSystem.GameOver.cs.
#if REPEAT_KEPT_OUT
    /// <summary>
    /// Waits for input to select Okay or Cancel in Easter Modal.
    /// If asking is still valid and Okay is selected, turns on Easter mode.
    /// </summary>
    /// <returns>The easter.</returns>
    protected virtual IEnumerator AskEaster(float limitTime = float.PositiveInfinity)
    {
        // easterKeep holds the earlier answer, so the player is asked only once.
        if (currentBattle.easterKeep == false)
        {
            ModalChoices result = ModalChoices.No;
            GlobalEvent gameEvent = null;
            // In this state revival is refused outright with a notice, and no choice is shown.
            if (downGrade && _achieveData != null)
            {
                currentBattle.easterKeep = false;
                currentBattle.easter = false;
                gameEvent = new GlobalEvent(GlobalEvent.NO_CONTINUE_FOR_TOTURO);
                yield return StartCoroutine(popNotice(gameEvent, asyncHide: true));
            }
            else
            {
                // The choice times out after limitTime. With no answer, result stays No and both
                // flags are left unchanged.
                yield return StartCoroutine(WaitChoices(NoticeDialogModal.ChoiceStyle.DOUBLE, ModalChoices.Yes, -1, limitTime));
                result = modalResult;
                switch (result)
                {
                    case ModalChoices.Yes:
                        currentBattle.easterKeep = true;
                        currentBattle.easter = true;
                        break;
                    case ModalChoices.No:
                        currentBattle.easterKeep = false;
                        currentBattle.easter = false;
                        break;
                }
            }
        }
    }
#endif

    // Older version kept out of the build: the revive step of the GameOver above; the kept revive
    // is AskEaster in CoreGameSystem.GameOver.cs with the mode's Easter routine.
#if REPEAT_KEPT_OUT
    public virtual IEnumerator IamAlive(GameState beforeState)
    {
        GameObject deadEffect = Instantiate(UnityEngine.Resources.Load("Prefabs/Effects/Effect_revive_die") as GameObject, SummonPositionPlayer.position, SummonPositionPlayer.rotation) as GameObject;

        deadEffect.transform.position = SummonPositionPlayer.position;
        // The death effect plays for 1.9 s before the revive effect, and pets return 1.3 s later.
        yield return new WaitForSeconds(1.9f);

        GameObject imAlive = Instantiate(UnityEngine.Resources.Load("Prefabs/Effects/Effect_revive_live") as GameObject, SummonPositionPlayer.position, SummonPositionPlayer.rotation) as GameObject;
        imAlive.transform.parent = SummonPositionPlayer;
        imAlive.transform.position = SummonPositionPlayer.position;
        StartCoroutine(destoryGameObject(imAlive, 1.0f));
        yield return new WaitForSeconds(1.3f);

        SummonToBattlefield();

        ResetStates();

        yield return new WaitForSeconds(1f);
    }
#endif

    public virtual void PopAll(bool withTriggerred = false)
    {
    }

    protected virtual void battleClearCloseAutoBattle()
    {

    }

    // Older version kept out of the build: the kept GameClear is in CoreGameSystem.GameClearAndRefill.cs.
#if REPEAT_KEPT_OUT
    /// <description>
    /// Sequence of actions after the game is cleared
    /// </description>
    internal virtual IEnumerator GameClear(bool force = false)
    {
        // Auto battle is turned off before the clear notice so no move runs during it.
        battleClearCloseAutoBattle();

        // Count the dark god stat
        darkGodScore = (int)_darkGodTotal.Value;
        stageScore = _currentBattle.gameInfo.myScore;

        // Game Cleared! Nice Job!

        if (!force)
        {
            yield return StartCoroutine(popNotice(new GlobalEvent(GlobalEvent.J_WIN), asyncHide: true));
        }

        var isCoopBattle = this is CoreGameSystemCoop;

        if (!isCoopBattle)
        {
            SocketRegister(new Server.GameResult(SocketReason.Win, true));
        }
        else
        {
            SocketRegister(new Server.GameResultCoop(SocketReason.Win, true));
        }

        UILockScreen.instance.LockON();

        DungeonData2.Instance.myLastType = DungeonType;

        if ( DungeonType == DungeonData2.DUNGEON_TYPE_LAST_ORF )
        {
            DungeonData2.Instance.lastOrf = true;
        }

        // Retry Battle

        bool clearAction = false;

        // In coop, a finished battle skips the retry prompt.
        if ( isCoopBattle )
            clearAction = _coop_battle_over;

        if (( downGrade == false || _achieveData == null ) && clearAction == false)
        {
            yield return StartCoroutine(WaitChoices(NoticeDialogModal.ChoiceStyle.DOUBLE));
            var result = modalResult;

            switch (result)
            {
                case ModalChoices.Yes:
                    if (isCoopBattle)
                        changeGameState(GameState.PRE_BATTLE);
                    else
                        enterSelectCurrency();
                    break;
                case ModalChoices.No:
                    MoveToNextThing();
                    break;
                default:
                    MoveToNextThing();
                    break;
            }
        }
        else
        {
            if (downGrade && _achieveData != null)
            {
                UILockScreen.instance.LockON();

                yield return StartCoroutine(popNotice(GlobalEvent.NO_CONTINUE_FOR_TOTURO, asyncHide: true));
            }

            MoveToNextThing();
        }
    }
#endif

    bool isDeathMatchWin()
    {
        GameEngine_Battle.DeathMatchGameInfo info = _currentBattle.deathMatchInfo;

        // Match types below 5 lose when the round limit is passed. Types 5 and above are then won
        // by total damage dealt.
        if ((int)info.deathMatchType < 5)
        {
            // current round > max round
            if (currentMode.IsOverRoundLimit())
            {
                return false;
            }
            else
            {
                // A win needs the player alive and the enemy at 0 HP or less. A mutual kill counts
                // as a loss.
                return currentMode.GetPlayerHP() > 0 && currentMode.GetEnemyHP() <= 0;
            }
        }
        else
        {
            // current round > max round
            if (currentMode.IsOverRoundLimit())
            {
                // damage calculation
                return playerDamageDeal.Value > enemyDamageDeal.Value;
            }
            else
            {
                return currentMode.GetPlayerHP() > 0 && currentMode.GetEnemyHP() <= 0;
            }
        }
    }
}
