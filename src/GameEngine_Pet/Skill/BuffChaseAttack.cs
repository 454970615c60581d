/*
 * Gives the pet a number of extra follow-up attacks in each attack flow. Reset refills the
 * remaining count from hitTimes at Setup, at each round end and before each attack flow.
 * AfterAttack spends one each time the pet itself attacks while any remain. hitAgain tells callers
 * whether the attack that just finished used up a follow-up.
 */
using UnityEngine;
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
  //连击
  public class BuffChaseAttack : StatusLimit
  {
    public SecretInt hitTimes = (SecretInt)1;
    public SecretInt hitRemain = (SecretInt)0;

    public bool hitAgain = false;

    public SecretInt hitCount = (SecretInt)0;

    public BuffChaseAttack()
      : base()
    {
    }

    /// <summary>
    /// Hook for subclasses to scale follow-up damage; here the damage passes through unchanged.
    /// </summary>
    public virtual float GetChaseDamage(float damage)
    {
      return damage;
    }

    public override void Setup(CoreGameSystem core, Pet pet, bool passive)
    {
      base.Setup(core, pet, passive);
      isPositive = true;
      isNegative = false;
      affectId = 9;
      Reset();
    }

    private void Reset()
    {
      if (isEnd)
      {
        hitRemain = 0;
        hitAgain = false;
      }
      else
      {
        hitRemain.Value = hitTimes;
        hitAgain = hitRemain > 0;
      }

      hitCount.Value = 0;
    }

    public override void WhenRoundEnd()
    {
      base.WhenRoundEnd();
      Reset();
    }

    public override void BeforeAttackFlow()
    {
      base.BeforeAttackFlow();
      Reset();
    }

    public override void AfterAttack(Pet attacker, bool isSkill)
    {
      base.AfterAttack(attacker, isSkill);
      // hitAgain is read before the decrement. With hitTimes 1, the first own attack sets it true
      // and drops the remaining count to 0, and the next attack sets it false.
      hitAgain = hitRemain > 0;

      if (attacker == pet && hitAgain)
      {
        hitRemain--;
        hitCount++;
      }
    }

    public override string GetDescription()
    {
      return Localization.Format("buff_atk_extra", hitTimes);
    }

    public override void WriteFull(BattleBuffWriter writer)
    {
      base.WriteFull(writer);
      writer["times"] = new JSONData(hitTimes.Value);
      writer["remain"] = new JSONData(remain.Value);
      writer["count"] = new JSONData(hitCount.Value);
      writer["again"] = new JSONData(hitAgain);
    }
  }
}
