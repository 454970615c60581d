/*
 * Turns numbered skill effect entries (122–172 and 401–422) into status objects or immediate board
 * and skill changes, reading their settings from an EffectProperty_v2 through the PP_Where*
 * helpers by slot index. Many numbers come as an overload pair: one form returns the target pets
 * and the other builds the status for a single target. Most builders only fill fields and set a
 * duration through SetTiming, so the built object does nothing here until it is attached to a pet.
 * A few methods act at once and return a bool instead (SAC136, SAC137, SAC160Any, SAC412). State
 * shared with the rest of the class includes the blockReloadedOnce flag, the static Buff149
 * counters, Mode.round and Mode.actionTotal, and the _arcR random rolls.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System;
using LitJson;
using GameEngine_Pet.Skill;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public partial class CoreGameSystem
{
    #region 122-131
    public List<Pet> SAC122(Pet pet, EffectProperty_v2 pp)
    {
        return SC_FindTargets(pet, pp);
    }

    /// <summary>
    /// Attack +first value in the first unit for this round.
    /// </summary>
    public Buff122 SAC122(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        var buff = new Buff122();
        buff.whichAbility = BuffAbility.Which.Attack;
        // The value comes from slot 0 and the 1-round timing below limits the attack bonus to the
        // current round.
        buff.v = PP_WhereV(pp, 0, 10f);
        buff.u = PP_WhereU(pp, 0, 1);
        buff.SetTiming(1, SkillConditionUnit.Round);
        return buff;
    }

    public List<Pet> SAC123(Pet pet, EffectProperty_v2 pp)
    {
        return SC_FindTargets(pet, pp);
    }

    public StatusLimit SAC123(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        // Effects 123, 126 and 129 build their status the same way, through SAC_DataBuff with the
        // same slot arguments.
        return SAC_DataBuff(pet, target, pp, 0, 1, 1, 2, 2);
    }

    public StatusLimit SAC126(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        return SAC_DataBuff(pet, target, pp, 0, 1, 1, 2, 2);
    }

    /// <summary>
    /// Ice seal for the first value in the first unit.
    /// </summary>
    public BuffNegative.IceSeal SAC127(Pet pet, EffectProperty_v2 pp)
    {
        var buff = new BuffNegative.IceSeal();
        // The value slot is cast to int because it gives the length of the seal, and the unit slot
        // gives its kind.
        buff.SetTiming((int)PP_WhereV(pp, 0, 1f), PP_WhereU(pp, 0, 4));
        return buff;
    }

    /// <summary>
    /// Heals the first value in the first unit every second value rounds, for the third value in
    /// the second unit.
    /// </summary>
    public Buff128 SAC128(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        var buff = new Buff128();
        buff.v = PP_WhereV(pp, 0, 10f);
        buff.u = PP_WhereU(pp, 0, 1);
        // Slot 1 sets the heal interval, which is counted in rounds because the unit is fixed just
        // below. For example, V0 = 10, V1 = 2 and V2 = 6 with a battle unit heals 10 every 2
        // rounds over the set duration.
        buff.every = (int)PP_WhereV(pp, 1, 2f);
        buff.unit = SkillConditionUnit.Round;
        buff.SetTiming((int)PP_WhereV(pp, 2, 1f), PP_WhereU(pp, 1, (int)SkillConditionUnit.Battle));
        return buff;
    }

    public StatusLimit SAC129(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        return SAC_DataBuff(pet, target, pp, 0, 1, 1, 2, 2);
    }

    /// <summary>
    /// Every round the second value extra flame attacks of the first value in the first unit.
    /// </summary>
    public Buff130 SAC130(Pet pet, EffectProperty_v2 pp)
    {
        var buff = new Buff130();
        buff.v = PP_WhereV(pp, 0, 100f);
        buff.u = PP_WhereU(pp, 0, 1);
        // Slot 1 holds the number of extra flame attacks per round; the buff itself lasts one
        // battle.
        buff.round = (int)PP_WhereV(pp, 1, 1f);
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }

    /// <summary>
    /// After each attack the second value chained hits of the first value in the first unit.
    /// </summary>
    public Buff131 SAC131(Pet pet, EffectProperty_v2 pp)
    {
        var buff = new Buff131();
        buff.v = PP_WhereV(pp, 0, 100f);
        buff.u = PP_WhereU(pp, 0, 1);
        // Slot 1 holds the chain count, cast to int. A value of 2.7 becomes 2.
        buff.times = (int)PP_WhereV(pp, 1, 1f);
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }
    #endregion

    #region 132 本回合内攻击命中后获得x倍行动力 
    public Status_Buff SAC132(Pet pet, EffectProperty_v2 pp)
    {
        var buff = new Buff132();
        buff.SetTiming(1, SkillConditionUnit.Round);
        // The multiplier comes from slot 0 as an int, and the 1-round timing keeps it to this
        // round.
        buff.times = (int)PP_WhereV(pp, 0, 1);
        return buff;
    }
    #endregion

    #region 133 立即获得X%行动力 
    public Status_Buff SAC133(Pet pet, EffectProperty_v2 pp)
    {
        var buff = new Buff133();
        buff.SetTiming(1, SkillConditionUnit.Round);
        // Slot 0 is a whole percent that becomes a fraction here. For example, 25 becomes 0.25.
        buff.percent = (PP_WhereV(pp, 0, 1)) * 0.01f;
        return buff;
    }
    #endregion

    #region 134 行动力回损 
    public Status_Buff SAC134(Pet pet, EffectProperty_v2 pp)
    {
        var buff = new Buff134();
        buff.SetTiming(1, SkillConditionUnit.Round);
        // This uses the same percent to fraction step as SAC133, so a slot value of 40 gives 0.4.
        buff.percent = (PP_WhereV(pp, 0, 1)) * 0.01f;
        return buff;
    }
    #endregion

    #region 136 将指定范围的瞬间置换为指定范围的红、蓝、绿符石 
    protected bool SAC136(Pet pet, EffectProperty_v2 pp)
    {
        var choice = PP_WhereA(pp, 0, 2);
        var percent = (int)PP_WhereV(pp, 0, 1);
        var randomRange = PP_WhereR(pp, 0, 60);
        var randomRange2 = PP_WhereR(pp, 1, 70);
        // Two board ranges are scanned. The runes from the second range are merged into keepList
        // only when it found any, and keepList is then handed to the replacement routines.
        var keepList = SC_RunesInBoard(randomRange, true);
        var totalKeepList = SC_RunesInBoard(randomRange2, true);
        if (totalKeepList.Count > 0)
            keepList.AddUnqiue(totalKeepList);
        bool isChanged = false;
        // Enemy pets always take the automatic path, whatever choice the settings hold.
        if (pet.IsEnemy)
            choice = 2;
        if (choice == 1)
        {
            //玩家选择（0%-X%）随机符石
            isChanged = SC_RuneRemoveNegative(pet, keepList, percent, randomRange, randomRange2);
        }
        else if (choice == 2)
        {
            //AI选择（0%-X%）随机符石
            SC_RuneRemoveNegativeAuto(pet, keepList, percent, randomRange, randomRange2, true);
            // The automatic path reports a change without checking whether any rune was replaced.
            isChanged = true;
        }
        // Any choice other than 1 or 2 leaves the board untouched and returns false.
        return isChanged;
    }
    #endregion
    
    #region 137 将本次消除的符石（断层后）刷新为随机类型（重力与断层专用） 
    public bool SAC137(Pet pet, EffectProperty_v2 pp)
    {
        // The flag limits ReloadBlocks to one run until something clears blockReloadedOnce. Repeat
        // calls do nothing.
        if (!blockReloadedOnce)
        {
            ReloadBlocks();
            blockReloadedOnce = true;
        }
        // This returns false whether or not a reload happened.
        return false;
    }
    #endregion
    
    #region 142 战斗中每行动N次则消耗的Blood刷新。 
    public Status_Buff SAC142(Pet Pet, EffectProperty_v2 pp)
    {
        var buff = new Buff142();
        buff.SetTiming(1, SkillConditionUnit.Battle);
        // Slot 0 gives how many actions trigger a Blood refill, with 3 passed as the fallback.
        buff.refill = (int)PP_WhereV(pp, 0, 3);
        return buff;
    }
    #endregion
    
    #region 143 最多N个符石的Blood+X% 
    public Status_Buff SAC143(Pet Pet, EffectProperty_v2 pp)
    {
        var buff = new Buff143();
        // Slot 0 sets the rune count as a battle-unit duration. Slot 1 is a percent turned into a
        // fraction, so 100 becomes 1.0.
        buff.SetTiming((int)PP_WhereV(pp, 0, 1), SkillConditionUnit.Battle);
        buff.recovery = PP_WhereV(pp, 1, 100) / 100f;
        return buff;
    }
    #endregion
    
    #region 156 仅受指定属性符石的伤害 
    public Status_Buff SAC156(Pet Pet, EffectProperty_v2 pp)
    {
        var buff = new Buff156();
        // The allowed rune property comes from property slot 0. The flag below keeps skills from
        // removing this restriction.
        buff.damageOnlyRune = PP_WhereP(pp, 0, 0);
        buff.couldNotRemoveBySkill = true;
        return buff;
    }
    #endregion
    
    #region 157 仅受指定Clan的伤害 
    public Status_Buff SAC157(Pet Pet, EffectProperty_v2 pp)
    {
        var buff = new Buff157();
        // The allowed clan comes from clan slot 0 and, as with 156, the flag makes the buff immune
        // to skill removal.
        buff.damageOnlyClan = PP_WhereC(pp, 0);
        buff.couldNotRemoveBySkill = true;
        return buff;
    }
    #endregion
    
    #region 145 本回合受到的属性攻击伤害降低100% 
    public Status_Buff SAC145(Pet pet, EffectProperty_v2 pp)
    {
        var buff = new Buff145();
        // Only the duration is set, from slot 0 in rounds. The damage reduction itself lives in
        // Buff145.
        buff.SetTiming((int)PP_WhereV(pp, 0, 4), SkillConditionUnit.Round);
        return buff;
    }
    #endregion
    
    #region 147 X内使用的一次性道具追加一次效果 
    public Status_Buff SAC147(Pet pet, EffectProperty_v2 pp)
    {
        // Slot 0 is read as the last round the effect covers, and the current round counts as
        // well. For example, V0 = 5 in round 3 gives 5 - 3 + 1 = 3 rounds.
        int remainRound = (int)PP_WhereV(pp, 0, 1) - Mode.round + 1;
        if (remainRound > 0)
        {
            Buff147 buff = new Buff147();
            buff.SetTiming(remainRound, SkillConditionUnit.Round);
            return buff;
        }
        // Once the current round is past slot 0, no buff is made and the caller gets null.
        return null;
    }
    #endregion

    #region 149 X回合内玩家队伍行动力回复不少于1%(含以上) 
    public List<Pet> SAC149(Pet pet, EffectProperty_v2 pp) => SC_FindTargets(pet, pp);

    public Status_Buff SAC149(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        var buff = new Buff149();
        buff.SetTiming((int)PP_WhereV(pp, 0, 1), SkillConditionUnit.Round);
        // These are static counters shared by every Buff149, one per side. Each keeps the larger
        // of its current value and slot 1. For example, a stored 2 and a new 3 give 3, while a new
        // 1 leaves 2.
        if (target.IsPlayer)
            Buff149.remain_player = Mathf.Max(Buff149.remain_player, (int)PP_WhereV(pp, 1, 1));
        if (target.IsEnemy)
            Buff149.remain_enemy = Mathf.Max(Buff149.remain_enemy, (int)PP_WhereV(pp, 1, 1));
        return buff;
    }
    #endregion
    #region 151 追加一定时间内绝对防御 
    public Status_Buff SAC151(Pet pet, EffectProperty_v2 pp)
    {
        // The buff starts from the status that BuffFromID builds for ID 124 on the caster, and its
        // fields are then overwritten from the slots.
        Buff151 buff = (BuffFromID(pet, pet, 124) as Buff151);
        buff.v = PP_WhereV(pp, 0);
        // The ability slot is cast straight to the BuffAbility.Which enum. Slot 1 gives the cap
        // and slot 2 the duration in rounds.
        buff.which = (BuffAbility.Which)PP_WhereB(pp, 0);
        buff.max = PP_WhereV(pp, 1, 100);
        buff.SetTiming((int)PP_WhereV(pp, 2, 1), SkillConditionUnit.Round);
        return buff;
    }
    #endregion
    
    #region 159 Blood低于N%时补充Blood-X 
    public Status_Buff SAC159(Pet pet, EffectProperty_v2 pp)
    {
        Buff159 buff = new Buff159();
        buff.SetTiming(1, SkillConditionUnit.Battle);
        // Slot 0 is a whole-percent threshold stored as a fraction, so 50 becomes 0.5. Slot 1 is
        // the heal amount and slot 2 the round count.
        buff.below = PP_WhereV(pp, 0, 50) / 100f;
        buff.heal = PP_WhereV(pp, 1, 10);
        buff.round = (int)PP_WhereV(pp, 2, 3);
        return buff;
    }
    #endregion
    
    #region 153 每N步随机移动符石X次 
    public Status_Buff SAC153(Pet pet, EffectProperty_v2 pp,bool is158 = false)
    {
        var buff = new Buff153();
        buff.SetTiming(1, SkillConditionUnit.Battle);
        buff.every = (int)PP_WhereV(pp, 0, 3);
        buff.round = (int)PP_WhereV(pp, 1, 3);
        // Effect 158 reuses this builder and switches the counting unit to moves. Otherwise the
        // unit stays at whatever Buff153 sets by default.
        if(is158)
            buff.unit = SkillConditionUnit.Move;
        return buff;
    }
    #endregion

    
    #region 154 减少持续回合数
    public Status_Buff SAC154(Pet pet, EffectProperty_v2 pp)
    {
        var buff = new Buff154();
        // Slot 1 gives the duration in rounds and slot 0 the size of the reduction.
        buff.SetTiming((int)PP_WhereV(pp, 1, 1), SkillConditionUnit.Round);
        // The amount is negated so that it shortens durations. For example, V0 = 2 stores extra =
        // -2.
        buff.extra = (int)PP_WhereV(pp, 0, 1) * (-1);
        buff.couldNotRemoveBySkill = true;
        return buff;
    }
    #endregion

    #region 155 封禁技能使用 
    public Status_Buff SAC155(Pet pet, EffectProperty_v2 pp)
    {
        var buff = new Buff155();
        // The seal lasts slot 0 units of the kind held in unit slot 0.
        buff.SetTiming((int)PP_WhereV(pp, 0, 1), PP_WhereU(pp, 0, 4));
        return buff;
    }
    #endregion
    
    #region 160 使目标属性队伍的一名精灵的攻击的技能回合+X。 
    public bool SAC160Any(Pet pet, EffectProperty_v2 pp)
    {
        // Three pet ids are read from slots 0–2 as strings so they can be compared with
        // PetData.pet_id.
        var elvePetId_0 = ((int)PP_WhereV(pp, 0)).ToString();
        var elvePetId_1 = ((int)PP_WhereV(pp, 1)).ToString();
        var elvePetId_2 = ((int)PP_WhereV(pp, 2)).ToString();
        
        // An id of "0" marks a slot as having no requirement, so it counts as met before the team
        // is checked.
        var isNeed0 = elvePetId_0 == "0";
        var isNeed1 = elvePetId_1 == "0";
        var isNeed2 = elvePetId_2 == "0";        
        
        // Each requirement is met when any teammate on the caster's side has that pet id.
        foreach (var p in GetTeam(pet.IsPlayer, pet.IsEnemy))
        {
            isNeed0 |= p.PetData.pet_id == elvePetId_0;
            isNeed1 |= p.PetData.pet_id == elvePetId_1;
            isNeed2 |= p.PetData.pet_id == elvePetId_2;
        }

        // The result is true only when all three requirements are met. For example, ids 12, 0 and
        // 30 need pets 12 and 30 on the team.
        if (!isNeed0 || !isNeed1)
            return false;
        return isNeed2;
    }
    public List<Pet> SAC160(Pet pet, EffectProperty_v2 pp)
    {
        var amount = (int)PP_WhereV(pp, 3, 1);
        // The team is copied before shuffling, and the shuffle is keyed by the target random table
        // and Mode.actionTotal.
        var shuffleList = ShuffleList(new List<Pet>(GetTeam(pet.IsPlayer, pet.IsEnemy)), RandomTable.RT_KEY_TARGET, Mode.actionTotal);
        // Slot 3 sets how many pets are taken. Take returns the whole shuffled team when that
        // count is larger than the team.
        return shuffleList.Take(amount).ToList();
    }
    public Status_Buff SAC160(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        int targetskillId = PP_WhereS(pp, 0);
        float skillCD = PP_WhereV(pp, 4);
        int skillCDU = PP_WhereU(pp, 0);
        
        // The status to apply is chosen by skill slot 0 and built with value slot 4 and unit slot
        // 0. Slots 5 and unit slot 1 then set how long it lasts.
        var status = BuffFromID(pet, target, targetskillId, skillCD, skillCDU);
        status.SetTiming((int)PP_WhereV(pp, 5, 3), PP_WhereU(pp, 1, 4));
        return status;
    }
    #endregion
    
    

    #region 162 当队伍中存在任意3体属性，则攻击力大幅提升 
    public List<Pet> SAC162(Pet pet, EffectProperty_v2 pp, bool success)
    {
        int faction = 0;
        int buffID = 0;
        // The success flag chooses which set of faction and filter slots is used: index 0 on
        // success, index 1 otherwise.
        if (success)
        {
            faction = PP_WhereF(pp, 0, 2);
            buffID = PP_WhereM(pp, 0, 1);
        }
        else
        {
            faction = PP_WhereF(pp, 1, 2);
            buffID = PP_WhereM(pp, 1, 1);
        }
        // Only the faction and filter are passed. Property and clan are 0, and the remaining flags
        // match the call in SAC163 and SAC168.
        return SC_FindTargets(pet, faction, buffID, 0, 0, true, false, false, false, null);
    }

    public Status_Buff SAC162(Pet pet, EffectProperty_v2 pp, Pet target, bool success)
    {
        int id = 0;
        int v = 1; ;
        int u = 1;
        int t = 1;
        int t_u = (int)SkillConditionUnit.Battle;
        // On success the status is built from S0, V1, U0 and timed by V2 and U1. On failure it
        // uses S1, V3, U2 with timing V4 and U3. The defaults above are always overwritten.
        if (success)
        {
            id = PP_WhereS(pp, 0);
            v = (int)PP_WhereV(pp, 1);
            u = PP_WhereU(pp, 0);
            t = (int)PP_WhereV(pp, 2);
            t_u = PP_WhereU(pp, 1);
        }
        else
        {
            id = PP_WhereS(pp, 1);
            v = (int)PP_WhereV(pp, 3);
            u = PP_WhereU(pp, 2);
            t = (int)PP_WhereV(pp, 4);
            t_u = PP_WhereU(pp, 3);
        }

        // The value is truncated to int before it reaches BuffFromID, so 1.5 is passed as 1.
        var status = BuffFromID(pet, target, id, v, u);
        status.SetTiming(t, t_u);
        return status;
    }
    #endregion
    
    #region 163 场上存在3体属性时，将队伍中爆发回合大幅变动 
    public List<Pet> SAC163(Pet pet, EffectProperty_v2 pp)
    {
        int faction = 0;
        int buffID = 0;
        // Faction slot 0 and filter slot 0 choose the targets, as in the success branch of SAC162.
        faction = PP_WhereF(pp, 0, 2);
        buffID = PP_WhereM(pp, 0, 1);
        return SC_FindTargets(pet, faction, buffID, 0, 0, true, false, false, false, null);
    }

    public Status_Buff SAC163(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        int affectId  = (int)PP_WhereV(pp, 0);
        int affectArgs = PP_WhereR(pp);
        int factionCount  = (int)PP_WhereV(pp, 1);
        int duration = (int)PP_WhereV(pp, 2);
        int durationU = PP_WhereU(pp);
        
        // The status is a BloodCost. V0 goes into runeNum, the range slot into targetRune, V1 into
        // damageValue, and V2 with the unit slot sets the timing.
        var status = new BloodCost();
        status.runeNum = affectId;
        status.targetRune = affectArgs;
        status.damageValue = factionCount;
        status.SetTiming(duration, durationU);
        return status;
    }
    #endregion
    
    #region 168 队友存在某些BUFF时，追加X回合内对所有队友发动1次3个BUFF（会检测BUFF是否存在多少回合） 
    public List<Pet> SAC168(Pet pet, EffectProperty_v2 pp)
    {
        // Skill slot 0 names the buff to look for. Every buff returned by the broad GetAllBuffs
        // call is checked against it.
        int targetBuffId = PP_WhereS(pp, 0, 9);
        
        bool haveBuff = GetAllBuffs<Status_Buff>(true, true, true, false, true, true).Any(x => x.affectId == targetBuffId);
        if (haveBuff)
            return SC_FindTargets(pet, PP_WhereF(pp, 0, 1), PP_WhereM(pp, 0, 1), 0, 0, true, false, false, false, null);
        return new List<Pet>();
    }

    public List<Status_Buff> SAC168(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        // The three buffs use shifted skill slots. For example, pass one reads S1, V0 and U0, pass
        // two S2, V1 and U1, and pass three S3, V2 and U2. Skill slot 0 is left for the check in
        // the targeting overload.
        int i = 1;
        int j = 0;
        int k = 0;
        var buffs = new List<Status_Buff>();
        for (var index = 0; index < 3; index++)
        {
            var status = BuffFromID(pet, target, PP_WhereS(pp, i++), PP_WhereV(pp, j++), PP_WhereU(pp, k++));
            buffs.Add(status);
        }
        return buffs;
    }
    #endregion
    
    #region 170 Blood低于一定比例后，队伍中带有指定技能的一体精灵获得N回合内武力提升效果，同时玩家队伍的攻击力提升。 
    public List<Pet> SAC170(Pet pet, EffectProperty_v2 pp)
    {
        var targets = new List<Pet>();
        //队伍中带有指定技能的一体精灵获得N回合内武力提升效果
        targets.AddUnqiue(SC_FindTargets(pet, pp));
        //玩家队伍的攻击力提升
        targets.AddUnqiue(SC_FindTargets(pet, PP_WhereF(pp, 1, 2), PP_WhereM(pp, 1, 1), PP_WhereP(pp, 1, 0), PP_WhereC(pp, 1)));
        return targets;
    }

    public Status_Buff SAC170(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        var buff = new BuffAbility.Up();
        // Every target gets the same ability increase from the default ability, value and unit
        // slots. No timing is set here.
        buff.whichAbility = (BuffAbility.Which)PP_WhereB(pp);
        buff.v = PP_WhereV(pp);
        buff.u = PP_WhereU(pp);
        return buff;
    }
    #endregion

    
    #region 171 指定人物（顶替411效果）
    public List<Pet> SAC171(Pet pet, EffectProperty_v2 pp)
    {
        // Index 0 of each list is read directly, so each list needs at least one entry or the
        // indexer throws.
        var buffAffectC = pp.AffectCharacteristics[0].ID;
        var buffAffectP = pp.AffectPropertys[0].ID;
        var buffAffectF = pp.AffectClans[0].ID;
        return SC_FindTargets(pet, 1, buffAffectC, buffAffectP, buffAffectF);
    }
    protected Buff423 SAC171(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        // Value entries 0 and 1 are read directly. Entry 0 is also passed as the fallback to
        // PP_WhereV, and entry 1 gives the duration in battles.
        int activePercent = (int)(pp.AffectValues[0].Value);
        int duration = (int)(pp.AffectValues[1].Value);
        
        var buff = new Buff423();
        buff.activePercent = PP_WhereV(pp, 0, activePercent);
        buff.SetTiming(duration, (int)SkillConditionUnit.Battle);
        
        return buff;
    }
    #endregion
    
    #region 172 指定属性（顶替412效果） 
    public List<Pet> SAC172(Pet pet, EffectProperty_v2 pp)
    {
        var buffAffectC = pp.AffectFactions[0].ID;
        var buffAffectP = PP_WhereM(pp, 0, 2);
        return SC_FindTargets(pet, buffAffectC, buffAffectP);
    }
    protected BuffDodge SAC172(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        // V1 goes into the battle-unit timing, while the default value slot sets activePercent and
        // the L slot sets activeType.
        int activePercent = (int)PP_WhereV(pp, 1);
        
        var buff = new BuffDodge();
        buff.activePercent = PP_WhereV(pp); ;
        buff.activeType = PP_WhereL(pp);
        buff.SetTiming(activePercent, (int)SkillConditionUnit.Battle);
        
        return buff;
    }
    #endregion
    
    #region 138 回合开始时符石位置随机变换 
    public Status_Buff SAC138(Pet pet, EffectProperty_v2 pp)
    {
        var buff = new Buff138();
        // This only sets a one-battle lifetime. The rune shuffle itself lives in Buff138.
        buff.SetTiming(1, SkillConditionUnit.Battle);
        return buff;
    }
    #endregion
    
    #region 140 一定概率免疫对方BUFF效果
    public Status_Buff SAC140(Pet pet, EffectProperty_v2 pp, Pet target)
    {
        var buff = new Buff140();
        buff.SetTiming(1, SkillConditionUnit.Battle);
        // The primary and secondary value and unit pairs start out equal. Slot 0 passes 5 and unit
        // slot 0 passes 1 as fallbacks.
        buff.v2 = buff.v = PP_WhereV(pp, 0, 5);
        buff.u2 = buff.u = PP_WhereU(pp, 0, 1);
        buff.couldNotRemoveBySkill = true;
        return buff;
    }
    public void Remove140(Pet pet)
    {
        // Each Buff140 on the pet's side is marked ended. Its own pet then runs RemoveEndedBuffs,
        // so buffs on different pets are each cleared.
        foreach (var b in GetAllBuffs<Buff140>(pet.IsPlayer, pet.IsEnemy))
        {
            b.isEnd = true;
            b.pet.RemoveEndedBuffs();
        }
    }
                   
	#endregion


    #region 401 一定概率无视减伤（类岚风)

    public Status_Buff SAC401(Pet pet, EffectProperty_v2 pp)
    {
        var buff = new Buff401();
        // With effectNormal false, U0 sets the unit, V1 the value, and V0 the activation percent,
        // with 50 passed as the fallback.
        buff.effectNormal = false;
        buff.u = PP_WhereU(pp,0,1);
        buff.v = PP_WhereV(pp, 1, 10);
        buff.activePercent = PP_WhereV(pp, 0, 50);
        return buff;
    }

    #endregion
    #region 402 大于一定HP条件生效（类冰雪)
    public Status_Buff SAC402(Pet pet, EffectProperty_v2 pp)
    {
        HPConditionBuff buff = new HPConditionBuff();
        // The HP threshold is truncated to an int percent. The buff then carries the ID, value,
        // unit and faction of the status it grants.
        buff.hpPercent = (int)PP_WhereV(pp, 0, 50);
        buff.buffId = PP_WhereS(pp, 0, 9);
        buff.buffV = PP_WhereV(pp, 1, 100);
        buff.buffU = PP_WhereU(pp,0,1);
        buff.target = PP_WhereF(pp, 0, 1);
        return buff;
    }
    #endregion
    #region 403 小于一定HP条件生效 
    public Status_Buff SAC403(Pet pet, EffectProperty_v2 pp)
    {
        HPConditionBuff buff = new HPConditionBuff();
        buff.hpPercent = (int)PP_WhereV(pp, 0, 50);
        buff.buffId = PP_WhereS(pp, 0, 9);
        buff.buffV = PP_WhereV(pp, 1, 100);
        buff.buffU = PP_WhereU(pp, 0, 1);
        buff.target = PP_WhereF(pp, 0, 1);
        // This matches SAC402 field for field, except that higher is set to true.
        buff.higher = true;
        return buff;
    }
    #endregion
    
    #region 404 某种属性符石强化（类压力)
    public StatusLimit SAC404(Pet pet, EffectProperty_v2 pp)
    {
        Buff404 buff = new Buff404();
        // Two rune properties are cast to BlockType. The second has -1 as its fallback argument.
        buff.p1 = (BlockType)PP_WhereP(pp, 0, 1);
        buff.p2 = (BlockType)PP_WhereP(pp, 1, -1);
        buff.percentActive = PP_WhereV(pp, 0, 50);
        buff.v = PP_WhereV(pp, 1, 10);
        buff.u = PP_WhereU(pp,0,1);
        return buff;
    }
    #endregion
    #region 405 某种Clan强化 
    public StatusLimit SAC405(Pet pet, EffectProperty_v2 pp)
    {
        Buff405 buff = new Buff405();
        // Two clans come from clan slots 0 and 1, with the activation percent in V0 and the amount
        // in V1.
        buff.clan1 = PP_WhereC(pp, 0);
        buff.clan2 = PP_WhereC(pp, 1);
        buff.percentActive = PP_WhereV(pp, 0, 50);
        buff.v = PP_WhereV(pp, 1, 10);
        buff.u = PP_WhereU(pp,0,1);
        return buff;
    }
    #endregion
    #region 406 某种属性符石弱化 
    public StatusLimit SAC406(Pet pet, EffectProperty_v2 pp)
    {
        Buff406 buff = new Buff406();
        // The layout matches SAC404, with property slots 0 and 1 cast to BlockType.
        buff.property1 = (BlockType)PP_WhereP(pp, 0, 1);
        buff.property2 = (BlockType)PP_WhereP(pp, 1, -1);
        buff.percentActive = PP_WhereV(pp, 0, 50);
        buff.v = PP_WhereV(pp, 1, 10);
        buff.u = PP_WhereU(pp,0,1);
        return buff;
    }
    #endregion
    #region 407 某种Clan弱化
    public StatusLimit SAC407(Pet pet, EffectProperty_v2 pp)
    {
        Buff407 buff = new Buff407();
        // The layout matches SAC405, with clan slots 0 and 1, percent V0 and amount V1.
        buff.clan1 = PP_WhereC(pp, 0);
        buff.clan2 = PP_WhereC(pp, 1);
        buff.percentActive = PP_WhereV(pp, 0, 50);
        buff.v = PP_WhereV(pp, 1, 10);
        buff.u = PP_WhereU(pp,0,1);
        return buff;
    }
    #endregion
    #region 408 累计受到伤害增高X表示（武力扣除法则）
    public StatusLimit SAC408(EffectProperty_v2 pp)
    {
        Buff408 buff = new Buff408();
        // The ability slot has 4 as its fallback and is cast to BuffAbility.Which. No timing is
        // set.
        buff.whichAbility = (BuffAbility.Which)PP_WhereB(pp, 0, 4);
        buff.v = PP_WhereV(pp, 0, 10);
        buff.u = PP_WhereU(pp, 0, 1);
        return buff;
    }
    #endregion
    #region 409 反射伤害（复刻易怒)
    public StatusLimit SAC409(EffectProperty_v2 pp)
    {
        CounterBuff buff = new CounterBuff();
        // Only the reflect chance is set, from slot 0.
        buff.reflectChance = PP_WhereV(pp, 0, 50);
        return buff;
    }
    #endregion
    #region 410 受到攻击后按几率对攻击方附加一个可叠加的Buff(复刻噬能效果)
    public StatusLimit SAC410(EffectProperty_v2 pp)
    {
        Buff410 buff = new Buff410();
        buff.buffId = PP_WhereS(pp, 0, 9);
        buff.percentActive = PP_WhereV(pp, 0, 50);
        buff.buffV = PP_WhereV(pp, 1, 10);
        buff.buffU = PP_WhereU(pp, 0, 1);
        // The stacked status is described by skill slot 0 with V1 and U0 and lasts V2, cast to
        // int. V0 is the chance.
        buff.buffDuration = (int)PP_WhereV(pp, 2, 3);
        return buff;
    }
    #endregion
    #region 411 一定概率延长技能持续时间（影子，错觉效果) 
    public StatusLimit SAC411(EffectProperty_v2 pp, Pet target)
    {
        float percent = PP_WhereV(pp, 0, 50);
        StatusLimit limit = null;
        // The roll happens when the status is built, not when it triggers. On a failed roll the
        // method returns null and nothing is applied.
        if (_arcR.NextSuccess("SAC411", 100, percent))
        {
            BuffEffectExtend buff = new BuffEffectExtend();
            // The move-in effect flag is set on the target only when the roll succeeds.
            target.showEffectAfterMoveIn = true;
            buff.cdExtend = (int)PP_WhereV(pp, 1, 1);
            limit = buff;
        }
        return limit;
    }
    #endregion
    #region 412 一定概率减少技能CD( 仿造迅速效果) 
    public bool SAC412(EffectProperty_v2 pp, Pet pet)
    {
        float percent = PP_WhereV(pp, 0, 50);
        if (_arcR.NextSuccess("SAC412", 100, percent))
        {
            pet.showEffectAfterMoveIn = true;
            // The CD change is applied at once and negated, so V1 = 1 shortens the skill's CD by
            // 1. The result tells whether the roll succeeded.
            pet.runtimeSkill.AddExtraCD(-(int)PP_WhereV(pp, 1, 1));
            return true;
        }
        return false;
    }
    #endregion
    #region 413 二次元武器熟练度(老6效果) 
    public StatusLimit SAC413(EffectProperty_v2 pp,Pet pet)
    {
        Buff413 buff = new Buff413();
        // Slot 0 sets a count-based lifetime rather than a round-based one.
        buff.SetTiming((int)PP_WhereV(pp, 0, 1), SkillConditionUnit.Count);
        buff.v = PP_WhereV(pp, 1, 10);
        buff.u = PP_WhereU(pp,0,1);
        return buff;
    }
    #endregion
    #region 414 某种属性BUFF的有效性影响回合(老5效果) 
    public StatusLimit SAC414(EffectProperty_v2 pp, Pet pet)
    {
        var buff = new EnemyStatusConditionBuff();
        // A V0 of exactly 1 targets negative statuses and any other value targets positive ones.
        // For example, 1 gives false and 2 gives true.
        buff.targetPositive = PP_WhereV(pp, 0, 1) != 1;
        buff.activePercent = PP_WhereV(pp, 1, 50);
        buff.buffV = PP_WhereV(pp, 2, 10);
        buff.buffU = PP_WhereU(pp, 0, 1);
        buff.buffId = PP_WhereS(pp, 0, 9);
        return buff;
    }
    #endregion
    #region 暴击概率提升（不可叠加） 
    public StatusLimit SAC415(EffectProperty_v2 pp, Pet pet)
    {
        Buff415 buff = new Buff415();
        buff.critPercentWhenActivate = (int)PP_WhereV(pp, 1, 100);
        // Slot 0 sets both the affect count and the count-based lifetime, so the two start out
        // equal.
        buff.affectCount = (int)PP_WhereV(pp, 0, 1);
        buff.SetTiming((int)PP_WhereV(pp, 0, 1), SkillConditionUnit.Count);
        return buff;
    }
    #endregion
    #region 416 概率附加BUFF（自身或目标）
    public StatusLimit SAC416(EffectProperty_v2 pp, Pet pet)
    {
        Buff416 buff = new Buff416();
        buff.percentActive = PP_WhereV(pp, 0, 50);
        buff.buffV = PP_WhereV(pp, 1, 10);
        buff.buffU = PP_WhereU(pp,0,1);
        buff.buffId = PP_WhereS(pp, 0, 9);
        buff.buffDuration = (int)PP_WhereV(pp, 2, 3);
        int target = PP_WhereF(pp, 0, 1);
        // Faction codes 1 and 4 target the self. With the fallback of 1 the buff targets the self
        // by default.
        buff.targetSelf =target == 1 || target == 4;
        return buff;
    }
    #endregion
    #region 417 吸血
    public StatusLimit SAC417(EffectProperty_v2 pp, Pet pet)
    {
        Buff417 buff = new Buff417();
        // The percent is truncated to an int, so 12.5 becomes 12.
        buff.lifeStealPercent = (int)PP_WhereV(pp, 0, 20);
        return buff;
    }
    #endregion
    #region BUFF遣散(根据概率检测自身的BUFF数量来额外增加伤害) 
    public StatusLimit SAC418(EffectProperty_v2 pp, Pet pet)
    {
        var buff = new Buff418();
        // The fields match SAC410: chance V0, status from skill slot 0 with V1 and U0, and
        // duration V2.
        buff.percentActive = PP_WhereV(pp, 0, 50);
        buff.buffId = PP_WhereS(pp, 0, 9);
        buff.buffV = PP_WhereV(pp, 1, 10);
        buff.buffU = PP_WhereU(pp, 0, 1);
        buff.buffDuration = (int)PP_WhereV(pp, 2, 3);
        return buff;
    }
    #endregion
    #region 誓约守护 
    public StatusLimit SAC419(EffectProperty_v2 pp, Pet pet)
    {
        Buff419 buff = new Buff419();
        buff.percentActive = PP_WhereV(pp, 0, 50);
        // V0 is the activation chance and V1 the HP percent.
        buff.HpPercent = PP_WhereV(pp, 1, 10);
        return buff;
    }
    #endregion
    #region 无视伤害上限（永劫效果与限制射击）
    public StatusLimit SAC420(EffectProperty_v2 pp, Pet pet)
    {
        Buff420 buff = new Buff420();
        // The chance is truncated to an int. The value and unit slots set the amount.
        buff.percentActive = (int)PP_WhereV(pp, 0, 50);
        buff.v = PP_WhereV(pp, 1, 100);
        buff.u = PP_WhereU(pp, 0, 1);
        return buff;
    }
    #endregion
    #region 概率初次致命一击赋予BUFF影响的技能
    public StatusLimit SAC421(EffectProperty_v2 pp, Pet pet)
    {
        Buff421 buff = new Buff421();
        // Slot 0 sets a count-based lifetime. The granted status uses V1 as an int, U0, skill slot
        // 0 and duration V2.
        buff.SetTiming((int)PP_WhereV(pp, 0, 1), SkillConditionUnit.Count);
        buff.buffV = (int)PP_WhereV(pp, 1, 10);
        buff.buffU = PP_WhereU(pp, 0, 1);
        buff.buffId = PP_WhereS(pp, 0, 9);
        buff.duration = (int)PP_WhereV(pp, 2, 3);
        return buff;
    }
    #endregion
    
    #region 影响目标技能(360复刻)
    public StatusLimit SAC422(EffectProperty_v2 pp)
    {
        Buff422 buff = new Buff422();
        // Only the affected skill ID from skill slot 0 and the activation chance from V0 are set.
        buff.targetAffectId = PP_WhereS(pp, 0, 9);
        buff.activePercent = PP_WhereV(pp, 0, 50);
        return buff;
    }
    #endregion
}
