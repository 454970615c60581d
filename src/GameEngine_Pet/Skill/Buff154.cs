using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 154. 총 이동 가능량 감소
     */
    public class Buff154 : Status_Move // 버프 154. 총 이동 가능량 감소
    {
        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);

            this.isPositive = false;
            this.isNegative = true;
        }

        public override string GetDescription()
        {
            // extra holds a negative amount; the text shows its size.
            return Localization.Format("buff_move_dec", Mathf.Abs(extra));
        }
    }
}
