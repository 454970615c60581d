/*
 * Negative limited buff that hurts its owner by a share of a given attack damage. DoingDamage
 * records that damage, computes CalcVU with v2 and u2 over it, floors the result, and applies it
 * to the owner only when it is positive.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 434. 공격/피격 이후 DOT 데미지 발생
     */
    public class Buff434 : StatusLimit // 버프 434. 공격/피격 이후 DOT 데미지 발생
    {
        public float v2;
        public int u2;

        public int damage;
        public int attackDamage;

        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            this.isPositive = false;
            this.isNegative = true;
            this.defaultIcon = "s4";
        }

        public void DoingDamage(int attackDamage = 0)
        {
            // Must be stored first, because CalcDamage reads this field as its factor; the default
            // 0 yields no damage.
            this.attackDamage = attackDamage;
            this.damage = CalcDamage(v2, u2);
            if (damage > 0)
            {
                GiveDamage(pet, this.damage);
            }
        }

        public SecretInt CalcDamage(float v, int u)
        {
            return Mathf.FloorToInt(CalcVU(v, u, attackDamage));
        }

        public override string GetDescription()
        {
            return Localization.Format("buff_434_desc", DescVU(v2, u2));
        }
    }
}
