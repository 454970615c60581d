using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 130. 1라운드마다 n번 가로 대상 화염 추가 공격
     */
    public class Buff130 : StraightAppend.Flame // 버프 130. 1라운드마다 n번 가로 대상 화염 추가 공격
    {
        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            // Two lines of targets per flame attack.
            this.line = 2;
        }

        public override string GetDescription()
        {
            // round is inserted as text after the v/u value.
            return Localization.Format("buff_130_desc", this.DescVU(v, u), this.round.ToString());
        }
    }
}
