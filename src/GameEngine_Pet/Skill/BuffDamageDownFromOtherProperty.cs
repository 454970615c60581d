/*
 * Attack-down that treats one block type differently: GetAttack returns the base result for every
 * type except targetProperty and returns 0 for that type. The detail text joins the exception
 * name, the decrease label and the amount.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
    // 버프 81. 속성 (<>을(를) 제외) 공격력 감소
    public class BuffDamageDownFromOtherProperty : BuffSelfDamage.Down // 버프 81. 속성 (<>을(를) 제외) 공격력 감소
    {
        public BlockType targetProperty;

        public override float GetAttack(float damage, BlockType type = BlockType.ANY_COLOR, bool isSkill = false)
        {
            if (type != targetProperty)
            {
                return base.GetAttack(damage, type, isSkill);
            }
            return 0f;
        }

        public override string GetDetailDesc()
        {
            return Localization.Format("buff_rune_except", Block.GetBlockName(targetProperty)) + Localization.Get("buff_dec") + this.DescVU(v, u);
        }
    }
}
