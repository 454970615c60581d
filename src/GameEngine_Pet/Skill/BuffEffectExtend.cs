using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * Buff 150. 아군 유닛 본인 제외 사망시 쿨타임 n 증가
     */
    public class BuffEffectExtend : StatusLimit // Buff 150. 아군 유닛 본인 제외 사망시 쿨타임 n 증가
    {
        /// <summary>
        /// Cooldown amount added; read by code outside this class.
        /// </summary>
        public int cdExtend;

        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            this.isPositive = true;
            this.isNegative = false;
            this.defaultIcon = "s3";
        }
    }
}
