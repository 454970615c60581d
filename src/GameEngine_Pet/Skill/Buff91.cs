/*
 * Reduces damage to the owner. When the owner is the victim of a positive hit, a matching Breaker
 * returns 0. Otherwise, if CouldReduce accepts the hit, the result is the floor of CalcVU over the
 * damage. WriteFull adds v and u to the saved state.
 */
using SimpleJSON;
using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 91. 지정 속성/클랜에게 입은 피해의 n% 데미지 경감 (최대 n)
     */
    public class Buff91 : BuffPositive.BuffShield.Damage // 버프 91. 지정 속성/클랜에게 입은 피해의 n% 데미지 경감 (최대 n)
    {
        public SecretFloat v = 0f;
        public SecretInt u = 1;

        public override int ReduceDamage(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
        {
            if (victim == pet && damage > 0)
            {
                if (AnyBreaker<Breaker>(attacker, victim, damage, rune, isSkill))
                {
                    return 0;
                }
                else if (CouldReduce(attacker, victim, damage, rune, isSkill))
                {
                    return Mathf.FloorToInt(CalcVU(v, u, damage));
                }
            }

            return 0;
        }

        public override string GetDescription()
        {
            return Localization.Format("buff_91_desc", Pet.GetRuneName(blockPetType), Pet.GetClanName(blockPetClan), this.DescVU(v, u));
        }

        public override void WriteFull(BattleBuffWriter writer)
        {
            base.WriteFull(writer);
            // Format 0.0## keeps one to three decimals: 2 becomes 2.0, and 0.12345 becomes 0.123.
            writer["v"] = new JSONData(v.Value.ToString("0.0##"));
            writer["u"] = new JSONData(u.Value);
        }
    }
}
