using System;
using System.Linq;

using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 151. 현재 스테이지에 등장 중인 적 유닛의 디버프 개수 따라 전투 중 지속 최대 공격력 n% 증가
     */
    public class Buff151 : BuffAbility.Up // 버프 151. 현재 스테이지에 등장 중인 적 유닛의 디버프 개수 따라 전투 중 지속 최대 공격력 n% 증가
    {
        public SecretFloat max = 0f;
        public BuffAbility.Which which = BuffAbility.Which.Attack;

        public override float CalcVU(float v, int u, float factor)
        {
            // The per-buff value is multiplied by the number of counted enemy buffs, then capped
            // at max; v 5 with 3 buffs gives 15, capped to 10 if max is 10.
            v *= CountEnemyBuff();
            if (v.CompareTo(max) > 0)
            {
                v = this.max;
            }
            // The factor passed in is ignored and replaced by the owner's stat for which.
            switch (which)
            {
                case BuffAbility.Which.HP:
                    factor = pet.GetHP();
                    break;

                case BuffAbility.Which.MaxHP:
                    factor = pet.GetMaxHP();
                    break;

                case BuffAbility.Which.Recovery:
                    factor = pet.GetRHP();
                    break;

                case BuffAbility.Which.Attack:
                case BuffAbility.Which.All:
                default:
                    factor = pet.GetAttack(false);
                    break;
            }

            return base.CalcVU(v, u, factor);
        }

        private int CountEnemyBuff()
        {
            int count = 0;

            // Glyph effects are excluded; only debuffs are counted.
            foreach (var buff in core.GetAllBuffs<Status_Buff>(pet.IsEnemy, pet.IsPlayer, true, false, true, true).Where(x => !x.isGlyphEffect))
            {
                if (!buff.isPositive)
                {
                    count++;
                }
            }

            return count;
        }

        public override string GetDescription()
        {
            return Localization.Format("buff_151_desc", BuffAbility.AbilityName(this.which), this.DescVU(v, u), DescVU(max, u), DescVU(v, u));
        }

        public override string GetBubbleDesc()
        {
            return Localization.Get("buff_151_bubble");
        }

        public override string GetDetailDesc()
        {
            // Same count and cap as CalcVU, so the popup shows the value in use.
            float res = Mathf.Min(v * CountEnemyBuff(), max);
            return Localization.Format("buff_151_pop", BuffAbility.AbilityName(this.which), this.DescVU(res, u), DescVU(max, u), DescVU(v, u));
        }
    }
}
