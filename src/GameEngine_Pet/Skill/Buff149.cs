/*
 * Gives a death save: a hit that would kill the owner is reduced through the base Death logic.
 * Each use spends one charge from a pool shared by every instance on the same side. The buff ends
 * and is hidden from details once that side's pool is empty, which is checked after each use and
 * at round end.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 149. 자신이 공격당하여 없어진 블럭만큼 즉사 데미지 면역 (전투당 n회)
     */
    public class Buff149 : BuffPositive.Death // 버프 149. 자신이 공격당하여 없어진 블럭만큼 즉사 데미지 면역 (전투당 n회)
    {
        /// <summary>
        /// Static, so all player-side instances share one counter and all enemy-side instances
        /// share another.
        /// </summary>
        public static SecretInt remain_player = 0;
        public static SecretInt remain_enemy = 0;

        public override void WhenRoundEnd()
        {
            base.WhenRoundEnd();
            isEnd |= GetTeamRemain() <= 0;
            showOnDetail = !isEnd;
        }

        public int GetTeamRemain()
        {
            if (pet.IsPlayer)
            {
                return remain_player;
            }
            else
            {
                return remain_enemy;
            }
        }

        /// <summary>
        /// The owner must be the victim, both its own and its team's charges must remain, and an
        /// AOE owner is never saved.
        /// </summary>
        public override bool IsUndead(Pet attacker, Pet victim, int damageOnTarget, bool isSkill)
        {
            return GetRemain() > 0 && GetTeamRemain() > 0 && victim == this.pet && !this.pet.AOE;
        }

        public override void ReduceDamage(int remainHp, ref int damageOnTarget)
        {
            // Only hits that reach the remaining HP spend a charge. Example: with 50 HP left, 60
            // damage triggers it and 40 does not.
            if (damageOnTarget >= remainHp && GetRemain() > 0 && GetTeamRemain() > 0)
            {
                base.ReduceDamage(remainHp, ref damageOnTarget);
                if (pet.IsPlayer)
                {
                    remain_player--;
                }
                else
                {
                    remain_enemy--;
                }
                isEnd |= GetTeamRemain() <= 0;
                showOnDetail = !isEnd;
            }
        }

        public override string GetDescription()
        {
            return Localization.Format("buff_149_desc", GetTeamRemain());
        }

        public override string GetBubbleDesc()
        {
            return Localization.Get("buff_149_bubble");
        }
    }
}
