/*
 * Defines a set of pet buffs built on StatusLimit, BuffAbility and related bases. It covers combo-
 * and move-driven heals through the shared Buff_Heal helper and attack bonuses scaled by HP ratio
 * or by team makeup. It also covers BuffBlockExchange, which converts or locks runes on the board;
 * its nested classes trigger it on hits, round ends or move starts. The buffs set their flags in
 * Setup where they override it, react to core battle callbacks, build localized descriptions and
 * write their settings out in WriteFull.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
  public abstract class Buff_Heal : StatusLimit
  {
    public SecretFloat heal = (SecretFloat)0f;

    protected Buff_Heal()
    {
    }

    /// <summary>
    /// Heal amounts are floored before being given, so 49.9 heals 49.
    /// </summary>
    protected void Heal(Pet pet, float heal)
    {
      GiveHeal(pet, Mathf.FloorToInt(heal));
    }

    public override void WriteFull(BattleBuffWriter writer)
    {
      base.WriteFull(writer);
      writer["heal"] = new JSONData(heal.Value.ToString("0.0##"));
    }
  }

  //當回合打出 %d%% 轉珠數的combo時，回復 %d%% 怪物的生命
  public class Buff52 : Buff_Heal
  {
    public SecretInt need = (SecretInt)1;
    public SecretFloat v = (SecretFloat)0f;
    public SecretInt u = (SecretInt)1;

    public Buff52()
      : base()
    {
    }

    public override void Setup(CoreGameSystem core, Pet pet, bool passive)
    {
      base.Setup(core, pet, passive);
      showOnDetail = true;
      isPositive = true;
      isNegative = false;
      this.defaultIcon = "s3";
    }

    public override void DestroyBlocksFinished()
    {
      base.DestroyBlocksFinished();

      // Checked at each DestroyBlocksFinished call against the current combo count.
      if (core.Mode.combo >= need)
      {
        // The HP maximum comes from the side this pet belongs to: the player total for a player
        // pet, otherwise the enemy total.
        var anotherSide = pet.IsPlayer;
        var max = anotherSide ? core.Mode.GetPlayerHPMax(true) : core.Mode.GetEnemyHPMax(true);
        heal = CalcVU(v, u, max);
        // The Kizuna boost is added on top of the computed heal, and the sum is stored in the heal
        // field before healing.
        if (pet.kizunaOpen || KizunaManager.Opened)
        {
          heal += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.ComboHeal>(pet, heal);
        }

        Heal(pet, heal);
      }
    }

    public override string GetDescription()
    {
      return Localization.Format("buff_52_desc", need, DescVU(v, u));
    }

    public override void WriteFull(BattleBuffWriter writer)
    {
      base.WriteFull(writer);
      writer["need"] = new JSONData(need.Value);
      writer["v"] = new JSONData(v.Value.ToString("0.0##"));
      writer["u"] = new JSONData(u.Value);
    }
  }
  //當 %d連或更高的combo時，依照超過 %d的倍率增加攻擊力
  public class Buff202 : Status_Combo
  {
    public SecretFloat v = (SecretFloat)0f;
    public SecretInt u = (SecretInt)1;
    public SecretInt upper = (SecretInt)1;

    public Buff202()
      : base()
    {
    }

    public override void BuffCombo(int combo)
    {
      base.BuffCombo(combo);

      var count = combo / eachCombo;

      if (count > 0)
      {
        var atk = 0f;
        var base2 = CalcVU(v, u, atk);
        if (base2 > (int)upper)
        {
          base2 = upper;
        }

        atk *= base2;
      }
    }

    /// <summary>
    /// The cap upper is formatted through DescVU with the same unit u as v.
    /// </summary>
    public override string GetDescription()
    {
      return Localization.Format("buff_202_desc",
        DescVU(v, u), DescVU(upper, u));
    }

    public override void WriteFull(BattleBuffWriter writer)
    {
      base.WriteFull(writer);
      writer["upper"] = new JSONData(upper.Value);
      writer["v"] = new JSONData(v.Value.ToString("0.0##"));
      writer["u"] = new JSONData(u.Value);
    }
  }

  /// <summary>
  /// Attack bonus that grows in steps of a base ability ratio. percent is read once in Setup, and
  /// each full step of "each" percentage points adds v times the attack.
  /// </summary>
  public class Buff205 : BuffAbility
  {
    public BuffAbility.Which baseAbility;
    public float each;
    float percent = 1f;

    public Buff205()
      : base()
    {
    }

    public override void Setup(CoreGameSystem core, Pet pet, bool passive)
    {
      base.Setup(core, pet, passive);
      isPositive = true;
      isNegative = false;
      this.whichAbility = BuffAbility.Which.Attack;
      this.affectId = 9;

      // percent is fixed here, so later HP changes do not change GetAttack or the description.
      percent = this.GetPercent(this.baseAbility);
    }

    #region implemented abstract members of GameEngine_Pet.Skill.BuffBase

    /// <summary>
    /// Only the HP base is handled, giving hp / hpMax clamped to 0..1. Any other base gives 0,
    /// which makes the bonus zero.
    /// </summary>
    protected float GetPercent(BuffAbility.Which baseOn)
    {
      if (baseOn == Which.HP)
      {
        var hp = 0;
        var hpMax = 1;
        core.GetHP(pet, out hp, out hpMax);
        return Mathf.Clamp01(hp / (float)hpMax);
      }
      return 0f;
    }

    public override string GetDescription()
    {
      var w = string.Empty;
      var dec = string.Empty;
      switch (this.whichAbility)
      {
        case BuffAbility.Which.Attack:
          w = Localization.Get("buff_atk");
          break;
        case BuffAbility.Which.HP:
          w = Localization.Get("buff_hp");
          break;
        case BuffAbility.Which.Recovery:
          w = Localization.Get("buff_rev");
          break;
      }

      // The decrease text wins when both flags are set, because it is checked second.
      if (isPositive)
        dec = Localization.Get("buff_inc");
      if (isNegative)
        dec = Localization.Get("buff_dec");

      var tmp = Mathf.Floor(percent * 100f / each);
      var dmg = tmp * (float)v;

      return w + dec + DescVU(dmg, u);
    }

    public override float GetAttack(float atk, BlockType blk = BlockType.ANY_COLOR)
    {
      // Example: 600 of 1000 HP gives percent 0.6. With each 10 that is floor(60 / 10) = 6 steps,
      // and v 0.05 returns atk * 0.3.
      var t = Mathf.Floor(percent * 100f / each);
      return atk * (float)this.v * t;
    }
    #endregion

    public override void WriteFull(BattleBuffWriter writer)
    {
      base.WriteFull(writer);
      writer["which"] = new JSONData((int)baseAbility);
      writer["each"] = new JSONData(each.ToString("0.0##"));
      writer["pc"] = new JSONData(percent.ToString("0.0##"));
    }
  }

  public class Buff207 : BuffAbility
  {
    public Buff207()
      : base()
    {
    }
  }

  //技能ＣＤ縮短/延伸
  public class Buff208 : Status_MaxCD
  {
    public Buff208() : base()
    {
    }
  }

  //依照友軍 __的專屬/屬性數量 1種 %d% 攻撃力提升
  public class Buff209 : BuffAbility
  {
    /// <summary>
    /// check caches the count. Once Count has run, clans and types hold its result and the team is
    /// not scanned again.
    /// </summary>
    public bool check = false;
    public SecretInt p = (SecretInt)0;
    public SecretInt c = (SecretInt)0;
    public SecretInt clans = (SecretInt)0;
    public SecretInt types = (SecretInt)0;

    public Buff209() : base()
    {
    }

    /// <summary>
    /// Counts distinct clan IDs that match c and distinct properties that match p across the team
    /// from GetTeam. The dictionaries act as sets, so a value shared by several pets counts once.
    /// Example: two pets of one matching clan plus one matching property give 1 + 1 = 2.
    /// </summary>
    private int Count()
    {
      if (!check)
      {
        var all = new List<Pet>(core.GetTeam(pet.IsPlayer, pet.IsEnemy, true));
        var clanDic = new Dictionary<int, bool>();
        var typeDic = new Dictionary<int, bool>();

        for (var i = 0; i < all.Count; i++)
        {
          foreach (PetClan clan in all[i].PetData.ClanList)
          {
            if (Pet.IsTargetClan(clan.ID, c))
            {
              clanDic[clan.ID] = true;
            }
          }

          {
            var property = all[i].GetProperty(true);
            if (Pet.IsTargetProperty(property, p))
            {
              var intProperty = (int)property;
              typeDic[intProperty] = true;
            }
          }
        }

        clans.Value = clanDic.Count;
        types.Value = typeDic.Count;

        check = true;
      }

      return clans + types;
    }

    /// <summary>
    /// Both the description and the value multiply v by the count, so v 10 with a count of 3 acts
    /// as 30.
    /// </summary>
    public override string DescVU(float v, int u)
    {
      return base.DescVU(v * Count(), u);
    }

    public override float CalcVU(float v, int u, float factor)
    {
      return base.CalcVU(v * Count(), u, factor);
    }

    public override void WriteFull(BattleBuffWriter writer)
    {
      base.WriteFull(writer);
      writer["p"] = new JSONData(p.Value);
      writer["c"] = new JSONData(c.Value);
      writer["pn"] = new JSONData(clans.Value);
      writer["cn"] = new JSONData(types.Value);
    }
  }

  //根据场上Combo提升回复力
  public class Buff212 : Buff_Heal
  {
    public SecretFloat v = (SecretFloat)0f;
    public SecretInt u = (SecretInt)1;

    public Buff212() : base()
    {
    }

    /// <summary>
    /// Each move end heals by CalcVUHeal applied to the stored heal amount. The Kizuna boost is
    /// added to that amount first when bonds are open.
    /// </summary>
    public override void WhenMoveEnd()
    {
      base.WhenMoveEnd();
      var amt = (float)this.heal;

      if (pet.kizunaOpen || KizunaManager.Opened)
      {
        amt += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.ComboHeal>(pet, amt);
      }

      Heal(pet, CalcVUHeal(v, u, amt));

    }

    public override string GetDescription()
    {
      return Localization.Format("buff_212_desc", DescVU(v, u));
    }

    public override void WriteFull(BattleBuffWriter writer)
    {
      base.WriteFull(writer);
      writer["v"] = new JSONData(v.Value.ToString("0.0##"));
      writer["u"] = new JSONData(u.Value);
    }

  }

  //覺醒珠自動轉換
  public class BuffBlockExchange : StatusLimit
  {
    /// <summary>
    /// Number of runes to convert or lock.
    /// </summary>
    public int howMany;
    /// <summary>
    /// 轉換前
    /// </summary>
    public int blockFrom;
    /// <summary>
    /// 轉換後
    /// </summary>
    public int blockTo;
    public bool isSpecial;
    //special rune add effect
    //鎖珠
    public bool addChain;
    public bool addRock;
    public bool addThorns;
    public bool addTrap;
    public bool addBomb;
    public int lockTurn;
    public bool withLevel = true;

    public BuffBlockExchange()
      : base()
    {
    }

    public override void Setup(CoreGameSystem core, Pet pet, bool passive)
    {
      base.Setup(core, pet, passive);
      isPositive = true;
      isNegative = false;
      this.defaultIcon = "s3";
    }

    public void Exchange()
    {
      if (howMany > 0)
      {
        // A special exchange for fewer than 35 runes switches the source selector to 99 before
        // candidates are picked.
        if (isSpecial && howMany < 35)
        {
          blockFrom = 99;
        }

        var from = core.SC_RunesInBoard(blockFrom, withLevel);
        if (isSpecial)
        {
          // Special locking is skipped entirely in PVP.
          if (core.IsPVP) return;
          var ctrl = core.blocks.appendage;

          if (ctrl.CouldAppend())
          {
            var some = new List<Block>();
            // Only blocks that don't already carry an appendage are candidates.
            some.AddRange(from, item => !ctrl.HasBlock(item));

            // When there are more candidates than howMany, the list is shuffled with the affect
            // random table key and trimmed to howMany.
            if (some.Count > howMany)
            {
              core.ShuffleList(some, RandomTable.RT_KEY_AFFECT, 0);
              some.RemoveExcess(howMany);
            }

            foreach (Block block in some)
            {
              // Only the first enabled lock kind is applied, in the order chain, rock, thorns,
              // trap, bomb. Thorns and bomb pass fixed arguments instead of lockTurn.
              if (addChain)
              {
                LockIt(ctrl.LockByChain(block, lockTurn));
              }
              else if (addRock)
              {
                LockIt(ctrl.LockByRock(block, lockTurn));
              }
              else if (addThorns)
              {
                LockIt(ctrl.LockByThorns(block, 1));
              }
              else if (addTrap)
              {
                LockIt(ctrl.LockByTrap(block));
              }
              else if (addBomb)
              {
                LockIt(ctrl.LockByBomb(block, 9));
              }
            }
          }
        }
        else
        {
          // A normal exchange passes the candidates, howMany and blockTo's colour to
          // SC_RuneSwapAuto.
          var color = core.SC_RuneSR(blockTo);
          core.SC_RuneSwapAuto(pet, from, howMany, color, false);
        }
      }
    }

    /// <summary>
    /// Hook called with each lock result; it does nothing here.
    /// </summary>
    protected virtual void LockIt(BlockLock locker)
    { }

    public override string GetDescription()
    {
      var A = string.Empty;
      var B = string.Empty;

      if (isSpecial)
      {
        A = Localization.Get("rune");
        if (addRock)
        {
          B = Localization.Get("rune_rock");
        }
        else if (addChain)
        {
          B = Localization.Get("rune_chain");
        }
        else if (addThorns)
        {
          B = Localization.Get("rune_thorn") + Localization.Format("rune_thorn_effect", Config.thornsDamage / 0.01f);
        }
        else if (addTrap)
        {
          B = Localization.Get("rune_trap");
        }
        else if (addBomb)
        {
          B = Localization.Get("rune_bomb");
        }
      }
      else
      {
        A = Block.GetRuneNameA(blockFrom);
        B = Block.GetRuneNameB(blockTo);
      }

      // A count of 35 or more uses the whole-board wording, with no number.
      if (howMany >= 35)
      {
        return Localization.Format("buff_rune_exchange_all", A, B);
      }
      else
      {
        return Localization.Format("buff_rune_exchange", howMany, A, B);
      }
    }

    public override void WriteFull(BattleBuffWriter writer)
    {
      base.WriteFull(writer);
      writer["num"] = new JSONData(howMany);
      writer["f"] = new JSONData(blockFrom);
      writer["t"] = new JSONData(blockTo);
      writer["special"] = new JSONData(isSpecial);
      writer["add1"] = new JSONData(addChain);
      writer["add2"] = new JSONData(addRock);
      writer["add3"] = new JSONData(addThorns);
      writer["add4"] = new JSONData(addTrap);
      writer["add5"] = new JSONData(addBomb);
      writer["turn"] = new JSONData(lockTurn);
    }

    #region 攻擊觸發
    public class Attack : BuffBlockExchange
    {
      public int eachAttack;
      public int hitCount;

      public Attack()
        : base()
      {

      }

      public override int AfterAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
      {
        base.AfterAttack(attacker, hitter, damage, isSkill);

        // Only hits that land on this pet are counted.
        if (hitter == pet)
        {
          hitCount++;
        }

        return 0;
      }

      public override void WhenMoveEnd()
      {
        base.WhenMoveEnd();

        // A step of zero or less disables the trigger and also avoids dividing by zero.
        if (eachAttack <= 0)
        {
          return;
        }

        // Example: eachAttack 3 and 7 hits give howMany 2, and 1 hit carries over to the next
        // move.
        howMany = hitCount / eachAttack;
        Exchange();
        hitCount %= eachAttack;
      }

      public override string GetDescription()
      {
        return Localization.Format("buff_every_hit_over", eachAttack) + base.GetDescription();
      }

      public override void WriteFull(BattleBuffWriter writer)
      {
        base.WriteFull(writer);
        writer["each"] = new JSONData(eachAttack);
        writer["hit"] = new JSONData(hitCount);
      }
    }
    #endregion

    #region 回合開始時觸發
    public class Round : BuffBlockExchange
    {
      public Round()
        : base()
      {
      }

      /// <summary>
      /// Runs an exchange at each round end.
      /// </summary>
      public override void WhenRoundEnd()
      {
        base.WhenRoundEnd();
        Exchange();
      }

      public override string GetDescription()
      {
        return Localization.Get("buff_every_round_start") + base.GetDescription();
      }
    }
    #endregion

    #region 受到掉寶珠前觸發
    public class Buff19 : BuffBlockExchange
    {
      /// <summary>
      /// Set by the first hit on this pet. From then on the buff stops exchanging and reports zero
      /// remaining.
      /// </summary>
      bool getHit;

      public Buff19() : base()
      {

      }

      /// <summary>
      /// An empty turn text hides the turn counter. GetRemain reports 99 until the pet is hit and 0
      /// after.
      /// </summary>
      public override string GetTurnRemain()
      {
        return string.Empty;
      }

      public override int GetRemain()
      {
        return getHit ? 0 : 99;
      }

      public override int AfterAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
      {
        base.AfterAttack(attacker, hitter, damage, isSkill);
        if (hitter == pet)
        {
          getHit = true;
          // The first hit on this pet deactivates the buff and marks it ended.
          ActiveBuff(false);
          isEnd = true;
        }
        return 0;
      }

      public override void WhenMoveStart()
      {
        base.WhenMoveStart();
        // Until that first hit, an exchange runs at every move start.
        if (!getHit)
        {
          Exchange();
        }
      }

      public override string GetDescription()
      {
        return Localization.Get("buff_every_move_start") + base.GetDescription();
      }
    }
    #endregion
  }
}
