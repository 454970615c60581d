/*
 * An attack buff that can be limited to one block colour: GetAttack passes on the BuffAbility
 * bonus only when block is ANY_COLOR or equals the attacking colour, and WriteFull adds that
 * colour under "r".
 */
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
    public class BuffAttack : BuffAbility
    {
        public BlockType block = BlockType.ANY_COLOR;

        public BuffAttack()
        {
            this.whichAbility = Which.Attack;
        }

        public override float GetAttack(float atk, BlockType blk = BlockType.ANY_COLOR)
        {
            // A colour mismatch returns zero instead of the bonus from CalcVU.
            return (block == BlockType.ANY_COLOR || block == blk ? base.GetAttack(atk, blk) : 0f);
        }

        public override void WriteFull(BattleBuffWriter writer)
        {
            base.WriteFull(writer);
            writer["r"] = new JSONData((int)block);
        }
    }
}
