/*
 * Holds a percentage that changes how healing runes behave. This code only stores and saves the
 * value and sets the buff's sign and icon from it; Extra and Force differ only in their
 * description text.
 */
using UnityEngine;
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
  //回復寶珠轉化效果
  public class BuffDropHeal : StatusLimit
  {
    public SecretFloat percent = (SecretFloat)0f;

    public BuffDropHeal()
      : base()
    {
    }

    public override void Setup(CoreGameSystem core, Pet pet, bool passive)
    {
      base.Setup(core, pet, passive);
      // A percent of exactly zero counts as negative and gets the negative icon.
      isPositive = percent.Value.CompareTo(0f) > 0;
      isNegative = !isPositive;
      this.defaultIcon = isNegative ? "s4" : "s3";
    }

    public override void WriteFull(BattleBuffWriter writer)
    {
      base.WriteFull(writer);
      writer["pc"] = new JSONData(percent.Value.ToString("0.0##"));
    }

    //回復 %d 倍
    public class Extra : BuffDropHeal
    {
      public Extra()
        : base()
      {

      }
      public override string GetDescription()
      {
        return Localization.Format("buff_drop_heal_extra", percent.Value);
      }
    }

    //強制回合結束
    public class Force : BuffDropHeal
    {
      public Force()
        : base()
      {

      }
      public override string GetDescription()
      {
        return Localization.Format("buff_drop_heal_force", percent.Value);
      }
    }
  }
}
