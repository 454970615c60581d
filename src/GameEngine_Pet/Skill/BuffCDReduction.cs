/*
 * Positive limited buff with icon s1 that carries a cdReduce amount; this class only sets its
 * flags and stores the value.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * Buff 146. 아군 유닛 사망시 쿨타임 n 감소
     */
    public class BuffCDReduction : StatusLimit
    {
        public int cdReduce;

        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            this.isPositive = true;
            this.isNegative = false;
            this.defaultIcon = "s1";
        }
    }
}
