/*
 * Applies one skill effect record to the pets in a battle, choosing what to do from the record's
 * type ID string. Most cases follow one pattern. A two-argument SACnn(sender, pp) overload picks
 * target pets, and a three-argument overload builds a Status_Buff for each target, which goes to
 * the caller's addBuff delegate. Other cases apply their effect directly, heal, change skill
 * cooldowns, or move buffs between pets. On a passive trigger, many cases first ask AnyBuff
 * whether the buff type is already present and skip adding it again. Several cases read or change
 * shared battle state: Mode's round counters, the player's remaining moves, the side's god pet, a
 * named random roll, and fields on the sender itself.
 */
using GameEngine_Pet.Skill;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class CoreGameSystem : MonoBehaviour
{

    #region Effect for Application
    /// <summary>
    /// Applies pp on behalf of sender and returns true unless the chosen case returns something
    /// else. Case 30 returns false when SAC30 fails. Cases 32, 33, 34, 136, 137 and 412 return
    /// their builder's bool directly and skip the final return. isPassive drives the passive
    /// duplicate checks and decides whether the heal cases call Remove140. isGlyphBuff only sets
    /// sender.showEffectAfterMoveIn, in cases 10, 61, 90, 437, 442, 448 and 449.
    /// </summary>
    protected bool checkAffectProperties(Pet sender, EffectProperty_v2 pp, bool isPassive, Action<Pet, Status_Buff> addBuff, bool isGlyphBuff = false)
    {
        // Buffs built below are handed to this delegate, so the caller decides how a buff is
        // attached. Cases that apply their effect themselves, call AddBlockDestroyBuff, or move a
        // buff with sender.AddBuff do not use it.
        var addBuffAction = addBuff;
        // The switch compares the type ID as a string, so an ID must equal one of these literals
        // exactly. An ID that matches no case does nothing and reaches the final return true.
        switch (pp.Type.ID)
        {
            case "2":
                foreach (Pet target in SAC2(sender, pp))
                {
                    // A passive trigger skips any target on which AnyBuff finds a Buff2, so a
                    // passive firing again does not add a second one. An active use always adds.
                    // This !isPassive || !AnyBuff form recurs throughout, each time testing the
                    // case's own buff type.
                    if (!isPassive || !target.AnyBuff<Buff2>(true, false, true))
                        addBuffAction(target, SAC2(sender, pp, target));
                }
                break;

            case "6":
                foreach (Pet target in SAC6(sender, pp))
                {
                    bool immune = false;
                    // A target is immune when any of its Buff423 reports skillActive(). The |=
                    // together with the break stops the scan at the first active one.
                    foreach (Buff423 immuneBuff in target.GetAllBuffs<Buff423>(true, true, true))
                    {
                        immune |= immuneBuff.skillActive();
                        if (immune)
                        {
                            // Only a glyph-effect immunity buff triggers ShowPassiveEffect. The
                            // localized "immune" text is shown for every immune target, with a
                            // delay of 0.
                            if (immuneBuff.isGlyphEffect)
                            {
                                ShowPassiveEffect(target);
                            }
                            displayBuffText(Localization.Get("immune"), target, 0f);
                            break;
                        }
                    }
                    if (!immune)
                    {
                        // The four-argument SAC6 also receives this system and applies the effect
                        // itself, so nothing goes through addBuffAction here. Immune targets never
                        // reach this call.
                        SAC6(this, sender, pp, target);
                    }
                }
                break;

            case "9":
                // Case 9 always passes true as the last SC_FindTargets flag. It builds each buff
                // with SAC10, the same builder the 10/61/90 group uses.
                foreach (Pet targetPlayerReceive in SC_FindTargets(sender, pp, true, true))
                {
                    addBuffAction(targetPlayerReceive, SAC10(sender, pp, targetPlayerReceive));
                }
                break;

            case "61":
            case "10":
            case "90":
                // The S value at slot 0 decides the last SC_FindTargets flag. A value of 139
                // passes true, as case 9 does, and any other value passes false. Both branches
                // build the buff with SAC10.
                if (PP_WhereS(pp, 0, 0) == 139)
                {
                    foreach (Pet targetPlayerReceive in SC_FindTargets(sender, pp, true, true))
                    {
                        addBuffAction(targetPlayerReceive, SAC10(sender, pp, targetPlayerReceive));
                    }
                }
                else
                {
                    foreach (Pet pp_target in SC_FindTargets(sender, pp, true, false))
                    {
                        addBuffAction(pp_target, SAC10(sender, pp, pp_target));
                    }
                }

                // The glyph flag is set after the loop. It is set even when no target was found,
                // so the sender shows its effect after moving in either way.
                if (isGlyphBuff)
                {
                    sender.showEffectAfterMoveIn = true;
                }
                break;

            //封寵物
            case "11":
                foreach (Pet targetPlayerReceive in SAC11(sender, pp))
                {
                    // SAC11 may return null for a target, and such a target gets nothing. The same
                    // guard appears in cases 14, 17, 18, 31, 113, 211, 212 and others whose
                    // builders can return null. Cases without the guard pass the builder's result
                    // straight to addBuffAction.
                    Status_Buff buff = SAC11(sender, pp, targetPlayerReceive);
                    if (buff != null)
                    {
                        addBuffAction(targetPlayerReceive, buff);
                    }
                }
                break;

            case "12":
                // Cases 12 and 13 build one buff for the sender itself, with no target search.
                addBuffAction(sender, SAC12(sender, pp));
                break;

            case "13":
                addBuffAction(sender, SAC13(sender, pp));
                break;

            case "14":
                foreach (Pet target in SAC14(sender, pp))
                {
                    StatusLimit limit = SAC14(sender, pp, target);
                    if (limit != null)
                    {
                        addBuffAction(target, limit);
                    }
                }
                break;

            case "17":
                {
                    // SAC17 builds at most one BuffDropBlocks, always for the sender. A null
                    // result adds nothing.
                    BuffDropBlocks dropBlocks = SAC17(sender, pp);
                    if (dropBlocks != null)
                    {
                        addBuffAction(sender, dropBlocks);
                    }
                }
                break;

            case "18":
                foreach (Pet target in SAC18(sender, pp))
                {
                    TransAbility trans = SAC18(sender, pp, target);
                    if (trans != null)
                    {
                        addBuffAction(target, trans);
                    }
                }
                break;

            case "19":
                // The duplicate check tests the sender rather than any target, because this buff
                // always goes on the sender. The same holds for the long run of sender-only cases
                // below.
                if (!isPassive || !sender.AnyBuff<BuffBlockExchange.Buff19>(true, false, true))
                    addBuffAction(sender, SAC19(sender, pp));
                break;

            case "20":
                foreach (Pet petTarget in SAC20(sender, pp))
                {
                    addBuffAction(petTarget, SAC20(sender, pp, petTarget));
                }
                break;

            case "21":
                foreach (Pet petTarget in SAC21(sender, pp))
                {
                    addBuffAction(petTarget, SAC21(sender, pp, petTarget));
                }
                break;

            case "22":
                addBuffAction(sender, SAC22(sender, pp));
                break;

            case "23":
                foreach (Pet petTarget in SAC23(sender, pp))
                {
                    addBuffAction(petTarget, SAC23(sender, pp, petTarget));
                }
                break;

            case "24":
                foreach (Pet petTarget in SAC24(sender, pp))
                {
                    addBuffAction(petTarget, SAC24(sender, pp, petTarget));
                }
                break;

            case "25":
                foreach (Pet pet in SAC25(sender, pp))
                {
                    addBuffAction(pet, SAC25(sender, pp, pet));
                }
                break;

            case "26":
                foreach (Pet pet in SAC26(sender, pp))
                {
                    addBuffAction(pet, SAC26(sender, pp, pet));
                }
                break;

            case "27":
            case "28":
                // IDs 27 and 28 share one builder. SAC27 sees only sender and pp, so any
                // difference between the two comes from pp.
                addBuffAction(sender, SAC27(sender, pp));
                break;

            case "29":
                addBuffAction(sender, SAC29(sender, pp));
                break;

            case "30":
                // A false result from SAC30 is passed back to the caller. A true result breaks out
                // to the final return true.
                if (!SAC30(sender, pp))
                    return false;
                break;

            case "31":
                {
                    BuffBlockExchange.Round buff = SAC31(sender, pp);
                    if (buff != null)
                    {
                        addBuffAction(sender, buff);
                    }
                }
                break;

            case "32":
                // Cases 32, 33 and 34 add nothing through the delegate here. The caller gets
                // whatever their builders return.
                return SAC32(sender, pp);

            case "33":
                return SAC33(sender, pp);

            case "34":
                return SAC34(sender, pp);

            case "35":
                addBuffAction(sender, SAC35(sender, pp));
                break;

            case "36":
                foreach (Pet pet in SAC36(sender, pp))
                {
                    addBuffAction(pet, SAC36(sender, pp, pet));
                }
                break;

            case "37":
                foreach (Pet enemy in SAC37(sender, pp))
                {
                    addBuffAction(enemy, SAC37(sender, pp, enemy));
                }
                break;

            case "38":
                foreach (Pet enemy in SAC38(sender, pp))
                {
                    addBuffAction(enemy, SAC37(sender, pp, enemy));
                }
                break;

            case "39":
                foreach (Pet pet in SAC39(sender, pp))
                {
                    // Each target receives two buffs: SAC39A's first, then SAC39B's.
                    addBuffAction(pet, SAC39A(sender, pp, pet));
                    addBuffAction(pet, SAC39B(sender, pp, pet));
                }
                break;

            case "40":
                foreach (Pet petTarget in SAC40(sender, pp))
                {
                    // SAC40's three-argument overload returns nothing that is used here, so it
                    // applies its own effect to each target. Cases 41, 51, 63, 213, 216 and 443 to
                    // 445 have the same shape.
                    SAC40(sender, pp, petTarget);
                }
                break;

            case "41":
                foreach (Pet target in SAC41(sender, pp))
                {
                    SAC41(sender, pp, target);
                }
                break;

            case "42":
                addBuffAction(sender, SAC42(sender, pp));
                break;

            case "43":
                foreach (Pet pet in SAC43(sender, pp))
                {
                    addBuffAction(pet, SAC43(sender, pp, pet));
                }
                break;

            case "44":
                foreach (Pet pet in SAC44(sender, pp))
                {
                    addBuffAction(pet, SAC44(sender, pp, pet));
                }
                break;

            case "45":
                {
                    // The god pet comes from the sender's side. If that side has none, the case
                    // adds nothing. Otherwise every SAC45 buff receives it.
                    var GodPet = sender.IsPlayer ? _godPet : _enemyGodPet;
                    if (GodPet != null)
                    {
                        foreach (Pet petTarget in SAC45(sender, pp))
                        {
                            // On a passive trigger, targets that already hold a Buff45 are
                            // skipped. Active uses add to every target.
                            if (isPassive && petTarget.AnyBuff<Buff45>(true, false, true))
                                continue;
                            addBuffAction(petTarget, SAC45(sender, pp, petTarget, GodPet));
                        }
                    }
                }
                break;

            case "46":
                // Here SAC46's two-argument overload is a bool gate, not a target list. Targets
                // come from SC_FindTargets with the fixed arguments 1, 2, 0, 0. Case 141 fills
                // those same positional slots with round, move-round, priority and range values
                // read from pp.
                if (SAC46(sender, pp))
                {
                    foreach (Pet enemyTarget in SC_FindTargets(sender, 1, 2, 0, 0, true, false, false, false))
                    {
                        addBuffAction(enemyTarget, SAC46(sender, pp, enemyTarget));
                    }
                }
                break;

            case "47":
                // Applies only while Mode.moveRound is below 1, for example at 0. At 1 or more, no
                // buff is added.
                if (Mode.moveRound < 1)
                {
                    foreach (Pet petTarget in SC_FindTargets(sender, 1, 2, 0, 0, true, false, false, false))
                    {
                        addBuffAction(petTarget, SAC47(sender, pp, petTarget));
                    }
                }
                break;

            //指定回合恢復
            case "50":
                {
                    List<Pet> list = SAC50(sender, pp);
                    // An empty list skips everything, including the heal calculation and
                    // WillDeadThisRound.
                    if (list.Count > 0)
                    {
                        // The heal amount is computed once and shared by all targets. With
                        // kizunaOpen, the boost GetBoost returns for that base value is added. For
                        // example, a base of 100 with a boost of 20 heals each target for 120.
                        float value = this.SAC50Heal(sender, pp);
                        if (sender.kizunaOpen) value += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.Heal>(sender, value);
                        foreach (Pet target in list)
                        {
                            // Enemy-side targets are healed through healOnPet with both flags
                            // true. All other targets go through healOnPlayer.
                            if (target.IsEnemy)
                            {
                                healOnPet(value, target, true, true);
                            }
                            else
                            {
                                healOnPlayer(value, target);
                            }
                            // Only an active use calls Remove140 on each healed target. Passive
                            // heals leave the target as it was.
                            if (!isPassive)
                            {
                                Remove140(target);
                            }
                        }
                        // Called once after every target has been healed, not once per target.
                        WillDeadThisRound();
                    }
                }
                break;

            case "51":
                foreach (Pet petTarget in SAC51(sender, pp))
                {
                    SAC51(sender, pp, petTarget);
                }
                break;

            case "52":
                addBuffAction(sender, SAC52(sender, pp));
                break;

            case "62":
                foreach (Pet petTarget in SC_FindTargets(sender, pp, true, false))
                {
                    addBuffAction(petTarget, SAC62(sender, pp, petTarget));
                }
                break;

            case "63":
                foreach (Pet petTarget in SC_FindTargets(sender, pp, true, false))
                {
                    SAC63(sender, pp, petTarget);
                }
                break;

            case "64":
                {
                    // The threshold is AffectValues[0] read as a percent and clamped to 0..1. For
                    // example, 75 gives 0.75, 150 gives 1, and -10 gives 0.
                    float value = Mathf.Clamp01(pp.AffectValues[0].Value / 100f);
                    bool chk = true;
                    // When AffectFactions[1].ID is 2, the opposing side's percent is compared. Any
                    // other ID compares the sender's own side. Example: a player sender with ID 2,
                    // an enemy percent of 0.6 and a threshold of 0.75. CompareTo is negative, chk
                    // is false, and every target gets SAC64B. A percent exactly equal to the
                    // threshold counts as reached.
                    if (sender.IsPlayer)
                    {
                        chk = (pp.AffectFactions[1].ID == 2 ? Mode.GetEnemyPercent() : Mode.GetPlayerPercent()).CompareTo(value) >= 0;
                    }
                    else
                    {
                        chk = (pp.AffectFactions[1].ID == 2 ? Mode.GetPlayerPercent() : Mode.GetEnemyPercent()).CompareTo(value) >= 0;
                    }
                    // chk is fixed before the loop, so all targets in one application get buffs
                    // from the same builder.
                    foreach (Pet petTarget in SC_FindTargets(sender, pp, true, false))
                    {
                        if (chk)
                        {
                            addBuffAction(petTarget, this.SAC64A(sender, pp, petTarget));
                        }
                        else
                        {
                            addBuffAction(petTarget, this.SAC64B(sender, pp, petTarget));
                        }
                    }
                }
                break;

            case "65":
                break;

            case "66":
                foreach (Pet petTarget in SC_FindTargets(sender, pp, true, false))
                {
                    addBuffAction(petTarget, SAC66(sender, pp, petTarget));
                }
                break;

            case "67":
                foreach (Pet petTarget in SC_FindTargets(sender, pp, true, false))
                {
                    addBuffAction(petTarget, SAC67(sender, pp, petTarget));
                }
                break;

            case "68":
                foreach (Pet petTarget in SC_FindTargets(sender, pp, true, false))
                {
                    addBuffAction(petTarget, SAC68(sender, pp, petTarget));
                }
                break;

            case "69":
                foreach (Pet petTarget in SC_FindTargets(sender, pp, true, false))
                {
                    addBuffAction(petTarget, SAC69(sender, pp, petTarget));
                }
                break;

            case "70":
                foreach (Pet petTarget in SC_FindTargets(sender, pp, true, false))
                {
                    addBuffAction(petTarget, SAC70(sender, pp, petTarget));
                }
                break;

            case "72":
                // Case 72 ignores isPassive and uses a different AnyBuff flag set. The buff is
                // added only when AnyBuff<Buff72>(false, true, true) finds none on the sender, on
                // active and passive triggers alike.
                if (!sender.AnyBuff<Buff72>(false, true, true))
                    addBuffAction(sender, SAC72(sender, pp));
                break;

            //無敵
            case "73":
                foreach (Pet targetPlayerReceive in SC_FindTargets(sender, pp, true, false))
                {
                    // SAC73 is called once per target without being given that target, so each
                    // buff is built only from sender and pp.
                    addBuffAction(targetPlayerReceive, SAC73(sender, pp));
                }
                break;

            case "74":
                if (!isPassive || !sender.AnyBuff<Buff74>(true, false, true))
                    addBuffAction(sender, SAC74(sender, pp));
                break;

            //恢復封印
            case "75":
                foreach (Pet targetPlayerReceive in SC_FindTargets(sender, pp, true, false))
                {
                    // Two Restrict buffs are built with sender and target swapped, and each is
                    // linked to the other through other before either is added. The sender
                    // receives one buffA for every target found, each paired with that target's
                    // buffB.
                    BuffNegative.Restrict buffA = SAC75(sender, pp, targetPlayerReceive);
                    BuffNegative.Restrict buffB = SAC75(targetPlayerReceive, pp, sender);
                    buffA.other = buffB;
                    buffB.other = buffA;
                    addBuffAction(sender, buffA);
                    addBuffAction(targetPlayerReceive, buffB);
                }
                break;

            case "76":
                // Targets come from GetTeam with the sender's side flags, not from pp's targeting
                // data. Case 155 uses the same call.
                foreach (Pet targetPlayerReceive in GetTeam(sender.IsPlayer, sender.IsEnemy, true))
                {
                    addBuffAction(targetPlayerReceive, SAC76(sender, pp, targetPlayerReceive));
                }
                break;

            //Overload
            case "77":
                if (!isPassive || !sender.AnyBuff<Buff77>(true, false, true))
                    addBuffAction(sender, SAC77(sender, pp));
                break;

            // ExtraTargetAccept
            case "78":
                foreach (Pet targetPlayerReceive in SC_FindTargets(sender, pp, true, false))
                {
                    addBuffAction(targetPlayerReceive, SAC78(sender, pp, targetPlayerReceive));
                }
                break;

            case "79":
                if (!isPassive || !sender.AnyBuff<Buff79>(true, false, true))
                    addBuffAction(sender, SAC79(sender, pp));
                break;

            case "80":
                if (!isPassive || !sender.AnyBuff<Buff80>(true, false, true))
                    addBuffAction(sender, SAC80(sender, pp));
                break;

            case "81":
                if (!isPassive || !sender.AnyBuff<Buff81>(true, false, true))
                    addBuffAction(sender, SAC81(sender, pp));
                break;

            case "82":
                if (!isPassive || !sender.AnyBuff<Buff82>(true, false, true))
                    addBuffAction(sender, SAC82(sender, pp));
                break;

            case "83":
                if (!isPassive || !sender.AnyBuff<Buff83>(true, false, true))
                    addBuffAction(sender, SAC83(sender, pp));
                break;

            case "84":
                if (!isPassive || !sender.AnyBuff<Buff84>(true, false, true))
                    addBuffAction(sender, SAC84(sender, pp));
                break;

            case "85":
                if (!isPassive || !sender.AnyBuff<Buff85>(true, false, true))
                    addBuffAction(sender, SAC85(sender, pp));
                break;

            case "86":
                if (!isPassive || !sender.AnyBuff<Buff86>(true, false, true))
                    addBuffAction(sender, SAC86(sender, pp));
                break;

            case "87":
                if (!isPassive || !sender.AnyBuff<Buff87>(true, false, true))
                    addBuffAction(sender, SAC87(sender, pp));
                break;

            case "88":
                if (!isPassive || !sender.AnyBuff<Buff88>(true, false, true))
                    addBuffAction(sender, SAC88(sender, pp));
                break;

            case "89":
                foreach (Pet pet in SAC89(sender, pp))
                {
                    addBuffAction(pet, SAC89(sender, pp, pet));
                }
                break;

            case "91":
                if (!isPassive || !sender.AnyBuff<Buff91>(true, false, true))
                    addBuffAction(sender, SAC91(sender, pp));
                break;

            case "92":
                if (!isPassive || !sender.AnyBuff<Buff92>(true, false, true))
                    addBuffAction(sender, SAC92(sender, pp));
                break;

            case "93":
                if (!isPassive || !sender.AnyBuff<Buff93>(true, false, true))
                    addBuffAction(sender, SAC93(sender, pp));
                break;

            case "94":
                if (!isPassive || !sender.AnyBuff<Buff94>(true, false, true))
                    addBuffAction(sender, SAC94(sender, pp));
                break;

            case "95":
                if (!isPassive || !sender.AnyBuff<Buff95>(true, false, true))
                    addBuffAction(sender, SAC95(sender, pp));
                break;

            case "96":
                if (!isPassive || !sender.AnyBuff<Buff96>(true, false, true))
                    addBuffAction(sender, SAC96(sender, pp));
                break;

            case "97":
                foreach (Pet pet in SC_FindTargets(sender, pp, true, false))
                {
                    addBuffAction(pet, SAC97(sender, pp, pet));
                }
                break;

            case "98":
                foreach (Pet pet in SC_FindTargets(sender, pp, true, false))
                {
                    addBuffAction(pet, SAC98(sender, pp, pet));
                }
                break;

            //過負荷
            case "99":
                if (!isPassive || !sender.AnyBuff<Buff99>(true, false, true))
                    addBuffAction(sender, SAC99(sender, pp));
                break;

            case "106":
                addBuffAction(sender, SAC106(sender, pp));
                break;

            case "113":
                foreach (Pet pet in SAC113(sender, pp))
                {
                    BuffExtraAccept buff = SAC113(sender, pp, pet);
                    if (buff != null)
                    {
                        addBuffAction(pet, buff);
                    }
                }
                break;

            case "114":
                {
                    var buff = SAC114(sender, pp);
                    addBuffAction(sender, buff);
                    // FirstMove and FirstRound are set true on the buff after it has been handed
                    // to addBuffAction. Case 2021 does the reverse and clears FirstRound before
                    // adding.
                    buff.FirstMove = buff.FirstRound = true;
                }
                break;

            //CD up
            case "115":
                {
                    // The increase is AffectValues[0] floored. For example, 1.9 adds 1 and -0.5
                    // adds -1 to each pet returned by SAC115.
                    int add = Mathf.FloorToInt(pp.AffectValues[0].Value);

                    foreach (Pet pet in SAC115(sender, pp))
                    {
                        pet.IncSkillCD(add, true);
                    }
                }
                break;

            //move %
            case "116":
            case "2015":
                {
                    // IDs 116 and 2015 share this builder. A null result adds nothing and leaves
                    // the move count alone.
                    Status_Move buff = SAC116(sender, pp);
                    if (buff != null)
                    {
                        buff.core = this;
                        buff.isPassive = isPassive;
                        // The buff is told its core and whether it came from a passive, and
                        // FirstRound is cleared before it is added.
                        buff.FirstRound = false;

                        // Only a player sender changes the remaining move count. It changes by
                        // buff.extra cast to int, before the buff is added. For example, an extra
                        // of 2.7 raises the count by 2, and -1.5 lowers it by 1.
                        if (sender.IsPlayer)
                        {
                            int moveRemain = MoveGetRemain();
                            moveRemain += (int)buff.extra;
                            MoveSetRemain(moveRemain, true);
                        }

                        addBuffAction(sender, buff);
                    }
                }
                break;

            //CD -
            case "118":
                {
                    // The value is floored and then made absolute, so the sign in the data does
                    // not matter. For example, 2.7 gives 2, and -1.5 floors to -2 and also gives
                    // 2. IncSkillCD then receives -dec.
                    int dec = Mathf.Abs(Mathf.FloorToInt(pp.AffectValues[0].Value));

                    foreach (Pet pet in SAC118(sender, pp))
                    {
                        pet.IncSkillCD(-dec, false);
                    }
                }
                break;

            case "119":
                break;

            case "121":
                addBuffAction(sender, SAC121(sender, pp));
                break;

            case "122":
                foreach (Pet petTarget in SAC122(sender, pp))
                {
                    addBuffAction(petTarget, SAC122(sender, pp, petTarget));
                }
                break;

            case "123":
                foreach (Pet target in SAC123(sender, pp))
                {
                    addBuffAction(target, SAC123(sender, pp, target));
                }
                break;

            case "126":
                foreach (Pet target in SC_FindTargets(sender, pp, true, false))
                {
                    addBuffAction(target, SAC126(sender, pp, target));
                }
                break;

            case "127":
                foreach (Pet enemyTarget in SC_FindTargets(sender, pp, true, false))
                {
                    // On a passive trigger, targets already holding an IceSeal are skipped. SAC127
                    // is called once per target without being given the target.
                    if (isPassive && enemyTarget.AnyBuff<BuffNegative.IceSeal>(true, false, true))
                        continue;
                    addBuffAction(enemyTarget, SAC127(sender, pp));
                }
                break;

            case "128":
                // Targets are the ones recorded on the sender's current skill attack. With no
                // current attack, the case does nothing.
                if (sender.CurrentSkillAttack != null)
                {
                    foreach (Pet target in sender.CurrentSkillAttack.targets)
                    {
                        addBuffAction(target, SAC128(sender, pp, target));
                    }
                }
                break;

            case "129":
                foreach (Pet petTarget in SC_FindTargets(sender, pp, true, false))
                {
                    addBuffAction(petTarget, SAC129(sender, pp, petTarget));
                }
                break;

            case "130":
                if (!isPassive || !sender.AnyBuff<Buff130>(true, false, true))
                    addBuffAction(sender, SAC130(sender, pp));
                break;

            case "131":
                if (!isPassive || !sender.AnyBuff<Buff131>(true, false, true))
                    addBuffAction(sender, SAC131(sender, pp));
                break;

            case "132":
                if (!isPassive || !sender.AnyBuff<Buff132>(true, false, true))
                    addBuffAction(sender, SAC132(sender, pp));
                break;

            case "133":
                if (!isPassive || !sender.AnyBuff<Buff133>(true, false, true))
                    addBuffAction(sender, SAC133(sender, pp));
                break;

            case "134":
                if (!isPassive || !sender.AnyBuff<Buff134>(true, false, true))
                    addBuffAction(sender, SAC134(sender, pp));
                break;

            case "136":
                return SAC136(sender, pp);

            case "137":
                return SAC137(sender, pp);

            case "138":
                if (!isPassive || !sender.AnyBuff<Buff138>(true, false, true))
                    addBuffAction(sender, SAC138(sender, pp));
                break;

            case "140":
                foreach (Pet target in SC_FindTargets(sender, pp, true, false))
                {
                    addBuffAction(target, SAC140(sender, pp, target));
                }
                break;

            case "141":
                {
                    // The S value at slot 0 names a buff type. The case continues only if some
                    // buff returned by this system's GetAllBuffs has exactly that runtime type.
                    // The GetType() equality means subclasses do not count.
                    int ce = PP_WhereS(pp, 0, 0);
                    Type buffType = BuffTypeFromID(ce);
                    bool buffFound = false;
                    foreach (Status_Buff buff in this.GetAllBuffs<Status_Buff>(true, true, true, true, true, true))
                    {
                        if (buff.GetType() == buffType)
                        {
                            buffFound = true;
                            break;
                        }
                    }
                    if (buffFound)
                    {
                        // Slot 3 supplies the timing shared by every created buff. The delay comes
                        // from its V value, defaulting to 1 and cast to int. The time comes from
                        // its U value, defaulting to 4.
                        int delay = (int)PP_WhereV(pp, 3, 1f);
                        int time = PP_WhereU(pp, 3, 4);

                        // The S values at slots 1 to 3 each name a buff ID to create. IDs of 0 or
                        // below, and 999, are skipped. The buff ID is read at index i + 1, while
                        // targeting and strength values are read at index i. For example, when i
                        // is 0, the S value at slot 1 is paired with the F, M, P, C, V and U
                        // values at slot 0.
                        for (int i = 0; i < 3; i++)
                        {
                            ce = PP_WhereS(pp, i + 1, 0);
                            if (ce > 0 && ce != 999)
                            {
                                int round = PP_WhereF(pp, i, 1);
                                int moveRound = PP_WhereM(pp, i, 2);
                                int pri = PP_WhereP(pp, i, 0);
                                int range = PP_WhereC(pp, i, 0);
                                float ce_v = PP_WhereV(pp, i, 1f);
                                int value = PP_WhereU(pp, i, 1);

                                foreach (Pet target in SC_FindTargets(sender, round, moveRound, pri, range, true, false, false, false))
                                {
                                    // BuffFromID builds a StatusLimit from the ID and the slot's
                                    // values. The shared delay and time are applied before the
                                    // buff is added to each target found for that slot.
                                    StatusLimit effectBuff = BuffFromID(sender, target, ce, ce_v, value);
                                    effectBuff.SetTiming(delay, time);
                                    addBuffAction(target, effectBuff);
                                }
                            }
                        }
                    }
                }
                break;

            case "142":
                {
                    if (!isPassive || !sender.AnyBuff<Buff142>(true, false, true))
                    {
                        addBuffAction(sender, SAC142(sender, pp));
                    }
                }
                break;

            case "143":
                if (!isPassive || !sender.AnyBuff<Buff143>(true, false, true))
                {
                    addBuffAction(sender, SAC143(sender, pp));
                }
                break;

            case "145":
                if (!isPassive || !sender.AnyBuff<Buff145>(true, false, true))
                {
                    addBuffAction(sender, SAC145(sender, pp));
                }
                break;

            case "147":
                if (!isPassive || !sender.AnyBuff<Buff147>(true, false, true))
                {
                    addBuffAction(sender, SAC147(sender, pp));
                }
                break;

            case "149":
                foreach (Pet target in SAC149(sender, pp))
                {
                    if (!isPassive || !target.AnyBuff<Buff149>(true, false, true))
                        addBuffAction(target, SAC149(sender, pp, target));
                }
                break;

            case "150":
                {
                    // Only recorded targets on the sender's side, with the same IsPlayer, are
                    // healed. skill150Targets is then cleared even if it was already null, so a
                    // recorded list is used only once.
                    if (sender.skill150Targets != null)
                    {
                        foreach (Pet target in sender.skill150Targets)
                        {
                            if (sender.IsPlayer == target.IsPlayer)
                            {
                                this.SDC150_Heal(sender, pp, target);
                            }
                        }
                    }
                    sender.skill150Targets = null;
                }
                break;

            //岩
            case "151":
                if (!isPassive || !sender.AnyBuff<Buff151>(true, false, true))
                    addBuffAction(sender, SAC151(sender, pp));
                break;

            case "159":
                if (!isPassive || !sender.AnyBuff<Buff159>(true, false, true))
                    addBuffAction(sender, SAC159(sender, pp));
                break;

            case "153":
            case "158":
                {
                    // IDs 153 and 158 share SAC153 and the Buff153 duplicate check. The third
                    // argument is true only for 158.
                    if (!isPassive || !sender.AnyBuff<Buff153>(true, false, true))
                        addBuffAction(sender, SAC153(sender, pp, pp.Type.ID.Equals("158")));
                }
                break;

            case "154":
                if (!isPassive || !sender.AnyBuff<Buff154>(true, false, true))
                {
                    try
                    {
                        // A passive trigger puts the buff on the sender. An active one puts it on
                        // the first entry of SC_FindEnemies(sender, 2, 1). If any exception occurs
                        // while choosing the target, building the buff or adding it, the exception
                        // is caught and ignored, and the case still returns true.
                        Pet tp = null;
                        if (isPassive)
                        {
                            tp = sender;
                        }
                        else
                        {
                            tp = SC_FindEnemies(sender, 2, 1)[0];
                        }
                        addBuffAction(tp, SAC154(sender, pp));
                    }
                    catch { }
                }
                break;

            case "155":
                {
                    // Every member from GetTeam gets its own SAC155 call. On a passive trigger, a
                    // member already holding Buff155 is skipped.
                    foreach (Pet enemy in GetTeam(sender.IsPlayer, sender.IsEnemy, true))
                    {
                        if (!isPassive || !enemy.AnyBuff<Buff155>(true, false, true))
                            addBuffAction(enemy, SAC155(sender, pp));
                    }
                }
                break;

            case "156":
                addBuffAction(sender, SAC156(sender, pp));
                break;

            case "157":
                addBuffAction(sender, SAC157(sender, pp));
                break;

            case "160":
                // SAC160Any is checked first. When it is false, no targets are searched and
                // nothing is added.
                if (SAC160Any(sender, pp))
                {
                    foreach (Pet target in SAC160(sender, pp))
                    {
                        addBuffAction(target, SAC160(sender, pp, target));
                    }
                }
                break;

            case "162":
                {
                    // One roll is made per application, through _arcR under the key "Buff162". Its
                    // arguments are 100 and the V value at slot 0, which defaults to 50. The same
                    // result v feeds both the target search and every target's buff.
                    var v = _arcR.NextSuccess("Buff162", 100, PP_WhereV(pp, 0, 50f));
                    foreach (Pet target in SAC162(sender, pp, v))
                    {
                        addBuffAction(target, SAC162(sender, pp, target, v));
                    }
                }
                break;

            //絕對隔離
            case "163":
                foreach (Pet target in SAC163(sender, pp))
                {
                    addBuffAction(target, SAC163(sender, pp, target));
                }
                break;

            case "168":
                foreach (Pet target in SAC168(sender, pp))
                {
                    // SAC168 yields a whole collection of buffs per target, and each is added to
                    // that target in turn.
                    foreach (Status_Buff buff in SAC168(sender, pp, target))
                    {
                        addBuffAction(target, buff);
                    }
                }
                break;

            case "170":
                foreach (Pet target in SAC170(sender, pp))
                {
                    addBuffAction(target, SAC170(sender, pp, target));
                }
                break;

            case "171":
                foreach (Pet target in SAC171(sender, pp))
                {
                    addBuffAction(target, SAC171(sender, pp, target));
                }
                break;

            case "172":
                foreach (Pet target in SAC172(sender, pp))
                {
                    addBuffAction(target, SAC172(sender, pp, target));
                }
                break;


            case "202":
                foreach (Pet target in SAC202(sender, pp))
                {
                    addBuffAction(target, SAC202(sender, pp, target));
                }
                break;

            case "205":
                foreach (Pet target in SAC205(sender, pp))
                {
                    addBuffAction(target, SAC205(sender, pp, target));
                }
                break;

            //回复效果
            case "206":
                {
                    // The sender heals itself for SAC206's amount plus any kizuna boost, routed by
                    // side as in case 50. Remove140 runs only on active use. WillDeadThisRound
                    // runs every time.
                    float value = SAC206(sender, pp);
                    if (sender.kizunaOpen) value += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.Heal>(sender, value);
                    if (sender.IsEnemy)
                    {
                        healOnPet(value, sender, true, true);
                    }
                    else
                    {
                        healOnPlayer(value, sender);
                    }
                    if (!isPassive)
                    {
                        Remove140(sender);
                    }
                    WillDeadThisRound();
                    break;
                }

            case "207":
                foreach (Pet target in SAC207(sender, pp))
                {
                    addBuffAction(target, SAC207(sender, pp, target));
                }
                break;

            case "208":
                foreach (Pet target in SAC208(sender, pp))
                {
                    Buff208 buff = SAC208(sender, pp, target);
                    if (buff != null)
                    {
                        addBuffAction(target, buff);
                        // CheckOver is called only after the Buff208 has been handed to
                        // addBuffAction, and only for buffs that were built.
                        buff.CheckOver();
                    }
                }
                break;

            //Critical chance +
            case "209":
                // Uses the same fixed SC_FindTargets arguments as cases 46 and 47, not pp's
                // targeting data.
                foreach (Pet target in SC_FindTargets(sender, 1, 2, 0, 0, true, false, false, false))
                {
                    addBuffAction(target, SAC209(sender, pp, target));
                }
                break;

            case "210":
                addBuffAction(sender, SAC210(sender, pp));
                break;

            case "211":
                {
                    BuffBlockExchange.Attack bc = SAC211(sender, pp);
                    if (bc != null)
                    {
                        addBuffAction(sender, bc);
                    }
                }
                break;

            case "212":
                {
                    Buff212 bd = SAC212(sender, pp);
                    if (bd != null)
                    {
                        addBuffAction(sender, bd);
                    }
                }
                break;

            //Type matching change
            case "213":
                foreach (Pet target in SAC213(sender, pp))
                {
                    SAC213(sender, pp, target);
                }
                break;

            case "214":
                foreach (Pet target in SAC214(sender, pp))
                {
                    addBuffAction(target, SAC214(sender, pp, target));
                }
                break;

            case "215":
                foreach (Pet target in SC_FindTargets(sender, pp, true, false))
                {
                    addBuffAction(target, SAC215(sender, pp, target));
                }
                break;

            case "216":
                foreach (Pet target in SAC216(sender, pp))
                {
                    SAC216(sender, pp, target);
                }
                break;

            case "401":
                {
                    addBuffAction(sender, SAC401(sender, pp));
                }
                break;

            case "402":
                {
                    addBuffAction(sender, SAC402(sender, pp));
                }
                break;

            case "403":
                {
                    addBuffAction(sender, SAC403(sender, pp));
                }
                break;

            case "404":
                {
                    addBuffAction(sender, SAC404(sender, pp));
                }
                break;

            case "405":
                {
                    addBuffAction(sender, SAC405(sender, pp));
                }
                break;

            case "406":
                {
                    addBuffAction(sender, SAC406(sender, pp));
                }
                break;

            case "407":
                addBuffAction(sender, SAC407(sender, pp));
                break;

            case "408":
                // From 408 on, the builders take pp alone, or pp and then sender for 411 to 421.
                // That is the reverse of the argument order used above.
                addBuffAction(sender, SAC408(pp));
                break;

            case "409":
                addBuffAction(sender, SAC409(pp));
                break;

            case "410":
                addBuffAction(sender, SAC410(pp));
                break;

            case "411":
                {
                    StatusLimit buff = SAC411(pp, sender);
                    if (buff != null)
                    {
                        addBuffAction(sender, buff);
                    }
                }
                break;

            case "412":
                // Case 412 returns its builder's bool directly, as cases 32 to 34 do.
                return SAC412(pp, sender);

            case "413":
                addBuffAction(sender, SAC413(pp, sender));
                break;

            case "414":
                addBuffAction(sender, SAC414(pp, sender));
                break;

            case "415":
                addBuffAction(sender, SAC415(pp, sender));
                break;

            case "416":
                addBuffAction(sender, SAC416(pp, sender));
                break;

            case "417":
                addBuffAction(sender, SAC417(pp, sender));
                break;

            case "418":
                addBuffAction(sender, SAC418(pp, sender));
                break;

            case "419":
                addBuffAction(sender, SAC419(pp, sender));
                break;

            case "420":
                addBuffAction(sender, SAC420(pp, sender));
                break;

            case "421":
                addBuffAction(sender, SAC421(pp, sender));
                break;

            case "422":
                addBuffAction(sender, SAC422(pp));
                break;

            case "423":
                addBuffAction(sender, SAC423(pp));
                break;

            case "424":
                addBuffAction(sender, SAC424(pp));
                break;

            case "425":
                addBuffAction(sender, SAC425(pp));
                break;

            case "426":
                addBuffAction(sender, SAC426(pp));
                break;

            case "427":
                addBuffAction(sender, SAC427(pp));
                break;

            case "428":
                addBuffAction(sender, SAC428(pp));
                break;

            case "429":
                addBuffAction(sender, SAC429(pp));
                break;

            case "430":
                addBuffAction(sender, SAC430(pp));
                break;

            case "431":
                addBuffAction(sender, SAC431(pp));
                break;

            case "432":
                addBuffAction(sender, SAC432(pp));
                break;

            case "435":
                foreach (Pet enemy in SC_FindTargets(sender, pp, true, true))
                {
                    // Each found target, not the sender, is passed as SAC435's first argument. The
                    // last SC_FindTargets flag is true here.
                    addBuffAction(enemy, SAC435(enemy, pp));
                }
                break;

            case "437":
                foreach (Pet enemy in SC_FindTargets(sender, pp, true, false))
                {
                    // The heal amount is computed from the target before its buff is added, so the
                    // new buff cannot change that stored value. Unlike cases 50 and 206, no
                    // Remove140 or WillDeadThisRound follows.
                    float value437 = SAC437Heal(enemy, pp);
                    addBuffAction(enemy, SAC437Buff(sender, pp, enemy));
                    if (enemy.IsEnemy)
                    {
                        healOnPet(value437, enemy, true, true);
                    }
                    else
                    {
                        healOnPlayer(value437, enemy);
                    }
                }
                if (isGlyphBuff)
                    sender.showEffectAfterMoveIn = true;
                break;

            case "438":
                addBuffAction(sender, SAC438(sender, pp));
                break;

            case "440":
                foreach (Pet target in SC_FindTargets(sender, pp, true, false))
                {
                    // Same pairing as case 75, using Restrict2. The two buffs are linked to each
                    // other before the sender and the target each receive theirs.
                    BuffNegative.Restrict2 buffA = SAC440(sender, pp, target);
                    BuffNegative.Restrict2 buffB = SAC440(target, pp, sender);
                    buffA.other = buffB;
                    buffB.other = buffA;
                    addBuffAction(sender, buffA);
                    addBuffAction(target, buffB);
                }
                break;

            case "442":
                // Cases 442, 448 and 449 repeat the slot-0 check for 139 and the glyph flag of the
                // 10/61/90 group, each with its own builder.
                if (PP_WhereS(pp, 0, 0) == 139)
                {
                    foreach (Pet target in SC_FindTargets(sender, pp, true, true))
                    {
                        addBuffAction(target, SAC442(sender, pp, target));
                    }
                }
                else
                {
                    foreach (Pet target in SC_FindTargets(sender, pp, true, false))
                    {
                        addBuffAction(target, SAC442(sender, pp, target));
                    }
                }
                if (isGlyphBuff)
                    sender.showEffectAfterMoveIn = true;
                break;

            case "443":
                foreach (Pet target in SC_FindTargets(sender, pp, true, false))
                {
                    SAC443(sender, pp, target);
                }
                break;

            case "444":
                foreach (Pet targetPlayerReceive in SC_FindTargets(sender, pp, true, false))
                {
                    SAC444(sender, pp, targetPlayerReceive);
                }
                break;

            case "445":
                foreach (Pet targetPlayerReceive in SC_FindTargets(sender, pp, true, false))
                {
                    SAC445(sender, pp, targetPlayerReceive);
                }
                break;

            case "446":
                foreach (Pet targetPlayerReceive in SC_FindTargets(sender, pp, true, false))
                {
                    // Reuses SAC172's BuffDodge and clears dodgeAttack before adding it. SAC172
                    // must return a buff here, because the result is dereferenced without a null
                    // check.
                    BuffDodge buff = SAC172(sender, pp, targetPlayerReceive);
                    buff.dodgeAttack = false;
                    addBuffAction(targetPlayerReceive, buff);
                }
                break;

            case "447":
                foreach (Pet pet in SC_FindTargets(sender, pp, true, false))
                {
                    addBuffAction(pet, SAC447(sender, pp, pet));
                }
                break;

            case "448":
                if (PP_WhereS(pp, 0, 0) == 139)
                {
                    foreach (Pet target in SC_FindTargets(sender, pp, true, true))
                    {
                        addBuffAction(target, SAC448(sender, pp, target));
                    }
                }
                else
                {
                    foreach (Pet target in SC_FindTargets(sender, pp, true, false))
                    {
                        addBuffAction(target, SAC448(sender, pp, target));
                    }
                }
                if (isGlyphBuff)
                    sender.showEffectAfterMoveIn = true;
                break;

            case "449":
                if (PP_WhereS(pp, 0, 0) == 139)
                {
                    foreach (Pet target in SC_FindTargets(sender, pp, true, true))
                    {
                        addBuffAction(target, SAC449(sender, pp, target));
                    }
                }
                else
                {
                    foreach (Pet target in SC_FindTargets(sender, pp, true, false))
                    {
                        addBuffAction(target, SAC449(sender, pp, target));
                    }
                }
                if (isGlyphBuff)
                    sender.showEffectAfterMoveIn = true;
                break;

            case "700":
                addBuffAction(sender, SAC700(sender, pp));
                break;

            case "701":
                addBuffAction(sender, SAC701(sender, pp));
                break;

            case "702":
                addBuffAction(sender, SAC702(sender, pp));
                break;

            case "703":
                foreach (Pet target in SAC703(sender, pp))
                {
                    addBuffAction(target, SAC703(sender, pp, target));
                }
                break;

            case "704":
                if (!isPassive || !sender.AnyBuff<Buff704>(true, false, true))
                {
                    addBuffAction(sender, SAC704(sender, pp));
                }
                break;

            case "705":
                // Cases 705 to 709 use the passive duplicate pattern with BuffPositive types
                // instead of numbered buff classes.
                if (!isPassive || !sender.AnyBuff<BuffPositive.NoDamage.Both>(true, false, true))
                {
                    addBuffAction(sender, SAC705(sender, pp));
                }
                break;

            case "706":
                if (!isPassive || !sender.AnyBuff<BuffPositive.NoDamage.NormalOnly>(true, false, true))
                {
                    addBuffAction(sender, SAC706(sender, pp));
                }
                break;

            case "707":
                if (!isPassive || !sender.AnyBuff<BuffPositive.NoDamage.SkillOnly>(true, false, true))
                {
                    addBuffAction(sender, SAC707(sender, pp));
                }
                break;

            case "708":
                if (!isPassive || !sender.AnyBuff<BuffPositive.PoisonReduce>(true, false, true))
                {
                    addBuffAction(sender, SAC708(sender, pp));
                }
                break;

            case "709":
                if (!isPassive || !sender.AnyBuff<BuffPositive.BurnReduce>(true, false, true))
                {
                    addBuffAction(sender, SAC709(sender, pp));
                }
                break;

            case "710":
                // Cases 710, 833, 2010 and 2012 call their builders only for their effect and add
                // nothing here.
                SAC710(sender, pp);
                break;

            case "801":
                {
                    // Cases 801 to 803, 815 and 817 each add a BuffBlockExchange.Round to the
                    // sender only when their builder returns one.
                    BuffBlockExchange.Round buff = SAC801(sender, pp);
                    if (buff != null)
                    {
                        addBuffAction(sender, buff);
                    }
                }
                break;

            case "802":
                {
                    BuffBlockExchange.Round buff = SAC802(sender, pp);
                    if (buff != null)
                    {
                        addBuffAction(sender, buff);
                    }
                }
                break;

            case "803":
                {
                    BuffBlockExchange.Round buff = SAC803(sender, pp);
                    if (buff != null)
                    {
                        addBuffAction(sender, buff);
                    }
                }
                break;

            case "804":
                if (!isPassive || !sender.AnyBuff<Buff804>(true, false, true))
                {
                    addBuffAction(sender, SAC804(sender, pp));
                }
                break;

            case "805":
                {
                    // Case 805 adds a new Buff805 that takes no values from pp.
                    Buff805 ba = new Buff805();
                    if (ba != null)
                    {
                        addBuffAction(sender, ba);
                    }
                }
                break;

            case "806":
                // Case 806 ignores isPassive. It skips whenever AnyBuff<Buff806>(true, true, true)
                // finds one on the sender.
                if (!sender.AnyBuff<Buff806>(true, true, true))
                {
                    addBuffAction(sender, SAC806(sender, pp));
                }
                break;

            case "807":
                if (!isPassive || !sender.AnyBuff<Buff807>(true, false, true))
                {
                    var ba = new Buff807();
                    addBuffAction(sender, ba);
                    // CheckBuffStatus runs on the sender after the new Buff807 has been handed to
                    // addBuffAction.
                    sender.CheckBuffStatus();
                }
                break;

            case "808":
                if (!isPassive || !sender.AnyBuff<Buff808>(true, false, true))
                {
                    addBuffAction(sender, SAC808(sender, pp));
                }
                break;

            case "809":
                if (!isPassive || !sender.AnyBuff<Buff809>(true, false, true))
                {
                    addBuffAction(sender, SAC809(sender, pp));
                }
                break;

            case "810":
                if (!isPassive || !sender.AnyBuff<Buff810>(true, false, true))
                {
                    addBuffAction(sender, SAC810(sender, pp));
                }
                break;

            case "811":
                {
                    Buff811 ba = new Buff811();
                    // AffectValues[0] is cast to int, which truncates toward zero: 3.9 gives 3 and
                    // -2.5 gives -2. Case 812 sets each.Value the same way.
                    ba.deadAttack.Value = (int)pp.AffectValues[0].Value;
                    addBuffAction(sender, ba);
                }
                break;

            case "812":
                {
                    Buff812 ba = new Buff812();
                    ba.each.Value = (int)pp.AffectValues[0].Value;
                    addBuffAction(sender, ba);
                }
                break;

            case "813":
                if (!isPassive || !sender.AnyBuff<Buff813>(true, false, true))
                {
                    addBuffAction(sender, SAC813(sender, pp));
                }
                break;

            case "814":
                if (!isPassive || !sender.AnyBuff<Buff814>(true, false, true))
                {
                    addBuffAction(sender, SAC814(sender, pp));
                }
                break;

            case "815":
                {
                    BuffBlockExchange.Round buff = SAC815(sender, pp);
                    if (buff != null)
                    {
                        addBuffAction(sender, buff);
                    }
                }
                break;

            case "816":
                if (!isPassive || !sender.AnyBuff<Buff816>(true, false, true))
                {
                    addBuffAction(sender, SAC816(sender, pp));
                }
                break;

            case "817":
                {
                    BuffBlockExchange.Round buff = SAC817(sender, pp);
                    if (buff != null)
                    {
                        addBuffAction(sender, buff);
                    }
                }
                break;

            case "818":
                addBuffAction(sender, SAC818(sender, pp));
                break;

            case "819":
                addBuffAction(sender, SAC819(sender, pp));
                break;

            case "820":
                addBuffAction(sender, SAC820(sender, pp));
                break;

            case "821":
                addBuffAction(sender, SAC821(sender, pp));
                break;

            case "822":
                {
                    // Cases 822, 823, 826 and 827 each add their buff to the sender only when the
                    // builder returns one.
                    BuffStraight buff = SAC822(sender, pp);
                    if (buff != null)
                    {
                        addBuffAction(sender, buff);
                    }
                }
                break;

            case "823":
                {
                    BuffStraight buff = SAC823(sender, pp);
                    if (buff != null)
                    {
                        addBuffAction(sender, buff);
                    }
                }
                break;

            case "824":
                // Case 824 adds three buffs to the sender, in the order A, B, C.
                addBuffAction(sender, SAC824A(sender, pp));
                addBuffAction(sender, SAC824B(sender, pp));
                addBuffAction(sender, SAC824C(sender, pp));
                break;

            case "825":
                // Applies only in the round the sender entered, when Mode.roundTotal equals
                // sender.petEntryRound. Case 829 uses the same test.
                if (Mode.roundTotal == sender.petEntryRound)
                    addBuffAction(sender, SAC825(sender, pp));
                break;

            case "826":
                {
                    BuffReborn buff = SAC826(sender, pp);
                    if (buff != null)
                    {
                        addBuffAction(sender, buff);
                    }
                }
                break;

            case "827":
                {
                    BuffDamageSpread buff = SAC827(sender, pp);
                    if (buff != null)
                    {
                        addBuffAction(sender, buff);
                    }
                }
                break;

            case "828":
                addBuffAction(sender, SAC828(sender, pp));
                break;

            case "829":
                if (Mode.roundTotal == sender.petEntryRound)
                    addBuffAction(sender, SAC829(sender, pp));
                break;

            case "830":
                addBuffAction(sender, SAC830(sender, pp));
                break;

            case "833":
                SAC833(sender, pp);
                break;

            case "834":
                {
                    // The candidates are every positive buff found by this system's GetAllBuffs,
                    // with fainting buffs ignored. The query is deferred until AddUnqiue reads it.
                    var possible = GetAllBuffs<Status_Buff>(true, false, true, false, ignoreFaintingBuff: true)
                            .Where(x => x.isPositive);

                    List<Pet> pets = new List<Pet>();
                    // AddUnqiue keeps each owner pet once, so a pet with several positive buffs
                    // counts only once. The list is then reordered by ShuffleList with the key
                    // "skill834" and the current round.
                    pets.AddUnqiue(possible.Select(x => x.pet));
                    pets = ShuffleList(pets, "skill834", Mode.round);

                    // Takes as many pets as the V value at slot 0, cast to int and defaulting to
                    // 0, so a missing value or 0 moves nothing. Take returns fewer pets when fewer
                    // exist. For example, 3 requested from 2 pets yields 2.
                    var pickSomes = pets.Take((int)PP_WhereV(pp, 0, 0f));
                    foreach (var pet in pickSomes)
                    {
                        if (pet)
                        {
                            // Only the pet's first positive buff that is neither passive nor a
                            // glyph effect is moved. A pet whose positive buffs are all passive or
                            // glyph effects keeps them.
                            var buff = pet.GetAllBuffs<Status_Buff>(true, true, true)
                                .FirstOrDefault(x => x.isPositive && !x.isPassive && !x.isGlyphEffect);
                            if (buff != null)
                            {
                                // The buff is removed first, so it is never on both pets at once.
                                // It is then set up again with its own core and the sender, marked
                                // as not yet displayed, added straight to the sender with
                                // sender.AddBuff instead of the delegate, and activated.
                                pet.RemoveBuff(buff);
                                buff.Setup(buff.core, sender, false);
                                buff.readyDisplayed = false;
                                sender.AddBuff(buff, true, true);
                                buff.ActiveBuff(true);
                            }
                        }
                    }
                }
                break;

            case "2010":
                SAC2010(sender, pp);
                break;

            case "2012":
                SAC2012(sender, pp);
                break;

            case "2021":
                {
                    var res = SAC2021(sender, pp);
                    // FirstRound is cleared before the buff is handed to addBuffAction.
                    res.FirstRound = false;
                    addBuffAction(sender, res);
                }
                break;

            case "2022":
                {
                    var res = SAC2022(sender, pp);
                    // Cases 2022, 2023 and 98009201 pass their result and isPassive to
                    // AddBlockDestroyBuff instead of the delegate, with no null check here.
                    AddBlockDestroyBuff(res, isPassive);
                }
                break;

            case "2023":
                {
                    var res = SAC2023(sender, pp);
                    AddBlockDestroyBuff(res, isPassive);
                }
                break;

            case "9999":
                foreach (var target in SAC9999(sender, pp))
                {
                    // The 9999 builder also receives isPassive and may return null. In that case
                    // the target gets nothing.
                    var buff = SAC9999(sender, pp, target, isPassive);
                    if (buff != null)
                    {
                        addBuffAction(target, buff);
                    }
                }
                break;

            case "98009201":
                {
                    var res = SAC98009201(sender, pp);
                    AddBlockDestroyBuff(res, isPassive);
                }
                break;
        }
        // Every case that breaks ends here, as does any ID with no case. Only the early returns
        // above can give the caller false.
        return true;
    }
    #endregion
}
