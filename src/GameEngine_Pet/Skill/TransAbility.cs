/*
 * Rearranges a pet's attack, HP and recovery in a BattleAbility between the stats named by from
 * and to. Transfer moves the whole from value onto to, Swap exchanges the two, and Stacked adds a
 * copy of from onto to. Each calls base Calc first, which does nothing here. Comparer sorts a list
 * so that Swaps run last. Every kind marks itself positive with icon s1, and a from or to other
 * than Attack, HP or Recovery reads as 0.
 */
using System.Collections.Generic;
using System.Collections;
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
    public abstract class TransAbility : StatusLimit
    {
        public class Transfer : TransAbility
        {

            public Transfer()
                : base()
            {
            }

            public override void Calc(BattleAbility ability)
            {
                base.Calc(ability);
                // Example: atk 300 and hp 1000 moved from Attack to HP leave atk 0 and hp 1300.
                float demand = 0f;
                switch (from)
                {
                    case BuffAbility.Which.Attack:
                        demand = ability.atk;
                        // The source is cleared before the add, so a from equal to to gives the
                        // value back unchanged.
                        ability.atk = 0f;
                        break;
                    case BuffAbility.Which.HP:
                        demand = ability.hp;
                        ability.hp = 0f;
                        break;
                    case BuffAbility.Which.Recovery:
                        demand = ability.rhp;
                        ability.rhp = 0f;
                        break;
                }
                // If from is All or MaxHP, demand stays 0 and the target does not change.
                switch (to)
                {
                    case BuffAbility.Which.Attack:
                        ability.atk += demand;
                        break;
                    case BuffAbility.Which.HP:
                        ability.hp += demand;
                        break;
                    case BuffAbility.Which.Recovery:
                        ability.rhp += demand;
                        break;
                }
            }

            public override string GetDescription()
            {
                // The descriptions use AbilityName, which is empty for All and MaxHP.
                return Localization.Format("buff_ability_transfer", BuffAbility.AbilityName(from), BuffAbility.AbilityName(to));
            }
        }

        public class Swap : TransAbility
        {
            public Swap()
                : base()
            {
            }

            public override void Calc(BattleAbility ability)
            {
                base.Calc(ability);
                // Both values are read before any write, so the exchange loses neither one.
                float a = 0f, b = 0f;
                switch (from)
                {
                    case BuffAbility.Which.Attack:
                        a = ability.atk;
                        break;
                    case BuffAbility.Which.HP:
                        a = ability.hp;
                        break;
                    case BuffAbility.Which.Recovery:
                        a = ability.rhp;
                        break;
                }
                switch (to)
                {
                    case BuffAbility.Which.Attack:
                        b = ability.atk;
                        break;
                    case BuffAbility.Which.HP:
                        b = ability.hp;
                        break;
                    case BuffAbility.Which.Recovery:
                        b = ability.rhp;
                        break;
                }
                // Example: swapping Attack with HP turns atk 300 and hp 1000 into atk 1000 and hp
                // 300, and a from equal to to changes nothing.
                switch (from)
                {
                    case BuffAbility.Which.Attack:
                        ability.atk = b;
                        break;
                    case BuffAbility.Which.HP:
                        ability.hp = b;
                        break;
                    case BuffAbility.Which.Recovery:
                        ability.rhp = b;
                        break;
                }
                switch (to)
                {
                    case BuffAbility.Which.Attack:
                        ability.atk = a;
                        break;
                    case BuffAbility.Which.HP:
                        ability.hp = a;
                        break;
                    case BuffAbility.Which.Recovery:
                        ability.rhp = a;
                        break;
                }
            }

            public override string GetDescription()
            {
                return Localization.Format("buff_ability_swap", BuffAbility.AbilityName(from), BuffAbility.AbilityName(to));
            }
        }

        public class Stacked : TransAbility
        {
            public Stacked()
                : base()
            {
            }

            public override void Calc(BattleAbility ability)
            {
                base.Calc(ability);

                // The source keeps its value, so stacking Attack onto HP turns atk 300 and hp 1000
                // into atk 300 and hp 1300.
                float demand = 0f;

                switch (from)
                {
                    case BuffAbility.Which.Attack:
                        demand = ability.atk;
                        break;
                    case BuffAbility.Which.HP:
                        demand = ability.hp;
                        break;
                    case BuffAbility.Which.Recovery:
                        demand = ability.rhp;
                        break;
                }
                // When from equals to, the stat doubles, so atk 300 becomes 600.
                switch (to)
                {
                    case BuffAbility.Which.Attack:
                        ability.atk += demand;
                        break;
                    case BuffAbility.Which.HP:
                        ability.hp += demand;
                        break;
                    case BuffAbility.Which.Recovery:
                        ability.rhp += demand;
                        break;
                }
            }

            public override string GetDescription()
            {
                return Localization.Format("buff_ability_stack", BuffAbility.AbilityName(from), BuffAbility.AbilityName(to));
            }
        }

        /// <summary>
        /// Orders every Swap after the other transforms, so Transfer comes before Swap. All other
        /// pairs compare equal, so their relative order depends on the sort used.
        /// </summary>
        public class Comparer : IComparer<TransAbility>
        {
            public Comparer()
            {
            }

            public int Compare(TransAbility x, TransAbility y)
            {
                // A null argument counts as not a Swap, since is returns false for null.
                if (!(x is TransAbility.Swap) && y is TransAbility.Swap)
                {
                    return -1;
                }
                if (x is TransAbility.Swap && !(y is TransAbility.Swap))
                {
                    return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// These use the ability kinds of BuffAbility, and WriteFull stores them as ints under f
        /// and t.
        /// </summary>
        public BuffAbility.Which from;
        public BuffAbility.Which to;

        protected TransAbility()
        {
        }

        public override void Setup(CoreGameSystem core, Pet pet, bool passive)
        {
            base.Setup(core, pet, passive);
            // Fixed flags replace those from checkIsPositive, so all three kinds show as positive.
            this.isPositive = true;
            this.isNegative = false;
            this.defaultIcon = "s1";
        }

        /// <summary>
        /// Changes the passed ability in place. The base does nothing, and each kind calls it
        /// first.
        /// </summary>
        public virtual void Calc(BattleAbility ability)
        {
        }

        public override void WriteFull(BattleBuffWriter writer)
        {
            base.WriteFull(writer);
            writer["f"] = new JSONData((int)from);
            writer["t"] = new JSONData((int)to);
        }
    }
}
