/*
 * Positive limited buff with icon s3. lastStand is its only setting: Buff145 sets it true, and
 * Buff147 and its subclasses set it false.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
    public class BuffStealth : StatusLimit
    {
        public bool lastStand; // 한 명 남았을 때 작동되는지

        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            this.isPositive = true;
            this.isNegative = false;
            this.defaultIcon = "s3";
        }
    }
}
