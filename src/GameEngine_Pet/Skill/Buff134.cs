using UnityEngine;

namespace GameEngine_Pet.Skill
{
    public class Buff134 : StraightAppend.Thorns // 버프 134. 이동 중 보유 보석 5개 가로 2 라인 적에게 송곳 공격 추가
    {
        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            // Same thorn attack as Buff133 but over two lines.
            this.line = 2;
        }

        public override string GetDescription()
        {
            return Localization.Format("buff_134_desc", this.percent.ToString());
        }
    }
}
