/*
 * Every few round ends, this buff attaches a temporary block-exchange effect to its owner.
 * WhenRoundEnd counts rounds in pass. When pass is a multiple of every, AddBuff creates a
 * Buff153Exchange that lasts round rounds. That effect calls Exchange at each move start or at
 * each round end, depending on the unit copied into it.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
    /**
     * 버프 153. 이동 (또는 라운드) 10회 이후부터 n라운드동안 기존 보석의 35%를 무작위 5개 블럭으로 교체 (매 10회마다)
     */
    public class Buff153 : StatusLimit // 버프 153. 이동 (또는 라운드) 10회 이후부터 n라운드동안 기존 보석의 35%를 무작위 5개 블럭으로 교체 (매 10회마다)
    {
        /// <summary>
        /// Exchange settings are fixed in Setup; only the unit and the duration come from the outer
        /// buff.
        /// </summary>
        public class Buff153Exchange : BuffBlockExchange
        {
            public SkillConditionUnit unit = SkillConditionUnit.Round;

            public override void Setup(CoreGameSystem core, Pet pet, bool passive)
            {
                base.Setup(core, pet, passive);
                dontRemove = passive;
                howMany = 35;
                blockFrom = 15;
                withLevel = false;
                isSpecial = true;
                addRock = true;
                lockTurn = 1;
            }

            public override void WhenMoveStart()
            {
                base.WhenMoveStart();

                if (unit == SkillConditionUnit.Move)
                {
                    this.Exchange();
                }
            }

            public override void WhenRoundEnd()
            {
                base.WhenRoundEnd();

                if (unit == SkillConditionUnit.Round)
                {
                    this.Exchange();
                }
            }

            public override string GetBubbleDesc()
            {
                return Localization.Get("buff_153_bubble");
            }

            public override string GetDescription()
            {
                if (unit == SkillConditionUnit.Round)
                {
                    return Localization.Get("buff_153_round");
                }
                else
                {
                    return Localization.Get("buff_153_move");
                }
            }
        }

        /// <summary>
        /// Chooses whether the spawned effect exchanges per move or per round; AddBuff copies it
        /// into the effect.
        /// </summary>
        public SkillConditionUnit unit = SkillConditionUnit.Round;
        public SecretInt every = 1;
        public SecretInt round = 1;

        /// <summary>
        /// Rounds seen so far. It starts at 0, so the first round end already adds an effect.
        /// </summary>
        private int pass = 0;

        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            this.isPositive = true;
            this.isNegative = false;
            this.defaultIcon = "s3";
            dontRemove = passive;
        }

        public override void WhenRoundEnd()
        {
            base.WhenRoundEnd();
            // every must be at least 1, because zero makes the modulo throw. Example: every 3 adds
            // an effect at pass 0, 3 and 6.
            if (pass % every == 0)
            {
                AddBuff();
            }
            pass++;
        }

        public void AddBuff()
        {
            var extend = new Buff153Exchange();
            // Duration is always counted in rounds, whatever unit is set for the exchange trigger.
            extend.SetTiming(round, SkillConditionUnit.Round);
            extend.unit = unit;
            extend.isEffect = true;
            core.AddBuff(pet, pet, extend);
            // Set after core.AddBuff, in the same order as the other effect buffs here.
            extend.FirstRound = core.Mode.justBattleIn;
        }

        public override string GetDescription()
        {
            return Localization.Format("buff_153_desc", every.Value, round.Value);
        }
    }
}
