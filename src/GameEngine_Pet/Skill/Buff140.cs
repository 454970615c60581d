using System.Linq;

using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 140. 전투 중 턴마다 n% 공격력 피해 (지속 1)
     */
    public class Buff140 : DOT // 버프 140. 전투 중 턴마다 n% 공격력 피해 (지속 1)
    {
        public override void AfterAttackEnd()
        {
            // Damage is recalculated after each attack, before the base applies it.
            this.damage = CalcDamage();
            base.AfterAttackEnd();
        }

        public override SecretInt CalcDamage(Pet from, Pet target, float v, int u)
        {
            // Uses the owner's own attack and v2/u2; the from, target, v and u arguments are not
            // used.
            var atk = pet.GetAttack(true);
            return Mathf.FloorToInt(CalcVU(v2, u2, atk));
        }

        public override string GetDescription()
        {
            return Localization.Format("buff_140_desc", BuffAbility.AbilityName(BuffAbility.Which.Attack), this.DescVU(v, u));
        }

        public override string GetBubbleDesc()
        {
            return Localization.Get("buff_140_bubble");
        }
    }
}
