/*
 * Handles one rune separately: ReduceDamage returns 0 when the hit's rune equals damageOnlyRune
 * and otherwise returns the result of the base NoDamage.Both logic.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 156. 지정 속성 데미지 무효
     */
    public class Buff156 : BuffPositive.NoDamage.Both // 버프 156. 지정 속성 데미지 무효
    {
        /// <summary>
        /// Rune id compared with the hit's rune; also used for the rune name in the description.
        /// </summary>
        public int damageOnlyRune;

        public override int ReduceDamage(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
        {
            if (damageOnlyRune != rune)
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
            return Localization.Format("buff_156_desc", Pet.GetRuneName(this.damageOnlyRune));
        }
    }
}
