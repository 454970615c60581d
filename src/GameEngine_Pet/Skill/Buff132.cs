using UnityEngine;

namespace GameEngine_Pet.Skill
{
    public class Buff132 : StraightAppend.Chain // 버프 132. 이동 중 보유 보석 5개 가로 2 라인 적에게 추가 공격
    {
        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            // Same chain attack as Buff131 but over two lines.
            this.line = 2;
        }

        public override string GetDescription()
        {
            return Localization.Format("buff_132_desc");
        }
    }
}
