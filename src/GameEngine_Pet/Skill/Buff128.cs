using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 128. 2턴마다 x%의 체력 회복
     */
    public class Buff128 : BuffPositive.KeepHeal // 버프 128. 2턴마다 x%의 체력 회복
    {
        public override string GetDescription()
        {
            // The localization key carries a trailing zero-width character, so the lookup uses
            // that exact string.
            return Localization.Format("buff_128_desc\uFEFF", this.DescVU(v, u));
        }
    }
}
