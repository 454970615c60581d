using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 138. 아군 유닛 본인 제외 사망 시 생존자 전체에 해당 버프 추가 부여
     */
    public class Buff138 : BuffMirrorBuff // Buff 138. 아군 유닛 본인 제외 사망시 생존자 전체에 이 버프 적용
    {
        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            this.isPositive = true;
            this.isNegative = false;
            this.defaultIcon = "s3";
            // Passive copies are not removed.
            dontRemove = passive;
        }

        public override string GetDescription()
        {
            return Localization.Get("buff_138_desc");
        }

        public override string GetBubbleDesc()
        {
            return Localization.Get("buff_138_bubble");
        }
    }
}
