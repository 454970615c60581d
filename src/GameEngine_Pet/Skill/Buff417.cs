/*
 * Life-steal buff: after each attack, AfterAttack heals the pet through GiveHeal by a share of the
 * damage it dealt to another pet, and returns the base result unchanged.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Life steal: the pet heals lifeStealPercent percent of the damage its attacks deal.
	/// </summary>
	public class Buff417 : StatusLimit
	{
		public int lifeStealPercent;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		public override int AfterAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			int r = base.AfterAttack(attacker, hitter, damage, isSkill);
			if (attacker == pet && hitter != pet && damage > 0)
			{
				// Rounded down: 37 damage at 25 percent gives 9.25, so 9 is healed; a result below
				// 1 heals nothing.
				int heal = Mathf.FloorToInt(damage * lifeStealPercent / 100f);
				if (heal > 0)
					GiveHeal(pet, heal);
			}
			return r;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_417_desc", lifeStealPercent);
		}
	}
}
