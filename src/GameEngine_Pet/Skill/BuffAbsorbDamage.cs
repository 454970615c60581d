/*
 * Absorb buff: BeforeAttack turns part of each positive hit on the pet into healing through
 * GiveHeal, and returns that part negated as the damage adjustment.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// The pet absorbs absorbPercent percent of each hit: that part heals instead of hurting.
	/// </summary>
	public class BuffAbsorbDamage : StatusLimit
	{
		public SecretFloat absorbPercent = 0f;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		public override int BeforeAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			base.BeforeAttack(attacker, hitter, damage, isSkill);
			if (hitter != pet || damage <= 0)
				return 0;
			// 50 damage at 30 percent absorbs 15; the Min caps the amount at the whole hit when
			// the percent is above 100.
			int absorbed = Mathf.Min(damage, Mathf.FloorToInt(damage * absorbPercent / 100f));
			if (absorbed > 0)
				GiveHeal(pet, absorbed);
			return -absorbed;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_129_desc", absorbPercent.Value);
		}
	}
}
