using UnityEngine;

namespace GameEngine_Pet.Skill
{
    public class Buff155 : BuffPositive // 버프 155. 이동 및 이동 단위 감소 무효
    {
        public override string GetDescription()
        {
            return Localization.Get("buff_155_desc");
        }
    }
}
