/*
 * At every move start, before the base logic runs, checks whether the owner's HP ratio is below
 * the threshold. If it is, adds two effects lasting round rounds: a Stealth that inherits
 * Buff147's setup and a KeepHeal that restores part of max HP. Each effect is skipped if the owner
 * already has one, and with onceOnly set the trigger fires once.
 */
using System;

using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 159. 소유자의 체력이 설정치 미만일 때, n라운드동안 자신을 제외한 모든 유닛에게서 피격받지 않고, 매 라운드 시작시 기본체력 n%만큼 회복
     */
    public class Buff159 : StatusLimit // 버프 159. 소유자의 체력이 설정치 미만일 때, n라운드동안 자신을 제외한 모든 유닛에게서 피격받지 않고, 매 라운드 시작시 기본체력 n%만큼 회복
    {
        /// <summary>
        /// HP fraction threshold; 0.5 triggers below half and is shown as 50 in the description.
        /// </summary>
        public SecretFloat below = 0.5f;
        public SecretInt round = 1;
        public SecretFloat heal = 10f;
        public bool onceOnly = true;

        /// <summary>
        /// Times the trigger has fired; it increases even when both effects already existed.
        /// </summary>
        public SecretInt count = 0;

        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            this.isPositive = true;
            this.isNegative = false;
            this.defaultIcon = "s1";
            this.dontRemove = passive;
        }

        public override void WhenMoveStart()
        {
            BelowCheck();
            base.WhenMoveStart();
        }

        private void BelowCheck()
        {
            int hp;
            int hpMax;
            core.GetHP(pet, out hp, out hpMax);
            // Strictly below: 400 of 1000 (0.4) triggers at 0.5, while 500 of 1000 does not.
            if (((float)hp / (float)hpMax).CompareTo((float)below) < 0)
            {
                if (!onceOnly || count <= 0)
                {
                    if (!pet.AnyBuff<Buff159.Stealth>())
                    {
                        var no = new Buff159.Stealth();
                        no.SetTiming(round, SkillConditionUnit.Round);
                        no.isEffect = true;
                        core.AddBuff(pet, pet, no);
                        no.FirstRound = core.Mode.justBattleIn;
                    }

                    if (!pet.AnyBuff<Buff159.KeepHeal>())
                    {
                        var no = new Buff159.KeepHeal();
                        no.SetTiming(round, SkillConditionUnit.Round);
                        no.v = heal;
                        no.isEffect = true;
                        core.AddBuff(pet, pet, no);
                        no.FirstRound = core.Mode.justBattleIn;
                    }

                    count++;
                }
            }
            // Once a onceOnly buff has fired, it is hidden from the detail view.
            this.showOnDetail = !onceOnly || !(count > 0);
        }

        public override string GetDescription()
        {
            return Localization.Format("buff_159_desc", below.Value * 100f, heal.Value, round.Value);
        }

        public class Stealth : Buff147
        {

        }

        public class KeepHeal : BuffPositive.KeepHeal
        {
            public override void Heal()
            {
                int hp;
                int hpMax;
                core.GetHP(pet, out hp, out hpMax);
                // u is fixed at 1 here, and the factor is the current max HP, so the heal grows
                // with max HP.
                int heal = Mathf.FloorToInt(CalcVU(v, 1, hpMax));
                GiveHeal(pet, heal);
            }

            public override string GetDescription()
            {
                return Localization.Format("buff_continue_heal_max", this.UnitVU(every, unit), this.DescVU(v, u));
            }
        }
    }
}
