/*
 * During a move, counts destroyed blocks whose type is among the accepted runes and turns them
 * into attack buffs. Setup asks the core for the accepted types from r1, and WhenMoveStart zeroes
 * the counter. LetsDestroyBlocks adds each matching block. DestroyBlocksFinished adds one
 * battle-long attack Up buff per v1 counted blocks. WriteFull saves the settings and the current
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SimpleJSON;
using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 93. 스테이지별 소모 블록 색상에 따라 공격력 증가
     */
    public class Buff93 : StatusLimit // 버프 93. 스테이지별 소모 블록 색상에 따라 공격력 증가
    {
        /// <summary>
        /// Filled in Setup; the other methods rely on Setup having run first.
        /// </summary>
        private List<BlockType> accepts;

        public SecretInt v1 = 1;
        public SecretInt r1 = 1;

        public SecretFloat v2 = 10f;
        public SecretInt u2 = 1;

        private SecretInt count = 0;
        private string runeDesc = string.Empty;

        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            this.isPositive = true;
            this.isNegative = false;
            this.defaultIcon = "s1";

            this.accepts = core.SC_AcceptRunes(r1, out runeDesc);
        }

        public override void WhenMoveStart()
        {
            base.WhenMoveStart();
            // The counter is reset only here, so it spans every destruction within one move.
            this.count.Value = 0;
        }

        public override void LetsDestroyBlocks(List<Block> stack, int combo, bool isTrigger = false)
        {
            base.LetsDestroyBlocks(stack, combo, isTrigger);
            foreach (var cell in stack)
            {
                if (accepts.Contains((BlockType)cell._type))
                {
                    count += 1;
                }
            }
        }

        public override void DestroyBlocksFinished()
        {
            base.DestroyBlocksFinished();
            // Integer division, so v1 must be non-zero. Example: count 7 with v1 3 gives 2 buffs.
            // The count itself is kept, so a later call in the same move works from the running
            // total.
            int ups = (int)(count) / (int)(v1);
            for (int i = 0; i < ups; ++i)
            {
                var up = new BuffAbility.Up();
                // Each created buff lasts for the rest of the battle.
                up.SetTiming(1, SkillConditionUnit.Battle);
                up.whichAbility = BuffAbility.Which.Attack;
                up.v = v2;
                up.u = u2;

                up.isEffect = true;
                core.AddBuff(pet, pet, up);
                up.FirstRound = core.Mode.justBattleIn;
            }
        }

        public override string GetDescription()
        {
            return Localization.Format("buff_93_desc", v1, this.DescVU(v2, u2));
        }

        public override void WriteFull(BattleBuffWriter writer)
        {
            base.WriteFull(writer);
            writer["v1"] = new JSONData(v1.Value);
            writer["r1"] = new JSONData(r1.Value);
            writer["v2"] = new JSONData(v2.Value.ToString("0.0##"));
            writer["u2"] = new JSONData(u2.Value);
            writer["count"] = new JSONData(count.Value);
        }
    }
}
