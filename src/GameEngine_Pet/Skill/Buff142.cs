/*
 * When any unit dies while the game is still running, this buff moves the dead unit's positive
 * buffs onto its owner and then empties both of the dead unit's buff lists. Passive buffs are
 * flagged so they are not removed. Limited buffs get their remaining count reset to refill before
 * they are re-attached and re-activated.
 */
using System.Collections.Generic;

using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 142. 아군 유닛 본인 제외 사망시 생존자 전체에 n 회 추가 부활
     */
    public class Buff142 : StatusLimit // Buff 142. 아군 유닛 본인 제외 사망시 생존자 전체에 n 회 추가 부활
    {
        /// <summary>
        /// Remaining count given to each transferred non-passive StatusLimit buff; default 3.
        /// </summary>
        public SecretInt refill = 3;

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

                // The passive and active lists are merged into one copy so a single pass handles
                // both, and the originals can be cleared after the loop.
                var buffs = new List<Status_Buff>();
                buffs.AddRange(who.buffPassive);
                buffs.AddRange(who.buffActives);

                foreach (var buff in buffs)
                {
                    // Negative buffs are not transferred and are dropped when the lists are
                    // cleared below.
                    if (buff.isPositive)
                    {
                        if (buff.isPassive)
                        {
                            buff.dontRemove = true; // 소환수 자체에는 붙을 수 있게
                        }
                        else if (buff is StatusLimit)
                        {
                            (buff as StatusLimit).SetRemain(refill);
                        }

                        // 복사
                        pet.AddBuff(buff);
                        // Reset after AddBuff so the moved buff is displayed again on its new
                        // owner.
                        buff.readyDisplayed = false;
                        buff.ActiveBuff(true);
                    }
                }

                who.buffPassive.Clear();
                who.buffActives.Clear();
            }
        }

        public override string GetDescription()
        {
            return Localization.Format("buff_142_desc", this.UnitVU(refill, SkillConditionUnit.Round));
        }
    }
}
