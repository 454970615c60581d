/*
 * When a unit dies before the game ends, its max HP, attack and recovery are added to this owner's
 * Ability. The owner's HP is then raised to recovery times the new max HP if that is higher than
 * current HP. A raise also refreshes the owner's HP bar and shows the bubble text.
 */
using System;

using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 143. 아군 유닛 본인 제외 사망시 생존자 전체에 최대 체력 1% 회복 효과 (본인 체력 비례)
     */
    public class Buff143 : StatusLimit // 버프 143. 아군 유닛 본인 제외 사망시 생존자 전체에 최대 체력 1% 회복 효과 (본인 체력 비례)
    {
        /// <summary>
        /// Fraction of max HP to restore; the default 1 restores to full and is shown as 100 in the
        /// description.
        /// </summary>
        public SecretFloat recovery = 1f;

        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            this.isPositive = true;
            this.isNegative = false;
            this.defaultIcon = "s1";
        }

        public override void SomeoneDead(Pet who)
        {
            if (!core._gameEnd)
            {
                base.SomeoneDead(who);

                // The stats are added on every death, so they accumulate over several deaths.
                var att = who.GetAbility(true);
                var me = pet.Ability;
                me.hpMax += att.hpMax;
                me.atk += att.atk;
                me.rhp += att.rhp;

                // Example: max HP 1000 plus 500 from the dead unit gives 1500; with recovery 1 and
                // current HP 800, HP becomes 1500.
                float hpmax = me.hpMax * recovery;
                if (hpmax.CompareTo(pet.GetHP()) > 0)
                {
                    pet.setHP(hpmax);
                    int hp;
                    int hpMax;
                    core.GetHP(pet, out hp, out hpMax);
                    // The enemy HP bar is refreshed only in PVP.
                    if (pet.IsPlayer)
                    {
                        core.ui.playerHpBar.Set(hp, hpMax, true);
                    }
                    else if (core.IsPVP)
                    {
                        core.ui.enemyHpBar.Set(hp, hpMax, true);
                    }
                    
                    core.displayBuffText(GetBubbleDesc(), pet);
                }
            }
        }

        public override string GetDescription()
        {
            return Localization.Format("buff_143_desc", (float)recovery * 100f);
        }

        public override string GetBubbleDesc()
        {
            return Localization.Get("buff_143_bubble");
        }
    }
}
