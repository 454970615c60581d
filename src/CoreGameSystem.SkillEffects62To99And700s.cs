/*
 * Turns one skill's effect data (an EffectProperty_v2 holding lists of values, units, runes,
 * factions, characteristics, properties, clans, abilities and buff ids) into concrete battle
 * effects. Many effect codes come as two methods with the same name: one picks the affected pets,
 * usually through SC_FindTargets, and one builds the buff for a single target. Most buffs are
 * filled from the data by the PP_Where helpers, which take an entry index and a fallback. They are
 * then given a duration through SetTiming(count, unit), where the unit is a SkillConditionUnit or
 * a unit id from the data. A few methods act at once instead, removing buffs, shifting their
 * remaining time or returning a heal amount, and some read shared match state such as
 * Mode.roundTotal, Mode.moveTotal and currentMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using GameEngine_Pet;
using GameEngine_Pet.Skill;
using static KizunaAffect;

public partial class CoreGameSystem : MonoBehaviour
{
    /// <summary>
    /// Target overload of case 89. It first checks whether any pet on the team matches both the
    /// property and the clan entry. Only then does it return the pets chosen by faction 1 and the
    /// characteristic entry (fallback 2), so with no match the list comes back empty.
    /// </summary>
    public System.Collections.Generic.List<Pet> SAC89(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int type = PP_WhereP(pp, 0, 0);
        int clan = PP_WhereC(pp, 0, 0);
        // Copies the team into a new list, so the loop reads a list of its own rather than the one
        // GetTeam returns.
        var team = new System.Collections.Generic.List<Pet>(GetTeam(pet.IsEnemy, pet.IsPlayer, true));
        int matchCount = 0;
        foreach (Pet current in team)
        {
            if (SC_FindTypePet(current, type) && SC_FindClanPet(current, clan))
            {
                matchCount++;
            }
        }
        var targets = new System.Collections.Generic.List<Pet>();
        // Only whether any pet matched matters; the count itself is used for nothing else.
        if (matchCount > 0)
        {
            targets.AddRange(SC_FindTargets(pet, 1, PP_WhereM(pp, 0, 2), 0, 0, true, false, false, false, null));
        }
        return targets;
    }
    /// <summary>
    /// Buff overload of case 89: an ability change of the value entry (fallback 10) in the unit
    /// entry, limited to the clan entry's pets. It lasts one round.
    /// </summary>
    public GameEngine_Pet.Skill.Status_Buff SAC89(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target)
    {
        var buff = new GameEngine_Pet.Skill.Buff89
        {
            whichAbility = (GameEngine_Pet.Skill.BuffAbility.Which)PP_WhereB(pp, 0, 1),
            v = PP_WhereV(pp, 0, 10f),
            u = PP_WhereU(pp, 0, 1),
            targetClan = PetClan.Get(PP_WhereC(pp, 0, 0))
        };
        buff.SetTiming(1, SkillConditionUnit.Round);
        return buff;
    }
    /// <summary>
    /// Buff91 blocks pets of the property and clan entries. Its value falls back to 100 in unit 1,
    /// and it lasts one round.
    /// </summary>
    public GameEngine_Pet.Skill.Status_Buff SAC91(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        var buff = new GameEngine_Pet.Skill.Buff91
        {
            v = PP_WhereV(pp, 0, 100f),
            u = PP_WhereU(pp, 0, 1),
            blockPetType = PP_WhereP(pp, 0, 0),
            blockPetClan = PP_WhereC(pp, 0, 0)
        };
        buff.SetTiming(1, SkillConditionUnit.Round);
        return buff;
    }
    /// <summary>
    /// Buff94 always starts with a percent of 0. Only its duration comes from the data: the first
    /// value in rounds, 1 when absent, truncated to an int.
    /// </summary>
    public GameEngine_Pet.Skill.Status_Buff SAC94(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        var buff = new GameEngine_Pet.Skill.Buff94
        {
            percent = 0f
        };
        buff.SetTiming((int)PP_WhereV(pp, 0, 1f), SkillConditionUnit.Round);
        return buff;
    }

    /// <summary>
    /// A buff the skill data names, laid out as SAC10 reads it: buff slot s, value vi in unit ui,
    /// lasting value ti in unit tui (1 round when absent). Null when BuffFromID makes none.
    /// </summary>
    private StatusLimit SAC_DataBuff(Pet pet, Pet target, EffectProperty_v2 pp, int s, int vi, int ui, int ti, int tui)
    {
        // The buff slot names the buff id, which is kept in affectId so the built buff can be
        // traced back to that id.
        int id = PP_WhereS(pp, s, 0);
        var buff = BuffFromID(pet, target, id, PP_WhereV(pp, vi, 0f), PP_WhereU(pp, ui, 1));
        // BuffFromID may return null for an id it does not know, so timing and flags are only set
        // on a real buff. The caller gets the null back unchanged.
        if (buff != null)
        {
            // The duration unit falls back to 4, the same unit most other methods here use as
            // their fallback duration unit.
            buff.SetTiming((int)PP_WhereV(pp, ti, 1f), PP_WhereU(pp, tui, 4));
            buff.affectId = id;
            buff.isEffect = true;
        }
        return buff;
    }

    /// <summary>
    /// Case 62 with the common layout: buff slot 0, value and unit entry 1, duration value and unit
    /// entry 2. Value entry 0 is not read by this layout.
    /// </summary>
    protected StatusLimit SAC62(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        return SAC_DataBuff(pet, target, pp, 0, 1, 1, 2, 2);
    }

    /// <summary>
    /// Removes up to the first value (at least one) of the target's removable positive buffs, as
    /// SAC51 does with negative ones.
    /// </summary>
    protected int SAC63(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        // A value of 0 or less still removes one buff. The counter reaches 1 on the first match,
        // which already meets the limit. With a value of 3 and five removable positive buffs, only
        // the first three found are marked.
        int removeCount = (int)PP_WhereV(pp, 0, 1f);
        int removed = 0;
        foreach (Status_Buff buff in target.GetAllBuffs<Status_Buff>(false, true, false))
        {
            if (buff.isPositive && !buff.couldNotRemoveBySkill)
            {
                // Buffs are only flagged here and dropped by RemoveEndedBuffs after the loop, so
                // the list being walked is not changed while it is walked.
                buff.isEnd = true;
                if (++removed >= removeCount)
                {
                    break;
                }
            }
        }
        // RemoveEndedBuffs is only called when something was marked, and the return value tells
        // the caller how many buffs went.
        if (removed > 0)
        {
            target.RemoveEndedBuffs();
        }
        return removed;
    }

    // The first value is the HP threshold checked by case 64; A is the buff when it passes, B when
    // it does not, split as in SAC162.
    protected StatusLimit SAC64A(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        // Layout of the passing branch: buff slot 0, value entry 1 in unit 0, duration value 2 in
        // unit 1. Value entry 0 stays free for the threshold.
        return SAC_DataBuff(pet, target, pp, 0, 1, 0, 2, 1);
    }

    protected StatusLimit SAC64B(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        // Layout of the failing branch, shifted past the passing one: buff slot 1, value entry 3
        // in unit 2, duration value 4 in unit 3.
        return SAC_DataBuff(pet, target, pp, 1, 3, 2, 4, 3);
    }

    /// <summary>
    /// Self damage of the first value percent of the pool of the second faction entry (Buff66
    /// codes), every second value rounds, for the third value in the first unit.
    /// </summary>
    protected Buff66 SAC66(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        // Percent is kept as the raw number, so 10 means ten percent. SAC73 and SAC74, by
        // contrast, divide by 100 before storing.
        var buff = new Buff66
        {
            f = PP_WhereF(pp, 1, 4),
            percent = PP_WhereV(pp, 0, 10f),
            everyV = (int)PP_WhereV(pp, 1, 1f)
        };
        // The duration is value entry 2, and its unit is unit entry 0, the same unit that
        // qualifies the percent.
        buff.SetTiming((int)PP_WhereV(pp, 2, 1f), PP_WhereU(pp, 0, 4));
        return buff;
    }

    /// <summary>
    /// Absorb v1/u1 of each hit (at most limit), heal v2/u2 of it, for times attackers; limit and
    /// times default to those of buff 123 in BuffFromID.
    /// </summary>
    protected Buff67 SAC67(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        // The unit entries line up with the first two values. Unit entry 2 is left for the
        // duration, which is value entry 4.
        var buff = new Buff67
        {
            v1 = (int)PP_WhereV(pp, 0, 50f),
            u1 = PP_WhereU(pp, 0, 1),
            v2 = (int)PP_WhereV(pp, 1, 100f),
            u2 = PP_WhereU(pp, 1, 1),
            limit = (int)PP_WhereV(pp, 2, 5000f),
            times = (int)PP_WhereV(pp, 3, 2f)
        };
        buff.SetTiming((int)PP_WhereV(pp, 4, 1f), PP_WhereU(pp, 2, 4));
        return buff;
    }

    /// <summary>
    /// Case 68 uses the common layout of SAC62: slot 0, value and unit 1, duration value and unit
    /// 2.
    /// </summary>
    protected StatusLimit SAC68(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        return SAC_DataBuff(pet, target, pp, 0, 1, 1, 2, 2);
    }

    /// <summary>
    /// Case 69 uses the common layout of SAC62: slot 0, value and unit 1, duration value and unit
    /// 2.
    /// </summary>
    protected StatusLimit SAC69(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        return SAC_DataBuff(pet, target, pp, 0, 1, 1, 2, 2);
    }

    /// <summary>
    /// Case 70 uses the common layout of SAC62: slot 0, value and unit 1, duration value and unit
    /// 2.
    /// </summary>
    protected StatusLimit SAC70(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        return SAC_DataBuff(pet, target, pp, 0, 1, 1, 2, 2);
    }

    /// <summary>
    /// Attack rising by the second value each unit of the first entry, up to the third value.
    /// </summary>
    protected Buff72 SAC72(Pet pet, EffectProperty_v2 pp)
    {
        // SetTiming is not called here, so Buff72 keeps whatever duration the type starts with.
        // The three values are truncated to int, so 2.9 becomes 2.
        return new Buff72
        {
            v1 = (int)PP_WhereV(pp, 0, 1f),
            u1 = PP_WhereU(pp, 0, 4),
            v2 = (int)PP_WhereV(pp, 1, 10f),
            v3 = (int)PP_WhereV(pp, 2, 100f)
        };
    }

    /// <summary>
    /// Lifesteal of the first value percent, healing at most the second value between resets.
    /// </summary>
    protected Buff73 SAC73(Pet pet, EffectProperty_v2 pp)
    {
        // The percent becomes a fraction: a value of 15 is stored as 0.15. The limit falls back to
        // 0 when the second value is absent.
        var buff = new Buff73
        {
            percent = PP_WhereV(pp, 0, 10f) / 100f,
            limit = (int)PP_WhereV(pp, 1, 0f)
        };
        // Both the duration (value entry 2) and its unit (unit entry 0) come from the data. SAC74
        // differs only in that it always lasts the whole battle.
        buff.SetTiming((int)PP_WhereV(pp, 2, 1f), PP_WhereU(pp, 0, 4));
        return buff;
    }

    /// <summary>
    /// Same reading as SAC73: the first value divided by 100 and the second value as the limit.
    /// This buff always lasts the battle rather than a duration from the data.
    /// </summary>
    protected Buff74 SAC74(Pet pet, EffectProperty_v2 pp)
    {
        var buff = new Buff74
        {
            percent = PP_WhereV(pp, 0, 10f) / 100f,
            limit = (int)PP_WhereV(pp, 1, 0f)
        };
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }

    /// <summary>
    /// One side of the pair of case 75: pet is restricted together with target.
    /// </summary>
    protected BuffNegative.Restrict SAC75(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        // A is the caster and B the target, and both are kept on one buff. The duration is the
        // first value in the first unit, fallback 1 in unit 4.
        var buff = new BuffNegative.Restrict { A = pet, B = target };
        buff.SetTiming((int)PP_WhereV(pp, 0, 1f), PP_WhereU(pp, 0, 4));
        return buff;
    }

    /// <summary>
    /// Case 76 uses the common layout of SAC62: slot 0, value and unit 1, duration value and unit
    /// 2.
    /// </summary>
    protected StatusLimit SAC76(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        return SAC_DataBuff(pet, target, pp, 0, 1, 1, 2, 2);
    }

    /// <summary>
    /// One revive healing the first value percent; on it the pets of the faction, characteristic,
    /// property and clan entries get attack +second value for the battle.
    /// </summary>
    protected Buff77 SAC77(Pet pet, EffectProperty_v2 pp)
    {
        // The heal is a fraction (100 gives 1.0, a full heal), while atk is the raw second value.
        // The faction falls back to 1 and the characteristic to 2.
        var buff = new Buff77
        {
            heal = PP_WhereV(pp, 0, 100f) / 100f,
            atk = PP_WhereV(pp, 1, 0f),
            f = PP_WhereF(pp, 0, 1),
            m = PP_WhereM(pp, 0, 2),
            p = PP_WhereP(pp, 0, 0),
            c = PP_WhereC(pp, 0, 0)
        };
        // times is set to 1 so the revive can fire only once. The buff itself stays for the whole
        // battle.
        buff.times = 1;
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }

    /// <summary>
    /// Shield storing the first value percent of the target's HP.
    /// </summary>
    protected Buff78 SAC78(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        // percent and v both read value entry 0, so the same number sits in two fields. For
        // example, a value of 30 sets both to 30, with u from unit entry 0.
        var buff = new Buff78
        {
            percent = PP_WhereV(pp, 0, 50f),
            v = PP_WhereV(pp, 0, 50f),
            u = PP_WhereU(pp, 0, 1)
        };
        // The duration comes from value and unit entry 1, so the shield's value and its duration
        // use separate entries.
        buff.SetTiming((int)PP_WhereV(pp, 1, 1f), PP_WhereU(pp, 1, 4));
        return buff;
    }

    /// <summary>
    /// Buff79 is filtered by the property and clan entries, with a value in a unit. No SetTiming
    /// call is made, so its duration is the type's own.
    /// </summary>
    protected Buff79 SAC79(Pet pet, EffectProperty_v2 pp)
    {
        var buff = new Buff79
        {
            p = PP_WhereP(pp, 0, 0),
            c = PP_WhereC(pp, 0, 0),
            v = PP_WhereV(pp, 0, 10f),
            u = PP_WhereU(pp, 0, 1)
        };
        return buff;
    }

    protected Buff80 SAC80(Pet pet, EffectProperty_v2 pp)
    {
        // The ability to change is the ability entry cast to BuffAbility.Which, with fallback 1.
        // The change is the first value (fallback 10) in the first unit (fallback 1).
        var buff = new Buff80
        {
            whichAbility = (BuffAbility.Which)PP_WhereB(pp, 0, 1),
            v = PP_WhereV(pp, 0, 10f),
            u = PP_WhereU(pp, 0, 1)
        };
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }

    /// <summary>
    /// HP threshold v1/u1; buff s2 of v2/u2 for v3 in unit u3 (the field numbers are the value
    /// and unit entries plus one).
    /// </summary>
    protected Buff81 SAC81(Pet pet, EffectProperty_v2 pp)
    {
        var buff = new Buff81
        {
            v1 = (int)PP_WhereV(pp, 0, 50f),
            u1 = PP_WhereU(pp, 0, 1),
            s2 = PP_WhereS(pp, 0, 0),
            v2 = (int)PP_WhereV(pp, 1, 1f),
            u2 = PP_WhereU(pp, 1, 1),
            v3 = (int)PP_WhereV(pp, 2, 1f),
            u3 = PP_WhereU(pp, 2, 4)
        };
        // The buff itself lasts the whole battle; v3 in u3 is only stored for the buff it grants,
        // not used as this buff's duration.
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }

    protected Buff82 SAC82(Pet pet, EffectProperty_v2 pp)
    {
        // A count and a rune id, fallback 1 each, stored for the whole battle.
        var buff = new Buff82
        {
            v1 = (int)PP_WhereV(pp, 0, 1f),
            r1 = PP_WhereR(pp, 0, 1)
        };
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }

    protected Buff83 SAC83(Pet pet, EffectProperty_v2 pp)
    {
        // The rune changes from rune entry 0 to rune entry 1, both falling back to 0. The number
        // changed is the first value. when is set to Battle in place of a SetTiming call.
        return new Buff83
        {
            when = SkillConditionUnit.Battle,
            howMany = (int)PP_WhereV(pp, 0, 1f),
            blockFrom = PP_WhereR(pp, 0, 0),
            blockTo = PP_WhereR(pp, 1, 0)
        };
    }

    /// <summary>
    /// Every first value rounds, a shield of the third value attacks lasting the second value
    /// rounds (the order of the description).
    /// </summary>
    protected Buff84 SAC84(Pet pet, EffectProperty_v2 pp)
    {
        // Three counts read in the data's order: every from value 0, round from value 1 and times
        // from value 2, each falling back to 1.
        var buff = new Buff84
        {
            every = (int)PP_WhereV(pp, 0, 1f),
            round = (int)PP_WhereV(pp, 1, 1f),
            times = (int)PP_WhereV(pp, 2, 1f)
        };
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }

    protected Buff85 SAC85(Pet pet, EffectProperty_v2 pp)
    {
        // Two pairs of count and rune: value and rune entry 0, then value and rune entry 1.
        var buff = new Buff85
        {
            v1 = (int)PP_WhereV(pp, 0, 1f),
            r1 = PP_WhereR(pp, 0, 1),
            v2 = (int)PP_WhereV(pp, 1, 1f),
            r2 = PP_WhereR(pp, 1, 1)
        };
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }

    protected Buff86 SAC86(Pet pet, EffectProperty_v2 pp)
    {
        // Every first value rounds the buff applies the second value in the second unit. The
        // period's unit is fixed to Round, while the buff itself lasts the battle.
        var buff = new Buff86
        {
            every = (int)PP_WhereV(pp, 0, 1f),
            v = PP_WhereV(pp, 1, 10f),
            u = PP_WhereU(pp, 1, 1)
        };
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }

    /// <summary>
    /// As SAC706: the first value in rounds, or the whole battle without values.
    /// </summary>
    protected Buff87 SAC87(Pet pet, EffectProperty_v2 pp)
    {
        var buff = new Buff87();
        // With values present, the first value is floored, so 2.7 gives 2 rounds. With none at
        // all, the buff lasts the whole battle.
        if (pp.AffectValues.Count > 0)
        {
            buff.SetTiming(Mathf.FloorToInt(pp.AffectValues[0].Value), SkillConditionUnit.Round);
        }
        else
        {
            buff.SetTiming(1, SkillConditionUnit.Battle);
        }
        return buff;
    }

    protected Buff88 SAC88(Pet pet, EffectProperty_v2 pp)
    {
        // Unlike the other count-and-rune buffs, v2 keeps its fraction because it is not cast to
        // int, and u2 gives its unit.
        var buff = new Buff88
        {
            v1 = (int)PP_WhereV(pp, 0, 1f),
            r1 = PP_WhereR(pp, 0, 1),
            v2 = PP_WhereV(pp, 1, 1f),
            u2 = PP_WhereU(pp, 1, 1)
        };
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }

    /// <summary>
    /// As SAC705: the first value in rounds, or the whole battle without values.
    /// </summary>
    protected Buff92 SAC92(Pet pet, EffectProperty_v2 pp)
    {
        var buff = new Buff92();
        // Same choice as SAC87: the floored first value in rounds when any value exists, otherwise
        // the whole battle.
        if (pp.AffectValues.Count > 0)
        {
            buff.SetTiming(Mathf.FloorToInt(pp.AffectValues[0].Value), SkillConditionUnit.Round);
        }
        else
        {
            buff.SetTiming(1, SkillConditionUnit.Battle);
        }
        return buff;
    }

    protected Buff93 SAC93(Pet pet, EffectProperty_v2 pp)
    {
        // Same reading as SAC88, except that the second value falls back to 10.
        var buff = new Buff93
        {
            v1 = (int)PP_WhereV(pp, 0, 1f),
            r1 = PP_WhereR(pp, 0, 1),
            v2 = PP_WhereV(pp, 1, 10f),
            u2 = PP_WhereU(pp, 1, 1)
        };
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }

    /// <summary>
    /// Each round the first value blocks become bombs that go off after the second value moves
    /// for the third value in the first unit.
    /// </summary>
    protected Buff95 SAC95(Pet pet, EffectProperty_v2 pp)
    {
        // isSpecial and addBomb are always set, so the changed blocks always become bombs. The
        // count, the bomb time and the value come from the first three values.
        return new Buff95
        {
            when = SkillConditionUnit.Battle,
            howMany = (int)PP_WhereV(pp, 0, 1f),
            isSpecial = true,
            addBomb = true,
            bombTime = (int)PP_WhereV(pp, 1, 1f),
            v = PP_WhereV(pp, 2, 1f),
            u = PP_WhereU(pp, 0, 1)
        };
    }

    protected Buff96 SAC96(Pet pet, EffectProperty_v2 pp)
    {
        // The value and its unit come from entry 0 and the period from value entry 1. unit fixes
        // that period to rounds.
        var buff = new Buff96
        {
            v = PP_WhereV(pp, 0, 10f),
            u = PP_WhereU(pp, 0, 1),
            every = (int)PP_WhereV(pp, 1, 1f),
            unit = SkillConditionUnit.Round
        };
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }

    /// <summary>
    /// Links target to the caster: the buff ends when the caster dies.
    /// </summary>
    protected Buff97 SAC97(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        // who keeps the caster on the buff, which lasts the battle unless it ends sooner.
        var buff = new Buff97 { who = pet };
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }

    /// <summary>
    /// Reflects the first value in the first unit of damage from the rune of the second property
    /// entry (the first one filters the targets).
    /// </summary>
    protected Buff98 SAC98(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        // Only property entry 1 is read here, as the rune. The duration comes from value and unit
        // entry 1.
        var buff = new Buff98
        {
            rune = PP_WhereP(pp, 1, 0),
            v = PP_WhereV(pp, 0, 10f),
            u = PP_WhereU(pp, 0, 1)
        };
        buff.SetTiming((int)PP_WhereV(pp, 1, 1f), PP_WhereU(pp, 1, 4));
        return buff;
    }

    protected Buff99 SAC99(Pet pet, EffectProperty_v2 pp)
    {
        // Buff99 takes nothing from the data; it only gets a whole-battle duration.
        var buff = new Buff99();
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }
    public GameEngine_Pet.Skill.Status_Buff SAC700(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        // A pet that already has a Buff700 gets null, so this buff never stacks on one pet.
        if (pet.AnyBuff<Buff700>(true, true, false, null))
        {
            return null;
        }
        // Both values are indexed directly, so the data must hold at least two.
        int everyValue = Mathf.FloorToInt(pp.AffectValues[0].Value);
        // The value is floored and then stored as float, so 12.9 is stored as 12.
        int value = Mathf.FloorToInt(pp.AffectValues[1].Value);
        var buff = new GameEngine_Pet.Skill.Buff700
        {
            everyV = everyValue,
            v = (float)value
        };
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }
    public GameEngine_Pet.Skill.Status_Buff SAC701(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int value = Mathf.FloorToInt(pp.AffectValues[0].Value);
        int rounds = Mathf.FloorToInt(pp.AffectValues[1].Value);
        // The buff is only made while the match's round count has not passed the rounds value.
        // With rounds 3, round 2 gives a 3-round buff and round 4 gives null.
        if ((int)Mode.roundTotal <= rounds)
        {
            var buff = new GameEngine_Pet.Skill.Buff701
            {
                v = (float)value
            };
            buff.SetTiming(rounds, SkillConditionUnit.Round);
            return buff;
        }
        return null;
    }
    public GameEngine_Pet.Skill.Buff702 SAC702(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        // a is the first value as int, b the rune entry with fallback 5, and c the second value as
        // float. The duration is the third value in rounds.
        var buff = new GameEngine_Pet.Skill.Buff702
        {
            a = (int)PP_WhereV(pp, 0, 1f),
            b = PP_WhereR(pp, 0, 5),
            c = PP_WhereV(pp, 1, 1f)
        };
        buff.SetTiming((int)PP_WhereV(pp, 2, 1f), SkillConditionUnit.Round);
        return buff;
    }
    public System.Collections.Generic.List<Pet> SAC703(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        // Both overloads of case 703 index the values directly: entry 0 here as the cap, entry 1
        // in the buff overload as the rounds.
        int maxTargets = Mathf.FloorToInt(pp.AffectValues[0].Value);
        var targets = new System.Collections.Generic.List<Pet>();
        foreach (Pet current in GetTeam(pet.IsEnemy, pet.IsPlayer, true))
        {
            // Pets already paralysed are skipped, so only pets that can still be paralysed are
            // counted toward the cap.
            if (!current.negative.Paralysis)
            {
                targets.Add(current);
            }
        }
        // Only when more pets qualify than the cap allows is the list shuffled and cut. For
        // example, a cap of 2 with four eligible pets keeps 2 chosen by ShuffleList.
        if (targets.Count > maxTargets)
        {
            // ShuffleList is passed the affect key of RandomTable and the match's move count.
            ShuffleList(targets, RandomTable.RT_KEY_AFFECT, (int)Mode.moveTotal);
            targets.RemoveExcess(maxTargets);
        }
        return targets;
    }
    public GameEngine_Pet.Skill.Status_Buff SAC703(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target)
    {
        // An immune target gets null, so the caller receives no paralysis for it.
        if (target.negativeImmune.Paralysis)
        {
            return null;
        }
        int rounds = Mathf.FloorToInt(pp.AffectValues[1].Value);
        var paralysis = new GameEngine_Pet.Skill.BuffNegative.Paralysis();
        paralysis.SetTiming(rounds, SkillConditionUnit.Round);
        return paralysis;
    }
    public GameEngine_Pet.Skill.Status_Buff SAC704(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        // Both counts are floored from the first two values, which must exist because they are
        // indexed directly.
        var buff = new GameEngine_Pet.Skill.Buff704
        {
            each = Mathf.FloorToInt(pp.AffectValues[0].Value),
            howMany = Mathf.FloorToInt(pp.AffectValues[1].Value)
        };
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }
    public GameEngine_Pet.Skill.Status_Buff SAC705(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        // NoDamage.Both: the floored first value in rounds, or the whole battle when no values are
        // given.
        var result = new GameEngine_Pet.Skill.BuffPositive.NoDamage.Both();
        if (pp.AffectValues.Count > 0)
        {
            result.SetTiming(Mathf.FloorToInt(pp.AffectValues[0].Value), SkillConditionUnit.Round);
        }
        else
        {
            result.SetTiming(1, SkillConditionUnit.Battle);
        }
        return result;
    }
    public GameEngine_Pet.Skill.Status_Buff SAC706(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        // NoDamage.NormalOnly, with the same timing choice as SAC705.
        var result = new GameEngine_Pet.Skill.BuffPositive.NoDamage.NormalOnly();
        if (pp.AffectValues.Count > 0)
        {
            result.SetTiming(Mathf.FloorToInt(pp.AffectValues[0].Value), SkillConditionUnit.Round);
        }
        else
        {
            result.SetTiming(1, SkillConditionUnit.Battle);
        }
        return result;
    }
    public GameEngine_Pet.Skill.Status_Buff SAC707(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        // NoDamage.SkillOnly, with the same timing choice as SAC705.
        var result = new GameEngine_Pet.Skill.BuffPositive.NoDamage.SkillOnly();
        if (pp.AffectValues.Count > 0)
        {
            result.SetTiming(Mathf.FloorToInt(pp.AffectValues[0].Value), SkillConditionUnit.Round);
        }
        else
        {
            result.SetTiming(1, SkillConditionUnit.Battle);
        }
        return result;
    }
    public GameEngine_Pet.Skill.BuffPositive.PoisonReduce SAC708(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        // The fallback 0.1 is already a fraction, unlike the percent fallbacks elsewhere in this
        // class. The buff lasts one round.
        var buff = new GameEngine_Pet.Skill.BuffPositive.PoisonReduce
        {
            percent = PP_WhereV(pp, 0, 0.1f)
        };
        buff.SetTiming(1, SkillConditionUnit.Round);
        return buff;
    }
    public GameEngine_Pet.Skill.BuffPositive.BurnReduce SAC709(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        // Same as SAC708 for burn: the fraction falls back to 0.1, and the buff lasts one round.
        var buff = new GameEngine_Pet.Skill.BuffPositive.BurnReduce
        {
            percent = PP_WhereV(pp, 0, 0.1f)
        };
        buff.SetTiming(1, SkillConditionUnit.Round);
        return buff;
    }
    /// <summary>
    /// Follows the poison (708) and burn (709) reductions: cures the burn and poison of the
    /// caster's team at once. Returns how many were removed.
    /// </summary>
    public int SAC710(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int removed = 0;
        foreach (Pet member in GetTeam(pet.IsPlayer, pet.IsEnemy, true))
        {
            // Only Burn and Poison DOTs that skills may remove are marked; other DOT kinds stay.
            foreach (DOT dot in member.GetAllBuffs<DOT>(false, true, false))
            {
                if ((dot is DOT.Burn || dot is DOT.Poison) && !dot.couldNotRemoveBySkill)
                {
                    dot.isEnd = true;
                    removed++;
                }
            }
            // RemoveEndedBuffs runs for every member, even one with nothing marked, so each
            // member's marked DOTs are gone before the next member is handled.
            member.RemoveEndedBuffs();
        }
        return removed;
    }
    protected GameEngine_Pet.Skill.BuffExtraAccept SAC113(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target)
    {
        // The duration is value entry 0, counted in the unit entry's id rather than a fixed
        // SkillConditionUnit.
        int timer = Mathf.FloorToInt(pp.AffectValues[0].Value);
        int id = pp.AffectUnits[0].ID;
        int runeId = pp.AffectRunes[0].ID;
        string runeText = string.Empty;
        // SC_AcceptRunes returns the block types for the rune id and, through the out parameter,
        // the text shown in the buff's description.
        List<BlockType> blockTypes = SC_AcceptRunes(runeId, out runeText);
        var buff = new GameEngine_Pet.Skill.BuffExtraAccept();
        buff.SetTiming(timer, id);
        buff.SetAccept(blockTypes);
        // The rune text is put into the "rune_accept" localized string to form runeDesc.
        buff.runeDesc = Localization.Format("rune_accept", new object[]
        {
            runeText
        });
        return buff;
    }

    protected GameEngine_Pet.Skill.Status_Buff SAC114(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        // BuffComboKeep takes no data and lasts a single move.
        var buff = new GameEngine_Pet.Skill.BuffComboKeep();
        buff.SetTiming(1, SkillConditionUnit.Move);
        return buff;
    }

    protected System.Collections.Generic.List<Pet> SAC115(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        // Both overloads of this kind need one faction entry and one characteristic entry, because
        // the lists are indexed directly.
        int selfFaction = pp.AffectFactions[0].ID;
        int selfMovement = pp.AffectCharacteristics[0].ID;
        return SC_FindTargets(pet, selfFaction, selfMovement, 0, 0, true, false, false, false, null);
    }
    
    protected System.Collections.Generic.List<Pet> SAC118(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int selfFaction = pp.AffectFactions[0].ID;
        int selfMovement = pp.AffectCharacteristics[0].ID;
        // The count is made non-negative with Mathf.Abs; the targets are chosen only by faction
        // and characteristic.
        int count = Mathf.Abs(Mathf.FloorToInt(pp.AffectValues[0].Value));
        return SC_FindTargets(pet, selfFaction, selfMovement, 0, 0, true, false, false, false, null);
    }
    
    protected GameEngine_Pet.Skill.Status_Move SAC116(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        // Note the order: the duration is value entry 1, while value entry 0 is the extra moves.
        int timer = Mathf.FloorToInt(pp.AffectValues[1].Value);
        int id = pp.AffectUnits[0].ID;
        int extraMove = Mathf.FloorToInt(pp.AffectValues[0].Value);
        // With the pet's kizuna open, GetBoost's result for ExtraMove is truncated to int and
        // added to the base. A base of 1 and a boost of 1.6 gives 2.
        if (pet.kizunaOpen)
        {
            extraMove += (int)KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.ExtraMove>(pet, extraMove);
        }
        var status = new GameEngine_Pet.Skill.Status_Move
        {
            extra = extraMove
        };
        status.SetTiming(timer, id);
        return status;
    }
    
    protected GameEngine_Pet.Skill.BuffTargeting.SelectTargets SAC121(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int timer = Mathf.FloorToInt(pp.AffectValues[0].Value);
        int id = pp.AffectUnits[0].ID;
        GameEngine_Pet.Skill.BuffTargeting.SelectTargets selectTargets = new GameEngine_Pet.Skill.BuffTargeting.SelectTargets();
        selectTargets.SetTiming(timer, id);
        // p and c are only set when the data has those entries; otherwise SelectTargets keeps its
        // own defaults.
        if (pp.AffectPropertys.Count > 0)
        {
            selectTargets.p = pp.AffectPropertys[0].ID;
        }
        if (pp.AffectClans.Count > 0)
        {
            selectTargets.c = pp.AffectClans[0].ID;
        }
        return selectTargets;
    }
    
    protected System.Collections.Generic.List<Pet> SAC202(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        // The targets are faction 1 and characteristic 2 pets of the property entry.
        int affectPropertys = pp.AffectPropertys[0].ID;
        return SC_FindTargets(pet, 1, 2, affectPropertys, 0, true, false, false, false, null);
    }
    
    protected GameEngine_Pet.Skill.Buff202 SAC202(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target)
    {
        // This overload needs five values and four units. The duration is value 4 in unit 3, and
        // the boost is value 2 (floored) in unit 1, per value 1 combos, capped by value 3.
        int timer = Mathf.FloorToInt(pp.AffectValues[4].Value);
        int id = pp.AffectUnits[3].ID;
        GameEngine_Pet.Skill.Buff202 buff = new GameEngine_Pet.Skill.Buff202();
        buff.SetTiming(timer, id);
        buff.eachCombo = Mathf.FloorToInt(pp.AffectValues[1].Value);
        buff.v = (float)Mathf.FloorToInt(pp.AffectValues[2].Value);
        buff.u = pp.AffectUnits[1].ID;
        buff.upper = Mathf.FloorToInt(pp.AffectValues[3].Value);
        buff.isEffect = true;
        return buff;
    }
    
    protected System.Collections.Generic.List<Pet> SAC205(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int selfFaction = pp.AffectFactions[0].ID;
        int selfMovement = pp.AffectCharacteristics[0].ID;
        return SC_FindTargets(pet, selfFaction, selfMovement, 0, 0, true, false, false, false, null);
    }
    
    protected GameEngine_Pet.Skill.Buff205 SAC205(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target)
    {
        // The duration is value 2 in unit 2. The buff adds value 1 in unit 1 for each value 0 of
        // the base ability given by the ability entry.
        int timer = Mathf.FloorToInt(pp.AffectValues[2].Value);
        int id = pp.AffectUnits[2].ID;
        GameEngine_Pet.Skill.Buff205 buff = new GameEngine_Pet.Skill.Buff205();
        buff.SetTiming(timer, id);
        buff.baseAbility = (GameEngine_Pet.Skill.BuffAbility.Which)pp.AffectAbilityValues[0].ID;
        buff.each = Mathf.FloorToInt(pp.AffectValues[0].Value);
        buff.v = pp.AffectValues[1].Value;
        buff.u = pp.AffectUnits[1].ID;
        buff.isEffect = true;
        return buff;
    }
    
    protected float SAC206(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int affectFactions = pp.AffectFactions[0].ID;
        int affectPropertys = pp.AffectPropertys[0].ID;
        int affectClans = pp.AffectClans[0].ID;
        float factor = pp.AffectValues[0].Value;
        int factorUnit = pp.AffectUnits[0].ID;
        float max = pp.AffectValues[1].Value;
        int maxUnit = pp.AffectUnits[1].ID;
        // The share is the number of matching pets times the factor, clamped to 0..max and read as
        // a percent of the player's max HP. With 3 pets, factor 10 and max 25, the product 30 is
        // clamped to 25, and 2000 max HP gives 500.
        return currentMode.GetPlayerHPMax(true) * (Mathf.Clamp((float)SC_FindTargets(pet, affectFactions, 2, affectPropertys, affectClans, true, false, false, false, null).Count * factor, 0f, max) / 100f);
    }
    
    protected System.Collections.Generic.List<Pet> SAC207(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        // affectFactions here holds the characteristic entry and is passed in the characteristic
        // position; the faction is fixed to 1.
        int affectFactions = pp.AffectCharacteristics[0].ID;
        int affectPropertys = pp.AffectPropertys[0].ID;
        int affectClans = pp.AffectClans[0].ID;
        return SC_FindTargets(pet, 1, affectFactions, affectPropertys, affectClans, true, false, false, false, null);
    }
    
    protected GameEngine_Pet.Skill.Buff207 SAC207(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target)
    {
        // No SetTiming call: the ability change keeps Buff207's own duration and is flagged
        // positive and an effect.
        return new GameEngine_Pet.Skill.Buff207
        {
            whichAbility = (GameEngine_Pet.Skill.BuffAbility.Which)pp.AffectAbilityValues[0].ID,
            v = pp.AffectValues[0].Value,
            u = pp.AffectUnits[0].ID,
            isPositive = true,
            isEffect = true
        };
    }
    
    protected System.Collections.Generic.List<Pet> SAC208(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        // The targets are faction 1 and characteristic 2 pets of the property and clan entries.
        int affectPropertys = pp.AffectPropertys[0].ID;
        int affectClans = pp.AffectClans[0].ID;
        int reduce = Mathf.FloorToInt(pp.AffectValues[0].Value);
        return SC_FindTargets(pet, 1, 2, affectPropertys, affectClans, true, false, false, false, null);
    }
    
    protected GameEngine_Pet.Skill.Buff208 SAC208(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target)
    {
        int reduce = Mathf.FloorToInt(pp.AffectValues[0].Value);
        // The reduction is stored negated, so a value of 2 gives incCD -2.
        return new GameEngine_Pet.Skill.Buff208
        {
            incCD = -reduce,
            isEffect = true
        };
    }
    
    protected GameEngine_Pet.Skill.Buff209 SAC209(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target)
    {
        int v = Mathf.FloorToInt(pp.AffectValues[0].Value);
        int id = pp.AffectUnits[0].ID;
        var buff = new GameEngine_Pet.Skill.Buff209
        {
            v = (float)Mathf.FloorToInt(pp.AffectValues[0].Value),
            u = pp.AffectUnits[0].ID
        };
        // Clan and property filters are only set when those entries exist, so either may stay at
        // Buff209's default.
        if (pp.AffectClans.Count > 0)
        {
            buff.c = pp.AffectClans[0].ID;
        }
        if (pp.AffectPropertys.Count > 0)
        {
            buff.p = pp.AffectPropertys[0].ID;
        }
        buff.isEffect = true;
        buff.isPositive = true;
        buff.isPassive = true;
        return buff;
    }

    protected BlockComboMultiple SAC210(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int affectValues = Mathf.FloorToInt(pp.AffectValues[0].Value);
        int affectUnits = pp.AffectUnits[0].ID;
        // core is this system cast with as, which is null when this instance is not a
        // GameSystem_LinkMatch. once is false, so the combo multiplier can trigger repeatedly.
        var result = new BlockComboMultiple
        {
            core = this as GameSystem_LinkMatch,
            once = false,
            v = affectValues,
            u = affectUnits,
            isEffect = true
        };
        return result;
    }
    
    protected GameEngine_Pet.Skill.BuffBlockExchange.Attack SAC211(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        // The duration is value 2 in unit 0. The buff changes value 1 blocks from rune 0 to rune 1
        // on each value 0 attacks.
        int timer = Mathf.FloorToInt(pp.AffectValues[2].Value);
        int id = pp.AffectUnits[0].ID;
        GameEngine_Pet.Skill.BuffBlockExchange.Attack attack = new GameEngine_Pet.Skill.BuffBlockExchange.Attack();
        attack.SetTiming(timer, id);
        attack.eachAttack = Mathf.FloorToInt(pp.AffectValues[0].Value);
        attack.howMany = Mathf.FloorToInt(pp.AffectValues[1].Value);
        attack.blockFrom = pp.AffectRunes[0].ID;
        attack.blockTo = pp.AffectRunes[1].ID;
        attack.isEffect = true;
        return attack;
    }
    
    protected GameEngine_Pet.Skill.Buff212 SAC212(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int timer = Mathf.FloorToInt(pp.AffectValues[1].Value);
        int id = pp.AffectUnits[1].ID;
        int selfFaction = pp.AffectFactions[0].ID;
        int selfMovement = pp.AffectCharacteristics[0].ID;
        int ability = pp.AffectAbilityValues[0].ID;
        GameEngine_Pet.Skill.Buff212 buff = new GameEngine_Pet.Skill.Buff212();
        buff.SetTiming(timer, id);
        buff.v = pp.AffectValues[0].Value;
        buff.u = pp.AffectUnits[0].ID;
        // heal is summed here, once, from the chosen ability of every pet of the faction and
        // characteristic entries, and added to Buff212's starting heal.
        foreach (var member in SC_FindTargets(pet, selfFaction, selfMovement, 0, 0, true, false, false, false, null))
        {
            buff.heal += SC_PetAbility(member, ability, true);
        }
        return buff;
    }
    
    protected System.Collections.Generic.List<Pet> SAC213(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int affectFactions = pp.AffectFactions[0].ID;
        int affectMovement = pp.AffectCharacteristics[0].ID;
        int affectPropertys = pp.AffectPropertys[0].ID;
        return SC_FindTargets(pet, affectFactions, affectMovement, affectPropertys, 0, true, false, false, false, null);
    }
    
    protected bool SAC213(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target)
    {
        int extend = Mathf.FloorToInt(pp.AffectValues[0].Value);
        bool result = false;
        foreach (GameEngine_Pet.Skill.StatusLimit status in target.GetAllBuffs<GameEngine_Pet.Skill.StatusLimit>(false, true, false))
        {
            // Only positive limited statuses that were not just added are touched, so one added in
            // the same step keeps its full duration.
            if (status.isPositive && !status.JustAdd)
            {
                int remain = status.GetRemain();
                // The extension is simply added: a status with 2 left and a value of 1 ends up
                // with 3. The result is true if any status was changed.
                remain += extend;
                status.SetRemain(remain);
                result = true;
            }
        }
        return result;
    }
    
    protected System.Collections.Generic.List<Pet> SAC214(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int affectPropertys = pp.AffectPropertys[0].ID;
        return SC_FindTargets(pet, 1, 2, affectPropertys, 0, true, false, false, false, null);
    }
    
    protected GameEngine_Pet.Skill.Buff214 SAC214(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target)
    {
        int timer = Mathf.FloorToInt(pp.AffectValues[0].Value);
        int id = pp.AffectUnits[0].ID;
        var buff = new GameEngine_Pet.Skill.Buff214();
        buff.SetTiming(timer, id);
        buff.needTimes = Mathf.FloorToInt(pp.AffectValues[1].Value);
        buff.needCombo = Mathf.FloorToInt(pp.AffectValues[2].Value);
        buff.v = (float)Mathf.FloorToInt(pp.AffectValues[3].Value);
        buff.u = pp.AffectUnits[1].ID;
        return buff;
    }
    
    protected GameEngine_Pet.Skill.Buff215 SAC215(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target)
    {
        int timer = (int)PP_WhereV(pp, 3, 1f);
        int unit = PP_WhereU(pp, 2, 4);
        GameEngine_Pet.Skill.Buff215 buff = new GameEngine_Pet.Skill.Buff215
        {
            need = (int)PP_WhereV(pp, 0, 1f),
            r = PP_WhereR(pp, 0, 1),
            extra = (float)((int)PP_WhereV(pp, 1, 5f)),
            u = PP_WhereU(pp, 0, 1),
            extraLimit = (float)((int)PP_WhereV(pp, 2, 1f))
        };
        buff.SetTiming(timer, unit);
        return buff;
    }
    
    protected System.Collections.Generic.List<Pet> SAC216(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int affectFactions = pp.AffectFactions[0].ID;
        int affectMovement = pp.AffectCharacteristics[0].ID;
        int affectPropertys = pp.AffectPropertys[0].ID;
        return SC_FindTargets(pet, affectFactions, affectMovement, affectPropertys, 0, true, false, false, false, null);
    }
    
    protected bool SAC216(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target)
    {
        int reduce = Mathf.FloorToInt(pp.AffectValues[0].Value);
        bool result = false;
        foreach (GameEngine_Pet.Skill.StatusLimit status in target.GetAllBuffs<GameEngine_Pet.Skill.StatusLimit>(false, true, false))
        {
            // Glyph effects are also skipped here, unlike in SAC213. The reduction is subtracted
            // as is, so 3 left minus 2 gives 1.
            if (status.isPositive && !status.JustAdd && !status.isGlyphEffect)
            {
                int remain = status.GetRemain();
                remain -= reduce;
                status.SetRemain(remain);
                result = true;
            }
        }
        // The localized "buff_216_desc" text with the reduction is shown over the target only when
        // at least one status was shortened.
        if (result)
        {
            displayBuffText(Localization.Format("buff_216_desc", new object[]
            {
                reduce
            }), target, 0f);
        }
        return result;
    }
    
    #region sac437
    protected float SAC437Heal(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int ability = pp.AffectAbilityValues[0].ID;
        float value = pp.AffectValues[0].Value;
        int unit = pp.AffectUnits[0].ID;
        // Characteristic entry 1 is the one read, so the data needs two characteristic entries.
        // Allies are faction 1 pets of that characteristic.
        int selfMovement = pp.AffectCharacteristics[1].ID;
        float total = 0f;
        List<Pet> allies = SC_FindTargets(pet, 1, selfMovement, 0, 0, true, false, false, false, null);
        using (List<Pet>.Enumerator enumerator = allies.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Pet member = enumerator.Current;
                total += SC_PetAbility(member, ability, true);
            }
        }
        // Unit 1 is a percent of the summed ability: 400 in total at 20 gives 80. Unit 2
        // multiplies, giving 8000, and unit 3 returns the value alone. Any other unit gives 0.
        if (unit == 1)
        {
            return total * value / 100f;
        }
        if (unit == 2)
        {
            return total * value;
        }
        if (unit == 3)
        {
            return value;
        }
        return 0f;
    }
    protected StatusLimit SAC437Buff(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target)
    {
        // The buff's value is value 1 in unit 1, and its duration is value 2, truncated, in unit
        // 2. Value and unit 0 belong to SAC437Heal.
        float value = pp.AffectValues[1].Value;
        int id = pp.AffectUnits[2].ID;
        int buffId = pp.AffectBuffs[0].ID;
        int timer = (int)pp.AffectValues[2].Value;
        int valueUnit = pp.AffectUnits[1].ID;
        // As in SAC_DataBuff, a null from BuffFromID is returned without timing or flags.
        StatusLimit statusLimit = BuffFromID(pet, target, buffId, value, valueUnit);
        if (statusLimit != null)
        {
            statusLimit.SetTiming(timer, id);
            statusLimit.affectId = buffId;
            statusLimit.isEffect = true;
        }
        return statusLimit;
    }
    #endregion
    
    protected GameEngine_Pet.Skill.BuffTargeting SAC438(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int timer = Mathf.FloorToInt(pp.AffectValues[0].Value);
        int id = pp.AffectUnits[0].ID;
        GameEngine_Pet.Skill.BuffTargeting.NewTargetBuff newTargetBuff = new GameEngine_Pet.Skill.BuffTargeting.NewTargetBuff();
        // Two property entries are indexed directly, while faction and characteristic fall back to
        // 0 when their lists are empty.
        newTargetBuff.p1 = pp.AffectPropertys[0].ID;
        newTargetBuff.p2 = pp.AffectPropertys[1].ID;
        newTargetBuff.SetTiming(timer, id);
        newTargetBuff.f = ((pp.AffectFactions.Count <= 0) ? 0 : pp.AffectFactions[0].ID);
        newTargetBuff.m = ((pp.AffectCharacteristics.Count <= 0) ? 0 : pp.AffectCharacteristics[0].ID);
        newTargetBuff.isEffect = true;
        // Both flags are set, so the retargeting covers normal attacks as well as skills.
        newTargetBuff.withNormal = true;
        newTargetBuff.withSkill = true;
        return newTargetBuff;
    }
    #region SAC2021
    protected BlockSwapTrigger SAC2021(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        // Rune entries 0 to 2 give the accepted rune and the from and to runes. The first two
        // values give the counts, and value 2 with unit 2 gives the duration.
        int acceptCount = Mathf.FloorToInt(pp.AffectValues[0].Value);
        int acceptRune = pp.AffectRunes[0].ID;
        int changeCount = Mathf.FloorToInt(pp.AffectValues[1].Value);
        int changeFrom = pp.AffectRunes[1].ID;
        int changeTo = pp.AffectRunes[2].ID;
        int timer = Mathf.FloorToInt(pp.AffectValues[2].Value);
        int timingUnit = pp.AffectUnits[2].ID;
        BlockSwapTrigger blockSwapTrigger = new BlockSwapTrigger();
        blockSwapTrigger.core = (this as GameSystem_LinkMatch);
        // once is true here, so this trigger fires a single time; SAC2022 reads the same data but
        // repeats.
        blockSwapTrigger.once = true;
        blockSwapTrigger.SetTiming(timer, timingUnit);
        blockSwapTrigger.SetAccept(acceptCount, acceptRune);
        blockSwapTrigger.SetChange(changeCount, changeFrom, changeTo);
        blockSwapTrigger.isEffect = true;
        blockSwapTrigger.localization = "buff_2021_desc";
        return blockSwapTrigger;
    }
    #endregion
    #region SAC2022
    protected BlockSwapTrigger SAC2022(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int acceptCount = Mathf.FloorToInt(pp.AffectValues[0].Value);
        int acceptRune = pp.AffectRunes[0].ID;
        int changeCount = Mathf.FloorToInt(pp.AffectValues[1].Value);
        int changeFrom = pp.AffectRunes[1].ID;
        int changeTo = pp.AffectRunes[2].ID;
        int timer = Mathf.FloorToInt(pp.AffectValues[2].Value);
        int timingUnit = pp.AffectUnits[2].ID;
        BlockSwapTrigger blockSwapTrigger = new BlockSwapTrigger();
        blockSwapTrigger.core = (this as GameSystem_LinkMatch);
        // Same data layout as SAC2021, but once is false so the swap can repeat while the duration
        // lasts.
        blockSwapTrigger.once = false;
        blockSwapTrigger.SetTiming(timer, timingUnit);
        blockSwapTrigger.SetAccept(acceptCount, acceptRune);
        blockSwapTrigger.SetChange(changeCount, changeFrom, changeTo);
        blockSwapTrigger.isEffect = true;
        blockSwapTrigger.localization = "buff_2022_desc";
        return blockSwapTrigger;
    }
    #endregion
    #region SAC2023
    protected BlockSwapTrigger SAC2023(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int acceptCount = Mathf.FloorToInt(pp.AffectValues[0].Value);
        int acceptRune = pp.AffectRunes[0].ID;
        int changeCount = Mathf.FloorToInt(pp.AffectValues[1].Value);
        int changeFrom = pp.AffectRunes[1].ID;
        int changeTo = pp.AffectRunes[2].ID;
        BlockSwapTrigger blockSwapTrigger = new BlockSwapTrigger();
        blockSwapTrigger.core = (this as GameSystem_LinkMatch);
        blockSwapTrigger.once = false;
        // No duration is read from the data: the trigger lasts the whole battle and can repeat. It
        // shares the "buff_2022_desc" text.
        blockSwapTrigger.SetTiming(1, SkillConditionUnit.Battling);
        blockSwapTrigger.SetAccept(acceptCount, acceptRune);
        blockSwapTrigger.SetChange(changeCount, changeFrom, changeTo);
        blockSwapTrigger.isEffect = true;
        blockSwapTrigger.localization = "buff_2022_desc";
        return blockSwapTrigger;
    }
    #endregion
    #region sac9999
    protected System.Collections.Generic.List<Pet> SAC9999(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int affectFactions = pp.AffectFactions[0].ID;
        int affectMovement = pp.AffectCharacteristics[0].ID;
        return SC_FindTargets(pet, affectFactions, affectMovement, 0, 0, true, false, false, false, null);
    }
    protected Status_Buff SAC9999(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target, bool isPassive)
    {
        // The duration is value 1 in unit 1 and the buff comes from buff entry 0. BuffFromID is
        // called here without a value and unit.
        int timer = Mathf.FloorToInt(pp.AffectValues[1].Value);
        int id = pp.AffectUnits[1].ID;
        int affectId = pp.AffectBuffs[0].ID;
        StatusLimit statusLimit = BuffFromID(pet, target, affectId);
        if (statusLimit != null)
        {
            statusLimit.SetTiming(timer, id);
            statusLimit.affectId = affectId;
            statusLimit.isEffect = true;
        }
        return statusLimit;
    }
    #endregion
    protected BlockBonusTrigger SAC98009201(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
    {
        int comboN = Mathf.FloorToInt(pp.AffectValues[0].Value);
        int bonus = Mathf.FloorToInt(pp.AffectValues[1].Value);
        int id = pp.AffectRunes[0].ID;
        // A one-shot passive bonus: combo and bonus are the first two values floored, and r is
        // rune entry 0.
        var bonusTrigger = new BlockBonusTrigger
        {
            core = (this as GameSystem_LinkMatch),
            once = true,
            isPassive = true,
            combo = comboN,
            bonus = bonus,
            r = id
        };
        // The remaining time is set to int.MaxValue, so the count alone will not end the trigger.
        bonusTrigger.SetRemain(int.MaxValue);
        bonusTrigger.isEffect = true;
        return bonusTrigger;
    }
}
