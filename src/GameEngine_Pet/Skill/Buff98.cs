using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 98. 지정 속성에게 입은 피해의 n% 데미지 반사
     */
    public class Buff98 : BuffDamageReflect.RuneReflect // 버프 98. 지정 속성에게 입은 피해의 n% 데미지 반사
    {
        public override string GetDescription()
        {

            // The stored rune number is cast to a block type to get the name shown.
            return Localization.Format("buff_98_desc", Block.GetBlockName((BlockType)this.rune.Value), this.DescVU(this.v, u));
        }
    }
}
