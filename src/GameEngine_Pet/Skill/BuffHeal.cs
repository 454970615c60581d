/*
 * Recovery buffs: Setup fixes whichAbility to Recovery so only GetRecovery yields a bonus. Up and
 * Down set the flags, and Down negates the BuffAbility result.
 */
namespace GameEngine_Pet.Skill
{
    public class BuffHeal : BuffAbility
    {

        public class Up : BuffHeal
        {
            public Up()
            {
            }

            public override void Setup(CoreGameSystem core, Pet pet, bool passive)
            {
                base.Setup(core, pet, passive);
                this.isPositive = true;
                this.isNegative = false;
            }

            public override float GetRecovery(float heal)
            {
                return base.GetRecovery(heal);
            }
        }

        public class Down : BuffHeal
        {
            public Down()
            {
            }

            public override void Setup(CoreGameSystem core, Pet pet, bool passive)
            {
                base.Setup(core, pet, passive);
                this.isPositive = false;
                this.isNegative = true;
            }

            public override float GetRecovery(float heal)
            {
                // Example: v 10, u 1 and heal 300 give 30, so this returns -30.
                return -base.GetRecovery(heal);
            }
        }

        public BuffHeal()
        {
        }

        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            // Set after base.Setup, so any whichAbility given before setup is replaced.
            this.whichAbility = Which.Recovery;
        }

        /// <summary>
        /// A BuffHeal starts as positive whatever the sign of v, and Up and Down overwrite the
        /// flags afterwards.
        /// </summary>
        public override bool checkIsPositive()
        {
            return true;
        }
    }
}
