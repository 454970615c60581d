/*
 * Marks a pet as keeping its combo. It is a positive effect whose icon depends on the pet's side,
 * and CouldKeep is always true here, though subclasses can override it.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
  //保留Combo
  public class BuffComboKeep : StatusLimit
  {
    public BuffComboKeep() : base()
    {
    }

    public override void Setup(CoreGameSystem core, Pet pet, bool passive)
    {
      base.Setup(core, pet, passive);
      isPositive = true;
      isNegative = false;
      this.defaultIcon = pet.IsPlayer ? "s1" : "s3";
      isEffect = true;
    }

    public virtual bool CouldKeep()
    {
      return true;
    }

    public override string GetDescription()
    {
      return Localization.Get("buff_keep_combo");
    }
  }
}
