/*
 * Turns numeric buff IDs from skill effect data into status objects that one pet places on a
 * target. SAC442, SAC448 and SAC449 read a chance, a multiplier, units, a buff ID and a duration
 * from an EffectProperty_v2. They roll the chance through _arcR and show a miss text on failure;
 * otherwise they call BuffFromID and stamp timing and effect flags on the result. BuffFromID maps
 * the ID to a configured StatusLimit subclass, falls back to the three-argument BuffFromID when it
 * builds nothing, and tags the result with caster and ID. The two SAC11 overloads pick targets and
 * then build an unrolled buff for each, while BuffTypeFromID maps an ID to a type without building
 * anything.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using GameEngine_Pet;
using GameEngine_Pet.Skill;

public partial class CoreGameSystem : MonoBehaviour
{
    /// <summary>
    /// Rolls a chance, then builds the buff through BuffFromID and gives it the duration and time
    /// unit read from index 2. It returns null on a miss, and also when BuffFromID yields nothing.
    /// </summary>
    protected StatusLimit SAC442(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        // The cast truncates, so a read value of 37.9 gives a 37-out-of-100 roll.
        var value = (int) this.PP_WhereV(pp, 0, 100f);
        var mul = this.PP_WhereV(pp, 1, 1f);
        var buffUnit = this.PP_WhereU(pp, 1, 4);
        var buffID = this.PP_WhereS(pp, 0, 0);
        var duration = (int) this.PP_WhereV(pp, 2, 0f);
        var unit = this.PP_WhereU(pp, 2, 1);
        // The roll key "Buff442" is shared with SAC448 and SAC449.
        var succeeded = this._arcR.NextSuccess("Buff442", 100, value);
        // A failed roll shows the localized miss text over the target and returns before
        // BuffFromID runs, so no status is created.
        if (!succeeded)
        {
            this.displayBuffText(Localization.Get("buff_miss"), target);
            return null;
        }


        var statusLimit = BuffFromID(pet, target, buffID,mul, buffUnit);
        if (statusLimit != null)
        {
            // This runs after BuffFromID, so for burn, poison and plague it comes after the
            // SetTiming(1, 11) call made there.
            statusLimit.SetTiming(duration, unit);
            statusLimit.affectId = buffID;
            statusLimit.isEffect = true;
        }

        return statusLimit;
    }

    /// <summary>
    /// Same roll as SAC442, but it keeps the result only when it is a DOT. It marks the caster as
    /// sender and sets which ability the damage is based on.
    /// </summary>
    protected StatusLimit SAC448(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        var chance = (int) this.PP_WhereV(pp, 0, 100f);
        var mul = this.PP_WhereV(pp, 1, 1f);
        var unit = this.PP_WhereU(pp, 1, 4);
        // The value read here is cast to BuffAbility.Which with no range check.
        var type = this.PP_WhereB(pp, 0, 1);
        var buffID = this.PP_WhereS(pp, 0, 0);
        var duration = (int) this.PP_WhereV(pp, 2, 0f);
        var succeeded = this._arcR.NextSuccess("Buff442", 100, chance);
        if (!succeeded)
        {
            this.displayBuffText(Localization.Get("buff_miss"), target);
            return null;
        }

        // The "as DOT" cast turns any non-DOT buff into null, so such an ID returns null silently,
        // with no miss text, even after a successful roll.
        var dot = BuffFromID(pet, target, buffID, mul, unit) as DOT;
        if (dot != null)
        {
            dot.sender = pet;
            dot.whichAbility = (BuffAbility.Which) type;
            // The time unit is fixed at 4 here; the unit read at index 1 only reaches BuffFromID
            // as the value unit u.
            dot.SetTiming(duration, 4);
            dot.affectId = buffID;
            dot.isEffect = true;
        }

        return dot;
    }

    /// <summary>
    /// Identical to SAC448 except that the DOT's sender is the target rather than the casting pet.
    /// </summary>
    protected StatusLimit SAC449(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        var chance = (int) this.PP_WhereV(pp, 0, 100f);
        var mul = this.PP_WhereV(pp, 1, 1f);
        var unit = this.PP_WhereU(pp, 1, 4);
        var type = this.PP_WhereB(pp, 0, 1);
        var buffID = this.PP_WhereS(pp, 0, 0);
        var duration = (int) this.PP_WhereV(pp, 2, 0f);
        var succeeded = this._arcR.NextSuccess("Buff442", 100, chance);
        if (!succeeded)
        {
            this.displayBuffText(Localization.Get("buff_miss"), target);
            return null;
        }

        var dot = BuffFromID(pet, target, buffID, mul, unit) as DOT;
        if (dot != null)
        {
            // Overwrites the sender = pet that BuffFromID sets for burn, poison and plague.
            dot.sender = target;
            dot.whichAbility = (BuffAbility.Which) type;
            dot.SetTiming(duration, 4);
            dot.affectId = buffID;
            dot.isEffect = true;
        }

        return dot;
    }

    /// <summary>
    /// Picks a StatusLimit subclass by buff ID b through an if/else chain and copies the amount v
    /// and unit u into it. Some branches add a variant field: p, c, a colour typeOnly, a clanOnly
    /// clan, or normal/skill flags. IDs with no branch, immune targets and non-positive vampire
    /// values leave the result null, which sends the call to the fallback overload. Both paths end
    /// with caster and ID stamped.
    /// </summary>
    public static StatusLimit BuffFromID(Pet pet, Pet target, int b, float v, int u)
    {
        StatusLimit statusLimit = null;
        
        if (b == 9)
        {
            // The kizuna boost is computed from the current v and added to it before the buff is
            // built. If GetBoost returns 5 for v = 20, the buff gets v = 25.
            if (pet.kizunaOpen)
            {
                v += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.AttackUp>(pet, v);
            }

            statusLimit = new BuffAbility.Up
            {
                v = v,
                u = u
            };
        }
        else if (b == 10)
        {
            // Heals every single round, whatever unit u is passed.
            statusLimit = new BuffPositive.KeepHeal
            {
                v = v,
                u = u,
                every = 1,
                unit = SkillConditionUnit.Round
            };
        }
        else if (b == 11)
        {
            statusLimit = new BuffAttackDamage.Up
            {
                v = v,
                u = u
            };
        }

        else if (b == 33 || b == 45)
        {
            // IDs come in pairs, and each pair shares one p value: 33/45 gives p = 1, 34/46 gives
            // 2, 35/47 gives 3, 36/48 gives 4, and 70/73 gives 5.
            statusLimit = new BuffAttackDamage.Up
            {
                p = 1,
                v = v,
                u = u
            };
        }
        else if (b == 34 || b == 46)
        {
            statusLimit = new BuffAttackDamage.Up
            {
                p = 2,
                v = v,
                u = u
            };
        }
        else if (b == 35 || b == 47)
        {
            statusLimit = new BuffAttackDamage.Up
            {
                p = 3,
                v = v,
                u = u
            };
        }
        else if (b == 36 || b == 48)
        {
            statusLimit = new BuffAttackDamage.Up
            {
                p = 4,
                v = v,
                u = u
            };
        }
        else if (b == 70 || b == 73)
        {
            statusLimit = new BuffAttackDamage.Up
            {
                p = 5, v = v, u = u
            };
        }
        else if (b == 42)
        {
            statusLimit = new BuffAbility.Down
            {
                v = v,
                u = u
            };
        }
        else if (b == 43)
        {
            statusLimit = new BuffAttackDamage.Down
            {
                v = v,
                u = u
            };
        }
        else if (b == 59)
        {
            // IDs 59 to 63 give p = 1 to 5 in order; ID 43 leaves p unset.
            statusLimit = new BuffAttackDamage.Down
            {
                p = 1,
                v = v,
                u = u
            };
        }
        else if (b == 60)
        {
            statusLimit = new BuffAttackDamage.Down
            {
                p = 2,
                v = v,
                u = u
            };
        }
        else if (b == 61)
        {
            statusLimit = new BuffAttackDamage.Down
            {
                p = 3,
                v = v,
                u = u
            };
        }
        else if (b == 62)
        {
            statusLimit = new BuffAttackDamage.Down
            {
                p = 4,
                v = v,
                u = u
            };
        }
        else if (b == 63)
        {
            statusLimit = new BuffAttackDamage.Down
            {
                p = 5,
                v = v,
                u = u
            };
        }
        else if (b == 44)
        {
            statusLimit = new BuffHeal.Up
            {
                v = v,
                u = u
            };
        }
        else if (b == 96)
        {
            statusLimit = new BuffHeal.Down
            {
                v = v,
                u = u
            };
        }
        else if (b == 12 || b == 13 || b == 23 || b == 24 || b == 25 || b == 26 || b == 27 || b == 28 || b == 29 ||
                 b == 30 || b == 57 || b == 72)
        {
            // Only this group and ID 9 receive a kizuna boost, and here the boost is
            // DefenceAttack. IDs 12 and 13 leave typeOnly unset.
            if (pet.kizunaOpen)
            {
                v += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.DefenceAttack>(pet, v);
            }

            var buffSelfDamage = new BuffSelfDamage.Down();
            buffSelfDamage.v = v;
            buffSelfDamage.u = u;
            var buffSelfDamage2 = buffSelfDamage;
            if (b == 24 || b == 28)
            {
                // The colour filter comes in pairs: 24/28 is red, 25/29 blue, 23/27 green, 26/30
                // yellow and 57/72 dark.
                buffSelfDamage2.typeOnly = BlockType.COLOR_RED;
            }
            else if (b == 25 || b == 29)
            {
                buffSelfDamage2.typeOnly = BlockType.COLOR_BLUE;
            }
            else if (b == 23 || b == 27)
            {
                buffSelfDamage2.typeOnly = BlockType.COLOR_GREEN;
            }
            else if (b == 26 || b == 30)
            {
                buffSelfDamage2.typeOnly = BlockType.COLOR_YELLOW;
            }
            else if (b == 57 || b == 72)
            {
                buffSelfDamage2.typeOnly = BlockType.COLOR_DARK;
            }


            statusLimit = buffSelfDamage2;
        }
        else if (b == 15 || b == 37 || b == 38 || b == 39 || b == 40 || b == 41 || b == 58)
        {
            // IDs 15 and 37 leave typeOnly unset. IDs 38 to 41 give red, blue, green and yellow,
            // and 58 gives dark. The order differs from the Down group above.
            var affect = new BuffSelfDamage.Up()
            {
                v = v,
                u = u
            };

            if (b == 38)
            {
                affect.typeOnly = BlockType.COLOR_RED;
            }
            else if (b == 39)
            {
                affect.typeOnly = BlockType.COLOR_BLUE;
            }
            else if (b == 40)
            {
                affect.typeOnly = BlockType.COLOR_GREEN;
            }
            else if (b == 41)
            {
                affect.typeOnly = BlockType.COLOR_YELLOW;
            }
            else if (b == 58)
            {
                affect.typeOnly = BlockType.COLOR_DARK;
            }

            statusLimit = affect;
        }
        else if (b == 14)
        {
            // Only v is copied; the unit u is ignored.
            statusLimit = new Buff14
            {
                v = v,
            };
        }
        else if (b == 98 || b == 99 || b == 100 || b == 101)
        {
            // The clan passed to PetClan.Get is b - 97, so ID 98 gives clan 1 and ID 101 gives
            // clan 4.
            var buffSelfDamageFromClan = new BuffSelfDamageFromClan.Down();
            buffSelfDamageFromClan.v = v;
            buffSelfDamageFromClan.u = u;
            var buffSelfDamageFromClan2 = buffSelfDamageFromClan;
            if (b == 98)
            {
                buffSelfDamageFromClan2.clanOnly = PetClan.Get(1);
            }
            else if (b == 99)
            {
                buffSelfDamageFromClan2.clanOnly = PetClan.Get(2);
            }
            else if (b == 100)
            {
                buffSelfDamageFromClan2.clanOnly = PetClan.Get(3);
            }
            else if (b == 101)
            {
                buffSelfDamageFromClan2.clanOnly = PetClan.Get(4);
            }

            statusLimit = buffSelfDamageFromClan2;
        }
        else if (b == 102 || b == 103 || b == 104 || b == 105)
        {
            // Same layout as the Down group, with clan b - 101, so ID 102 gives clan 1.
            var buffSelfDamageFromClan3 = new BuffSelfDamageFromClan.Up();
            buffSelfDamageFromClan3.v = v;
            buffSelfDamageFromClan3.u = u;
            var buffSelfDamageFromClan4 = buffSelfDamageFromClan3;
            if (b == 102)
            {
                buffSelfDamageFromClan4.clanOnly = PetClan.Get(1);
            }
            else if (b == 103)
            {
                buffSelfDamageFromClan4.clanOnly = PetClan.Get(2);
            }
            else if (b == 104)
            {
                buffSelfDamageFromClan4.clanOnly = PetClan.Get(3);
            }
            else if (b == 105)
            {
                buffSelfDamageFromClan4.clanOnly = PetClan.Get(4);
            }

            statusLimit = buffSelfDamageFromClan4;
        }
        else if (b == 106)
        {
            // ID 106 limits the reduction to skill damage, and 107 below limits it to normal
            // damage. Neither gets the kizuna boost that the 12/13 group receives.
            var buffSelfDamageFromClan5 = new BuffSelfDamage.Down();
            buffSelfDamageFromClan5.v = v;
            buffSelfDamageFromClan5.u = u;
            buffSelfDamageFromClan5.affectNormal = false;
            buffSelfDamageFromClan5.affectSkill = true;
            statusLimit = buffSelfDamageFromClan5;
        }
        else if (b == 107)
        {
            var buffSelfDamageFromClan6 = new BuffSelfDamage.Down();
            buffSelfDamageFromClan6.v = v;
            buffSelfDamageFromClan6.u = u;
            buffSelfDamageFromClan6.affectNormal = true;
            buffSelfDamageFromClan6.affectSkill = false;
            statusLimit = buffSelfDamageFromClan6;
        }
        else if (b == 108)
        {
            statusLimit = new BuffDamageReflect.SkillReflect
            {
                v = v,
                u = u
            };
        }
        else if (b == 109)
        {
            statusLimit = new BuffDamageReflect.NormalReflect
            {
                v = v,
                u = u
            };
        }
        else if (b == 85)
        {
            // v is a whole percent, so v = 30 gives percent 0.3. A v of 0 or less leaves
            // statusLimit null, which sends the call to the fallback.
            if (v > 0)
            {
                statusLimit = new BuffPositive.Vampire
                {
                    percent = v / 100f,
                };
            }
        }
        else if (b == 111)
        {
            // Only v is used, as the lost amount; u is ignored.
            statusLimit = new BuffNegative.Penalty(){lost = v};
        }
        else if (b == 112)
        {
            // percent takes v unscaled, unlike the vampire branch, and the effect repeats every
            // round.
            statusLimit = new Buff66(){
                percent = v,
                everyV = 1,
                everyU = SkillConditionUnit.Round
            };
        }
        else if (b == 113)
        {
            statusLimit = new BuffDamageReflect.RuneReflect
            {
                v = v,
                u = u
            };
        }
        else if (b == 116)
        {
            // Same type as ID 9, but bound to Recovery and without the kizuna boost.
            statusLimit = new GameEngine_Pet.Skill.BuffAbility.Up()
            {
                whichAbility = BuffAbility.Which.Recovery,
                v = v,
                u = u
            };
        }
        else if (b == 117)
        {
            // IDs 117 to 120 set c = 1 to 4 in order, with p left unset.
            statusLimit = new GameEngine_Pet.Skill.BuffAttackDamage.Up()
            {
                c = 1,
                v = v,
                u = u
            };
        }
        else if (b == 118)
        {
            statusLimit = new BuffAttackDamage.Up()
            {
                c = 2,
                v = v,
                u = u
            };
        }
        else if (b == 119)
        {
            statusLimit = new BuffAttackDamage.Up()
            {
                c = 3,
                v = v,
                u = u
            };
        }
        else if (b == 120)
        {
            statusLimit = new BuffAttackDamage.Up()
            {
                c = 4,
                v = v,
                u = u
            };
        }
        else if (b == 122)
        {
            // Built with no parameters, so v and u are ignored.
            statusLimit = new BuffStealth();
        }
        else if (b == 121)
        {
            // Floors v, so 12.7 becomes 12 damage; u is ignored.
            statusLimit = new BloodCost()
            {
                damageValue = Mathf.FloorToInt(v)
            };
        }
        else if (b == 123)
        {
            // Both value/unit pairs take the same floored v and u; limit 5000 and times 2 are
            // fixed.
            statusLimit = new Buff67()
            {
                v1 = Mathf.FloorToInt(v),
                u1 = u,
                v2 = Mathf.FloorToInt(v),
                u2 = u,
                limit = 5000,
                times = 2
            };
        }
        else if (b == 128)
        {
            statusLimit = new Buff140();
        }
        else if (b == 129)
        {
            // absorbPercent takes v unscaled, with no division by 100.
            statusLimit = new BuffAbsorbDamage()
            {
                absorbPercent = v
            };
        }
        else if (b == 130)
        {
            statusLimit = new BuffAttackDamage.NormalUp
            {
                v = v,
                u = u
            };
        }
        else if (b == 131)
        {
            statusLimit = new BuffAttackDamage.SkillUp
            {
                v = v,
                u = u
            };
        }
        else if (b == 132)
        {
            statusLimit = new BuffHealAffect
            {
                v = v,
                u = u,
            };
        }
        else if (b == 133)
        {
            // Builds the same burn as ID 1 but skips the burning-immunity check. An immune target
            // therefore still gets a burn from ID 133.
            var burn = new DOT.Burn
            {
                sender = pet,
                whichAbility = BuffAbility.Which.Attack,
                v2 = v,
                u2 = u
            };
            burn.SetTiming(1, 11);
            statusLimit = burn;
        }
        else if (b == 134)
        {
            // IDs 134 to 138 target red, blue, green, yellow and dark in order.
            statusLimit = new BuffDamageDownFromOtherProperty
            {
                targetProperty = BlockType.COLOR_RED,
                v = v,
                u = u
            };
        }
        else if (b == 135)
        {
            statusLimit = new BuffDamageDownFromOtherProperty
            {
                targetProperty = BlockType.COLOR_BLUE,
                v = v,
                u = u
            };
        }
        else if (b == 136)
        {
            statusLimit = new BuffDamageDownFromOtherProperty
            {
                targetProperty = BlockType.COLOR_GREEN,
                v = v,
                u = u
            };
        }
        else if (b == 137)
        {
            statusLimit = new BuffDamageDownFromOtherProperty
            {
                targetProperty = BlockType.COLOR_YELLOW,
                v = v,
                u = u
            };
        }
        else if (b == 138)
        {
            statusLimit = new BuffDamageDownFromOtherProperty
            {
                targetProperty = BlockType.COLOR_DARK,
                v = v,
                u = u
            };
        }
        else if (b == 139)
        {
            statusLimit = new Buff434
            {
                v2 = v,
                u2 = u
            };
        }
        else if (b == 140)
        {
            // ID 140 never reaches the else chain below, because this branch handles it first.
            statusLimit = new BuffNegative.Restrict2();
        }

        else
        {
            // Only IDs 1, 3 and 9998 are built here, each after checking the target's matching
            // immunity flag. An immune target gets a localized text and a null result. Any other
            // ID falls through as null.
            if (b == 1 && !target.negativeImmune.Burning)
            {
                var burn = new DOT.Burn
                {
                    sender = pet,
                    whichAbility = BuffAbility.Which.Attack,
                    v2 = v,
                    u2 = u
                };
                burn.SetTiming(1, 11);
                statusLimit = burn;
            }

            else if (b == 1)
            {
                // The method is static, so the text is shown through the caster's core rather than
                // this.
                pet.core.displayBuffText(Localization.Get("buff_no_burn"), target);
            }

            else if (b == 3 && !target.negativeImmune.Poisoned)
            {
                var poison = new DOT.Poison
                {
                    sender = pet,
                    whichAbility = BuffAbility.Which.Attack,
                    v2 = v,
                    u2 = u
                };
                poison.SetTiming(1, 11);
                statusLimit = poison;
            }

            else if (b == 3)
            {
                pet.core.displayBuffText(Localization.Get("buff_no_poison"), target);
            }

            else if (b == 9998 && !target.negativeImmune.Plagued)
            {
                var plague = new DOT.Plague
                {
                    sender = pet,
                    whichAbility = BuffAbility.Which.Recovery,
                    v2 = v,
                    u2 = u
                };
                plague.SetTiming(1, 11);
                statusLimit = plague;
            }

            else if (b == 9998)
            {
                pet.core.displayBuffText(Localization.Get("buff_no_plague"), target);
            }
        }

        // Immune targets, unmatched IDs and a non-positive vampire value all reach this fallback
        // call with just the ID.
        if (statusLimit == null)
        {
            statusLimit = BuffFromID(pet, target, b);
        }

        if (statusLimit != null)
        {
            // Runs for results from both the chain and the fallback, so every returned status
            // carries its caster and ID b.
            statusLimit.buffCaster = pet;
            statusLimit.affectId = b;
        }

        return statusLimit;
    }


    /// <summary>
    /// Takes the first entry of the faction, characteristic and property lists and passes their IDs
    /// to SC_FindTargets. Each list must have at least one entry, or the [0] index fails.
    /// </summary>
    protected List<Pet> SAC11(Pet pet, EffectProperty_v2 pp)
    {
        var iD = pp.AffectFactions[0].ID;
        var iD2 = pp.AffectCharacteristics[0].ID;
        var iD3 = pp.AffectPropertys[0].ID;
        return SC_FindTargets(pet, iD, iD2, iD3, 0);
    }

    /// <summary>
    /// Unlike the SAC44x methods, there is no chance roll: it calls the fallback BuffFromID
    /// directly. The duration is floored from value index 1 and the unit comes from unit index 1,
    /// so a value of 2.9 lasts 2 units.
    /// </summary>
    protected Status_Buff SAC11(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        var duration = Mathf.FloorToInt(pp.AffectValues[1].Value);
        var iD = pp.AffectUnits[1].ID;
        var iD2 = pp.AffectBuffs[0].ID;
        var statusLimit = BuffFromID(pet, target, iD2);
        if (statusLimit != null)
        {
            statusLimit.SetTiming(duration, iD);
            statusLimit.affectId = iD2;
            statusLimit.isEffect = true;
        }

        return statusLimit;
    }

    /// <summary>
    /// Returns the class that a buff ID corresponds to, without building an instance. Several IDs
    /// share a class: 87 to 90 give the combo shield, 80 to 84 give Replace, and 54 and 95 give
    /// Death. Any unlisted ID gets typeof(StatusLimit).
    /// </summary>
    private static Type BuffTypeFromID(int b)
    {
        switch (b)
        {
            case 2:
                return typeof(BuffPositive.Burn);
            case 4:
                return typeof(BuffPositive.Poison);
            case 7:
                return typeof(BuffNegative.Silence);
            case 74:
                return typeof(BuffPositive.Silence);
            case 31:
                return typeof(BuffNegative.Corruption);
            case 32:
                return typeof(BuffPositive.Sleep);
            case 1050:
                return typeof(BuffNegative.Sleep);
            case 1051:
                return typeof(BuffPositive.Sleep);
            case 64:
                return typeof(BuffNegative.Darkness);
            case 76:
                return typeof(BuffPositive.Darkness);
            case 66:
                return typeof(BuffNegative.Paralysis);
            case 75:
                return typeof(BuffPositive.Paralysis);
            case 55:
                return typeof(BuffNegative.Taunt);
            case 56:
                return typeof(BuffPositive.Taunt);
            case 65:
                return typeof(BuffNegative.Gravity);
            case 54:
                return typeof(BuffPositive.Death);
            case 87:
                return typeof(BuffPositive.BuffShield.Combo);
            case 88:
                return typeof(BuffPositive.BuffShield.Combo);
            case 89:
                return typeof(BuffPositive.BuffShield.Combo);
            case 90:
                return typeof(BuffPositive.BuffShield.Combo);
            case 80:
                return typeof(StatusPetProperty.Replace);
            case 81:
                return typeof(StatusPetProperty.Replace);
            case 82:
                return typeof(StatusPetProperty.Replace);
            case 83:
                return typeof(StatusPetProperty.Replace);
            case 84:
                return typeof(StatusPetProperty.Replace);
            case 91:
                return typeof(BuffDamageCharger);
            case 93:
                return typeof(BuffDamageCharger);
            case 94:
                return typeof(BuffPositive.NoDamageReduce);
            case 95:
                return typeof(BuffPositive.Death);
            case 97:
                return typeof(BuffChaseAttack);
            case 110:
                return typeof(BuffNegative.Restrict);
            case 140:
                return typeof(BuffNegative.Restrict2);
            case 124:
                return typeof(Buff151);
            case 9998:
                return typeof(DOT.Plague);
            case 1:
                return typeof(DOT.Burn);
            case 3:
                return typeof(DOT.Poison);
            // IDs 9 and 116 share BuffAbility.Up; the two differ only in the ability they target
            // once built.
            case 9:
            case 116:
                return typeof(BuffAbility.Up);
            case 10:
                return typeof(BuffPositive.KeepHeal);
            case 11:
                return typeof(BuffPositive.KeepHeal);
            case 33:
            case 34:
            case 35:
            case 36:
            case 45:
            case 46:
            case 47:
            case 48:
            case 70:
            case 73:
            case 117:
            case 118:
            case 119:
            case 120:
                return typeof(BuffAttackDamage.Up);
            case 42:
            case 43:
            case 59:
            case 60:
            case 61:
            case 62:
            case 63:
                return typeof(BuffAttackDamage.Down);
            case 44:
                return typeof(BuffHeal.Up);
            case 96:
                return typeof(BuffHeal.Down);
            case 12:
            case 13:
            case 23:
            case 24:
            case 25:
            case 26:
            case 27:
            case 28:
            case 29:
            case 30:
            case 57:
            case 72:
            case 106:
            case 107:
                return typeof(BuffSelfDamage.Down);
            case 15:
            case 37:
            case 38:
            case 39:
            case 40:
            case 41:
            case 58:
                return typeof(BuffSelfDamage.Up);
            case 14:
                return typeof(Buff14);
            case 98:
            case 99:
            case 100:
            case 101:
                return typeof(BuffSelfDamageFromClan.Down);
            case 102:
            case 103:
            case 104:
            case 105:
                return typeof(BuffSelfDamageFromClan.Up);
            case 108:
                return typeof(BuffDamageReflect.SkillReflect);
            case 109:
                return typeof(BuffDamageReflect.NormalReflect);
            case 85:
                return typeof(BuffPositive.Vampire);
            case 111:
                return typeof(BuffNegative.Penalty);
            case 112:
                return typeof(Buff66);
            case 113:
                return typeof(BuffDamageReflect.RuneReflect);
            case 122:
                return typeof(BuffStealth);
            case 123:
                return typeof(Buff67);
            case 128:
                return typeof(Buff140);
            case 139:
                return typeof(Buff434);
        }

        // This default is a base type, so a caller cannot tell an unknown ID from one mapped to
        // the base class.
        return typeof(StatusLimit);
    }
}
