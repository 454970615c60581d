/*
 * Modifies one of a pet's stats by a percentage, a multiplier or a flat amount. whichAbility picks
 * the stat, and CalcVU from Status_Buff turns the amount v and mode u into a bonus. Up and Down
 * only fix the sign flags and icon, and Down negates each bonus so the same v lowers the stat.
 * GetAttack, GetHp and GetRecovery return a bonus to add, and a stat this buff does not target
 * yields 0. The flags come from Setup and can be rebuilt by GetDescription.
 */
using LitJson;
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
    public class BuffAbility : StatusLimit
    {
        public enum Which
        {
            Attack = 1,
            HP = 2,
            Recovery = 3,
            All = 4,
            MaxHP = 5,
        }

        public class Up : BuffAbility
        {
            public Up()
            {
            }

            public override void Setup(CoreGameSystem core, Pet pet, bool passive)
            {
                base.Setup(core, pet, passive);
                showOnDetail = true;

                // Set after base.Setup, these override the value checkIsPositive gave, so an Up
                // counts as positive even when v is zero or negative.
                this.isPositive = true;
                this.isNegative = false;
                this.defaultIcon = "s1";
            }
        }

        public class Down : BuffAbility
        {
            public Down()
            {
            }

            public override void Setup(CoreGameSystem core, Pet pet, bool passive)
            {
                base.Setup(core, pet, passive); 
                showOnDetail = true;
                this.isPositive = false;
                this.isNegative = true;
                this.defaultIcon = "s2";
            }

            public override string GetIcon()
            {
                return "s2";
            }

            public override float GetAttack(float atk, BlockType blk = BlockType.ANY_COLOR)
            {
                // Example: v 20, u 1 and atk 500 give 100 in the base method, so this returns
                // -100.
                return base.GetAttack(atk, blk) * -1f;
            }

            public override float GetHp(float hp)
            {
                return base.GetHp(hp) * -1f;
            }

            public override float GetRecovery(float heal)
            {
                return base.GetRecovery(heal) * -1f;
            }
        }

        /// <summary>
        /// Attack, HP and Recovery each match their own getter, All matches all three, and MaxHP
        /// matches none of them.
        /// </summary>
        public Which whichAbility = Which.Attack;

        /// <summary>
        /// Read according to u: a percentage when u is 1, a multiplier when u is 2 and a flat
        /// amount when u is 3.
        /// </summary>
        public SecretFloat v = 0f;

        public SecretInt u = 1;

        public BuffAbility()
        {
            this.affectId = 9;
        }

        public override bool checkIsPositive()
        {
            // Setup calls this, so the sign of v sets the default flags, and zero counts as
            // negative.
            return v > 0;
        }

        public virtual float GetAttack(float atk, BlockType blk = BlockType.ANY_COLOR)
        {
            if (whichAbility == Which.All || whichAbility == Which.Attack)
            {
                return CalcVU(v, u, atk);
            }
            return 0f;
        }

        public virtual void ForceAttack(ref float atk, BlockType blk = BlockType.ANY_COLOR)
        {
        }

        public virtual float GetHp(float hp)
        {
            if (whichAbility == Which.All || whichAbility == Which.HP)
            {
                return CalcVU(v, u, hp);
            }
            return 0f;
        }

        public virtual float GetRecovery(float heal)
        {
            if (whichAbility == Which.All || whichAbility == Which.Recovery)
            {
                return CalcVU(v, u, heal);
            }
            return 0f;
        }

        public virtual void ForceRecovery(ref float heal)
        {
        }

        public static string AbilityName(Which what)
        {
            switch (what)
            {
                case Which.Attack:
                    return Localization.Get("buff_atk");
                case Which.HP:
                    return Localization.Get("buff_hp");
                case Which.Recovery:
                    return Localization.Get("buff_rev");
            }
            // All and MaxHP have no label, so their descriptions start with the direction text.
            return string.Empty;
        }

        public override string GetDescription()
        {
            string what = AbilityName(whichAbility), which = string.Empty;
            // The flags are rebuilt from the sign of v only when both agree, and the result is
            // written back to the fields.
            if (isPositive == isNegative)
            {
                isPositive = v.Value.CompareTo(0f) > 0;
                isNegative = !isPositive;
            }
            if (isPositive)
            {
                which = Localization.Get("buff_inc");
            }
            if (isNegative)
            {
                which = Localization.Get("buff_dec");
            }
            return what + which + DescVU(v, u);
        }

        public override void WriteFull(BattleBuffWriter writer)
        {
            base.WriteFull(writer);
            writer["which"] = new JSONData((int)whichAbility);
            // Keeps between one and three decimals, so 1.5 is written as "1.5" and 2 as "2.0".
            writer["v"] = new JSONData(v.Value.ToString("0.0##"));
            writer["u"] = new JSONData(u.Value);
        }
    }
}
