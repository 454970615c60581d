/*
 * Buffs with a limited lifetime. SetTiming stores the unit in when and the count through
 * SetRemain. WhenMoveEnd and WhenRoundEnd count down by one when their unit matches, skipping the
 * first call. Reaching zero ends the buff. Passive buffs keep their count unless they are limited
 * passives.
 */
using SimpleJSON;
using LitJson;

namespace GameEngine_Pet.Skill
{
    public abstract class StatusLimit : Status_Buff
    {
        /**
         * 多久
         */
        public SkillConditionUnit when;

        /**
         * 剩下多少
         */
        public SecretInt remain = 1;

        /// <summary>
        /// Extra remaining time that a bond (Kizuna) timing boost gave this buff.
        /// </summary>
        public SecretInt addition = 0;

        protected StatusLimit()
        {
        }

        public override string GetTurnRemain()
        {

            // Battle, Passive and unknown units show no remaining text.
            switch (when)
            {
                case SkillConditionUnit.Battle:
                    return string.Empty;
                case SkillConditionUnit.Count:
                    return Localization.Format("buff_remain_times", GetRemain());
                case SkillConditionUnit.Wave:
                    return Localization.Format("buff_remain_wave", GetRemain());
                case SkillConditionUnit.Round:
                    return Localization.Format("buff_remain_round", GetRemain());
                case SkillConditionUnit.Move:
                    return Localization.Format("buff_remain_move", GetRemain());
                case SkillConditionUnit.Passive:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        public void SetTiming(int v, int u)
        {
            // The int is cast to SkillConditionUnit without any range check.
            SetTiming(v, (SkillConditionUnit)u);
        }

        /**
         *  這個buff什麼時候消失 v,單位 u
         */
        public void SetTiming(int v, SkillConditionUnit u)
        {
            when = u;
            SetRemain(v);
        }

        /// <summary>
        /// Whether this is a buff (a positive status) rather than a debuff.
        /// </summary>
        public bool IsBuff()
        {
            return isPositive;
        }

        public virtual int GetRemain()
        {
            return remain;
        }

        /**
         * 剩餘值
         * remain, 時間單位
         */
        public virtual void SetRemain(int remain)
        {
            // A plain passive ignores the call, so its remain never changes and it never ends
            // here.
            if (!isPassive || isLimitedPassive)
            {
                if (remain < 0)
                {
                    remain = 0;
                }
                this.remain.Value = remain;
                // At zero the buff is marked ended and switched off, and the icons are rebuilt if
                // the buff was shown.
                if (remain <= 0)
                {
                    isEnd = true;
                    isEffect = false;
                    ActiveBuff(false);
                }
            }
        }

        override public void WhenMoveStart()
        {
            base.WhenMoveStart();
        }

        override public void WhenMoveEnd()
        {
            base.WhenMoveEnd();
            // The first move end is skipped. Example: remain 2, counted in moves, ends on the
            // third move end, going 2, 2, 1, 0.
            if (when == SkillConditionUnit.Move && !FirstMove)
            {
                int r = GetRemain() - 1;
                if (r < 0)
                {
                    r = 0;
                }
                SetRemain(r);
            }
            FirstMove = false;
        }

        override public void WhenRoundEnd()
        {
            base.WhenRoundEnd();
            // Rounds count down the same way, and FirstRound skips the first round end.
            if (when == SkillConditionUnit.Round && !FirstRound)
            {
                int r = GetRemain() - 1;
                if (r < 0)
                {
                    r = 0;
                }
                SetRemain(r);
            }
            FirstRound = false;
        }
    }
}
