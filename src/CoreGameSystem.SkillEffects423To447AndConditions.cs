/*
 * Turns effect parameters into buff objects and evaluates skill conditions for a block-matching
 * battle. The SAC builders read numbered value, unit and id slots of an EffectProperty_v2 and
 * return a configured StatusLimit or Restrict2. SAC435, SAC443, SAC444 and SAC445 also change the
 * target's current buffs, flagging them with isEnd and then calling RemoveEndedBuffs to drop them.
 * The SCC checks read block tallies from Mode cast to BattleMode_LinkGame, element ids of the team
 * or a target, or the round's best combo. Rune codes map to colour or special tallies in the same
 * way from SCC108 to SCC112, and code 55 is resolved through SC_RandomBaseRune.
 */
using UnityEngine;
using System;
using Debug = UnityEngine.Debug;
using System.Security.Cryptography;
using GameEngine_Pet.Skill;
using static GameEngine_Pet.Skill.BuffNegative;
using UnityEngine.UI;
public partial class CoreGameSystem : MonoBehaviour {

	#region - Skills -

  /// <summary>
  /// Only value slot 0 is read, into activePercent; the other fields of Buff423 keep whatever its
  /// constructor gives them.
  /// </summary>
  public StatusLimit SAC423(EffectProperty_v2 pp) {
    var buff = new Buff423();
    buff.activePercent = PP_WhereV(pp, 0, 50f);
    return buff;
  }

  /// <summary>
  /// revivePercent is divided by 100 while activePercent is not, so the two use different scales: a
  /// slot 1 value of 30 becomes 0.3 in revivePercent, whereas a slot 0 value of 50 stays 50 in
  /// activePercent.
  /// </summary>
  public StatusLimit SAC424(EffectProperty_v2 pp) {
    var buff = new Buff424();
    buff.activePercent = PP_WhereV(pp, 0, 50f);
    buff.revivePercent = PP_WhereV(pp, 1, 30f) / 100;
    return buff;
  }

  /// <summary>
  /// Value slots 0 to 3 feed percent, buffV, duration and remain in that order, id slot 0 fills
  /// buffId and unit slot 0 fills buffU. The int casts truncate duration and remain, so a value of
  /// 2.9 becomes 2.
  /// </summary>
  public StatusLimit SAC425(EffectProperty_v2 pp) {
    var buff = new Buff425();
    buff.percent = PP_WhereV(pp, 0, 50f);
    buff.buffId = PP_WhereS(pp, 0, 9);
    buff.buffV = PP_WhereV(pp, 1, 30f);
    buff.buffU = PP_WhereU(pp, 0, 1);
    buff.duration = (int)PP_WhereV(pp, 2, 3);
    buff.remain = (int)PP_WhereV(pp, 3, 4);
    return buff;
  }

  /// <summary>
  /// cdDelay is cast to int, truncating toward zero, so 1.5 yields 1 and 0.9 yields 0.
  /// </summary>
  public StatusLimit SAC426(EffectProperty_v2 pp) {
    var buff = new Buff426();
    buff.percentActive = PP_WhereV(pp, 0, 50f);
    buff.cdDelay = (int)PP_WhereV(pp, 1, 1f);
    return buff;
  }

  /// <summary>
  /// Copies value slot 0 and unit slot 0 into v and u with no scaling; SAC428 reads the same two
  /// slots and adds a truncated duration from value slot 1.
  /// </summary>
  public StatusLimit SAC427(EffectProperty_v2 pp) {
    var buff = new Buff427();
    buff.v = PP_WhereV(pp, 0, 0f);
    buff.u = PP_WhereU(pp, 0, 0);
    return buff;
  }

  public StatusLimit SAC428(EffectProperty_v2 pp) {
    var buff = new Buff428();
    buff.v = PP_WhereV(pp, 0, 0f);
    buff.u = PP_WhereU(pp, 0, 0);
    buff.duration = (int)PP_WhereV(pp, 1, 0);
    return buff;
  }

  /// <summary>
  /// Same shape as SAC423, but 0f rather than 50f is passed as the last argument for slot 0.
  /// </summary>
  public StatusLimit SAC429(EffectProperty_v2 pp) {
    var buff = new Buff429();
    buff.activePercent = PP_WhereV(pp, 0, 0f);
    return buff;
  }

  /// <summary>
  /// activePercent comes from value slot 0 and v from value slot 1, so the amount sits one slot
  /// later than in SAC427 and SAC428.
  /// </summary>
  public StatusLimit SAC430(EffectProperty_v2 pp) {
    var buff = new Buff430();
    buff.activePercent = PP_WhereV(pp, 0, 0f);
    buff.v = PP_WhereV(pp, 1, 0f);
    buff.u = PP_WhereU(pp, 0, 0);
    return buff;
  }

  /// <summary>
  /// Reads three value slots: 0 into activePercent, 1 into buffV and 2, truncated, into
  /// buffDuration. buffId and buffU come from slot 0 of the id and unit lists.
  /// </summary>
  public StatusLimit SAC431(EffectProperty_v2 pp) {
    var buff = new Buff431();
    buff.activePercent = PP_WhereV(pp, 0, 0f);
    buff.buffId = PP_WhereS(pp, 0, 0);
    buff.buffV = PP_WhereV(pp, 1, 0f);
    buff.buffU = PP_WhereU(pp, 0, 0);
    buff.buffDuration = (int)PP_WhereV(pp, 2, 0);
    return buff;
  }

  /// <summary>
  /// Builds a ChanceToAOEAttack rather than a numbered buff. targetCount is truncated from value
  /// slot 2, and targetF and targetM come from the F and M slots through PP_WhereF and PP_WhereM,
  /// with Single and Nearest passed as their last arguments.
  /// </summary>
  public StatusLimit SAC432(EffectProperty_v2 pp) {
    var buff = new ChanceToAOEAttack();
    buff.activePercent = PP_WhereV(pp, 0, 0f);
    buff.v = PP_WhereV(pp, 1, 0f);
    buff.u = PP_WhereU(pp, 0, 0);
    buff.targetCount = (int)PP_WhereV(pp, 2, 0f);
    buff.targetF = PP_WhereF(pp, 0, BuffSkillTargetMode.Single);
    buff.targetM = PP_WhereM(pp, 0, BuffSkillTargetModeValue.Nearest);
    return buff;
  }

  public StatusLimit SAC435(Pet target, EffectProperty_v2 pp) {
    // Before building, a Buff435 already on the target is ended so it is not kept beside the new
    // one: First() takes one match, its point is zeroed and isEnd set, and RemoveEndedBuffs drops
    // the flagged buffs.
    if (target.AnyBuff<Buff435>(ignoreSilent: true, ignoreWillRemove: true, ignoreLimited: true) == true) {
      var bf = target.GetAllBuffs<Buff435>(true, true, true).First();
      bf.point = 0;
      bf.isEnd = true;
      target.RemoveEndedBuffs();
    }
    var buff = new Buff435();
    buff.v = PP_WhereV(pp, 0, 1f);
    buff.u = PP_WhereU(pp, 0, 1);
    buff.v2 = PP_WhereV(pp, 2, 1f);
    buff.u2 = PP_WhereU(pp, 1, 1);
    // The timing length is the truncated value slot 1, counted in rounds. Value slot 2 is read
    // into v2 above it, so slot order differs from field order.
    buff.SetTiming((int)PP_WhereV(pp, 1, 1f), SkillConditionUnit.Round);
    return buff;
  }

  /// <summary>
  /// A unit id above zero in unit slot 0 is used with the truncated value slot 0 as the length; a
  /// unit id of zero or below replaces both with a length of 1 in Battle units. pet and target are
  /// stored as A and B.
  /// </summary>
  public Restrict2 SAC440(Pet pet, EffectProperty_v2 pp, Pet target) {
    var ts = (int)PP_WhereV(pp, 0, 1f);
    var tmu = PP_WhereU(pp, 0, 0);
    var skill = new Restrict2();
    if (tmu > 0)
      skill.SetTiming(ts, tmu);
    else
      skill.SetTiming(1, SkillConditionUnit.Battle);
    skill.A = pet;
    skill.B = target;
    return skill;
  }

  /// <summary>
  /// Flags positive buffs on the target, up to the floored count in value slot 0, and returns how
  /// many were flagged. Buffs with couldNotRemoveBySkill set are passed over and do not count.
  /// Because the limit check follows the increment, a limit of 0 or below still flags the first
  /// eligible buff: with rm 0, rmd becomes 1 and 1 &gt;= 0 ends the loop.
  /// </summary>
  protected int SAC443(Pet pet, EffectProperty_v2 pp, Pet target) {
    var rm = Mathf.FloorToInt(pp.AffectValues[0].Value);

    int rmd = 0;
    foreach (var bf in target.GetAllBuffs<Status_Buff>(ignoreBuff: true)) {
      if (bf.isPositive == true && bf.couldNotRemoveBySkill == false) {
        bf.isEnd = true;
        rmd++;
        if (rmd >= rm) break;
      }
    }

    // RemoveEndedBuffs runs once after the loop, and only when something was flagged; during
    // iteration only isEnd flags are set.
    if (rmd > 0)
      target.RemoveEndedBuffs();
    return rmd;
  }

  /// <summary>
  /// Lengthens the remaining time of every buff on the target whose JustAdd is false, by the
  /// floored value slot 1. Value slot 0 selects the buffs: 0 all, 1 only isPositive, 2 only
  /// isNegative; any other tag changes nothing. A positive buff with remain 3 and val 2 becomes 5
  /// under tags 0 and 1. Returns true when at least one buff was changed. A negative val shortens
  /// instead, without calling RemoveEndedBuffs.
  /// </summary>
  protected bool SAC444(Pet pet, EffectProperty_v2 pp, Pet target) {
    var tag = Mathf.FloorToInt(pp.AffectValues[0].Value);
    var val = Mathf.FloorToInt(pp.AffectValues[1].Value);
    bool result_done = false;
    foreach (var bf in target.GetAllBuffs<StatusLimit>(ignoreBuff: true)) {
      if (bf.JustAdd == false) {
        var info = 0;
        switch (tag) {
        case 0:
          info = bf.GetRemain();
          info += val;
          bf.SetRemain(info);
          result_done = true;
          break;
        case 1:
          if (bf.isPositive == true) {
            info = bf.GetRemain();
            info += val;
            bf.SetRemain(info);
            result_done = true;
          }
          break;
        case 2:
          if (bf.isNegative == true) {
            info = bf.GetRemain();
            info += val;
            bf.SetRemain(info);
            result_done = true;
          }
          break;
        }
      }
    }
    return result_done;
  }

  /// <summary>
  /// Mirror of SAC444 that subtracts val from the remaining time, with the same tag meaning and
  /// JustAdd skip. RemoveEndedBuffs is called right after each adjusted buff rather than once at
  /// the end. For example, remain 3 with val 5 gives -2 before that call.
  /// </summary>
  protected bool SAC445(Pet pet, EffectProperty_v2 pp, Pet target) {
    var tag = Mathf.FloorToInt(pp.AffectValues[0].Value);
    var val = Mathf.FloorToInt(pp.AffectValues[1].Value);
    bool result_done = false;
    foreach (var bf in target.GetAllBuffs<StatusLimit>(ignoreBuff: true)) {
      if (bf.JustAdd == false) {
        var info = 0;
        switch (tag) {
        case 0:
          info = bf.GetRemain();
          info -= val;
          bf.SetRemain(info);
          target.RemoveEndedBuffs();
          result_done = true;
          break;
        case 1:
          if (bf.isPositive == true) {
            info = bf.GetRemain();
            info -= val;
            bf.SetRemain(info);
            target.RemoveEndedBuffs();
            result_done = true;
          }
          break;
        case 2:
          if (bf.isNegative == true) {
            info = bf.GetRemain();
            info -= val;
            bf.SetRemain(info);
            target.RemoveEndedBuffs();
            result_done = true;
          }
          break;
        }
      }
    }
    return result_done;
  }

  /// <summary>
  /// Builds a positive buff holding the id and description of another buff: BuffFromID is called
  /// with id slot 0 only to read GetDescription into immuneBuffName, and the same id goes to
  /// immuneBuffId. The timing length is the truncated value slot 1 and its unit is unit slot 1's
  /// ID, so both lists need at least two entries. The truncated value slot 0 is passed to PP_WhereV
  /// as its third argument.
  /// </summary>
  protected Buff447 SAC447(Pet pet, EffectProperty_v2 pp, Pet target) {
    var prob = (int)pp.AffectValues[0].Value;
    var time = (int)pp.AffectValues[1].Value;
    var tm = pp.AffectUnits[1].ID;
    var skill = new Buff447();
    skill.isPositive = true;
    var _Params = BuffFromID(pet, target, PP_WhereS(pp, 0, 0));
    skill.immuneBuffName = _Params.GetDescription();
    skill.immuneBuffId = PP_WhereS(pp, 0, 0);
    skill.activePercent = PP_WhereV(pp, 0, prob);
    skill.SetTiming(time, tm);
    return skill;
  }

  /// <summary>
  /// Deterministic: maps the running move total onto 1 to 4, so moveTotal 10 gives 10 % 4 + 1 = 3.
  /// The int cast applies before the modulo, and the 1 to 4 range holds for a non-negative total.
  /// The rune checks below use it to replace code 55 with one of the single-colour codes.
  /// </summary>
  public int SC_RandomBaseRune() {
    return (int)Mode.moveTotal % 4 + 1;
  }

  /// <summary>
  /// Gives the counting unit for a condition by its type id; only "101" reads it from the data,
  /// from unit slot 0, and ids not listed get Unknown. SkillDelayTurns gives the matching count.
  /// </summary>
  public SkillConditionUnit SkillDelayTiming(EffectProperty_v2 codi) {
    string _id = codi.Type.ID;
    switch (_id) {
    case "101": //SCC101,
      return (SkillConditionUnit)codi.AffectUnits[0].ID;
    case "105": //SCC105,
      return SkillConditionUnit.Round;
    case "109": //SCC109,
      return SkillConditionUnit.Move;
    case "110": //SCC110,
      return SkillConditionUnit.Move;
    }
    return SkillConditionUnit.Unknown;
  }

  /// <summary>
  /// For "101" the count is the floored value slot 0, so 2.7 gives 2; every other id, listed or
  /// not, gives 1.
  /// </summary>
  public int SkillDelayTurns(EffectProperty_v2 codi) {
    string _id = codi.Type.ID;
    switch (_id) {
    case "101": //SCC101,
      return Mathf.FloorToInt(codi.AffectValues[0].Value);
    case "105": //SCC105,
      return 1;
    case "109": //SCC109,
      return 1;
    case "110": //SCC110,
      return 1;
    }
    return 1;
  }

  /// <summary>
  /// Returns false for every input, null or not.
  /// </summary>
  public bool SCC60(EffectProperty_v2 codi, SkillConditionUnit when) {
    if (codi == null)
      return false;
    return false;
  }

  /// <summary>
  /// True when the colour totals from the counter of the current unit reach amount, with SumLast
  /// called once per colour using before as its window. before must be positive and when must equal
  /// unit slot 0; Move, Round, Wave and Battle each pick their own counter, and any other unit
  /// yields false.
  /// </summary>
  public bool SCC101(EffectProperty_v2 codi, SkillConditionUnit when) {
    if (codi == null)
      return false;

    var before = Mathf.FloorToInt(codi.AffectValues[0].Value);
    var tm = codi.AffectUnits[0].ID;
    var amount = Mathf.FloorToInt(codi.AffectValues[1].Value);
    var count = codi.AffectPropertys[0].ID;
    if (before <= 0)
      return false;

    if ((int)when == tm) {
      BlockCounter counter = null;
      // The cast to BattleMode_LinkGame is dereferenced at once, so these branches require Mode to
      // be that type; otherwise the access throws NullReferenceException.
      if (when == SkillConditionUnit.Move)
        counter = (Mode as BattleMode_LinkGame).blocksThisMove;
      else if (when == SkillConditionUnit.Round)
        counter = (Mode as BattleMode_LinkGame).blocksThisRound;
      else if (when == SkillConditionUnit.Wave)
        counter = (Mode as BattleMode_LinkGame).blocksThisWave;
      else if (when == SkillConditionUnit.Battle)
        counter = (Mode as BattleMode_LinkGame).blocksThisBattle;
      if (counter != null) {
        var r = counter.SumLast(before, d => d.r);
        var b = counter.SumLast(before, d => d.b);
        var g = counter.SumLast(before, d => d.g);
        var y = counter.SumLast(before, d => d.y);

        // Property slot 0 picks the test: 1 to 4 one colour each, 7 any single colour reaching
        // amount, 8 the four colours added together. With r 3, b 1, g 0, y 2 and amount 4, code 7
        // fails but code 8 passes since 6 >= 4; other codes fall through to false.
        if (count == 1)
          return r >= amount;
        else if (count == 2)
          return b >= amount;
        else if (count == 3)
          return g >= amount;
        else if (count == 4)
          return y >= amount;
        else if (count == 7)
          return r >= amount || b >= amount || g >= amount || y >= amount;
        else if (count == 8)
          return r + b + g + y >= amount;
      }
    }
    return false;
  }

  /// <summary>
  /// Counts element ids 1 to 4 across every property of every pet in _myTeam and compares them with
  /// value slot 0, used here as the threshold. A pet holding two listed ids adds to both tallies:
  /// pets with {1} and {1, 2} give fire 2 and water 1, so code 1 with threshold 2 passes, and code
  /// 8 passes as 3 &gt;= 2.
  /// </summary>
  public bool SCC102(EffectProperty_v2 codi, SkillConditionUnit when) {
    if (codi == null)
      return false;

    var before = Mathf.FloorToInt(codi.AffectValues[0].Value);
    var tm = codi.AffectUnits[0].ID;
    var count = codi.AffectPropertys[0].ID;
    // A threshold of 0 or below returns false before counting, even though any tally would meet
    // it.
    if (before <= 0)
      return false;

    int element_fire = 0;
    int element_water = 0;
    int element_grass = 0;
    int element_light = 0;
    foreach (var petData in this._myTeam.PetList) {
      foreach (var status in petData.PropertyList) {
        if (status.ID == 1)
          element_fire++;
        else if (status.ID == 2)
          element_water++;
        else if (status.ID == 3)
          element_grass++;
        else if (status.ID == 4)
          element_light++;
      }
    }

    if (count == 1)
      return element_fire >= before;
    else if (count == 2)
      return element_water >= before;
    else if (count == 3)
      return element_grass >= before;
    else if (count == 4)
      return element_light >= before;
    else if (count == 7)
      return element_fire >= before || element_water >= before || element_grass >= before || element_light >= before;
    else if (count == 8)
      return element_fire + element_water + element_grass + element_light >= before;

    return false;
  }

  /// <summary>
  /// Negative test on the target's own property ids: codes 1 to 4 pass when the target lacks that
  /// id, 7 when it has none of the four, 8 when at least one is missing. A null condition, target
  /// or PetData gives false, as do unlisted codes.
  /// </summary>
  public bool SCC103(EffectProperty_v2 codi, Pet target) {
    if (codi == null || target == null || target.PetData == null)
      return false;

    var count = codi.AffectPropertys[0].ID;

    var property_fire = false;
    var property_water = false;
    var property_grass = false;
    var property_light = false;
    // Each flag is OR-ed across all properties, so it stays true once any entry matches, whatever
    // their order.
    foreach (var prop in target.PetData.PropertyList) {
      property_fire |= prop.ID == 1;
      property_water |= prop.ID == 2;
      property_grass |= prop.ID == 3;
      property_light |= prop.ID == 4;
    }

    if (count == 1)
      return property_fire == false;
    else if (count == 2)
      return property_water == false;
    else if (count == 3)
      return property_grass == false;
    else if (count == 4)
      return property_light == false;
    else if (count == 7)
      return !(property_fire || property_water || property_grass || property_light);
    else if (count == 8)
      return !(property_fire && property_water && property_grass && property_light);

    return false;
  }

  /// <summary>
  /// Passes only when checked at the Move unit and the round's largest combo from
  /// Mode.MaxComboInRound reaches the floored value slot 0; at any other unit it is false.
  /// </summary>
  public bool SCC105(EffectProperty_v2 codi, SkillConditionUnit when) {
    if (codi == null)
      return false;

    if (when == SkillConditionUnit.Move) {
      var v = Mathf.FloorToInt(codi.AffectValues[0].Value);
      var maxcbt = Mode.MaxComboInRound();
      return maxcbt >= v;
    }

    return false;
  }

  /// <summary>
  /// Positive counterpart of SCC103 with the same flags: codes 1 to 4 need that id present, 7 any
  /// of the four, 8 all four.
  /// </summary>
  public bool SCC107(EffectProperty_v2 codi, Pet target) {
    if (codi == null || target == null || target.PetData == null)
      return false;

    var count = codi.AffectPropertys[0].ID;

    var property_fire = false;
    var property_water = false;
    var property_grass = false;
    var property_light = false;
    foreach (var prop in target.PetData.PropertyList) {
      property_fire |= prop.ID == 1;
      property_water |= prop.ID == 2;
      property_grass |= prop.ID == 3;
      property_light |= prop.ID == 4;
    }

    if (count == 1)
      return property_fire == true;
    else if (count == 2)
      return property_water == true;
    else if (count == 3)
      return property_grass == true;
    else if (count == 4)
      return property_light == true;
    else if (count == 7)
      return property_fire || property_water || property_grass || property_light;
    else if (count == 8)
      return property_fire && property_water && property_grass && property_light;

    return false;
  }

  /// <summary>
  /// Like SCC101 but reads one summed CountSet from SumLast and tests the rune code in rune slot 0
  /// against amount. There is no guard on before being positive here, so the window value goes to
  /// SumLast as it is.
  /// </summary>
  public bool SCC108(EffectProperty_v2 codi, SkillConditionUnit when) {
    if (codi == null)
      return false;

    var before = Mathf.FloorToInt(codi.AffectValues[0].Value);
    var tm = codi.AffectUnits[0].ID;
    var _block = codi.AffectRunes[0].ID;
    var amount = Mathf.FloorToInt(codi.AffectValues[1].Value);

    if ((int)when == tm) {
      BlockCounter counter = null;
      if (when == SkillConditionUnit.Move)
        counter = (Mode as BattleMode_LinkGame).blocksThisMove;
      else if (when == SkillConditionUnit.Round)
        counter = (Mode as BattleMode_LinkGame).blocksThisRound;
      else if (when == SkillConditionUnit.Wave)
        counter = (Mode as BattleMode_LinkGame).blocksThisWave;
      else if (when == SkillConditionUnit.Battle)
        counter = (Mode as BattleMode_LinkGame).blocksThisBattle;
      if (counter != null) {
        BlockCounter.CountSet s = counter.SumLast(before);
        int r = s.r;
        int b = s.b;
        int g = s.g;
        int y = s.y;
        int _line1 = s.line1;
        int _line2 = s.line2;
        int _line3 = s.line3;
        int _bomb1 = s.bomb1;
        int _bomb2 = s.bomb2;
        int _bomb3 = s.bomb3;
        int _thunder1 = s.thunder1;
        int _thunder2 = s.thunder2;
        int _thunder3 = s.thunder3;
        int _heal1 = s.heal1;
        int _heal2 = s.heal2;
        int _heal3 = s.heal3;

        // Code 55 is swapped for a colour code 1 to 4 derived from the move total before the
        // switch.
        if (_block == 55)
          _block = this.SC_RandomBaseRune();

        // 1 to 4 and 51 to 54 are single colours, 5 the four colours, 7 all sixteen tallies, 9 to
        // 17 single heal, line and thunder tallies, 21, 32 and 22 the bomb tallies in that order,
        // 37 to 40 the colours minus one of them, and 41 the four tallies ending in 1. Codes not
        // listed return false.
        switch (_block) {
        case 1:
        case 51:
          return r >= amount;
        case 2:
        case 52:
          return b >= amount;
        case 3:
        case 53:
          return g >= amount;
        case 4:
        case 54:
          return y >= amount;
        case 5:
          return r + b + g + y >= amount;
        case 7:
          return r + b + g + y + _line1 + _line2 + _line3 + _bomb1 + _bomb2 + _bomb3 + _thunder1 + _thunder2 + _thunder3 + _heal1 + _heal2 + _heal3 >= amount;
        case 9:
          return _heal1 >= amount;
        case 10:
          return _heal2 >= amount;
        case 11:
          return _heal3 >= amount;
        case 12:
          return _line1 >= amount;
        case 13:
          return _line2 >= amount;
        case 14:
          return _line3 >= amount;
        case 15:
          return _thunder1 >= amount;
        case 16:
          return _thunder2 >= amount;
        case 17:
          return _thunder3 >= amount;
        case 21:
          return _bomb1 >= amount;
        case 32:
          return _bomb2 >= amount;
        case 22:
          return _bomb3 >= amount;
        case 37:
          return r + g + y >= amount;
        case 38:
          return b + g + y >= amount;
        case 39:
          return r + b + y >= amount;
        case 40:
          return r + b + g >= amount;
        case 41:
          return _line1 + _bomb1 + _thunder1 + _heal1 >= amount;
        }
      }
    }
    return false;
  }
  
  /// <summary>
  /// Returns how many whole multiples of plus the current move's tally holds for the rune code, by
  /// integer division: r 7 with plus 3 gives 2. It reads blocksThisMove.current whatever when is.
  /// plus must be non-zero, as integer division by zero throws DivideByZeroException; unknown codes
  /// return 0.
  /// </summary>
  public int SCC109(EffectProperty_v2 codi, SkillConditionUnit when) {
    if (codi == null)
      return 0;

    var plus = Mathf.FloorToInt(codi.AffectValues[0].Value);
    var tm = codi.AffectUnits[0].ID;
    var _block = codi.AffectRunes[0].ID;

    var counter = (Mode as BattleMode_LinkGame).blocksThisMove;
    int r = counter.current.r;
    int b = counter.current.b;
    int g = counter.current.g;
    int y = counter.current.y;
    int _line1 = counter.current.line1;
    int _line2 = counter.current.line2;
    int _line3 = counter.current.line3;
    int _bomb1 = counter.current.bomb1;
    int _bomb2 = counter.current.bomb2;
    int _bomb3 = counter.current.bomb3;
    int _thunder1 = counter.current.thunder1;
    int _thunder2 = counter.current.thunder2;
    int _thunder3 = counter.current.thunder3;
    int _heal1 = counter.current.heal1;
    int _heal2 = counter.current.heal2;
    int _heal3 = counter.current.heal3;

    // Same code-55 substitution as SCC108, and the switch uses the same rune codes, dividing
    // instead of comparing.
    if (_block == 55)
      _block = this.SC_RandomBaseRune();

    switch (_block) {
    case 1:
    case 51:
      return r / plus;
    case 2:
    case 52:
      return b / plus;
    case 3:
    case 53:
      return g / plus;
    case 4:
    case 54:
      return y / plus;
    case 5:
      return (r + b + g + y) / plus;
    case 7:
      return (r + b + g + y + _line1 + _line2 + _line3 + _bomb1 + _bomb2 + _bomb3 + _thunder1 + _thunder2 + _thunder3 + _heal1 + _heal2 + _heal3) / plus;
    case 9:
      return _heal1 / plus;
    case 10:
      return _heal2 / plus;
    case 11:
      return _heal3 / plus;
    case 12:
      return _line1 / plus;
    case 13:
      return _line2 / plus;
    case 14:
      return _line3 / plus;
    case 15:
      return _thunder1 / plus;
    case 16:
      return _thunder2 / plus;
    case 17:
      return _thunder3 / plus;
    case 21:
      return _bomb1 / plus;
    case 32:
      return _bomb2 / plus;
    case 22:
      return _bomb3 / plus;
    case 37:
      return (r + g + y) / plus;
    case 38:
      return (b + g + y) / plus;
    case 39:
      return (r + b + y) / plus;
    case 40:
      return (r + b + g) / plus;
    case 41:
      return (_line1 + _bomb1 + _thunder1 + _heal1) / plus;
    }
    return 0;
  }

  /// <summary>
  /// Threshold form of SCC109: the same current-move tallies and rune codes, true when the tally
  /// reaches plus; unknown codes give false.
  /// </summary>
  public bool SCC110(EffectProperty_v2 codi, SkillConditionUnit when) {
    if (codi == null)
      return false;

    var plus = Mathf.FloorToInt(codi.AffectValues[0].Value);
    var tm = codi.AffectUnits[0].ID;
    var _block = codi.AffectRunes[0].ID;

    var counter = (Mode as BattleMode_LinkGame).blocksThisMove;
    int r = counter.current.r;
    int b = counter.current.b;
    int g = counter.current.g;
    int y = counter.current.y;
    int _line1 = counter.current.line1;
    int _line2 = counter.current.line2;
    int _line3 = counter.current.line3;
    int _bomb1 = counter.current.bomb1;
    int _bomb2 = counter.current.bomb2;
    int _bomb3 = counter.current.bomb3;
    int _thunder1 = counter.current.thunder1;
    int _thunder2 = counter.current.thunder2;
    int _thunder3 = counter.current.thunder3;
    int _heal1 = counter.current.heal1;
    int _heal2 = counter.current.heal2;
    int _heal3 = counter.current.heal3;

    if (_block == 55)
      _block = this.SC_RandomBaseRune();

    switch (_block) {
    case 1:
    case 51:
      return r >= plus;
    case 2:
    case 52:
      return b >= plus;
    case 3:
    case 53:
      return g >= plus;
    case 4:
    case 54:
      return y >= plus;
    case 5:
      return r + b + g + y >= plus;
    case 7:
      return r + b + g + y + _line1 + _line2 + _line3 + _bomb1 + _bomb2 + _bomb3 + _thunder1 + _thunder2 + _thunder3 + _heal1 + _heal2 + _heal3 >= plus;
    case 9:
      return _heal1 >= plus;
    case 10:
      return _heal2 >= plus;
    case 11:
      return _heal3 >= plus;
    case 12:
      return _line1 >= plus;
    case 13:
      return _line2 >= plus;
    case 14:
      return _line3 >= plus;
    case 15:
      return _thunder1 >= plus;
    case 16:
      return _thunder2 >= plus;
    case 17:
      return _thunder3 >= plus;
    case 21:
      return _bomb1 >= plus;
    case 32:
      return _bomb2 >= plus;
    case 22:
      return _bomb3 >= plus;
    case 37:
      return r + g + y >= plus;
    case 38:
      return b + g + y >= plus;
    case 39:
      return r + b + y >= plus;
    case 40:
      return r + b + g >= plus;
    case 41:
      return _line1 + _bomb1 + _thunder1 + _heal1 >= plus;
    }
    return false;
  }

  /// <summary>
  /// Requires two rune codes, rune slots 0 and 1, to both reach amount within one SumLast window.
  /// b1 starts false, so after the first switch ORs in its test b1 equals that result, and the
  /// second switch then ANDs its test in.
  /// </summary>
  public bool SCC111(EffectProperty_v2 codi, SkillConditionUnit when) {
    if (codi == null)
      return false;

    var before = Mathf.FloorToInt(codi.AffectValues[0].Value);
    var tm = codi.AffectUnits[0].ID;
    var _block1 = codi.AffectRunes[0].ID;
    var _block2 = codi.AffectRunes[1].ID;
    var amount = Mathf.FloorToInt(codi.AffectValues[1].Value);

    if ((int)when == tm) {
      BlockCounter counter = null;
      if (when == SkillConditionUnit.Move)
        counter = (Mode as BattleMode_LinkGame).blocksThisMove;
      else if (when == SkillConditionUnit.Round)
        counter = (Mode as BattleMode_LinkGame).blocksThisRound;
      else if (when == SkillConditionUnit.Wave)
        counter = (Mode as BattleMode_LinkGame).blocksThisWave;
      else if (when == SkillConditionUnit.Battle)
        counter = (Mode as BattleMode_LinkGame).blocksThisBattle;
      if (counter != null) {
        BlockCounter.CountSet s = counter.SumLast(before);

        int r = s.r;
        int b = s.b;
        int g = s.g;
        int y = s.y;
        int _line1 = s.line1;
        int _line2 = s.line2;
        int _line3 = s.line3;
        int _bomb1 = s.bomb1;
        int _bomb2 = s.bomb2;
        int _bomb3 = s.bomb3;
        int _thunder1 = s.thunder1;
        int _thunder2 = s.thunder2;
        int _thunder3 = s.thunder3;
        int _heal1 = s.heal1;
        int _heal2 = s.heal2;
        int _heal3 = s.heal3;

        // An unknown first code leaves b1 false, so the whole check fails; an unknown second code
        // leaves b1 as the first result, so the check then rests on the first code alone.
        bool b1 = false;
        if (_block1 == 55)
          _block1 = this.SC_RandomBaseRune();

        switch (_block1) {
        case 1:
        case 51:
          b1 |= r >= amount;
          break;
        case 2:
        case 52:
          b1 |= b >= amount;
          break;
        case 3:
        case 53:
          b1 |= g >= amount;
          break;
        case 4:
        case 54:
          b1 |= y >= amount;
          break;
        case 5:
          b1 |= r + b + g + y >= amount;
          break;
        case 7:
          b1 |= r + b + g + y + _line1 + _line2 + _line3 + _bomb1 + _bomb2 + _bomb3 + _thunder1 + _thunder2 + _thunder3 + _heal1 + _heal2 + _heal3 >= amount;
          break;
        case 9:
          b1 |= _heal1 >= amount;
          break;
        case 10:
          b1 |= _heal2 >= amount;
          break;
        case 11:
          b1 |= _heal3 >= amount;
          break;
        case 12:
          b1 |= _line1 >= amount;
          break;
        case 13:
          b1 |= _line2 >= amount;
          break;
        case 14:
          b1 |= _line3 >= amount;
          break;
        case 15:
          b1 |= _thunder1 >= amount;
          break;
        case 16:
          b1 |= _thunder2 >= amount;
          break;
        case 17:
          b1 |= _thunder3 >= amount;
          break;
        case 21:
          b1 |= _bomb1 >= amount;
          break;
        case 32:
          b1 |= _bomb2 >= amount;
          break;
        case 22:
          b1 |= _bomb3 >= amount;
          break;
        case 37:
          b1 |= r + g + y >= amount;
          break;
        case 38:
          b1 |= b + g + y >= amount;
          break;
        case 39:
          b1 |= r + b + y >= amount;
          break;
        case 40:
          b1 |= r + b + g >= amount;
          break;
        case 41:
          b1 |= _line1 + _bomb1 + _thunder1 + _heal1 >= amount;
          break;
        }

        // When both codes are 55 they resolve to the same colour, as both draw on the same move
        // total.
        if (_block2 == 55)
          _block2 = this.SC_RandomBaseRune();

        switch (_block2) {
        case 1:
        case 51:
          b1 &= r >= amount;
          break;
        case 2:
        case 52:
          b1 &= b >= amount;
          break;
        case 3:
        case 53:
          b1 &= g >= amount;
          break;
        case 4:
        case 54:
          b1 &= y >= amount;
          break;
        case 5:
          b1 &= r + b + g + y >= amount;
          break;
        case 7:
          b1 &= r + b + g + y + _line1 + _line2 + _line3 + _bomb1 + _bomb2 + _bomb3 + _thunder1 + _thunder2 + _thunder3 + _heal1 + _heal2 + _heal3 >= amount;
          break;
        case 9:
          b1 &= _heal1 >= amount;
          break;
        case 10:
          b1 &= _heal2 >= amount;
          break;
        case 11:
          b1 &= _heal3 >= amount;
          break;
        case 12:
          b1 &= _line1 >= amount;
          break;
        case 13:
          b1 &= _line2 >= amount;
          break;
        case 14:
          b1 &= _line3 >= amount;
          break;
        case 15:
          b1 &= _thunder1 >= amount;
          break;
        case 16:
          b1 &= _thunder2 >= amount;
          break;
        case 17:
          b1 &= _thunder3 >= amount;
          break;
        case 21:
          b1 &= _bomb1 >= amount;
          break;
        case 32:
          b1 &= _bomb2 >= amount;
          break;
        case 22:
          b1 &= _bomb3 >= amount;
          break;
        case 37:
          b1 &= r + g + y >= amount;
          break;
        case 38:
          b1 &= b + g + y >= amount;
          break;
        case 39:
          b1 &= r + b + y >= amount;
          break;
        case 40:
          b1 &= r + b + g >= amount;
          break;
        case 41:
          b1 &= _line1 + _bomb1 + _thunder1 + _heal1 >= amount;
          break;
        }
        return b1;
      }
    }
    return false;
  }

  /// <summary>
  /// As SCC111 with four rune codes (AffectRunes 0 to 3): every one of them needs the shared
  /// amount over the last `before` entries of the counter of unit `when`.
  /// </summary>
  public bool SCC112(EffectProperty_v2 codi, SkillConditionUnit when) {
    if (codi == null)
      return false;

    var before = Mathf.FloorToInt(codi.AffectValues[0].Value);
    var tm = codi.AffectUnits[0].ID;
    var amount = Mathf.FloorToInt(codi.AffectValues[1].Value);

    // Unlike SCC111, a unit mismatch returns early here; the counter selection matches SCC101, and
    // there is no guard on before.
    if ((int)when != tm)
      return false;
    BlockCounter counter = null;
    if (when == SkillConditionUnit.Move)
      counter = (Mode as BattleMode_LinkGame).blocksThisMove;
    else if (when == SkillConditionUnit.Round)
      counter = (Mode as BattleMode_LinkGame).blocksThisRound;
    else if (when == SkillConditionUnit.Wave)
      counter = (Mode as BattleMode_LinkGame).blocksThisWave;
    else if (when == SkillConditionUnit.Battle)
      counter = (Mode as BattleMode_LinkGame).blocksThisBattle;
    if (counter == null)
      return false;

    BlockCounter.CountSet s = counter.SumLast(before);
    // AffectRunes must hold at least four entries. The loop stops at the first code whose count is
    // below amount, and an unknown code counts -1, which fails any amount of 0 or more.
    for (int i = 0; i < 4; i++) {
      if (SCC_RuneCount(s, codi.AffectRunes[i].ID) < amount)
        return false;
    }
    return true;
  }

  /// <summary>
  /// The count of rune code `code` in s, with the codes of SCC111; an unknown code counts -1 so
  /// it never meets an amount.
  /// </summary>
  private int SCC_RuneCount(BlockCounter.CountSet s, int code) {
    // Code 55 becomes 1 to 4 first; the case list matches the rune switches of SCC108 to SCC111,
    // so a code added there must be added here too for SCC112 to agree.
    if (code == 55)
      code = this.SC_RandomBaseRune();
    switch (code) {
    case 1: case 51: return s.r;
    case 2: case 52: return s.b;
    case 3: case 53: return s.g;
    case 4: case 54: return s.y;
    case 5: return s.r + s.b + s.g + s.y;
    case 7: return s.r + s.b + s.g + s.y + s.line1 + s.line2 + s.line3 + s.bomb1 + s.bomb2 + s.bomb3 + s.thunder1 + s.thunder2 + s.thunder3 + s.heal1 + s.heal2 + s.heal3;
    case 9: return s.heal1;
    case 10: return s.heal2;
    case 11: return s.heal3;
    case 12: return s.line1;
    case 13: return s.line2;
    case 14: return s.line3;
    case 15: return s.thunder1;
    case 16: return s.thunder2;
    case 17: return s.thunder3;
    case 21: return s.bomb1;
    case 32: return s.bomb2;
    case 22: return s.bomb3;
    case 37: return s.r + s.g + s.y;
    case 38: return s.b + s.g + s.y;
    case 39: return s.r + s.b + s.y;
    case 40: return s.r + s.b + s.g;
    case 41: return s.line1 + s.bomb1 + s.thunder1 + s.heal1;
    }
    return -1;
  }
  #endregion
}
