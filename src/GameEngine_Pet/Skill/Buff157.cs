/*
 * Works like the rune variant but keys on the attacker's clan. ReduceDamage reads the attacker's
 * clan ID through GetClan(true), returns 0 when it equals damageOnlyClan, and otherwise returns
 * the base result.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 157. 지정 클랜 데미지 무효
     */
    public class Buff157 : BuffPositive.NoDamage.Both // 버프 157. 지정 클랜 데미지 무효
    {
        public int damageOnlyClan;

        public override int ReduceDamage(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
        {
            // The attacker is dereferenced here, so this call needs a non-null attacker.
            var clan = attacker.GetClan(true).ID;
            if (clan != damageOnlyClan)
            {
                return base.ReduceDamage(attacker, victim, damage, rune, isSkill);
            }
            else
            {
                // 데미지 받지 않음
                return 0;
            }        
        }

        public override string GetDescription()
        {
            return Localization.Format("buff_157_desc", Pet.GetClanName(this.damageOnlyClan));
        }
    }
}
