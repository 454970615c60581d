/*
 * Damage modifiers that apply only when the victim passes the type filter p and the clan filter c,
 * both checked through the core. GetAttack returns CalcVU(v, u, damage) for a matching victim and
 * 0 otherwise. Up and Down set the flags and icon and append the increase or decrease text.
 * NormalUp and SkillUp build on Up and pass the call on only for non-skill or only for skill
 * attacks. GetDescription builds the filter text and the damage label, and the subclasses add the
 * direction and amount.
 */
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
    public abstract class BuffAttackDamage : StatusLimit
    {

        /// <summary>
        /// Inside this class, Up resolves to the nested BuffAttackDamage.Up and not to
        /// BuffAbility.Up, so these classes inherit the victim filter.
        /// </summary>
        public class NormalUp : Up
        {
            public NormalUp()
            {
                
            }

            public override float GetAttack(Pet victim, float damage, bool isSkill = false)
            {
                // Example: a skill hit sets isSkill to true and gets 0 here, while a plain attack
                // goes on to the filtered base calculation.
                if (!isSkill)
                {
                    return base.GetAttack(victim, damage, isSkill);
                }
                return 0f;
            }

            public override void Setup(CoreGameSystem core, Pet pet, bool passive)
            {
                base.Setup(core, pet, passive);
                this.isPositive = true;
                this.isNegative = false;
                this.defaultIcon = "s1";
            }

            public override string GetDescription()
            {
                return base.GetDescription() + Localization.Get("buff_inc") + DescVU(v, u);
            }
        }

        public class SkillUp : Up
        {
            public SkillUp()
            {

            }

            public override float GetAttack(Pet victim, float damage, bool isSkill = false)
            {
                // The mirror of NormalUp: only skill damage gets the bonus.
                if (isSkill)
                {

                    return base.GetAttack(victim, damage, isSkill);
                }
                return 0f;
            }

            public override void Setup(CoreGameSystem core, Pet pet, bool passive)
            {
                base.Setup(core, pet, passive);
                this.isPositive = true;
                this.isNegative = false;
                this.defaultIcon = "s1";
            }

            public override string GetDescription()
            {
                return base.GetDescription() + Localization.Get("buff_inc") + DescVU(v, u);
            }
        }

        public class Up : BuffAttackDamage
        {

            public Up()
            {
            }

            public override void Setup(CoreGameSystem core, Pet pet, bool passive)
            {
                base.Setup(core, pet, passive);
                this.isPositive = true;
                this.isNegative = false;
                this.defaultIcon = "s1";
            }

            public override string GetDescription()
            {
                return base.GetDescription() + Localization.Get("buff_inc") + DescVU(v, u);
            }
        }

        public class Down : BuffAttackDamage
        {

            public Down()
            {
            }

            public override void Setup(CoreGameSystem core, Pet pet, bool passive)
            {
                base.Setup(core, pet, passive);
                this.isPositive = false;
                this.isNegative = true;
                this.defaultIcon = "s2";
            }

            public override string GetDescription()
            {
                return base.GetDescription() + Localization.Get("buff_dec") + DescVU(v, u);
            }
        }

        public SecretFloat v = 0f;

        public SecretInt u = 1;

        /// <summary>
        /// The core lookups use these filters. GetDescription leaves out the rune name when p is 0
        /// or less, and the clan name when c is 0 or less.
        /// </summary>
        public SecretInt p = 0;

        public SecretInt c = 0;

        protected BuffAttackDamage()
        {
        }

        public virtual float GetAttack(Pet victim, float damage, bool isSkill = false)
        {
            if (core.SC_FindTypePet(victim, p) && core.SC_FindClanPet(victim, c))
            {
                // A glyph effect also plays the passive effect on the holder each time the filter
                // matches.
                if (isGlyphEffect)
                {
                    core.ShowPassiveEffect(pet);
                }
                return CalcVU(v, u, damage);
            }
            return 0f;
        }

        public override string GetDescription()
        {
            string from = Localization.Format("buff_to_pet", p <= 0 ? string.Empty : Pet.GetRuneName(p), c <= 0 ? string.Empty : Pet.GetClanName(c));

            return from + Localization.Get("buff_atkdmg");
        }

        public override void WriteFull(BattleBuffWriter writer)
        {
            base.WriteFull(writer);
            writer["p"] = new JSONData(p.Value);
            writer["c"] = new JSONData(c.Value);
            writer["v"] = new JSONData(v.Value.ToString("0.0##"));
            writer["u"] = new JSONData(u.Value);
        }
    }
}
