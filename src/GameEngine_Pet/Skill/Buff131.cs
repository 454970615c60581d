using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 131. 이동 중 보유 보석 5개 라인 적에게 추가 공격
     */
    public class Buff131 : StraightAppend.Chain  // 버프 131. 이동 중 보유 보석 5개 라인 적에게 추가 공격
    {
        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            // One line of targets for the chain attack.
            this.line = 1;
        }

        public override string GetDescription()
        {
            // Takes no arguments, so the text has no numbers from this buff.
            return Localization.Format("buff_131_desc");
        }
    }
}
