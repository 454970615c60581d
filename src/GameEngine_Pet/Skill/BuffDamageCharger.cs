/*
 * Collects damage taken and passes it on as stored attack charge. AfterAttack adds each qualifying
 * hit to charger, and WhenMoveEnd adds the total to the pet's KeepingDamage and reports it to the
 * core.
 */
using UnityEngine;
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
  //攻击方伤害转换
  public class BuffDamageCharger : StatusLimit
  {
    public SecretInt charger = (SecretInt)0;

    public bool onlyMe = true;

    public BuffDamageCharger()
      : base()
    {
    }

    public override int AfterAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
    {
      base.AfterAttack(attacker, hitter, damage, isSkill);
      bool chargeIt = false;
      // With onlyMe, only hits on this pet count. Otherwise any hit on a player-side pet counts,
      // but only when this pet is also on the player side.
      chargeIt |= onlyMe && hitter == pet;
      chargeIt |= !onlyMe && hitter.IsPlayer && pet.IsPlayer;

      if (chargeIt)
      {
        charger += damage;
      }

      return 0;
    }

    public override void WhenMoveEnd()
    {
      base.WhenMoveEnd();
      if (charger > 0)
      {
        pet.KeepingDamage.Value += charger;
        core.SetPlayerAttackCharge(pet.PetData.SerialId, charger, true);
      }
    }

    public override string GetDescription()
    {
      return Localization.Get("buff_dmg_next");
    }

    public override void WriteFull(BattleBuffWriter writer)
    {
      base.WriteFull(writer);
      writer["charger"] = new JSONData(charger.Value);
      writer["me"] = new JSONData(onlyMe);
    }
  }
}
