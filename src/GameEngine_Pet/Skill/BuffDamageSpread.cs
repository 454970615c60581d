/*
 * Damage-sharing buff: when the pet takes a positive hit, BeforeAttack splits percent of it evenly
 * among the other pets that core.GetTeam returns for its side. It deals each share through
 * GiveDamage and returns the total shared, negated, as the adjustment.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Spreads percent of the damage the pet takes over its living allies.
	/// </summary>
	public class BuffDamageSpread : StatusLimit
	{
		public SecretFloat percent = 0f;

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
			var allies = new System.Collections.Generic.List<Pet>();
			foreach (Pet p in core.GetTeam(pet.IsPlayer, !pet.IsPlayer))
			{
				if (p != pet)
					allies.Add(p);
			}
			if (allies.Count == 0)
				return 0;
			int spread = Mathf.FloorToInt(damage * percent / 100f);
			// Integer division drops the remainder: 100 damage at 25 percent over 2 allies gives
			// 25, so 12 each and -24 returned.
			int each = spread / allies.Count;
			if (each <= 0)
				return 0;
			foreach (Pet p in allies)
			{
				GiveDamage(p, each);
			}
			return -each * allies.Count;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_827_desc", percent.Value);
		}
	}
}
