using UnityEngine;

namespace GameEngine_Pet.Skill
{
    public class Buff145 : BuffStealth // 버프 145. 아군 유닛 본인 제외 사망 시 생존자 전체가 유령화 버프 부여받음
    {
        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            // The ghost effect also applies when one unit is left.
            this.lastStand = true;
        }

        public override string GetDescription()
        {
            return Localization.Get("buff_145_desc");
        }

        public override string GetBubbleDesc()
        {
            return Localization.Get("buff_145_bubble");
        }
    }
}
