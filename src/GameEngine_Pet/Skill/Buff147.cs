using UnityEngine;

namespace GameEngine_Pet.Skill
{
    public class Buff147 : BuffStealth // 버프 147. 아군 유닛 본인 제외 사망시 생존자 전체가 이긴 상황이어도 공격 불가
    {
        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            // Unlike Buff145, this one does not apply when one unit is left.
            this.lastStand = false;
        }

        public override string GetDescription()
        {
            return Localization.Get("buff_147_desc");
        }

        public override string GetBubbleDesc()
        {
            return Localization.Get("buff_147_bubble");
        }
    }
}
