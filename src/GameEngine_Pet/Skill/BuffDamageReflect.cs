/*
 * Sends part of the damage the pet takes back to the attacker. Each attack flow clears a running
 * sum, and AfterAttack works out the reflected amount for every hit on the living pet through the
 * virtual GetReflect. AfterReflect shows a text popup if anything was reflected during the flow.
 * The nested classes narrow when reflection applies: only normal attacks, only skills, or only
 * attackers whose rune matches a set one.
 */
using UnityEngine;
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
  //反傷
  public class BuffDamageReflect : StatusLimit
  {
    public SecretFloat v = (SecretFloat)0f;
    public SecretInt u = (SecretInt)0;

    /// <summary>
    /// Total reflected in the current attack flow. It is reset in BeforeAttackFlow and checked in
    /// AfterReflect to decide whether to show the popup.
    /// </summary>
    public SecretInt sum = (SecretInt)0;

    public BuffDamageReflect()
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

    public override void BeforeAttackFlow()
    {
      base.BeforeAttackFlow();
      sum.Value = 0;
    }

    public override int AfterAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
    {
      base.AfterAttack(attacker, hitter, damage, isSkill);

      var reflect = 0;

      if (hitter == this.pet && hitter.IsAlive())
      {
        // The fractional result is floored, so a computed reflection of 12.7 returns 12 and
        // anything under 1 returns nothing.
        reflect = Mathf.FloorToInt(GetReflect(damage, attacker.attackRune, isSkill));
        sum += reflect;
      }

      return reflect;
    }

    public override void AfterReflect(Pet pet, int damage)
    {
      base.AfterReflect(pet, damage);

      if (sum > 0)
      {
        core.displayBuffText(Localization.Get("dmgreflect"), this.pet, 0f);
      }
    }

    /// <summary>
    /// The base rule scales the incoming damage with v and u through CalcVU; only the subclasses
    /// use the rune and skill flags.
    /// </summary>
    public virtual float GetReflect(int damage, int rune, bool isSkill)
    {
      return CalcVU(v, u, damage);
    }

    public override string GetDescription()
    {
      return Localization.Get("buff_dmg_reflect") + DescVU(v, u);
    }

    public override void WriteFull(BattleBuffWriter writer)
    {
      base.WriteFull(writer);
      writer["v"] = new JSONData(v.Value.ToString("0.0##"));
      writer["u"] = new JSONData(u.Value);
      writer["sum"] = new JSONData(sum.Value);
    }

    //Normal Only
    public class NormalReflect : BuffDamageReflect
    {
      public NormalReflect()
        : base()
      {
      }

      public override float GetReflect(int damage, int rune, bool isSkill)
      {
        if (!isSkill)
        {
          return base.GetReflect(damage, rune, isSkill);
        }
        else
        {
          return 0f;
        }
      }

      public override string GetDescription()
      {
        return Localization.Get("buff_reflect_normal") + DescVU(v, u);
      }
    }

    //Skill Only
    public class SkillReflect : BuffDamageReflect
    {
      public SkillReflect()
        : base()
      {
      }

      public override float GetReflect(int damage, int rune, bool isSkill)
      {
        if (isSkill)
        {
          return base.GetReflect(damage, rune, isSkill);
        }
        else
        {
          return 0f;
        }
      }

      public override string GetDescription()
      {
        return Localization.Get("buff_reflect_skill") + DescVU(v, u);
      }
    }

    public class RuneReflect : BuffDamageReflect
    {
      public SecretInt rune = (SecretInt)0;
      public RuneReflect() : base()
      {
      }

      /// <summary>
      /// The rune parameter holds the attacker's rune and hides the field. The field is resolved
      /// through SC_RuneSR before the two are compared.
      /// </summary>
      public override float GetReflect(int damage, int rune, bool isSkill)
      {
        if (rune == (int)core.SC_RuneSR(this.rune))
        {
          return base.GetReflect(damage, rune, isSkill);
        }
        else
        {
          return 0f;
        }
      }

      public override string GetDescription()
      {
        return Localization.Format("buff_reflect_rune", Block.GetBlockName((BlockType)rune.Value)) + DescVU(v, u);
      }

      public override void WriteFull(BattleBuffWriter writer)
      {
        base.WriteFull(writer);
        writer["r"] = new JSONData(rune.Value);
      }
    }
  }
}
