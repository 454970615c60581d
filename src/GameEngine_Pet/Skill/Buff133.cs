using UnityEngine;

namespace GameEngine_Pet.Skill
{
    public class Buff133 : StraightAppend.Thorns // 버프 133. 이동 중 보유 보석 5개 라인 적에게 송곳 공격 추가
    {
        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            // One line of targets for the thorn attack.
            this.line = 1;
        }

        public override string GetDescription()
        {
            // percent is passed as text into the description.
            return Localization.Format("buff_133_desc", this.percent.ToString());
        }
    }
}
