/*
 * Continuous heal: each Heal takes CalcVUHeal over the owner's current max HP, floors it to a
 * whole number, and gives that amount to the owner.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 96. 전투 중 지속 회복
     */
    public class Buff96 : BuffPositive.KeepHeal // 버프 96. 전투 중 지속 회복
    {
        public override void Heal()
        {
            int hp;
            int hpMax;
            core.GetHP(pet, out hp, out hpMax);
            int heal = Mathf.FloorToInt(CalcVUHeal(v, u, hpMax));
            GiveHeal(pet, heal);
        }

        public override string GetDescription()
        {
            return Localization.Format("buff_96_desc", this.DescVU(v, u));
        }
    }
}
