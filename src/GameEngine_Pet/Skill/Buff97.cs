using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 97. 특정 유닛 사망시 해당 버프를 가진 모든 유닛 사망
     */
    public class Buff97 : BuffAbility // 버프 97. 특정 유닛 사망시 해당 버프를 가진 모든 유닛 사망
    {
        public Pet who;

        public override void ForceAttack(ref float atk, BlockType blk = BlockType.ANY_COLOR)
        {
            base.ForceAttack(ref atk, blk);
            // Runs after the base adjustment so the owner's attack always ends at zero, whatever
            // other buffs added.
            atk = 0f;
        }

        public override void SomeoneDead(Pet who)
        {
            base.SomeoneDead(who);
            // Only the death of the linked pet ends this buff; other deaths pass through to the
            // base only.
            if (who == this.who)
            {
                this.ActiveBuff(false);
                this.isEnd = true;
                // Zero remaining turns marks the buff spent, together with isEnd and deactivation.
                SetRemain(0);
            }
        }

        public override string GetDescription()
        {
            return Localization.Get("buff_97_desc");
        }

        public override string GetTurnRemain()
        {
            // who must be set before this is shown, since its name is read here.
            return Localization.Format("buff_97_desc_remain", this.who.PetData.Name);
        }
    }
}
